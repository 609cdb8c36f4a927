/*
 * Builds an in-memory security configuration from an XML section. Create walks the section's
 * children and fills a SecurityExtensionConfigure with a passport level plus separate sponsor and
 * supporter settings for passport, compression and protection. Any element it does not expect
 * raises ConfigurationException. Handler strings are type names that GetTargetType turns into Type
 * objects, caching each result in one static table shared by all callers. Key data arrives as
 * Base64 and is stored as a decoded byte array wrapped in a one-element object array.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Xml;

namespace DALVALIO.Component.SecurityExtension
{
	public class SecurityExtensionConfigure
	{
		/// <summary>
		/// The sponsor side carries a numeric Level for compression and protection; the supporter
		/// side has handlers and keys only.
		/// </summary>
		public class SponsorConfig
		{
			public class PassportConfig
			{
				public String Handler;
				public Object[] KeyData;
			}

			public class CompressConfig
			{
				public String Handler;
				public int Level;
			}

			public class ProtectConfig
			{
				public String Handler;
				public int Level;
				public Object[] KeyData;
			}

			public SponsorConfig()
			{
				Passport = new PassportConfig();
				Compress = new CompressConfig();
				Protect = new ProtectConfig();
			}

			public PassportConfig Passport;
			public CompressConfig Compress;
			public ProtectConfig Protect;
		}
		public class SupporterConfig
		{
			public SupporterConfig()
			{
				Passport = new PassportConfig();
				Compress = new CompressConfig();
				Protect = new ProtectConfig();
			}

			public class PassportConfig
			{
				public String Handler;
				public Object[] KeyData;
			}

			public class CompressConfig
			{
				public String Handler;
			}

			public class ProtectConfig
			{
				public String Handler;
				public Object[] KeyData;
			}
			public PassportConfig Passport;
			public CompressConfig Compress;
			public ProtectConfig Protect;
		}

		/// <summary>
		/// Maps each type string exactly as given to the Type it resolved to, so a differently
		/// spaced name is resolved and stored again.
		/// </summary>
		private static Hashtable typeHash = new Hashtable();

		public SecurityExtensionConfigure()
		{
			Sponsor = new SponsorConfig();
			Supporter = new SupporterConfig();
		}

		public static Type GetTargetType(String typeInfo)
		{
			// A cached entry is returned as is, including a null stored when an earlier lookup
			// found no such type.
			if (typeHash.Contains(typeInfo))
				return (Type)typeHash[typeInfo];

			String[] strs = typeInfo.Split(new char[] { ',' }, 2);
			Type retInfo;
			// With no comma, the type is looked up in the assembly that contains this code.
			if (strs.Length == 2)
				retInfo = Assembly.Load(strs[1]).GetType(strs[0]);
			else
				retInfo = Assembly.GetExecutingAssembly().GetType(strs[0]);
			// Writes are serialized by the lock; two callers resolving the same name at once both
			// store the same result, so the last write is harmless.
			lock (typeHash)
				typeHash[typeInfo] = retInfo;
			return retInfo;
		}

		/// <summary>
		/// Left at 0 when the PassportLevel element or its value attribute is absent.
		/// </summary>
		public int PassportLevel;
		public SponsorConfig Sponsor;
		public SupporterConfig Supporter;
	}

	class SecurityExtensionConfigureHandler
	{
		/// <summary>
		/// Unknown element names throw at every nesting level, so a misspelled element fails the
		/// whole section rather than being ignored.
		/// </summary>
		public object Create(XmlNode section)
		{
			SecurityExtensionConfigure config = new SecurityExtensionConfigure();
			foreach (XmlNode configNode in section.ChildNodes)
			{
				// Only comments are skipped; any other node, such as text content, is matched by
				// its name (for example "#text") and reaches the default branch, which throws.
				if (configNode.NodeType == XmlNodeType.Comment)
					continue;
				switch (configNode.Name)
				{
					case "PassportLevel":
						// A missing attribute leaves the field at its default, while a non-numeric
						// value makes int.Parse throw FormatException.
						if (configNode.Attributes["value"] != null)
							config.PassportLevel = int.Parse(configNode.Attributes["value"].Value);
						break;
					case "Sponsor":
						foreach (XmlNode sponsorNode in configNode.ChildNodes)
						{
							if (sponsorNode.NodeType == XmlNodeType.Comment)
								continue;
							switch (sponsorNode.Name)
							{
								case "Passport":
									foreach (XmlNode passportNode in sponsorNode.ChildNodes)
									{
										if (passportNode.NodeType == XmlNodeType.Comment)
											continue;
										switch (passportNode.Name)
										{
											case "Handler":
												if (passportNode.Attributes["type"] != null)
													config.Sponsor.Passport.Handler = passportNode.Attributes["type"].Value;
												break;
											case "KeyData":
												// An invalid Base64 value makes
												// Convert.FromBase64String throw; if KeyData appears
												// twice, the later element overwrites the earlier
												// one.
												if (passportNode.Attributes["value"] != null)
													config.Sponsor.Passport.KeyData = new object[] { Convert.FromBase64String(passportNode.Attributes["value"].Value) };
												break;
											default:
												throw new ConfigurationException(passportNode.Name, "invalid node");
										}
									}
									break;
								case "Compress":
									foreach (XmlNode compressNode in sponsorNode.ChildNodes)
									{
										if (compressNode.NodeType == XmlNodeType.Comment)
											continue;
										switch (compressNode.Name)
										{
											case "Handler":
												if (compressNode.Attributes["type"] != null)
													config.Sponsor.Compress.Handler = compressNode.Attributes["type"].Value;
												break;
											// The level is stored as parsed, with no check that it
											// matches a CompressLevel value.
											case "Level":
												if (compressNode.Attributes["value"] != null)
													config.Sponsor.Compress.Level = int.Parse(compressNode.Attributes["value"].Value);
												break;
											default:
												throw new ConfigurationException(compressNode.Name, "invalid node");
										}
									}
									break;
								case "Protect":
									foreach (XmlNode protectNode in sponsorNode.ChildNodes)
									{
										if (protectNode.NodeType == XmlNodeType.Comment)
											continue;
										switch (protectNode.Name)
										{
											case "Handler":
												if (protectNode.Attributes["type"] != null)
													config.Sponsor.Protect.Handler = protectNode.Attributes["type"].Value;
												break;
											case "Level":
												if (protectNode.Attributes["value"] != null)
													config.Sponsor.Protect.Level = int.Parse(protectNode.Attributes["value"].Value);
												break;
											case "KeyData":
												if (protectNode.Attributes["value"] != null)
													config.Sponsor.Protect.KeyData = new object[] { Convert.FromBase64String(protectNode.Attributes["value"].Value) };
												break;
											default:
												throw new ConfigurationException(protectNode.Name, "invalid node");
										}
									}
									break;
								default:
									throw new ConfigurationException(sponsorNode.Name, "invalid node");

							}
						}
						break;
					case "Supporter":
						foreach (XmlNode supporterNode in configNode.ChildNodes)
						{
							if (supporterNode.NodeType == XmlNodeType.Comment)
								continue;
							switch (supporterNode.Name)
							{
								case "Passport":
									foreach (XmlNode passportNode in supporterNode.ChildNodes)
									{
										if (passportNode.NodeType == XmlNodeType.Comment)
											continue;
										switch (passportNode.Name)
										{
											case "Handler":
												if (passportNode.Attributes["type"] != null)
													config.Supporter.Passport.Handler = passportNode.Attributes["type"].Value;
												break;
											case "KeyData":
												if (passportNode.Attributes["value"] != null)
													config.Supporter.Passport.KeyData = new object[] { Convert.FromBase64String(passportNode.Attributes["value"].Value) };
												break;
											default:
												throw new ConfigurationException(passportNode.Name, "invalid node");
										}
									}
									break;
								// Supporter compression accepts only Handler, so a Level element
								// here is rejected as invalid.
								case "Compress":
									foreach (XmlNode compressNode in supporterNode.ChildNodes)
									{
										if (compressNode.NodeType == XmlNodeType.Comment)
											continue;
										switch (compressNode.Name)
										{
											case "Handler":
												if (compressNode.Attributes["type"] != null)
													config.Supporter.Compress.Handler = compressNode.Attributes["type"].Value;
												break;
											default:
												throw new ConfigurationException(compressNode.Name, "invalid node");
										}
									}
									break;
								case "Protect":
									foreach (XmlNode protectNode in supporterNode.ChildNodes)
									{
										if (protectNode.NodeType == XmlNodeType.Comment)
											continue;
										switch (protectNode.Name)
										{
											case "Handler":
												if (protectNode.Attributes["type"] != null)
													config.Supporter.Protect.Handler = protectNode.Attributes["type"].Value;
												break;
											case "KeyData":
												if (protectNode.Attributes["value"] != null)
													config.Supporter.Protect.KeyData = new object[] { Convert.FromBase64String(protectNode.Attributes["value"].Value) };
												break;
											default:
												throw new ConfigurationException(protectNode.Name, "invalid node");
										}
									}
									break;
								default:
									throw new ConfigurationException(supporterNode.Name, "invalid node");
							}
						}
						break;
					default:
						throw new ConfigurationException(configNode.Name, "invalid node");
				}
			}
			// Sections absent from the XML keep the constructor's non-null sub-objects with null
			// handlers and keys.
			return config;
		}
	}
}
