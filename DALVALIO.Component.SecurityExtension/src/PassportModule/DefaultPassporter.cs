/*
 * Adapts the DES class to IPassporter. Encode encrypts the whole input buffer with DES.Encrypt and
 * Decode passes it to DES.Decrypt. SetParams loads the key from the second parameter.
 */
using System;
using DALVALIO.Component.SecurityExtension.Cryptography;

namespace DALVALIO.Component.SecurityExtension.PassportModule
{
	/// <summary>
	/// DefaultPassporter 的摘要说明。
	/// </summary>
	public class DefaultPassporter : IPassporter
	{
		public DefaultPassporter()
		{ 
			des = new DES();
		}
		
		#region IPassporter 成员

		public byte[] Encode(byte[] input)
		{
			return des.Encrypt(input, 0, input.Length); 
		}

		public byte[] Decode(byte[] input)
		{
			return des.Decrypt(input);
		}

		/// <param name="param">
		/// 加密使用的密钥
		/// </param>
		public void SetParams(bool sponsor, params object[] param)
		{ 
			// Both branches behave the same way: they demand exactly two parameters and cast the
			// second to the byte-array key.
			if (sponsor) 
			{ 
				if (param.Length != 2)
					throw new ArgumentException("the passporter param is invalid.");
				des.SetKey((byte[])param[1]);
			} 
			else 
			{ 
				if (param.Length != 2)
					throw new ArgumentException("the passporter param is invalid.");
				des.SetKey((byte[])param[1]);
			}
		}

		#endregion

		// des provider。
		private DES des; 
	}
}
