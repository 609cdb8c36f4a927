/*
 * Client side of the passport protocol: a single process-wide passport that logs in once, keeps
 * its transaction and asynchronous ids in step with server replies, and logs out. The static
 * constructor reads configuration once into static passporters, credentials and the access
 * service. GetInstance then logs in lazily through that access service and caches the instance.
 * Outgoing requests are encoded with the sponsor passporter and replies decoded with the supporter
 * passporter. Every reply passes through UpdatePassport, which PassportInfoPacker.UnpackForClient
 * also calls for replies to ordinary service calls.
 */
using System;

namespace DALVALIO.Component.SecurityExtension.PassportModule
{
	/// <remarks> 
	/// This class is single passport manager. It is used to manage single passport.
	/// </remarks>
	public class SingerPassportManager
	{
		/// <summary>
		/// Shared by all callers; it stays null until a login succeeds and is set back to null by
		/// DisposePassport.
		/// </summary>
		protected static SingerPassportManager manager;
		protected static string username;
		protected static string password;
		protected static IPassportAccess access;
		protected static IPassporter sponsorPassporter;
		protected static IPassporter supporterPassporter;
		private Passport passport;

		/// <summary>
		/// static construct function.
		/// </summary>
		static SingerPassportManager()
		{
			// An exception thrown here surfaces as a type initialization failure on first use of
			// the class, so a missing section or a passport level of None makes the class
			// unusable.
			InitializeConfigure ();
		}

		/// <summary>
		/// initialize configure.
		/// </summary>
		private static void InitializeConfigure ()
		{
			SecurityExtensionConfigure sec = (SecurityExtensionConfigure)System.Configuration.ConfigurationSettings.GetConfig("SecurityExtension/Configure");
			if (sec == null)
				throw new ConfigurationException ("SecurityExtension/Configure","lost security extension configure.");
			if (sec.PassportLevel == (int)PassportSecurityLevel.None)
				throw new NotSupportedException ("can not create SingerPassportManager when the passport level is 0");

			sponsorPassporter = (IPassporter)Activator.CreateInstance(SecurityExtensionConfigure.GetTargetType(sec.Sponsor.Passport.Handler));
			sponsorPassporter.SetParams (true,sec.PassportLevel,sec.Sponsor.Passport.KeyData[0]);

			supporterPassporter = (IPassporter)Activator.CreateInstance(SecurityExtensionConfigure.GetTargetType(sec.Supporter.Passport.Handler));
			supporterPassporter.SetParams (false,sec.PassportLevel,sec.Supporter.Passport.KeyData[0]);

			//get username and password
			object account = System.Configuration.ConfigurationSettings.GetConfig ("SecurityExtension/PassportAccount");
			// When present, the PassportAccount section must yield an object array whose first two
			// entries are the username and password.
			if (account != null)
			{
				object[] temp =(object[]) account;
				username = (string)temp[0];
				password = (string)temp[1];
			}
			object obj = System.Configuration.ConfigurationSettings.GetConfig ("SecurityExtension/AccessService");
			// Without an AccessService section the access field stays null, so SetAccessService
			// must be called before the first GetInstance, because login calls access.Login.
			if (obj == null)
				return;
			access = (IPassportAccess)obj;
		}

		/// <summary>
		/// construct function.
		/// </summary>
		/// <param name="passportid">passport id</param>
		private SingerPassportManager (Guid passportid)
		{
			passport = new Passport(passportid);
		}

		/// <summary>
		/// passport accesser.
		/// </summary>
		public virtual IPassportAccess PassportAccess
		{
			get{return access;}
		}

		/// <summary>
		/// get. 
		/// </summary>
		/// <param name="username">login username</param>
		/// <param name="password">login password</param>
		/// <returns></returns>
		public static SingerPassportManager GetInstance (string username, string password)
		{
			// The credentials are stored even when an instance already exists, but they are only
			// sent when a new login happens.
			SingerPassportManager.username = username;
			SingerPassportManager.password = password;
			if (SingerPassportManager.manager == null)
			{
				SecurityExtensionConfigure sec = (SecurityExtensionConfigure)System.Configuration.ConfigurationSettings.GetConfig("SecurityExtension/Configure");
				// Each login uses a fresh random passport id. The static manager is assigned only
				// after the reply passes UpdatePassport, so a failed login leaves it null and the
				// next call tries again.
				SingerPassportManager created = new SingerPassportManager(Guid.NewGuid());
				PassportInfoPacker packer = new PassportInfoPacker ();
				string request = packer.PackForAccess(sponsorPassporter,sec.PassportLevel,(int)PortType.Client,1,created.GetPassport(),username,password, Guid.Empty );
				string response = access.Login (request);
				PassportInfo info = packer.UnpackForAccess (supporterPassporter, response);
				created.UpdatePassport(info,sec.PassportLevel);
				SingerPassportManager.manager = created;
			}
			return manager;
		}

		/// <summary>
		/// get instance.
		/// </summary>
		/// <returns></returns>
		public static SingerPassportManager GetInstance ()
		{
			SingerPassportManager.manager = GetInstance (SingerPassportManager.username, SingerPassportManager.password);
			if (SingerPassportManager.manager == null)
				throw new InvalidPassportException ("singer passport manager can not be created.");
			return manager;
		}

		/// <summary>
		/// set the access service.
		/// </summary>
		/// <param name="access">access service</param>
		public static void SetAccessService (IPassportAccess  access)
		{
			SingerPassportManager.access = access;
		}

		/// <summary>
		/// dispose passport.
		/// </summary>
		public void DisposePassport ()
		{
			SecurityExtensionConfigure sec = (SecurityExtensionConfigure)System.Configuration.ConfigurationSettings.GetConfig("SecurityExtension/Configure");
			PassportInfoPacker packer = new PassportInfoPacker ();
			// The logout request uses the static manager's passport, not this instance's, and is
			// packed at the configured level as request type 15.
			string request = packer.PackForAccess(sponsorPassporter,sec.PassportLevel,(int)PortType.Client,15,manager.GetPassport(), "","", Guid.Empty );
			access.Logout (request);
			// Clearing the cached instance makes the next GetInstance log in again under a new
			// passport id.
			manager = null;
		}

		/// <summary>
		/// get passport.
		/// </summary>
		/// <returns></returns>
		public Passport GetPassport ()
		{
			return this.passport;
		}

		/// <summary>
		/// update passport sequence.
		/// </summary>
		/// <param name="pi">passport information</param>
		/// <param name="level">passport level</param>
		internal void UpdatePassport (PassportInfo pi, int level)
		{
			if (!CheckPassport (pi,level))
				throw new InvalidPassportException("invalid passport");
			// At TransPassport level the local transaction id is replaced by the server's, so the
			// next request presents it as its last transaction.
			if (level == (int)PassportSecurityLevel.TransPassport)
				passport.UpdateTransaction(pi.TransactionID);
			// A reply to an asynchronous dispose request clears the asynchronous id.
			if (pi.RequestType == 5)
				passport.InternalAsynID = Guid.Empty;
		}

		/// <summary>
		/// new a asynhronous request.
		/// </summary>
		public void NewAsnyRequest ()
		{
			// PackForClient chooses request type 4 or 2 from this passport's IsAysnRequest.
			passport.InternalAsynID = System.Guid.NewGuid();
		}

		/// <summary>
		/// dispose timeout asnyhronous request passport.
		/// </summary>
		public void DisposeAsynPassport ()
		{
			PassportInfoPacker packer = new PassportInfoPacker ();
			// This request is always packed at TransPassport level, whatever the configured level;
			// the type 5 reply then clears the asynchronous id in UpdatePassport.
			string request = packer.PackForAccess(sponsorPassporter,(int)PassportSecurityLevel.TransPassport,(int)PortType.Client,5,manager.GetPassport(), "","", Guid.Empty );
			string response = access.DisposeAsynPassport(request);
			PassportInfo info = packer.UnpackForAccess (supporterPassporter, response);
			SecurityExtensionConfigure sec = (SecurityExtensionConfigure)System.Configuration.ConfigurationSettings.GetConfig("SecurityExtension/Configure");
			manager.UpdatePassport(info,sec.PassportLevel);
		}

		/// <summary>
		/// check passport info.
		/// </summary>
		/// <param name="pi">passport information</param>
		/// <param name="level">passport level</param>
		/// <returns></returns>
		private bool CheckPassport (PassportInfo pi, int level)
		{
			if (passport.PassportID != pi.PassportID)
				return false;
			if (level == (int)PassportSecurityLevel.TransPassport)
			{
				if (pi.RequestType == 2)
				{
					// Suppose the local passport holds transaction T1. A type 2 reply built by
					// PackForServer carries T1 as LastTransactionID and the server's current id T2
					// as TransactionID, so the check passes and UpdatePassport then stores T2.
					if (passport.TransactionID != pi.LastTransactionID)
						return false;
				}
				else if (pi.RequestType == 4)
				{
					if (passport.AsynID != pi.AsynID)
						return false;
				}
			}
			// Other request types, and every level below TransPassport, need only a matching
			// passport id.
			return true;
		}
	}
}
