/*
 * Same shape as ICompresser: encode and decode byte arrays, with decoding taking extra parameter
 * bytes.
 */
namespace DALVALIO.Component.SecurityExtension
{
	/// <summary>
	/// IProtecter interface:
	/// </summary>
	public interface IProtecter
	{
		byte[] Encode(byte[] input);
		byte[] Decode(byte[] input,byte[] param);
		void SetParams(bool sponsor, params object[] param);
		byte[] GetParamsData();
	}
}
