/*
 * Contract for encoding and decoding byte arrays, where decoding also takes a parameter byte
 * array.
 */
namespace DALVALIO.Component.SecurityExtension
{
	/// <summary>
	/// ICompresser interface:
	/// </summary>
	public interface ICompresser
	{
		byte[] Encode(byte[] input);
		byte[] Decode(byte[] input,byte[] param);
		void SetParams(bool sponsor, params object[] param);
		byte[] GetParamsData();
	}
}
