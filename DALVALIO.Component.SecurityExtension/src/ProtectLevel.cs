namespace DALVALIO.Component.SecurityExtension 
{
	/// <summary>
	/// ProtectLevel enum
	/// </summary>
	public enum ProtectLevel
	{
		/// <summary>
		/// 无保护(None)
		/// </summary>
		None = 0,
		/// <summary>
		/// 数据完整保护（签名检验）(Integrality)
		/// </summary>
		Integrality = 1,
		/// <summary>
		/// 数据加密 (Encrypt)
		/// </summary>
		Encrypt = 2
	}
}
