using System;

namespace DALVALIO.Component.SecurityExtension.PassportModule
{
	/// <remarks> 
	/// This class is passport manager. It is used to manage all passports.
	/// </remarks>
	public class PassportManager
	{
		protected static PassportManager manager;
		private PassportCollection passports;
		private object lockObject;


		static PassportManager()
		{
			SecurityExtensionConfigure sec = (SecurityExtensionConfigure)System.Configuration.ConfigurationSettings.GetConfig("SecurityExtension/Configure");
			if (sec == null)
				throw new ConfigurationException ("SecurityExtension/Configure","lost security extension configure.");
			if (sec.PassportLevel == (int)PassportSecurityLevel.None)
				throw new NotSupportedException ("can not create SingerPassportManager when the passport level is 0");
			manager = new PassportManager ();
		}

		/// <summary>
		/// construct function.
		/// </summary>
		private PassportManager ()
		{
			passports = new PassportCollection ();
			lockObject = new object ();
		}

		/// <summary>
		/// the sliding expiration of passport.
		/// </summary>
		public TimeSpan SlidingExpiration
		{
			get
			{
				return passports.SlidingExpiration;
			}
			set 
			{
				passports.SlidingExpiration = value;
			}
		}

		/// <summary>
		/// get passport manager instance.
		/// </summary>
		/// <returns></returns>
		public static PassportManager GetInstance()
		{
			if (manager == null)
				manager = new PassportManager ();
			return manager;
		}

		/// <summary>
		/// create a new passport with passport id.
		/// </summary>
		/// <param name="passportid">passport id</param>
		/// <returns></returns>
		public Passport CreatePassport (Guid passportid)
		{
			lock (manager.lockObject)
			{
				Passport ret = manager.passports.Add (passportid);
				if (ret == null)
					throw new InvalidPassportException ("Server can not create passport.");
				ret.UpdateTransaction ();
				return ret;
			}
		}

		/// <summary>
		/// destroy a passport.
		/// </summary>
		/// <param name="passportid">passport id</param>
		public void DisposePassport (Guid passportid)
		{
			lock (manager.lockObject)
			{
				manager.passports.Remove (passportid);
			}
		}

		/// <summary>
		/// get passport.
		/// </summary>
		/// <param name="passportid">passport id</param>
		/// <returns></returns>
		public Passport GetPassport (Guid passportid)
		{
			return manager.passports.GetPassport (passportid);
		}
	}
}
