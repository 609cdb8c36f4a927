/*
 * Builds a Guid directly from 16 cryptographically random bytes.
 */
using System;
using System.Security.Cryptography;

namespace DALVALIO.Component.SecurityExtension.Util
{
	class GuidUtil
	{
		public static Guid CreateNewGuid()
		{
			RNGCryptoServiceProvider r = new RNGCryptoServiceProvider();
			byte[] buf = new byte[16];
			r.GetBytes(buf);
			return new Guid(buf);
		}
	}
}
