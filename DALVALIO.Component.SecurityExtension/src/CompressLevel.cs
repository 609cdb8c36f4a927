/*
 * Names points on a 0 to 9 compression scale, from no compression to best compression.
 */
using ICSharpCode.SharpZipLib.Zip.Compression;
using DALVALIO.Component.SecurityExtension;

namespace DALVALIO.Component.SecurityExtension
{
	public enum CompressLevel
	{
		NoCompress = 0,
		BestSpeed = 1,
		BetterSpeed = 3,
		Default=5,
		BetterCompress = 7,
		BestCompress = 9
	}
}
