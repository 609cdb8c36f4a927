using System;

namespace DALVALIO.Component.SecurityExtension
{
	/// <remarks> 
	/// This class is configuration exception, it will be throw when the configure is invalid.
	/// </remarks>
	public class ConfigurationException : Exception
	{
		/// <summary>
		/// Message becomes the given text, a CRLF, then "configure item: " plus item.
		/// </summary>
		public ConfigurationException(string item, string message) : 
			base(message + "\r\nconfigure item: " + item)
		{
		}
	}
}
