/*
 * Wraps a payload in an 8-byte header and reverses the wrapping. Pack writes 'S', 'E', the
 * direction byte, a zero byte, two parameter bytes from the compresser and two from the protecter.
 * It then appends the data, protected first and compressed second. Unpack checks the length and
 * label, then decodes compression first and protection second, in the reverse order.
 */
using System;
using System.IO;

namespace DALVALIO.Component.SecurityExtension
{
	public class SecurityExtensionPacker
	{
		public SecurityExtensionPacker()
		{
		}

		public virtual byte[] Pack(byte[] input, int direction, ICompresser compresser, IProtecter protecter)
		{
			MemoryStream ms = new MemoryStream();
			ms.WriteByte((byte)'S');
			ms.WriteByte((byte)'E');
			ms.WriteByte((byte)direction);
			ms.WriteByte(0);
			// Only the first two bytes of each GetParamsData result are written, and a shorter
			// array makes Write throw.
			ms.Write(compresser.GetParamsData(), 0, 2);
			ms.Write(protecter.GetParamsData(), 0, 2);
			byte[] ret = protecter.Encode(input);
			ret = compresser.Encode(ret);
			ms.Write(ret, 0, ret.Length);
			return ms.ToArray();
		}

		public virtual byte[] Unpack(byte[] input, ICompresser compresser, IProtecter protecter)
		{
			if (input.Length < 8)
				throw new SecurityExtensionException("the security extension data is invalid.");
			if (input[0] != 'S' || input[1] != 'E')
				throw new SecurityExtensionException("the security extension data is invalid.(head label)");
			int dir = input[2] & 0x01;

			byte[] retInfo = new byte[input.Length - 8];
			byte[] cparam = new byte[2];
			byte[] pparam = new byte[2];
			Array.Copy(input, 8, retInfo, 0, retInfo.Length);
			Array.Copy(input, 4, cparam, 0, cparam.Length);
			Array.Copy(input, 6, pparam, 0, pparam.Length);
			retInfo = compresser.Decode(retInfo, cparam);
			retInfo = protecter.Decode(retInfo, pparam);
			return retInfo;
		}
	}
}
