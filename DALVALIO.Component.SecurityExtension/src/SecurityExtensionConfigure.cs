using System;
using System.Collections;
using System.Reflection;
using DALVALIO.Component.SecurityExtension.PassportModule;


namespace DALVALIO.Component.SecurityExtension
{
	/// <summary>
	/// Holds the parsed SecurityExtension/Configure section; string handlers are turned into types
	/// through GetTargetType.
	/// </summary>
	public class SecurityExtensionConfigure
	{
        private static Hashtable typeHash;

		public int PassportLevel;
		public SponsorConfig Sponsor;
		public SupporterConfig Supporter;

        static SecurityExtensionConfigure() 
        {
            typeHash = new Hashtable();
        }
		public SecurityExtensionConfigure()
		{
			this.Sponsor = new SponsorConfig();
			this.Supporter = new SupporterConfig();
		}

        /// <summary>
        /// Accepts "TypeName,AssemblyName", where the assembly name may go on with its version,
        /// culture and key; with no comma the type is looked up in the calling assembly. A missing
        /// type gives null, which is cached too.
        /// </summary>
        public static Type GetTargetType(string typeInfo)
        {
            // Writes to the static Hashtable are locked, as it allows one writer beside its readers.
            if (typeHash.Contains(typeInfo)) 
            {
                return (Type)typeHash[typeInfo];
            }
            else
            {
                string[] info=typeInfo.Split(new char[]{','}, 2);
                Type sType;
                if (info.Length == 2) sType = Assembly.Load(info[1]).GetType(info[0]);
                else sType = Assembly.GetCallingAssembly().GetType(info[0]);

                lock (typeHash) typeHash[typeInfo] = sType;
                return sType;
            }
        }


		public  class SponsorConfig
		{
			public PassportConfig Passport;
			public CompressConfig Compress;
			public ProtectConfig Protect;

			public SponsorConfig()
			{
				Passport = new PassportConfig();
				Compress = new CompressConfig();
				Protect = new ProtectConfig();
			}

			public class PassportConfig
			{
				public string Handler;
				public	object[] KeyData;
			}

			public class CompressConfig
			{
				public string Handler;
				public int Level;
			}

			public class ProtectConfig
			{
				public string Handler;
				public int Level;
				public	object[] KeyData;
			}

		}
		public class SupporterConfig
		{
			public PassportConfig Passport;
			public CompressConfig Compress;
			public ProtectConfig Protect;

			public SupporterConfig()
			{
				Passport = new PassportConfig();
				Compress = new CompressConfig();
				Protect = new ProtectConfig();
			}

			public class PassportConfig
			{
				public string Handler;
				public	object[] KeyData;
			}

			public class CompressConfig
			{
				public string Handler;
			}

			public class ProtectConfig
			{
				public string Handler;
				public	object[] KeyData;
			}
		}
	}
}
