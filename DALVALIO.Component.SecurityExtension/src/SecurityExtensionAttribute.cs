/*
 * Declares which passport, protection and compression handler types and parameters a
 * SecurityExtension uses: Sponsor values for messages it sends, Supporter values for messages it
 * receives. Each new instance first loads defaults from the "SecurityExtension/Configure" section,
 * and properties set afterwards replace them. Setters for passport and protecter parameters turn
 * base64 strings into byte arrays, while compresser parameters are stored unchanged. Port tells
 * the extension which side it runs on and is also written into each packed message.
 */
using System;
using System.Web.Services.Protocols;
using System.Configuration;

namespace DALVALIO.Component.SecurityExtension
{
    /// <summary>
    /// 安全扩展Attribute
    /// </summary>
    public class SecurityExtensionAttribute : SoapExtensionAttribute
    {
        /// <summary>
        /// Backing value for Priority, by which the framework orders this extension among others;
        /// left at 0 unless set.
        /// </summary>
        private int priority;

        private Type _sponsorPassportType;
        /// <summary>
        /// SecurityExtension casts element 0 to int; from configuration the array is
        /// {PassportLevel, key bytes}.
        /// </summary>
        private object[] _sponsorPassportParmas;

        private Type _sponsorProtecterType;
        private object[] _sponsorProtecterParmas;

        private Type _sponsorCompresserType;
        /// <summary>
        /// From configuration this is {Level}; the setter keeps given values unchanged.
        /// </summary>
        private object[] _sponsorCompresserParmas;

        private Type _supporterPassportType;
        private object[] _supporterPassportParmas;

        private Type _supporterProtecterType;
        /// <summary>
        /// From configuration this is {key bytes} only, with no level, unlike the Sponsor
        /// protecter.
        /// </summary>
        private object[] _supporterProtecterParmas;

        private Type _supporterCompresserType;
        /// <summary>
        /// Always an empty array when loaded from configuration.
        /// </summary>
        private object[] _supporterCompresserParmas;


		/// <summary>
		/// Also cast to int and written as the direction byte by SecurityExtensionPacker.Pack.
		/// </summary>
		private PortType _port;

        /// <summary>
        /// 构造函数
        /// </summary>
        public SecurityExtensionAttribute()
        {
            //从配置文件中加载参数
            Initialize();
        }

        #region 基础扩展成员
  

        /// <summary>
        /// 扩展的类型
        /// </summary>
        public override Type ExtensionType
        {
            get
            {
                // Tells the framework which SoapExtension class to create for this attribute.
                return typeof(SecurityExtension);
            }
        }


        /// <summary>
        /// 优先级
        /// </summary>
        public override int Priority
        {
            get
            {
                return priority;
            }
            set
            {
                priority = value;
            }
        }

        #endregion


        //控制处理流程
        //发布者通行证
        public Type SponsorPassporterType
        {
            get
            {
                return _sponsorPassportType;
            }
            set
            {
                _sponsorPassportType = value;
            }
        }
        //发布者通行证参数
        public object[] SponsorPassportParmas
        {
            get
            {
                return _sponsorPassportParmas;
            }
            set
            {
                // String elements are base64-decoded by ModifyKeyData; other elements are kept.
                _sponsorPassportParmas = ModifyKeyData(value);
            }
        }


        //发布者加密方式
        public Type SponsorProtecterType
        {
            get
            {
                return _sponsorProtecterType;
            }
            set
            {
                _sponsorProtecterType = value;
            }
        }
        //发布者加密方式参数
        public object[] SponsorProtecterParmas
        {
            get
            {
                return _sponsorProtecterParmas;
            }
            set
            {
                _sponsorProtecterParmas = ModifyKeyData(value);
            }
        }


        //发布者压缩方式
        public Type SponsorCompresserType
        {
            get
            {
                return _sponsorCompresserType;
            }
            set
            {
                _sponsorCompresserType = value;
            }
        }
        //发布者压缩方式参数
        public object[] SponsorCompresserParmas
        {
            get
            {
                return _sponsorCompresserParmas;
            }
            set
            {
                // Stored without ModifyKeyData, so strings stay strings.
                _sponsorCompresserParmas = value;
            }
        }

        //接收者通行证
        public Type SupporterPassporterType
        {
            get
            {
                return _supporterPassportType;
            }
            set
            {
                _supporterPassportType = value;
            }
        }
        //接收者通行证参数
        public object[] SupporterPassportParmas
        {
            get
            {
                return _supporterPassportParmas;
            }
            set
            {
                _supporterPassportParmas = ModifyKeyData(value);
            }
        }


        //接收者加密方式
        public Type SupporterProtecterType
        {
            get
            {
                return _supporterProtecterType;
            }
            set
            {
                _supporterProtecterType = value;
            }
        }
        //接收者加密方式参数
        public object[] SupporterProtecterParmas
        {
            get
            {
                return _supporterProtecterParmas;
            }
            set
            {
                _supporterProtecterParmas = ModifyKeyData(value);
            }
        }

        //接收者压缩方式
        public Type SupporterCompresserType
        {
            get
            {
                return _supporterCompresserType;
            }
            set
            {
                _supporterCompresserType = value;
            }
        }
        //接收者压缩方式参数
        public object[] SupporterCompresserParmas
        {
            get
            {
                return _supporterCompresserParmas;
            }
            set
            {
                _supporterCompresserParmas = value;
            }
        }

        //处理端口
		public PortType Port
        {
            get
            {
                return _port;
            }
            set
            {
                _port = value;
            }
        }


    
		#region 辅助成员

		//从配置文件初始化成员
		protected virtual void Initialize()
		{
			// Returns null when the section is absent; every handler type and parameter then stays
			// null.
			SecurityExtensionConfigure config = (SecurityExtensionConfigure)ConfigurationSettings.GetConfig("SecurityExtension/Configure");
			//如果不存在配置文件SecurityExtensionConfigurationHandler类实现
			if (config == null) return;

			//发布者相关配置
			if (config.Sponsor.Passport.Handler != null) _sponsorPassportType = SecurityExtensionConfigure.GetTargetType(config.Sponsor.Passport.Handler);
			// Configuration keys are already byte arrays, decoded by the section handler, so
			// fields are set directly without ModifyKeyData; only the first KeyData element is
			// used.
			if (config.Sponsor.Passport.KeyData != null) _sponsorPassportParmas = new object[]{config.PassportLevel,config.Sponsor.Passport.KeyData[0]};
			if (config.Sponsor.Protect.Handler != null) _sponsorProtecterType = SecurityExtensionConfigure.GetTargetType(config.Sponsor.Protect.Handler);
			if (config.Sponsor.Protect.KeyData!=null)_sponsorProtecterParmas = new object[]{config.Sponsor.Protect.Level,config.Sponsor.Protect.KeyData[0]};
			if (config.Sponsor.Compress.Handler != null) _sponsorCompresserType = SecurityExtensionConfigure.GetTargetType(config.Sponsor.Compress.Handler);
			// Set even without a Compress element, in which case Level is 0.
			_sponsorCompresserParmas = new object[]{config.Sponsor.Compress.Level};

			//接收者相关配置
			if (config.Supporter.Passport.Handler != null) _supporterPassportType = SecurityExtensionConfigure.GetTargetType(config.Supporter.Passport.Handler);
			if (config.Supporter.Passport.KeyData != null) _supporterPassportParmas = new object[]{config.PassportLevel,config.Supporter.Passport.KeyData[0]};
			if (config.Supporter.Protect.Handler != null) _supporterProtecterType = SecurityExtensionConfigure.GetTargetType(config.Supporter.Protect.Handler);
			if (config.Supporter.Protect.KeyData!=null ) _supporterProtecterParmas = new object[]{config.Supporter.Protect.KeyData[0]};
			if (config.Supporter.Compress.Handler != null) _supporterCompresserType = SecurityExtensionConfigure.GetTargetType(config.Supporter.Compress.Handler);
			// Always an empty array, as the Supporter compresser takes no configured parameters.
			_supporterCompresserParmas = new object[]{};
		}

		//修改keydata为byte[],以便配置给SecurityExtensionAttribute
		protected object[] ModifyKeyData(object[] param)
		{
			// Returns a new array and leaves the input untouched; for example {3, "AAEC"} becomes
			// {3, byte[]{0,1,2}}. A null param throws, as its Length is read.
			object[] objs = new object[param.Length];
			for (int i=0;i<param.Length;i++)
			{
				if (param[i] is string)
					objs[i]=Convert.FromBase64String((string)param[i]);
				else
					objs[i]=param[i];
			}
			return objs;
		}
		#endregion

	}
}
