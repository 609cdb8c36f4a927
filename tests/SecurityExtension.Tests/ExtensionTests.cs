/*
 * Drives the extension's serialize and deserialize handlers directly, through a subclass built the
 * way the runtime builds one. It also checks which port registration from configuration picks for
 * a client proxy type and for a web service type.
 */
using System.IO;
using System.Text;
using System.Web.Services;
using System.Web.Services.Protocols;
using Xunit;

namespace DALVALIO.Component.SecurityExtension.Tests
{
	public class ExtensionTests
	{
		/// <summary>
		/// The extension as the runtime makes it for a method with the attribute.
		/// </summary>
		class Extension : SecurityExtension
		{
			public Extension()
			{
				Initialize(new SecurityExtensionAttribute());
			}

			public byte[] Pack(byte[] input)
			{
				return AfterSerializeHandler(input);
			}

			public byte[] Unpack(byte[] input)
			{
				return BeforeDeserializeHandler(input);
			}
		}

		class Proxy : SoapHttpClientProtocol
		{
		}

		[Fact]
		public void RegistrationFromConfigurationTakesThePortOfTheType()
		{
			SecurityExtension extension = new SecurityExtension();
			// An empty subclass of SoapHttpClientProtocol is enough for GetInitializer to give the
			// client port.
			object initializer = extension.GetInitializer(typeof(Proxy));
			extension.Initialize(initializer);
			Assert.Equal(PortType.Client, ((SecurityExtensionAttribute)initializer).Port);
			Assert.Equal(PortType.Server, ((SecurityExtensionAttribute)extension.GetInitializer(typeof(WebService))).Port);
		}

		[Fact]
		public void PacksToBase64AndUnpacksTheSameBodyWritingDebugDumps()
		{
			// Old dumps are removed so that Assert.Single counts only the files this run writes.
			foreach (string file in Directory.GetFiles(".", "*_Client_*.txt"))
				File.Delete(file);
			byte[] body = Encoding.UTF8.GetBytes("<soap:Envelope><soap:Body><Say><word>hello</word></Say></soap:Body></soap:Envelope>");

			byte[] packed = new Extension().Pack(body);
			string text = Encoding.ASCII.GetString(packed);
			Assert.DoesNotContain("hello", text);
			Assert.StartsWith("U0UA", text);
			Assert.Equal(body, new Extension().Unpack(packed));

			string[] dumps = Directory.GetFiles(".", "*_Client_AfterSerialize.txt");
			Assert.Single(dumps);
			// The dump holds the binary frame, the bytes that the base64 text decodes to.
			Assert.Equal(System.Convert.FromBase64String(text), File.ReadAllBytes(dumps[0]));
			Assert.Single(Directory.GetFiles(".", "*_Client_BeforeDeserialize.txt"));
		}
	}
}
