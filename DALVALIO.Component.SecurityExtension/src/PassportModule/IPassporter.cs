/*
 * Encodes and decodes byte arrays, configured through SetParams; unlike ICompresser, decoding
 * takes no parameter bytes.
 */
namespace DALVALIO.Component.SecurityExtension.PassportModule
{
	/// <summary>
	/// IPassporter interface:
	/// </summary>
	public interface IPassporter
	{
		byte[] Encode(byte[] input);
		byte[] Decode(byte[] input);
		void SetParams(bool sponsor, params object[] param);
	}
}
