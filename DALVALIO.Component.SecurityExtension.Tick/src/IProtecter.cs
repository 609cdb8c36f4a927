namespace DALVALIO.Component.SecurityExtension
{
	/// <summary>
	/// Protecter 对象接口，所有数据保护方式都必须实现该接口
	/// </summary>
	public interface IProtecter
	{
		/// <summary>
		/// 加密数据
		/// </summary>
		/// <param name="input">输入数据</param>
		/// <returns>加密后数据</returns>
		byte[] Encode(byte[] input);

		/// <summary>
		/// 解密数据
		/// </summary>
		/// <param name="input">编码后数据</param>
		/// <param name="param">解码参数</param>
		/// <returns>解码后的结果集</returns>
		byte[] Decode(byte[] input, byte[] param);

		/// <summary>
		/// 设置数据保护参数
		/// </summary>
		/// <param name="sponsor">是否是发起端设置</param>
		/// <param name="param">参数结构 </param>
		void SetParams(bool sponsor, params object[] param);

		/// <summary>
		/// 获得编码解码参数
		/// </summary>
		/// <returns>编码解码数据</returns>
		byte[] GetParamsData();
	}
}
