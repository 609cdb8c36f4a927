/*
 * Turns a configuration section into a two-element string array holding its username and password
 * attributes, in that order.
 */
using System.Configuration;
using System.Xml;


namespace DALVALIO.Component.SecurityExtension.PassportModule
{
	/// <summary>
	/// 帐号配置节读取器。
	/// </summary>
	public class PassportAccountHandler : IConfigurationSectionHandler
	{
		#region IConfigurationSectionHandler 成员

		public object Create(object parent, object configContext, XmlNode section)
		{
			return new string[] {section.Attributes["username"].Value, 
									section.Attributes["password"].Value};
		}
		#endregion
	}
}
