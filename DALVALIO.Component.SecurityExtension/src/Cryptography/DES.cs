using System;
using System.Text;
using System.IO;
using System.IO.Compression;
using DALVALIO.Component.SecurityExtension.Util;

namespace DALVALIO.Component.SecurityExtension.Cryptography
{
	/// <summary>
	/// 定义公开的 DES 函数。
	/// </summary>
	public class DES
	{

		public DES() 
		{   
			des = new DESInternal(); 			
		}
      
		/// <summary> 
		/// 设置用来加密和解密的密钥。
		/// </summary>
		/// <param name="key">
		/// 密钥，8 位长。
		/// </param>
		public void SetKey(byte[] key) 
		{
			des.SetKey(key);
		}

		/// <summary>
		/// 生成用于 DES 加密的密钥，8 位长。
		/// </summary>
		/// <returns>
		/// 用于 DES 加密的密钥（Key）
		/// </returns>
		public static byte[] CreateKey() 
		{
			byte[] key = new byte[8];
			using (System.Security.Cryptography.RandomNumberGenerator random = System.Security.Cryptography.RandomNumberGenerator.Create())
			{
				random.GetBytes(key);
			}
			for (int i = 0; i < 8; i++)
				key[i] = (byte)(128 + key[i] % 128);
			return key;
		}
      
		/// <summary>
		/// 加密指定的数据。
		/// </summary>
		/// <exception cref="ArgumentNullException">
		/// 如果 inputBuffer 为空引用。
		/// </exception>
		/// <exception cref="ArgumentException">
		/// 如果 inputOffset 小于零。 
		/// 或者
		/// 如果 inputCount 小于零。 
		/// 或者
		/// 如果 inputBuffer 的长度小于 inputOffset + inputCount 的和。
		/// </exception>
		/// <param name="inputBuffer">
		/// 输入缓冲区。
		/// </param>
		/// <param name="inputOffset">
		/// 输入缓冲区中的偏移量。
		/// </param>
		/// <param name="inputCount">
		/// 要加密的输入缓冲区中的数据长度。
		/// </param>
		/// <returns>
		/// 加密后的数据，前四字节为原始数据的长度。
		/// </returns>
		public byte[] Encrypt(byte[] inputBuffer, int inputOffset, int inputCount) 
		{
			// 参数检测
			if (inputBuffer == null)
				throw new ArgumentNullException("inputBuffer", "inputBuffer 参数为空引用");
			if (inputOffset < 0)
				throw new ArgumentException("inputOffset 参数小于零");
			if (inputCount < 0)
				throw new ArgumentException("inputCount 参数小于零");
			if (inputBuffer.Length < inputOffset + inputCount)
				throw new ArgumentException("输入缓冲区的长度小于输入偏移量和输入计数之和"); 

			// 分割后的块个数。
			int pieceCount = (inputCount + 7) / 8; 
			// 输出的字节数组 
			byte[] outputBuffer = new byte[(pieceCount * 8) + 4];
			// 把原始字节数到数据保存到输出缓冲区
			Array.Copy(IntAndBytesConverter.ConvertInttoBytes(inputCount), 0, outputBuffer, 0, 4);

			// 分块加密，然后储存到输出缓冲区。
			for (int i = 0; i < pieceCount; i++)
			{
				byte[] srcPiece = new byte[8];
				Array.Copy(inputBuffer, inputOffset + (i * 8), srcPiece, 0, inputCount > (i + 1) * 8 ? 8 : inputCount - i * 8);
				Array.Copy(des.Encrypt(srcPiece), 0, outputBuffer, 4 + (i * 8), 8);
			}

			return outputBuffer; 
		}

		/// <summary>
		/// 解密指定的数据。
		/// </summary>
		/// <exception cref="ArgumentNullException">
		/// 如果 inputBuffer 为空引用。
		/// </exception>
		/// <exception cref="ArgumentException">
		/// 如果缓冲区的长度不满足 DES 算法的要求。
		/// </exception>
		/// <param name="inputBuffer">
		/// 要被解密的数据缓冲区。
		/// </param>
		/// <returns>
		/// 解密后的数据。
		/// </returns>
		public byte[] Decrypt(byte[] inputBuffer) 
		{ 
			if (inputBuffer == null) 
				throw new ArgumentNullException("inputBuffer", "inputBuffer 参数为空引用"); 
			if (inputBuffer.Length % 8 != 4)
				throw new ArgumentException("无效的数据长度"); 

			// 从缓冲区的前四字节取得原始数据的长度，再转换为一个整数。
			byte[] crc = new byte[4];
			Array.Copy(inputBuffer, 0, crc, 0, 4);
			int orgLength = IntAndBytesConverter.ConvertBytestoInt(crc);
			byte[] outputBuffer = new byte[orgLength];

			// 分块解密。
			for (int i = 0; i < (inputBuffer.Length - 4) / 8; i++) 
			{
				byte[] srcPiece = new byte[8]; 
				Array.Copy(inputBuffer, 4 + (i * 8), srcPiece, 0, 8);
				// 把解密后的数据直接拷贝到最终的缓冲区。
				Array.Copy(des.Decrypt(srcPiece), 0, outputBuffer, i * 8, orgLength > (i + 1) * 8 ? 8 : orgLength - i * 8); 
			}


			return outputBuffer; 
		}
		private DESInternal des; 
	}
}
