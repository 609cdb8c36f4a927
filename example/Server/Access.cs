using System.Configuration;
using System.Web.Services;
using DALVALIO.Component.SecurityExtension;
using DALVALIO.Component.SecurityExtension.Util;

namespace Example
{
	/// <summary>
	/// The passport service; its accounts are those of the file that the app setting AccountFile names.
	/// </summary>
	[WebService(Namespace = "http://tempuri.org/")]
	public class Access : PassportAccessService
	{
		public override bool ValidateAccount(string username, string password)
		{
			AccountManager manager = AccountManager.GetInstance();
			manager.Load(Server.MapPath(ConfigurationManager.AppSettings["AccountFile"]));
			return manager.ValidateAccount(username, password);
		}

		/// <summary>
		/// Writes the account file: Server.exe FILE USERNAME PASSWORD.
		/// </summary>
		static void Main(string[] args)
		{
			AccountManager.GetInstance().AddAccount(args[1], args[2]);
			AccountManager.GetInstance().Save(args[0]);
		}
	}
}
