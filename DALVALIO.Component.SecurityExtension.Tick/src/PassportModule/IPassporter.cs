namespace DALVALIO.Component.SecurityExtension.PassportModule
{
	/// <summary>
	/// PassportSecurityLevel 设置登录效验级别
	/// </summary>
	public enum PassportSecurityLevel
	{
		/// <summary>
		/// No explicit values: None is 0, SinglePassport 1, TransPassport 2, and a
		/// default-initialised field reads as None.
		/// </summary>
		None,
		SinglePassport,
		TransPassport,
	}

	/// <summary>
	/// 通行证创建逻辑对象，用于根据需要创建通行证数据
	/// </summary>
	public interface IPassporter
	{
		/// <summary>
		/// 单通行证编码，使用时编码
		/// </summary>
		/// <param name="input">通行证对象二进制数据</param>
		/// <returns>加密后的数据</returns>
		byte[] Encode(byte[] input);

		/// <summary>
		/// 单通行证解码
		/// </summary>
		/// <param name="input">加密后的通行证数据</param>
		/// <returns>解密后的通行证对象</returns>
		byte[] Decode(byte[] input);

		/// <summary>
		/// 设置初始化过程
		/// </summary>
		/// <param name="sponsor">是否是测操作</param>
		/// <param name="param">初始化参数</param>
		void SetParams(bool sponsor, params object[] param);
	}
}
