/*
 * Named compression levels, from 0 for none up to 9 for strongest.
 */
namespace DALVALIO.Component.SecurityExtension
{
	/// <summary>
	/// CompressLevel 指定压缩级别
	/// </summary>
	public enum CompressLevel
	{
		NoCompress = 0,
		BestSpeed = 1,
		BetterSpeed = 3,
		Default = 5,
		BetterCompress = 7,
		BestCompress = 9,
	}
}
