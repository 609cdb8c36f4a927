/*
 * Builds and parses the binary frame SecurityExtension sends: an 8-byte header followed by the
 * payload, which is protected then compressed on packing and undone in reverse order on unpacking.
 * The header holds 0x53, 0x45, the direction, a reserved zero, two compresser bytes and two
 * protecter bytes from GetParamsData.
 */
using System;
using System.IO;

namespace DALVALIO.Component.SecurityExtension
{
	/// <summary>
	/// 安全扩展的打包器
	/// </summary>
	public class SecurityExtensionPacker
	{
		public SecurityExtensionPacker()
		{
		}

		/// <summary>
		/// 打包数据
		/// </summary>
		/// <param name="input">待打包的数据</param>
		/// <param name="direction">数据方向</param>
		/// <param name="compresser">压缩器</param>
		/// <param name="protecter">加密器</param>
		public virtual byte[] Pack(byte[] input,int direction, ICompresser compresser, IProtecter protecter)
		{
			MemoryStream ms = new MemoryStream();

			ms.WriteByte(0x53);	//header,S
			ms.WriteByte(0x45);	//header,E
			ms.WriteByte((byte)direction);	//direction
			ms.WriteByte(0x00);	//reserve(1 byte)

			// Only the first two bytes of each GetParamsData result are written; a shorter array
			// makes Write throw.
			ms.Write(compresser.GetParamsData(), 0, 2);	//压缩器标识和参数信息
			ms.Write(protecter.GetParamsData(), 0, 2);	//加密器标识和参数信息
			
			byte[] buffer = protecter.Encode(input);
			//数据加密
			buffer = compresser.Encode(buffer);

			ms.Write(buffer, 0, buffer.Length);

			return ms.ToArray();
		}

		/// <summary>
		/// 解包数据
		/// </summary>
		/// <param name="input">待解包的数据</param>
		public virtual byte[] Unpack(byte[] input, ICompresser compresser, IProtecter protecter)
		{
			// Fewer than 8 bytes cannot hold the header; a 100-byte input leaves 92 payload bytes.
			if (input.Length < 8) throw new SecurityExtensionException("the security extension data is invalid.");

			if (input[0] != 0x53 || input[1]!=0x45) throw new SecurityExtensionException("the security extension data is invalid.(head label)");
			int direction = input[2] & 0x01;

			byte[] iBuffer;
			byte[] compresserData = new byte[2];
			byte[] protecterData = new byte[2];

            iBuffer = new byte[input.Length - 8];
            Array.Copy(input, 8, iBuffer, 0, iBuffer.Length);

			Array.Copy(input, 4, compresserData, 0, compresserData.Length);
			Array.Copy(input, 6, protecterData, 0, protecterData.Length);
			
			// The stored header bytes are handed to Decode, so the receiver's handlers get the
			// sender's parameters from the frame.
			iBuffer = compresser.Decode(iBuffer,compresserData);
			iBuffer = protecter.Decode(iBuffer,protecterData);

			return iBuffer;
		}
	}
}
