/*
 * Repeats the extension tests for the tick build, where configuration comes from one file passed
 * to SingerPassportManager.LoadConfigure rather than from the process configuration. Tests that
 * need settings load the file first; the rest build the handlers by hand. On the client port the
 * build packs and unpacks, and on the server port it refuses.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using DALVALIO.Component.SecurityExtension.Cryptography;
using DALVALIO.Component.SecurityExtension.PassportModule;
using DALVALIO.Component.SecurityExtension.Util;

namespace DALVALIO.Component.SecurityExtension.Tests
{
	/// <summary>
	/// Loads the tick configuration as the tick client does, from one file, here with an XML
	/// declaration and comments.
	/// </summary>
	static class TickConfigure
	{
		/// <summary>
		/// Writes the XML to a temporary file for LoadConfigure; the finally deletes the file even
		/// when loading throws, as the unknown-section test expects.
		/// </summary>
		public static void Load(string xml = null)
		{
			string file = Path.GetTempFileName();
			// The default text holds the same sponsor and supporter values the non-tick
			// configuration test asserts. It adds a login account and an access service type given
			// by assembly-qualified name.
			File.WriteAllText(file, xml ?? "<?xml version='1.0'?><SecurityExtension><!-- c --><Configure><!-- c --><PassportLevel value='2'/>" +
				"<Sponsor><!-- c --><Passport><!-- c --><Handler type='DALVALIO.Component.SecurityExtension.PassportModule.DefaultPassporter'/><KeyData value='kaKzxNXm94g='/></Passport>" +
				"<Compress><Handler type='DALVALIO.Component.SecurityExtension.DefaultCompresser'/><Level value='9'/></Compress>" +
				"<Protect><Handler type='DALVALIO.Component.SecurityExtension.DefaultProtecter'/><Level value='2'/><KeyData value='4cKjlIX217g='/></Protect></Sponsor>" +
				"<Supporter><!-- c --><Passport><Handler type='DALVALIO.Component.SecurityExtension.PassportModule.DefaultPassporter'/><KeyData value='kaKzxNXm94g='/></Passport>" +
				"<Compress><Handler type='DALVALIO.Component.SecurityExtension.DefaultCompresser'/></Compress>" +
				"<Protect><Handler type='DALVALIO.Component.SecurityExtension.DefaultProtecter'/><KeyData value='4cKjlIX217g='/></Protect></Supporter></Configure>" +
				"<PassportAccount username='demo' password='secret'/>" +
				"<AccessService type='DALVALIO.Component.SecurityExtension.Tests.FakeAccess,SecurityExtension.Tick.Tests'/></SecurityExtension>");
			try
			{
				SingerPassportManager.LoadConfigure(file);
			}
			finally
			{
				File.Delete(file);
			}
		}
	}

	public class TickTests
	{
		class Extension : SecurityExtension
		{
			public Extension(PortType port)
			{
				Initialize(new SecurityExtensionAttribute());
				// Initialize fills the attribute from the loaded file, and setting Port afterwards
				// lets a test choose the side the handlers act for.
				attribute.Port = port;
			}

			public byte[] Pack(byte[] input)
			{
				return AfterSerializeHandler(input);
			}

			public byte[] Unpack(byte[] input)
			{
				return BeforeDeserializeHandler(input);
			}

			public void Passport()
			{
				// BeforeSerializeHandler is called with a null message; on the server port the
				// test expects it to throw NotSupportedException.
				BeforeSerializeHandler(null);
			}
		}

		[Fact]
		public void AttributeTakesItsHandlersAndParametersFromTheLoadedFile()
		{
			TickConfigure.Load();
			SecurityExtensionAttribute attribute = new SecurityExtensionAttribute();
			byte[] passportKey = Convert.FromBase64String("kaKzxNXm94g=");
			byte[] protectKey = Convert.FromBase64String("4cKjlIX217g=");

			Assert.Equal(typeof(DefaultPassporter), attribute.SponsorPassporterType);
			Assert.Equal(new object[] {2, passportKey}, attribute.SponsorPassportParmas);
			Assert.Equal(typeof(DefaultCompresser), attribute.SponsorCompresserType);
			Assert.Equal(new object[] {9}, attribute.SponsorCompresserParmas);
			Assert.Equal(new object[] {2, protectKey}, attribute.SponsorProtecterParmas);
			Assert.Equal(typeof(DefaultProtecter), attribute.SupporterProtecterType);
			Assert.Equal(new object[] {protectKey}, attribute.SupporterProtecterParmas);
		}

		[Fact]
		public void LoadConfigureRefusesAnUnknownSection()
		{
			// An element named Account under the root is not a known section, and the message
			// names it.
			Exception ex = Assert.Throws<ConfigurationException>(() => TickConfigure.Load("<SecurityExtension><Account/></SecurityExtension>"));
			Assert.Contains("configure item: Account", ex.Message);
		}

		[Fact]
		public void ClientPortPacksAndUnpacksTheBody()
		{
			TickConfigure.Load();
			byte[] body = Encoding.UTF8.GetBytes("<soap:Envelope><soap:Body><Say><word>hello</word></Say></soap:Body></soap:Envelope>");
			byte[] packed = new Extension(PortType.Client).Pack(body);
			Assert.StartsWith("U0UA", Encoding.ASCII.GetString(packed));
			Assert.Equal(body, new Extension(PortType.Client).Unpack(packed));
		}

		[Fact]
		public void RegistrationFromConfigurationGivesAClientAttribute()
		{
			TickConfigure.Load();
			SecurityExtension extension = new SecurityExtension();
			// Even typeof(object), neither a proxy nor a web service, gives the client port here.
			object initializer = extension.GetInitializer(typeof(object));
			extension.Initialize(initializer);
			Assert.Equal(PortType.Client, ((SecurityExtensionAttribute)initializer).Port);
		}

		[Fact]
		public void RefusesALongPassportFieldAndTruncatedCompressedData()
		{
			DefaultPassporter passporter = new DefaultPassporter();
			passporter.SetParams(true, 2, new byte[8]);
			// The 16-character limit covers the password too; "seventeen-letters" has 17.
			Exception tooLong = Assert.Throws<InvalidPassportException>(() => new PassportInfoPacker().PackForAccess(passporter, 2, 0, 1, new Passport(Guid.NewGuid()), "demo", "seventeen-letters", Guid.Empty));
			Assert.Equal("the username or password is longer than 16 characters.", tooLong.Message);

			DefaultCompresser compresser = new DefaultCompresser();
			compresser.SetParams(true, 9);
			// 1000 zero bytes deflate to very little, and 5 bytes of the result are too few to
			// decode. The 10-second Wait turns a hang into a failed assertion.
			byte[] truncated = compresser.Encode(new byte[1000]).Take(5).ToArray();
			Task<byte[]> decode = Task.Run(() => new DefaultCompresser().Decode(truncated, compresser.GetParamsData()));
			AggregateException failed = Assert.Throws<AggregateException>(() => decode.Wait(10000));
			Assert.Equal("the compressed data is invalid.", failed.InnerException.Message);
		}

		[Fact]
		public void ServerPortIsNotSupported()
		{
			TickConfigure.Load();
			Assert.Throws<NotSupportedException>(() => new Extension(PortType.Server).Passport());
		}

		[Fact]
		public void ProtecterWithMD5RefusesShortOrAlteredData()
		{
			DefaultProtecter protecter = new DefaultProtecter();
			protecter.SetParams(true, 1, new byte[8]);
			byte[] encoded = protecter.Encode(new byte[] {1, 2, 3});
			Assert.Equal(new byte[] {1, 2, 3}, protecter.Decode(encoded, protecter.GetParamsData()));
			// Changing one byte of the encoded data must fail the check.
			encoded[16] = 9;
			Assert.Throws<SecurityExtensionException>(() => protecter.Decode(encoded, protecter.GetParamsData()));
			Assert.Throws<SecurityExtensionException>(() => protecter.Decode(new byte[15], protecter.GetParamsData()));
		}

		[Fact]
		public void AccountManagerRoundTripsTheEncryptedFile()
		{
			AccountManager manager = AccountManager.GetInstance();
			manager.Clear();
			manager.AddAccount("demo", "secret");
			// Changing a password does not free the name, so a second Add of the same name is
			// still refused.
			manager.ModifyAccount("demo", "changed");
			Assert.Throws<ArgumentException>(() => manager.AddAccount("demo", "other"));
			string file = Path.GetTempFileName();
			manager.Save(file);
			DES zeroKey = new DES();
			zeroKey.SetKey(new byte[8]);
			Assert.DoesNotContain("demo", Encoding.Unicode.GetString(zeroKey.Decrypt(File.ReadAllBytes(file))));
			manager.Clear();
			manager.Load(file);
			File.Delete(file);
			Assert.True(manager.ValidateAccount("demo", "changed"));
			// Deleting the last account leaves Count at 0.
			manager.DeleteAccount("demo");
			Assert.Equal(0, manager.Count);
		}
	}
}
