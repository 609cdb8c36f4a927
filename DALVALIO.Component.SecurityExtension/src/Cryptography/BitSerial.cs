/*
 * Holds a bit sequence as an int array with one 0 or 1 per element, so that a block cipher can
 * work on single bits. Bytes are unpacked least significant bit first. Transform, RotateLeft,
 * Detach, Unite and XOr each return a new BitSerial backed by a newly allocated array.
 */
using System;
using System.Text;

namespace DALVALIO.Component.SecurityExtension.Cryptography
{
	/// <summary>
	/// BitSerial   。
	/// </summary>
	/// <remarks>
	/// 这里，bit 的编码方式为：一个 byte 作为一组，编码最低位的 bit 为 0，最高位为 7
	/// </remarks>
	internal struct BitSerial
	{
		#region 构造函数
		public BitSerial(byte[] data, int length) 
		{
			if (data == null)
				throw new ArgumentNullException("data");
			// The requested bit count must fit in the buffer; for example, 8 bytes allow at most
			// 64 bits.
			if ((data.Length * 8 ) < length)
				throw new ArgumentException("参数 length 大于 data 的长度"); 
			indata = new int[length];
			for (int i = 0; i < indata.Length; i++)
			{
				// Bit i comes from byte i/8 under mask getDataParm[i%8]; for example, i=10 tests
				// byte 1 with mask 4.
				int dataIndex = i / 8;
				int parmIndex = i % 8;
				bool isOne = ((data[dataIndex] & getDataParm[parmIndex]) == getDataParm[parmIndex]);
				indata[i] = (isOne ? 1 : 0); 
			}
		}

		public BitSerial(int[] data) 
		{
			// Stores the caller's array itself, so later writes to that array show up in this
			// instance.
			indata = data;
		}


		public BitSerial(int length) 
		{
			indata = new int[length];
		}
		#endregion

		#region Transform
		/// <summary>
		/// 按照给定的换位表对当前 BItserial 进行换位操作。
		/// </summary>
		public BitSerial Transform(int[] transTable) 
		{ 
			if (transTable == null)
				throw new ArgumentNullException("transTable");
			// Entries in the table are 1-based, and the result has as many bits as the table has
			// entries; for example, table {2,1} applied to bits 1,0 gives 0,1.
			BitSerial bs = new BitSerial(transTable.Length);
			for (int i = 0; i < transTable.Length; i++)
				bs.indata[i] = this.indata[transTable[i] - 1];
			return bs;
		}
        #endregion

		#region 循环左移
		/// <summary>
		/// 循环左移 n 位。保留移出部分位移到数据的右边，右边空出部分使用移出部分补齐。
		/// </summary>
		/// <param name="length">
		/// 循环左移的位数。
		/// </param>
		public BitSerial RotateLeft(int length) 
		{
			// The bits from position length onward move to the front, and the first length bits
			// wrap to the end; for example, rotating 1,0,1,1,0 by 2 gives 1,1,0,1,0.
			BitSerial bs = new BitSerial(indata.Length);
			for (int i = length; i < indata.Length; i++)
				bs.indata[i - length] = this.indata[i]; 
			for (int i = 0; i < length; i++)
				bs.indata[indata.Length - length + i] = this.indata[i];
			return bs;
		}
        #endregion
      
		#region Detach
		/// <summary>
		/// 把当前 BitSerial 切分为两个半部。
		/// </summary>
		/// <returns>
		/// 切分后得到的两部分。
		/// </returns>
		public BitSerial[] Detach() 
		{ 
			// An odd bit count has no equal halves, so it is rejected.
			if (indata.Length % 2 != 0)
				throw new Exception("无法分离成两部分");
			int[] data1 = new int[indata.Length / 2];
			int[] data2 = new int[indata.Length / 2];
			Array.Copy(indata, 0, data1, 0, indata.Length / 2);
			BitSerial bs1 = new BitSerial(data1);
			Array.Copy(indata, indata.Length / 2, data2, 0, indata.Length / 2);
			BitSerial bs2 = new BitSerial(data2);
			BitSerial[] bss = {bs1, bs2};
			return bss;
		}
        #endregion 

		#region Unite
		/// <summary>
		/// 和另外的 <see cref="BitSerial"/> 连接起来。
		/// </summary>
		public BitSerial Unite(BitSerial bs) 
		{
			// This instance's bits come first, followed by those of bs.
			int[] data = new int[indata.Length + bs.indata.Length];
			Array.Copy(indata, 0, data, 0, indata.Length);
			Array.Copy(bs.indata, 0, data, indata.Length, bs.indata.Length);
			BitSerial newBS = new BitSerial(data);
			return newBS; 
		}
        #endregion 

		#region XOr
		/// <summary>
		/// 和以给定的 BitSerial 进行异或操作，返回得到的异或位序。被异或的 BitSerial 长度必须相等。
		/// </summary>
		/// <param name="bs">参与异或的 BitSerial。</param>
		/// <returns>异或得到的 BitSerial。</returns>
		public BitSerial XOr(BitSerial bs) 
		{
			if (this.indata.Length != bs.indata.Length)
				throw new ArgumentException("长度必须一样。"); 
			// This local array shadows the field of the same name, so the field on the right-hand
			// side is reached through this.
			int[] indata = new int[bs.indata.Length];
			for (int i = 0; i < indata.Length; i++)
			{
				indata[i] = this.indata[i] ^ bs.indata[i];
			}
			BitSerial newBs = new BitSerial(indata);
			return newBs;

		}
		#endregion

		public override string ToString() 
		{ 
			StringBuilder sb = new StringBuilder(indata.Length);
			for (int i = 0; i < indata.Length; i++)
			{
				sb.Append(indata[i].ToString()); 
				// Puts a comma after every eighth bit, so 16 bits print as eight digits, a comma,
				// eight digits and a trailing comma.
				if (i % 8 == 7)
					sb.Append(",");
			}
			return sb.ToString();
		}

		#region Fields
		/// <summary>
		/// 各位的值。
		/// </summary>
		internal int[] indata;

		/// <summary>
		/// The mask at index k selects bit k of a byte.
		/// </summary>
		private static byte[] getDataParm = {1, 2, 4, 8, 16, 32, 64, 128};

		#endregion 
	}
}
