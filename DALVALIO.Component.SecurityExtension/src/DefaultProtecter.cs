using System;
using DALVALIO.Component.SecurityExtension.Cryptography;

namespace DALVALIO.Component.SecurityExtension
{
	/// <remarks> 
	/// This class is default protecter. It is used to defend the information. 
	/// </remarks>
	public class DefaultProtecter : IProtecter
	{
		private int protectedType; //0 - none, 1 - md5, 2 - des 
		private byte[] key;

		/// <summary>
		/// construct function.
		/// </summary>
		public DefaultProtecter()
		{
		}

		/// <summary>
		/// encode data.
		/// </summary>
		/// <param name="input">original data</param>
		/// <returns>encoded data</returns>
		public byte[] Encode (byte[] input)
		{
			switch (protectedType)
			{
				case (int)ProtectLevel.Integrality:	//md5
					MD5 md5 = new MD5 ();
					byte[] hashCode = md5.ComputeHash (input);
					System.IO.MemoryStream stream = new System.IO.MemoryStream ();
					stream.Write (hashCode,0,hashCode.Length);
					stream.Write (input,0,input.Length);
					return stream.ToArray ();
				case (int)ProtectLevel.Encrypt:	//des
					DES des = new DES ();
					des.SetKey (key);
					return des.Encrypt (input,0,input.Length);
				default:
					break;
			}
			return input;
		}

		/// <summary>
		/// decode data.
		/// </summary>
		/// <param name="input">encoded data</param>
		/// <param name="param">params data</param>
		/// <returns>decoded data</returns>
		public byte[] Decode (byte[] input, byte[] param) 
		{
			protectedType = param[0]&0x0f;
			int algorithmCode = (param[0]&0xf0) >> 4;
			if (algorithmCode != 0x0)
				throw new SecurityExtensionException ("the algorithmic code is invalide.");
			switch (protectedType)
			{
				case (int)ProtectLevel.Integrality:	//md5
					MD5 md5 = new MD5 ();
					int length = param[1];
					byte[] hashCode = new byte [length];
					Array.Copy (input,0,hashCode,0,length);
					byte[] data = new byte [input.Length - length];
					Array.Copy (input,length,data,0,data.Length);
					byte[] hashCode2 = md5.ComputeHash(data);
					for (int i=0;i<hashCode.Length;i++)
					{
						if (hashCode[i] != hashCode2[i])
							throw new SecurityExtensionException ("the data is invalid.(hash)");
					}
					return data;
				case (int)ProtectLevel.Encrypt:	//des
					DES des = new DES ();
					des.SetKey (key);
					return des.Decrypt (input);
				default:
					break;
			}
			return input;
		}

		/// <summary>
		/// set params.
		/// </summary>
		/// <param name="sponsor">true is sponsor, false is supporter</param>
		/// <param name="param">params</param>
		public void SetParams (bool sponsor, params object[] param)
		{
			if (sponsor)
			{
				if (param.Length != 2)
					throw new ArgumentException ("the protecter param is invalid.");
				this.protectedType = (int)param[0];
				this.key = (byte[])param[1];
			}
			else
			{
				if (param.Length != 1)
					throw new ArgumentException ("the protecter param is invalid.");
				this.key = (byte[])param[0];
			}
		}

		/// <summary>
		/// get params data.
		/// </summary>
		/// <returns></returns>
		public byte[] GetParamsData ()
		{
			byte[] param=new byte[2];
			param[0] = (byte)this.protectedType;
			if (protectedType == (int)ProtectLevel.Integrality)
				param[1] = 16;
			return param;
		}
	}
}
