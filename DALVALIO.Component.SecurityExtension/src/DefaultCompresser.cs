using System;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip.Compression;

namespace DALVALIO.Component.SecurityExtension
{
	/// <remarks> 
	/// This class is default compresser. It is used to compress the data.
	/// </remarks>
	public class DefaultCompresser : ICompresser
	{
		private int compressLevel; //0 no compress
		/// <summary>
		/// construct function.
		/// </summary>
		public DefaultCompresser()
		{
		}

		/// <summary>
		/// encode the data.
		/// </summary>
		/// <param name="input">original data</param>
		/// <returns>encoded data</returns>
		public byte[] Encode (byte[] input)
		{
			if (compressLevel == (int)CompressLevel.NoCompress)
				return input;
			System.IO.MemoryStream stream = new System.IO.MemoryStream ();
			Deflater def = new Deflater (compressLevel);
			def.SetInput (input);
			byte[] mbuffer =new byte[512];
			def.Flush();
			def.Finish();
			while(!def.IsFinished)
			{
				int size=def.Deflate (mbuffer);
				stream.Write (mbuffer,0,size);
			}
			return stream.ToArray ();
		}

		/// <summary>
		/// decode the data.
		/// </summary>
		/// <param name="input">encoded data</param>
		/// <param name="param">params data</param>
		/// <returns>decoded data</returns>
		public byte[] Decode (byte[] input, byte[] param) 
		{
			if ((param[0]&0x0f) != 0x1)
				throw new SecurityExtensionException ("the compress type code is invalide");
			if ((param[0]&0xf0) == 0x0) //no compress
				return input;
			System.IO.MemoryStream stream = new System.IO.MemoryStream ();
			byte[] mbuffer =new byte[512];
			Inflater inflater = new Inflater ();
			inflater.SetInput (input);
			while(!inflater.IsFinished)
			{
				int size=inflater.Inflate (mbuffer);
				if (size == 0 && !inflater.IsFinished && (inflater.IsNeedingInput || inflater.IsNeedingDictionary))
					throw new SecurityExtensionException ("the compressed data is invalid.");
				stream.Write (mbuffer,0,size);
			}
			return stream.ToArray ();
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
				if (param.Length != 1)
					throw new ArgumentException ("the compresser param is invalid.");
				this.compressLevel = (int)param[0];
			}
		}

		/// <summary>
		/// get params data.
		/// </summary>
		/// <returns></returns>
		public byte[] GetParamsData ()
		{
			byte[] param=new byte[]{0x1,0x0};
			param[0] += (byte)(this.compressLevel << 4);
			return param;
		}
	}
}
