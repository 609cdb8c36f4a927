/*
 * Exception whose message adds the failing configuration item on its own line.
 */
using System;

namespace DALVALIO.Component.SecurityExtension
{
	public class ConfigurationException : System.Exception
	{
		public ConfigurationException(string item,string message):base(message+"\r\nconfigure item: "+item){}
	}		
}
