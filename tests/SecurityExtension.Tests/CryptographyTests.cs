/*
 * Checks DES against a published vector, a length that needs padding, key generation and a
 * malformed length.
 */
using System;
using System.Linq;
using System.Text;
using Xunit;
using DALVALIO.Component.SecurityExtension.Cryptography;

namespace DALVALIO.Component.SecurityExtension.Tests
{
	public class CryptographyTests
	{
		static byte[] Reverse(byte[] bytes)
		{
			// Moves bit i of each byte to bit 7 - i, so 0x01 becomes 0x80. This turns the
			// published bit order into BitSerial's low-bit-first numbering and back.
			return bytes.Select(b => (byte)Enumerable.Range(0, 8).Sum(i => ((b >> i) & 1) << (7 - i))).ToArray();
		}

		static byte[] Hex(string hex)
		{
			return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
		}

		[Fact]
		public void EncryptsThePublishedVectorInBitSerialOrder()
		{
			DES des = new DES();
			des.SetKey(Reverse(Hex("133457799BBCDFF1")));
			byte[] output = des.Encrypt(Reverse(Hex("0123456789ABCDEF")), 0, 8);
			// The output starts with four bytes that read 8, the input length, most significant
			// first, ahead of the cipher block.
			Assert.Equal(new byte[] {0, 0, 0, 8}, output.Take(4));
			Assert.Equal(Hex("85E813540F0AB405"), Reverse(output.Skip(4).ToArray()));
		}

		[Fact]
		public void RoundTripsALengthThatIsNotAMultipleOfEight()
		{
			DES des = new DES();
			des.SetKey(DES.CreateKey());
			byte[] input = Encoding.ASCII.GetBytes("thirteen byte");
			byte[] output = des.Encrypt(input, 0, input.Length);
			// 13 bytes pad to 16, plus the 4-byte prefix.
			Assert.Equal(4 + 16, output.Length);
			Assert.Equal(input, des.Decrypt(output));
		}

		[Fact]
		public void CreateKeyGivesEveryValueOfTheSevenKeyBits()
		{
			bool[] seen = new bool[128];
			for (int i = 0; i < 1000; i++)
				foreach (byte b in DES.CreateKey())
					seen[b & 0x7f] = true;
			Assert.All(seen, Assert.True);
		}

		[Fact]
		public void DecryptRefusesALengthThatNoEncryptGives()
		{
			DES des = new DES();
			des.SetKey(DES.CreateKey());
			Assert.Throws<ArgumentException>(() => des.Decrypt(new byte[9]));
		}
	}
}
