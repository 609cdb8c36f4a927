using System.Web.Services;
using System.Web.Services.Protocols;
using DALVALIO.Component.SecurityExtension;

namespace Example
{
	/// <summary>
	/// Echoes a word through the extension's server port.
	/// </summary>
	[WebService(Namespace = "http://tempuri.org/")]
	public class Echo : WebService
	{
		public PassportHeader Passport;

		[WebMethod]
		[SoapHeader("Passport", Direction = SoapHeaderDirection.Out)]
		[SecurityExtension(Port = PortType.Server)]
		public string Say(string word)
		{
			return word;
		}
	}
}
