/*
 * Server side of the passport protocol, exposed as SOAP web methods on an abstract web service
 * that a subclass completes with ValidateAccount. Each method decodes the Base64 request with the
 * supporter passporter and checks its request type code: 1 for login, 15 for logout and 5 for
 * asynchronous dispose. It then acts on the shared PassportManager, and for login and dispose it
 * encodes a reply with the sponsor passporter. PassportHeader is the SOAP header whose Passport
 * string carries the encoded passport on ordinary service calls.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.Services;
using DALVALIO.Component.SecurityExtension.PassportModule;

namespace DALVALIO.Component.SecurityExtension
{
	/// <remarks> 
	/// This class is abstract access service. It is a demo. you can define your 
	/// access service by use this.
	/// </remarks>
	public abstract class PassportAccessService : System.Web.Services.WebService, IPassportAccess
	{
		/// <summary>
		/// validate the username and password.
		/// </summary>
		/// <param name="username">username</param>
		/// <param name="password">password</param>
		/// <returns></returns>
		public abstract bool ValidateAccount (string username, string password);


		/// <summary>
		/// get passporter.
		/// </summary>
		/// <param name="sponsor">true is sponsor, false is supporter</param>
		/// <returns>passporter</returns>
		public virtual IPassporter GetPassporter (bool sponsor)
		{
			// Configuration is read on every call, so each call builds a new passporter; a missing
			// section becomes a ConfigurationException here instead of a null reference below.
			SecurityExtensionConfigure sec = (SecurityExtensionConfigure)System.Configuration.ConfigurationSettings.GetConfig("SecurityExtension/Configure");
			if (sec == null)
				throw new ConfigurationException ("SecurityExtension/Configure","missing configure");

			IPassporter ret;
			if (sponsor)
			{
				// The Handler type is created through its parameterless constructor and gets the
				// configured passport level plus only the first configured key.
				ret = (IPassporter)Activator.CreateInstance(SecurityExtensionConfigure.GetTargetType(sec.Sponsor.Passport.Handler));
				ret.SetParams (sponsor,sec.PassportLevel,sec.Sponsor.Passport.KeyData[0]);
			}
			else
			{
				ret = (IPassporter)Activator.CreateInstance(SecurityExtensionConfigure.GetTargetType(sec.Supporter.Passport.Handler));
				ret.SetParams (sponsor,sec.PassportLevel,sec.Supporter.Passport.KeyData[0]);
			}
			return ret;
		}

		/// <summary>
		/// login for web service
		/// </summary>
		/// <param name="passport">passport information</param>
		/// <returns></returns>
		[WebMethod]
		public virtual string Login (string passport)
		{
			PassportManager manager = PassportManager.GetInstance ();
			PassportInfoPacker packer = new PassportInfoPacker ();
			PassportInfo pi = packer.UnpackForAccess (GetPassporter(false),passport);
			if (pi.RequestType != 1)
				throw new UnExpectedRequestException ();
			// The client chooses the passport id, so a login reusing an id the manager still holds
			// is rejected before the credentials are checked.
			if (manager.GetPassport (pi.PassportID) != null)
				throw new InvalidPassportException ();
			if (!this.ValidateAccount (pi.Username,pi.Password))
				throw new InvalidPassportException("error username or password.");
			Passport ps = manager.CreatePassport (pi.PassportID);
			// The reply is always packed at TransPassport level in the server direction with empty
			// credentials, returning the transaction id that CreatePassport set.
			return packer.PackForAccess (GetPassporter(true),(int)PassportSecurityLevel.TransPassport,(int)PortType.Server,1,ps,"","",Guid.Empty);
		}

		/// <summary>
		/// logout for web service
		/// </summary>
		/// <param name="passport">passport information</param>
		[WebMethod]
		public virtual void Logout (string passport)
		{
			PassportManager manager = PassportManager.GetInstance ();
			PassportInfoPacker packer = new PassportInfoPacker ();
			PassportInfo pi = packer.UnpackForAccess (GetPassporter(false),passport);
			if (pi.RequestType != 15)
				throw new UnExpectedRequestException ();
			manager.DisposePassport (pi.PassportID);
		}

		/// <summary>
		/// dispose asynhronous passport.
		/// </summary>
		/// <param name="passport">passport information</param>
		/// <returns></returns>
		[WebMethod]
		public virtual string DisposeAsynPassport (string passport)
		{
			PassportManager manager = PassportManager.GetInstance ();
			PassportInfoPacker packer = new PassportInfoPacker ();
			PassportInfo pi = packer.UnpackForAccess (GetPassporter(false),passport);
			if (pi.RequestType != 5)
				throw new UnExpectedRequestException ();
			if (manager.GetPassport (pi.PassportID) == null)
				throw new InvalidPassportException ();
			// The asynchronous passport named by the request's transaction id is released, and
			// that id is echoed back as the reply's last transaction id.
			Passport ps = manager.GetPassport(pi.PassportID);
			ps.DisposeAsynPassport(pi.TransactionID);
			return packer.PackForAccess (GetPassporter(true),(int)PassportSecurityLevel.TransPassport,(int)PortType.Server,5,ps,"","",pi.TransactionID);
		}
	}
	public class PassportHeader : System.Web.Services.Protocols.SoapHeader
	{
		/// <summary>
		/// PackForServer and PackForClient set this to the Base64 passport and mark the header with
		/// the actor name Passport.
		/// </summary>
		public string Passport  = null;
		public PassportHeader() : base()
		{
		}
	}
}
