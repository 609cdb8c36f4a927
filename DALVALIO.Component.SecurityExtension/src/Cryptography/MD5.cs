namespace DALVALIO.Component.SecurityExtension.Cryptography
{
	/// <summary>
	/// MD5 摘要，由 System.Security.Cryptography.MD5 计算，结果为 16 字节。
	/// </summary>
	public class MD5
	{
		public byte[] ComputeHash(byte[] input)
		{
			using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
			{
				return md5.ComputeHash(input);
			}
		}
	}
}
