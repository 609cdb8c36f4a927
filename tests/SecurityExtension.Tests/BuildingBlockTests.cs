/*
 * Exercises the pieces the extension chains together: the protecter with hashing and with DES, the
 * compresser at levels 0 and 9, the frame packer, and the passport info packer. Each piece is
 * built with SetParams in its sponsor form. The decoding side either reuses that object or is a
 * fresh one that reads its settings from the params bytes the encoder gave.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using DALVALIO.Component.SecurityExtension.PassportModule;

namespace DALVALIO.Component.SecurityExtension.Tests
{
	public class BuildingBlockTests
	{
		/// <summary>
		/// Same base64 text as the protect KeyData in the test configuration.
		/// </summary>
		static readonly byte[] Key = Convert.FromBase64String("4cKjlIX217g=");
		/// <summary>
		/// Twenty copies of a 27-byte string make 540 bytes of repeated text, so level 9 must
		/// shrink it below 540 / 4 = 135 bytes.
		/// </summary>
		static readonly byte[] Body = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("<soap:Body>echo</soap:Body>", 20)));

		static DefaultProtecter Protecter(int level)
		{
			DefaultProtecter protecter = new DefaultProtecter();
			// Passing true takes a level. The supporter form used later passes false and only the
			// key, leaving the level to the params bytes given to Decode.
			protecter.SetParams(true, level, Key);
			return protecter;
		}

		static DefaultCompresser Compresser(int level)
		{
			DefaultCompresser compresser = new DefaultCompresser();
			compresser.SetParams(true, level);
			return compresser;
		}

		[Fact]
		public void ProtecterWithMD5RefusesAlteredData()
		{
			DefaultProtecter protecter = Protecter(1);
			byte[] encoded = protecter.Encode(Body);
			Assert.Equal(new byte[] {1, 16}, protecter.GetParamsData());
			Assert.Equal(Body, protecter.Decode(encoded, protecter.GetParamsData()));

			// Flipping the low bit of the last byte must fail the hash check.
			encoded[encoded.Length - 1] ^= 1;
			Exception ex = Assert.Throws<SecurityExtensionException>(() => protecter.Decode(encoded, new byte[] {1, 16}));
			Assert.Equal("the data is invalid.(hash)", ex.Message);
		}

		[Fact]
		public void ProtecterWithDESRoundTripsThroughTheSupportersKey()
		{
			byte[] encoded = Protecter(2).Encode(Body);
			Assert.NotEqual(Body, encoded.Skip(4).Take(Body.Length));

			DefaultProtecter supporter = new DefaultProtecter();
			supporter.SetParams(false, Key);
			Assert.Equal(Body, supporter.Decode(encoded, new byte[] {2, 0}));
			Assert.Throws<SecurityExtensionException>(() => supporter.Decode(encoded, new byte[] {0x12, 0}));
		}

		[Fact]
		public void CompresserLevelZeroPassesTheDataAndLevelNineDeflatesIt()
		{
			DefaultCompresser none = Compresser(0);
			Assert.Equal(new byte[] {1, 0}, none.GetParamsData());
			// Assert.Same shows that level 0 hands back the very array it was given, not a copy.
			Assert.Same(Body, none.Encode(Body));
			Assert.Same(Body, none.Decode(Body, none.GetParamsData()));

			DefaultCompresser best = Compresser(9);
			byte[] encoded = best.Encode(Body);
			// The params fit the level in the high four bits and 1 in the low four: level 0 gives
			// 0x01 and level 9 gives 0x91. The 0x92 below changes only the low four bits and is
			// refused as a type code.
			Assert.Equal(new byte[] {0x91, 0}, best.GetParamsData());
			Assert.True(encoded.Length < Body.Length / 4);
			Assert.Equal(Body, new DefaultCompresser().Decode(encoded, best.GetParamsData()));
		}

		[Fact]
		public void CompresserRefusesAnotherTypeCodeOrTruncatedData()
		{
			Exception ex = Assert.Throws<SecurityExtensionException>(() => new DefaultCompresser().Decode(Body, new byte[] {0x92, 0}));
			Assert.Equal("the compress type code is invalide", ex.Message);

			byte[] truncated = Compresser(9).Encode(Body).Take(20).ToArray();
			Task<byte[]> decode = Task.Run(() => new DefaultCompresser().Decode(truncated, new byte[] {0x91, 0}));
			// Wait(10000) returns false on a timeout rather than throwing, so a decoder that hangs
			// on truncated input fails this assertion instead of blocking the run. A thrown
			// exception arrives wrapped in AggregateException.
			AggregateException failed = Assert.Throws<AggregateException>(() => decode.Wait(10000));
			Assert.Equal("the compressed data is invalid.", failed.InnerException.Message);
		}

		[Fact]
		public void PackerFramesAndUnpacksTheMessage()
		{
			SecurityExtensionPacker packer = new SecurityExtensionPacker();
			byte[] packed = packer.Pack(Body, (int)PortType.Server, Compresser(9), Protecter(2));
			// After the two label bytes that the refusal test alters, bytes 4 to 7 hold the
			// compress params 0x91, 0 and the protect params 2, 0.
			Assert.Equal(new byte[] {0x53, 0x45, 1, 0, 0x91, 0, 2, 0}, packed.Take(8));

			DefaultProtecter supporter = new DefaultProtecter();
			supporter.SetParams(false, Key);
			Assert.Equal(Body, packer.Unpack(packed, new DefaultCompresser(), supporter));
		}

		[Fact]
		public void PackerRefusesAShortOrUnlabelledFrame()
		{
			SecurityExtensionPacker packer = new SecurityExtensionPacker();
			// The seven-byte frame fails the length check; the nine-byte frame passes it and
			// reaches the label check.
			Exception shortFrame = Assert.Throws<SecurityExtensionException>(() => packer.Unpack(new byte[] {0x53, 0x45, 0, 0, 1, 0, 0}, Compresser(0), Protecter(0)));
			Assert.Equal("the security extension data is invalid.", shortFrame.Message);
			Exception unlabelled = Assert.Throws<SecurityExtensionException>(() => packer.Unpack(new byte[] {0x53, 0x46, 0, 0, 1, 0, 0, 0, 1}, Compresser(0), Protecter(0)));
			Assert.Equal("the security extension data is invalid.(head label)", unlabelled.Message);
		}

		[Fact]
		public void PassportInfoSurvivesPackForAccessThroughDefaultPassporter()
		{
			DefaultPassporter passporter = new DefaultPassporter();
			passporter.SetParams(true, 2, Key);
			PassportInfoPacker packer = new PassportInfoPacker();
			Passport passport = new Passport(Guid.NewGuid());

			string packed = packer.PackForAccess(passporter, 2, 0, 1, passport, "demo", "secret", Guid.Empty);
			PassportInfo info = packer.UnpackForAccess(passporter, packed);
			Assert.Equal(1, info.RequestType);
			Assert.Equal("demo", info.Username);
			Assert.Equal("secret", info.Password);
			Assert.Equal(passport.PassportID, info.PassportID);
		}

		[Fact]
		public void PassportInfoPackerRefusesAnUnknownProtocolParamOrALongField()
		{
			DefaultPassporter passporter = new DefaultPassporter();
			passporter.SetParams(true, 2, Key);
			Exception ex = Assert.Throws<InvalidPassportException>(() => new PassportInfoPacker().PackForAccess(passporter, 2, 0, 3, new Passport(Guid.NewGuid()), "", "", Guid.Empty));
			Assert.Equal("the passport protocal param is invalid.", ex.Message);
			// "seventeen-letters" is 17 characters, one over the limit.
			Exception tooLong = Assert.Throws<InvalidPassportException>(() => new PassportInfoPacker().PackForAccess(passporter, 2, 0, 1, new Passport(Guid.NewGuid()), "seventeen-letters", "pw", Guid.Empty));
			Assert.Equal("the username or password is longer than 16 characters.", tooLong.Message);
		}
	}
}
