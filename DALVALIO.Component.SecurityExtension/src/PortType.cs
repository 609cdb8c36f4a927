namespace DALVALIO.Component.SecurityExtension
{
	/// <summary>
	/// 客户端和服务器端的定义
	/// </summary>
	public enum PortType
	{
		/// <summary>
		/// client
		/// </summary>
		Client,
		/// <summary>
		/// server
		/// </summary>
		Server
	}
}
