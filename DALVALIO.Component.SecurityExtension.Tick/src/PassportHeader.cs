using System.Web.Services.Protocols;
using DALVALIO.Component.SecurityExtension;
using DALVALIO.Component.SecurityExtension.PassportModule;

namespace DALVALIO.Component.SecurityExtension
{	
	/// <summary>
	/// This soapheaderelement is used for input passport.
	/// For client, it is a client passport that output to the recevier.
	/// For wbe service, it is a client passport that input from the sender.
	/// Its XmlSerializer introduced a string collection that is a BASE64 coding string of a determinant encrypted client passport.
	/// </summary>
	public class PassportHeader:SoapHeader
	{		
		/// <summary>
		/// Must stay public so the XmlSerializer for the SOAP header writes and reads it.
		/// </summary>
		public string Passport;										
	}
}
