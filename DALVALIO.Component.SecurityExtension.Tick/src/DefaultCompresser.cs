/*
 * Deflates outgoing bytes at a configured level and inflates incoming bytes whose two-byte
 * parameter block says whether they were compressed. A sender calls SetParams(true, level) before
 * Encode and GetParamsData; a receiver needs no stored state because Decode reads everything it
 * needs from the parameter block.
 */
using System;
using System.IO;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using DALVALIO.Component.SecurityExtension;
using ICSharpCode.SharpZipLib.Zip.Compression;
using DALVALIO.Component.SecurityExtension.Cryptography;

namespace DALVALIO.Component.SecurityExtension
{		
	/// <summary>
	///The param data is 
	///(1)      compress type code
	///(+16)    number of level for deflater
	/// </summary>
	public class DefaultCompresser:ICompresser
	{					
		private int compressLevel;				
		
		public DefaultCompresser(){}
		
		#region ICompresser 成员

		public byte[] Encode(byte[] input)
		{
			if(compressLevel==(int)CompressLevel.NoCompress)
				return input;
			
			MemoryStream outStream=new MemoryStream();
			Deflater compresser=new Deflater(compressLevel);
			compresser.SetInput(input);
			byte[] temp=new byte[512];
			compresser.Flush();
			// Finish marks the input complete, so the loop drains 512-byte chunks until the
			// deflater reports it is done.
			compresser.Finish();
			while(!compresser.IsFinished)
			{
				int actualBytes=compresser.Deflate(temp);
				outStream.Write(temp,0,actualBytes);
			}
			
			return outStream.ToArray();
		}

		public byte[] Decode(byte[] input,byte[] param)
		{		
			// The low nibble is the compression type code and must be 1, the value GetParamsData
			// writes.
			if((param[0]&0x0f)!=0x01)
				throw new SecurityExtensionException("the compress type code is invalide");
			
			// A zero high nibble means the sender did not compress, so the bytes pass through
			// unchanged.
			if((param[0]&0xf0)==0x00)
				return input;
			
			MemoryStream outStream=new MemoryStream();			
			byte[] temp=new byte[512];			
			Inflater decompresser=new Inflater();
			decompresser.SetInput(input);
			while(!decompresser.IsFinished)
			{
				int actualBytes=decompresser.Inflate(temp);
				// No output while the inflater still wants input or a dictionary means the data is
				// truncated or damaged; without this check the loop would never end.
				if(actualBytes==0&&!decompresser.IsFinished&&(decompresser.IsNeedingInput||decompresser.IsNeedingDictionary))
					throw new SecurityExtensionException("the compressed data is invalid.");
				outStream.Write(temp,0,actualBytes);
			}
			return outStream.ToArray();
		}

		public void SetParams(bool sponsor, params object[] param)
		{
			if(sponsor)
			{							
				if(param.Length!=1)
					throw new ArgumentException("the compresser param is invalid.");
				
				compressLevel=(int)param[0];
			}
		}

		public byte[] GetParamsData()
		{
			byte[] ret=new byte[2]{0x01,0x00};
			// Example: level 6 gives 0x01 + 0x60 = 0x61, and the second byte stays zero.
			ret[0]+=(byte)(compressLevel<<4);
			return ret;
		}

		#endregion
	}
}
