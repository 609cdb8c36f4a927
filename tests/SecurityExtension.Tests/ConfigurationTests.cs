/*
 * Checks that the section handler turns XML into sponsor and supporter settings, and that the
 * attribute takes its handler types and parameter arrays from the process configuration. It also
 * checks that a passport manager can log in with a caller-given account when the configuration has
 * no PassportAccount. That last test runs in a separate AppDomain with its own edited copy of the
 * configuration file.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using Xunit;
using DALVALIO.Component.SecurityExtension.PassportModule;

namespace DALVALIO.Component.SecurityExtension.Tests
{
	public class ConfigurationTests
	{
		static XmlNode Section(string xml)
		{
			XmlDocument document = new XmlDocument();
			document.LoadXml(xml);
			// The handler receives the root element, so Configure is the node passed to Create.
			return document.DocumentElement;
		}

		[Fact]
		public void HandlerReadsAFullSectionAndSkipsComments()
		{
			// Comments at each level must be skipped. The upper- and lower-case handler names show
			// which side each value was read into.
			SecurityExtensionConfigure configure = (SecurityExtensionConfigure)new SecurityExtensionConfigureHandler().Create(null, null, Section(
				"<Configure><!-- c --><PassportLevel value='1'/>" +
				"<Sponsor><!-- c --><Passport><!-- c --><Handler type='P'/><KeyData value='AQI='/></Passport>" +
				"<Compress><Handler type='C'/><Level value='5'/></Compress>" +
				"<Protect><Handler type='R'/><Level value='2'/><KeyData value='AwQ='/></Protect></Sponsor>" +
				"<Supporter><Passport><Handler type='p'/><KeyData value='BQY='/></Passport>" +
				"<Compress><Handler type='c'/></Compress><Protect><Handler type='r'/><KeyData value='Bwg='/></Protect></Supporter></Configure>"));

			Assert.Equal(1, configure.PassportLevel);
			Assert.Equal("P", configure.Sponsor.Passport.Handler);
			Assert.Equal(new byte[] {1, 2}, configure.Sponsor.Passport.KeyData[0]);
			Assert.Equal("C", configure.Sponsor.Compress.Handler);
			Assert.Equal(5, configure.Sponsor.Compress.Level);
			Assert.Equal("R", configure.Sponsor.Protect.Handler);
			Assert.Equal(2, configure.Sponsor.Protect.Level);
			Assert.Equal(new byte[] {3, 4}, configure.Sponsor.Protect.KeyData[0]);
			Assert.Equal("p", configure.Supporter.Passport.Handler);
			Assert.Equal(new byte[] {5, 6}, configure.Supporter.Passport.KeyData[0]);
			Assert.Equal("c", configure.Supporter.Compress.Handler);
			Assert.Equal("r", configure.Supporter.Protect.Handler);
			Assert.Equal(new byte[] {7, 8}, configure.Supporter.Protect.KeyData[0]);
		}

		[Fact]
		public void HandlerRefusesAnUnknownNode()
		{
			SecurityExtensionConfigureHandler handler = new SecurityExtensionConfigureHandler();
			Exception ex = Assert.Throws<ConfigurationException>(() => handler.Create(null, null, Section("<Configure><Sponsor><Passport><Key/></Passport></Sponsor></Configure>")));
			Assert.Contains("configure item: Key", ex.Message);
			// Level is accepted only inside Compress or Protect, not directly under Configure.
			Assert.Throws<ConfigurationException>(() => handler.Create(null, null, Section("<Configure><Level/></Configure>")));
		}

		[Fact]
		public void AttributeTakesItsHandlersAndParametersFromTheConfiguration()
		{
			SecurityExtensionAttribute attribute = new SecurityExtensionAttribute();
			byte[] passportKey = Convert.FromBase64String("kaKzxNXm94g=");
			byte[] protectKey = Convert.FromBase64String("4cKjlIX217g=");

			Assert.Equal(typeof(DefaultPassporter), attribute.SponsorPassporterType);
			// Parameter arrays hold the level first and the key second. The supporter side has no
			// levels, so its compresser array is empty and its protecter array holds only the key.
			Assert.Equal(new object[] {2, passportKey}, attribute.SponsorPassportParmas);
			Assert.Equal(typeof(DefaultCompresser), attribute.SponsorCompresserType);
			Assert.Equal(new object[] {9}, attribute.SponsorCompresserParmas);
			Assert.Equal(typeof(DefaultProtecter), attribute.SponsorProtecterType);
			Assert.Equal(new object[] {2, protectKey}, attribute.SponsorProtecterParmas);
			Assert.Equal(typeof(DefaultPassporter), attribute.SupporterPassporterType);
			Assert.Equal(new object[] {2, passportKey}, attribute.SupporterPassportParmas);
			Assert.Equal(typeof(DefaultCompresser), attribute.SupporterCompresserType);
			Assert.Empty(attribute.SupporterCompresserParmas);
			Assert.Equal(typeof(DefaultProtecter), attribute.SupporterProtecterType);
			Assert.Equal(new object[] {protectKey}, attribute.SupporterProtecterParmas);

			// The setter turns a base64 string into bytes, so "AQI=" reads back as {1, 2}.
			attribute.SponsorProtecterParmas = new object[] {1, "AQI="};
			Assert.Equal(new object[] {1, new byte[] {1, 2}}, attribute.SponsorProtecterParmas);
		}

		/// <summary>
		/// The sections are read once in a process: this configuration, without PassportAccount, is
		/// read in a domain of its own.
		/// </summary>
		[Fact]
		public void AccessServiceIsLoadedWithoutAPassportAccountSection()
		{
			string file = Path.GetTempFileName();
			// [^>]* also takes the slash of a self-closing element, so a one-tag PassportAccount
			// is removed whole.
			File.WriteAllText(file, Regex.Replace(File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile), "<PassportAccount [^>]*>", ""));
			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
			setup.ConfigurationFile = file;
			AppDomain domain = AppDomain.CreateDomain("NoPassportAccount", null, setup);
			try
			{
				// DoCallBack runs the static method inside the new domain, which reads its
				// configuration from the edited file. Unload and Delete in the finally drop the
				// domain and the file even when the login throws.
				domain.DoCallBack(LogInWithTheCallersAccount);
			}
			finally
			{
				AppDomain.Unload(domain);
				File.Delete(file);
			}
		}

		static void LogInWithTheCallersAccount()
		{
			SingerPassportManager.GetInstance("demo", "secret").DisposePassport();
		}
	}
}
