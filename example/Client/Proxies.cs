/*
 * Client-side SOAP proxies whose URLs join the ServiceUrl app setting with a page name.
 * EchoProxy's Say goes through the security extension as the client port, while AccessProxy's
 * calls carry no extension attribute and go out as plain SOAP.
 */
using System.Configuration;
using System.Web.Services;
using System.Web.Services.Protocols;
using DALVALIO.Component.SecurityExtension;

namespace Example
{
	/// <summary>
	/// Proxy of Echo.asmx; its method goes through the extension's client port.
	/// </summary>
	[WebServiceBinding(Name = "EchoSoap", Namespace = "http://tempuri.org/")]
	public class EchoProxy : SoapHttpClientProtocol
	{
		public PassportHeader Passport;

		public EchoProxy()
		{
			// The setting is joined with no separator, so it has to end in a slash.
			Url = ConfigurationManager.AppSettings["ServiceUrl"] + "Echo.asmx";
		}

		[SoapDocumentMethod("http://tempuri.org/Say")]
		[SoapHeader("Passport")]
		[SecurityExtension(Port = PortType.Client)]
		public string Say(string word)
		{
			// Invoke returns the response's values as an array whose element 0 is the method's
			// return value.
			return (string)Invoke("Say", new object[] {word})[0];
		}
	}

	/// <summary>
	/// Proxy of Access.asmx, the passport service that SingerPassportManager logs in through.
	/// </summary>
	[WebServiceBinding(Name = "AccessSoap", Namespace = "http://tempuri.org/")]
	public class AccessProxy : SoapHttpClientProtocol, IPassportAccess
	{
		public AccessProxy()
		{
			Url = ConfigurationManager.AppSettings["ServiceUrl"] + "Access.asmx";
		}

		[SoapDocumentMethod("http://tempuri.org/Login")]
		public string Login(string passport)
		{
			return (string)Invoke("Login", new object[] {passport})[0];
		}

		[SoapDocumentMethod("http://tempuri.org/Logout")]
		public void Logout(string passport)
		{
			Invoke("Logout", new object[] {passport});
		}

		[SoapDocumentMethod("http://tempuri.org/DisposeAsynPassport")]
		public string DisposeAsynPassport(string passport)
		{
			return (string)Invoke("DisposeAsynPassport", new object[] {passport})[0];
		}
	}
}
