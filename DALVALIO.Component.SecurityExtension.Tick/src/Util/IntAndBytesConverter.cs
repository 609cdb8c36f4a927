/*
 * Converts a 32-bit integer to four bytes, most significant first, and back again.
 */
namespace DALVALIO.Component.SecurityExtension.Util
{
	/// <summary>
	/// 32位整数与字节数组
	/// </summary>
	class IntAndBytesConverter
	{
		public static byte[] ConvertInttoBytes(int intValue)
		{
			byte[] bytes = new byte[4];
			bytes[0] = (byte)((intValue & 0xFF000000) >> 24);
			bytes[1] = (byte)((intValue & 0xFF0000) >> 16);
			bytes[2] = (byte)((intValue & 0xFF00) >> 8);
			bytes[3] = (byte)(intValue & 0xFF);
			return bytes;
		}

		public static int ConvertBytestoInt(byte[] buffer)
		{
			// Adds each byte shifted into place, so {0x01,0x02,0x03,0x04} gives 0x01020304, and a
			// first byte of 0x80 or more gives a negative result.
			int ret = 0;
			int temp = buffer[0];
			temp <<= 24;
			ret += temp;
			temp = buffer[1];
			temp <<= 16;
			ret += temp;
			temp = buffer[2];
			temp <<= 8;
			ret += temp;
			temp = buffer[3];
			ret += temp;
			return ret;
		}
	}
}
