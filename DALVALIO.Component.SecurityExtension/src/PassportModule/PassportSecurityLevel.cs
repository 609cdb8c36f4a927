/*
 * Three passport security levels numbered 0 to 2, starting from None.
 */
namespace DALVALIO.Component.SecurityExtension.PassportModule
{
	/// <summary>
	/// 通行证安全级别
	/// </summary>
	public enum PassportSecurityLevel
	{
		None = 0,
		SinglePassport = 1,
		TransPassport = 2
	}
}
