using System;

namespace DALVALIO.Component.SecurityExtension
{
	/// <remarks> 
	/// This class is passport access configuare handler. It is used to read
	/// passport access service configuare and return the target handler instance.
	/// The configuare is like as follow:
	/// <accessService type="PassportAccessService, PassportServerWS" />
	/// </remarks>
	public class AccessServiceHandler : System.Configuration.IConfigurationSectionHandler
	{
		public AccessServiceHandler()
		{
		}

		/// <summary>
		/// create a access service instance.
		/// </summary>
		/// <param name="parent">unknown</param>
		/// <param name="configContext">unknown</param>
		/// <param name="section">configure section</param>
		/// <returns></returns>
		public object Create(object parent, object configContext, System.Xml.XmlNode section)
		{
			string name = section.Attributes["type"].Value;
			string[] temp = name.Split (new char[]{','}, 2);
			if (temp.Length == 2)
				return System.Reflection.Assembly.Load(temp[1]).CreateInstance(temp[0]);
			else
				return System.Reflection.Assembly.GetExecutingAssembly().CreateInstance (temp[0]);
		}
	}
}
