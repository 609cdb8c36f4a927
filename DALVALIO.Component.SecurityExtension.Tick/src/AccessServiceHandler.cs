/*
 * Instantiates the class named by a section's "type" attribute: text before the first comma is the
 * class, and any remainder names the assembly to load.
 */
using System;
using System.Xml;
using System.Reflection;

namespace DALVALIO.Component.SecurityExtension
{	
	public class AccessServiceHandler
	{		
		public object Create(XmlNode section)
		{
			XmlAttribute handlerClass=section.Attributes["type"];
			string[] classArray=handlerClass.Value.Split(new char[1]{','},2);
			
			if(classArray.Length==2)			
				return Assembly.Load(classArray[1]).CreateInstance(classArray[0]);
			else
				return Assembly.GetExecutingAssembly().CreateInstance(classArray[0]);
		}
	}
}
