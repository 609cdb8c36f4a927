namespace DALVALIO.Component.SecurityExtension
{
	/// <summary>
	///IPassportAccess with DisposeAsynPassport and Login,Logout function
	/// </summary>
	public interface IPassportAccess
	{
		/// <summary>
		/// Login and DisposeAsynPassport both take and return passport strings.
		/// </summary>
		string Login(string passport);
		void Logout(string passport);
		string DisposeAsynPassport(string passport);
	}
}
