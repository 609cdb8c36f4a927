/*
 * Protects a payload either by prepending an MD5 digest or by DES encryption with a configured
 * key, and reverses that on receipt. The sender fixes the protection type and key through
 * SetParams(true, type, key) and announces the type and digest length through GetParamsData. The
 * receiver supplies only the key, since Decode takes the type from the first parameter byte. Any
 * other protection type passes data through unchanged.
 */
using System;
using System.IO;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using DALVALIO.Component.SecurityExtension;
using DALVALIO.Component.SecurityExtension.Cryptography;

namespace DALVALIO.Component.SecurityExtension
{
	public class DefaultProtecter:IProtecter
	{					
		private int protectedType;
		private byte[] key;

		public DefaultProtecter(){}
		
		#region IProtecter 成员

		public byte[] Encode(byte[] input)
		{
			switch (protectedType)
			{
				case (int)ProtectLevel.Integrality:							
					MD5 algo=new MD5();
					byte[] outByte=algo.ComputeHash(input);
					MemoryStream stream=new MemoryStream();
					stream.Write(outByte,0,outByte.Length);
					stream.Write(input,0,input.Length);
					return stream.ToArray();						
				case (int)ProtectLevel.Encrypt:
					DES des=new DES();
					des.SetKey(key);
					return des.Encrypt(input,0,input.Length);					
				default:
					return input;
			}
		}

		public byte[] Decode(byte[] input,byte[] param)
		{
			// The low nibble selects the protection type and replaces whatever was stored before;
			// the high nibble is an algorithm code that must be zero.
			this.protectedType=param[0]&0x0f;
			int algorithmCode=param[0]>>4;
			
			if(algorithmCode!=0)
				throw new SecurityExtensionException("the algorithmic code is invalide.");

			switch (protectedType)
			{
				case (int)ProtectLevel.Integrality:	
					MD5 algo=new MD5();
					// The digest length comes from the second parameter byte, 0x10 from
					// GetParamsData; example: 100 input bytes split into a 16-byte digest and 84
					// data bytes, and the digest is recomputed over those 84.
					int hashlen=param[1];
					if(input.Length<hashlen)
						throw new SecurityExtensionException("the data is invalid.(hash)");
					byte[] hash=new byte[hashlen];
					Array.Copy(input,0,hash,0,hashlen);					
					byte[] data=new byte[input.Length-hashlen];
					Array.Copy(input,hashlen,data,0,data.Length);						
					byte[] hashToCheck=algo.ComputeHash(data);
					if(hashToCheck==null||hash.Length!=hashToCheck.Length)
						throw new SecurityExtensionException("the data is invalid.(hash)");
					
					for(int i=0;i<hash.Length;i++)
					{
						if(hash[i]!=hashToCheck[i])
							throw new SecurityExtensionException("the data is invalid.(hash)");
					}

					return data;
				case (int)ProtectLevel.Encrypt:
					DES des=new DES();
					des.SetKey(key);
					return des.Decrypt(input);										
				default:
					return input;
			}
		}

		
		public void SetParams(bool sponsor,params object[] param)				
		{
			if(sponsor)
			{							
				if(param.Length!=2)
					throw new ArgumentException("the protecter param is invalid.");

				protectedType=(int)param[0];				
				key=(byte[])param[1];
			}
			else 
			{
				if(param.Length!=1)
					throw new ArgumentException("the protecter param is invalid.");
				
				// The receiving side stores only the key; protectedType keeps its default until
				// Decode reads it from the parameter bytes.
				key=(byte[])param[0];
			}
		}

		public byte[] GetParamsData()
		{
			byte[] ret=new byte[2];
			ret[0]=(byte)protectedType;
			
			// Only the integrity type announces a digest length; every other type leaves the
			// second byte zero.
			switch(protectedType)
			{
				case (int)ProtectLevel.Integrality:
					ret[1]=0x10;
					break;
			}
			
			return ret;
		}

		#endregion
	}
}
