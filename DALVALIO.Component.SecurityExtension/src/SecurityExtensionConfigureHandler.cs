/*
 * Turns the "SecurityExtension/Configure" section XML into a SecurityExtensionConfigure, which
 * SecurityExtensionAttribute reads as its defaults. It walks three fixed levels: PassportLevel,
 * Sponsor and Supporter at the top; Passport, Compress and Protect under each side; and leaf
 * elements carrying a "type" or "value" attribute. Comment nodes are skipped, and any other node
 * name throws ConfigurationException.
 */
using System;
using System.Configuration;
using System.Xml;

namespace DALVALIO.Component.SecurityExtension
{
	public class SecurityExtensionConfigureHandler:IConfigurationSectionHandler
	{
		/// <summary>
		/// Builds a fresh object on each call; when an element repeats, its later value overwrites
		/// the earlier one.
		/// </summary>
		public object Create(object parent, object configContext, XmlNode section)
		{
			SecurityExtensionConfigure securityExtensionConfigure=new SecurityExtensionConfigure();
			foreach(XmlNode aNode in section.ChildNodes) 
			{
				if(aNode.NodeType==XmlNodeType.Comment) 
				{
					continue;
				}
				// IsInterned returns the pooled string for a name equal to a case label, and null
				// or another string otherwise, both of which reach default.
				switch(string.IsInterned(aNode.Name)) 
				{
					case "PassportLevel":
						// A missing attribute leaves PassportLevel at 0; a non-numeric value makes
						// int.Parse throw FormatException.
						if(aNode.Attributes["value"]!=null)securityExtensionConfigure.PassportLevel=int.Parse(aNode.Attributes["value"].Value);
						break;
					case "Sponsor":
						foreach(XmlNode bNode in aNode.ChildNodes) 
						{
							if(bNode.NodeType==XmlNodeType.Comment) 
							{
								continue;
							}
							switch(string.IsInterned(bNode.Name)) 
							{
								case "Passport":
									foreach(XmlNode cNode in bNode.ChildNodes) 
									{
										if(cNode.NodeType==XmlNodeType.Comment) 
										{
											continue;
										}
										switch(string.IsInterned(cNode.Name)) 
										{
											case "Handler":
												if(cNode.Attributes["type"]!=null)securityExtensionConfigure.Sponsor.Passport.Handler=cNode.Attributes["type"].Value;
												break;
											case "KeyData":
												// The key is base64-decoded here and wrapped in a
												// one-element array, whose element 0 the attribute
												// later uses.
												if(cNode.Attributes["value"]!=null)securityExtensionConfigure.Sponsor.Passport.KeyData=new object[]{Convert.FromBase64String(cNode.Attributes["value"].Value)};
												break;
											default:
												throw new ConfigurationException(cNode.Name,"invalid node");
										}
									}
									break;
								case "Compress":
									foreach(XmlNode cNode in bNode.ChildNodes) 
									{
										if(cNode.NodeType==XmlNodeType.Comment) 
										{
											continue;
										}
										switch(string.IsInterned(cNode.Name)) 
										{
											case "Handler":
												if(cNode.Attributes["type"]!=null)securityExtensionConfigure.Sponsor.Compress.Handler=cNode.Attributes["type"].Value;
												break;
											case "Level":
												// For example value="6" sets Level to 6, which
												// becomes SponsorCompresserParmas {6}.
												if(cNode.Attributes["value"]!=null)securityExtensionConfigure.Sponsor.Compress.Level=int.Parse(cNode.Attributes["value"].Value);
												break;
											default:
												throw new ConfigurationException(cNode.Name,"invalid node");
										}
									}
									break;
								case "Protect":
									foreach(XmlNode cNode in bNode.ChildNodes) 
									{
										if(cNode.NodeType==XmlNodeType.Comment) 
										{
											continue;
										}
										switch(string.IsInterned(cNode.Name)) 
										{
											case "Handler":
												if(cNode.Attributes["type"]!=null)securityExtensionConfigure.Sponsor.Protect.Handler=cNode.Attributes["type"].Value;
												break;
											case "Level":
												if(cNode.Attributes["value"]!=null)securityExtensionConfigure.Sponsor.Protect.Level=int.Parse(cNode.Attributes["value"].Value);
												break;
											case "KeyData":
												// Decoded the same way as the passport key.
												if(cNode.Attributes["value"]!=null)securityExtensionConfigure.Sponsor.Protect.KeyData=new object[]{Convert.FromBase64String(cNode.Attributes["value"].Value)};
												break;
											default:
												throw new ConfigurationException(cNode.Name,"invalid node");
										}
									}
									break;
								default:
									throw new ConfigurationException(bNode.Name,"invalid node");
							}
						}
						break;
					case "Supporter":
						foreach(XmlNode bNode in aNode.ChildNodes) 
						{
							if(bNode.NodeType==XmlNodeType.Comment) 
							{
								continue;
							}
							switch(string.IsInterned(bNode.Name)) 
							{
								case "Passport":
									foreach(XmlNode cNode in bNode.ChildNodes) 
									{
										if(cNode.NodeType==XmlNodeType.Comment) 
										{
											continue;
										}
										switch(string.IsInterned(cNode.Name)) 
										{
											case "Handler":
												if(cNode.Attributes["type"]!=null)securityExtensionConfigure.Supporter.Passport.Handler=cNode.Attributes["type"].Value;
												break;
											case "KeyData":
												if(cNode.Attributes["value"]!=null)securityExtensionConfigure.Supporter.Passport.KeyData=new object[]{Convert.FromBase64String(cNode.Attributes["value"].Value)};
												break;
											default:
												throw new ConfigurationException(cNode.Name,"invalid node");
										}
									}
									break;
								case "Compress":
									foreach(XmlNode cNode in bNode.ChildNodes) 
									{
										if(cNode.NodeType==XmlNodeType.Comment) 
										{
											continue;
										}
										switch(string.IsInterned(cNode.Name)) 
										{
											case "Handler":
												// The Supporter compresser accepts only Handler; a
												// Level element here throws.
												if(cNode.Attributes["type"]!=null)securityExtensionConfigure.Supporter.Compress.Handler=cNode.Attributes["type"].Value;
												break;
											default:
												throw new ConfigurationException(cNode.Name,"invalid node");
										}
									}
									break;
								case "Protect":
									foreach(XmlNode cNode in bNode.ChildNodes) 
									{
										if(cNode.NodeType==XmlNodeType.Comment) 
										{
											continue;
										}
										switch(string.IsInterned(cNode.Name)) 
										{
											case "Handler":
												if(cNode.Attributes["type"]!=null)securityExtensionConfigure.Supporter.Protect.Handler=cNode.Attributes["type"].Value;
												break;
											case "KeyData":
												// Supporter protection takes no Level, matching the
												// one-element parameter array the attribute builds.
												if(cNode.Attributes["value"]!=null)securityExtensionConfigure.Supporter.Protect.KeyData=new object[]{Convert.FromBase64String(cNode.Attributes["value"].Value)};
												break;
											default:
												throw new ConfigurationException(cNode.Name,"invalid node");
										}
									}
									break;
								default:
									throw new ConfigurationException(bNode.Name,"invalid node");
							}
						}
						break;
					default:
						// Only PassportLevel, Sponsor and Supporter are allowed at the top level.
						throw new ConfigurationException(aNode.Name,"invalid node");
				}
			}
			// Fields with no matching element keep their defaults: null strings and arrays, 0
			// levels.
			return securityExtensionConfigure;
		}
	}
}
