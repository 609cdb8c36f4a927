using System;

namespace DALVALIO.Component.SecurityExtension.Util
{
	/// <summary>
	/// IntAndBytesConverter can convert a int value to a byte array,
	/// and a byte array to a int value.
	/// You must ensure the length of byte is 4,
	/// because a int variable has 4 bytes.
	/// </summary>
	internal class IntAndBytesConverter
	{

		/// <summary>
		/// Big-endian order: 0x01020304 becomes {1,2,3,4}, most significant byte first.
		/// </summary>
		public static byte[] ConvertInttoBytes( int intValue)
		{
			//ensure the length of the bytes is enough
			byte[] result = new Byte[4];
			result[0] = (byte) ((intValue & 0xff000000) >> 24 );
			result[1] = (byte) ((intValue & 0x00ff0000) >> 16 );
			result[2] = (byte) ((intValue & 0x0000ff00) >> 8 );
			result[3] = (byte) ((intValue & 0x000000ff) );
			return result;
		}

		public static int ConvertBytestoInt( byte[] buffer )
		{
			int result = 0;
			// Needs at least four bytes and ignores any extra. buffer[0] << 24 can set the sign
			// bit, so negative values round-trip.
			int temp = buffer[0];
			temp = temp << 24;
			result = result + temp;
			temp = buffer[1];
			temp = temp << 16;
			result = result + temp;
			temp = buffer[2];
			temp = temp << 8;
			result = result + temp;
			temp = buffer[3];
			result = result + temp;
			return result;
		}
	}
}
