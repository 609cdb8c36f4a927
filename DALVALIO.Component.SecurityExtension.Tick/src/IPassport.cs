/*
 * Declares a client or server role, three data protection levels, and a passport interface for
 * login, logout and DisposeAsynPassport.
 */
namespace DALVALIO.Component.SecurityExtension
{
	public enum PortType
	{
		Client,
		Server
	}

	/// <summary>
	/// ProtectLevel 设置数据保护级别
	/// </summary>
	public enum ProtectLevel
	{
		None,
		Integrality,
		Encrypt,
	}

	public interface IPassportAccess
	{
		string Login(string passport);

		void Logout(string passport);

		string DisposeAsynPassport(string passport);
	}
}
