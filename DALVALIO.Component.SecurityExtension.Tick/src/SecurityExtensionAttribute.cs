/*
 * Carries the handler types and parameter arrays the extension uses for each direction: sponsor
 * entries build outgoing handlers and supporter entries build incoming ones. The constructor fills
 * them from SingerPassportManager's loaded configuration, so LoadConfigure must run before the
 * attribute is created for that to take effect; otherwise everything stays null until set through
 * the properties. Setters for key-bearing parameters turn Base64 strings into byte arrays.
 */
using System;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using DALVALIO.Component.SecurityExtension;
using DALVALIO.Component.SecurityExtension.PassportModule;

namespace DALVALIO.Component.SecurityExtension
{
	/// <summary>
	/// This attribute is used for implementing SecurityExtension
	/// </summary>
	public class SecurityExtensionAttribute:SoapExtensionAttribute
	{   
		private int priority;
		private Type _sponsorPassportType;
		private object[] _sponsorPassportParmas;
		private Type _sponsorProtecterType;
		private object[] _sponsorProtecterParmas;
		private Type _sponsorCompresserType;
		private object[] _sponsorCompresserParmas;
		
		private Type _supporterPassportType;
		private object[] _supporterPassportParmas;
		private Type _supporterProtecterType;
		private object[] _supporterProtecterParmas;
		private Type _supporterCompresserType;
		private object[] _supporterCompresserParmas;
		
		private PortType _port;
		
		public SecurityExtensionAttribute()
		{
			Initialize();
		}
		
		protected virtual void Initialize()
		{
			SecurityExtensionConfigure config=SingerPassportManager.Configure;
			
			if(config==null)
				return;
		
			//configure with environment
			if(config.Sponsor.Passport.Handler!=null)
				_sponsorPassportType=SecurityExtensionConfigure.GetTargetType(config.Sponsor.Passport.Handler);
			
			if(config.Sponsor.Passport.KeyData!=null)
				_sponsorPassportParmas=new object[2]{config.PassportLevel,config.Sponsor.Passport.KeyData[0]};
			
			if(config.Sponsor.Protect.Handler!=null)
				_sponsorProtecterType=SecurityExtensionConfigure.GetTargetType(config.Sponsor.Protect.Handler);
			
			if(config.Sponsor.Protect.KeyData!=null)
				_sponsorProtecterParmas=new object[2]{config.Sponsor.Protect.Level,config.Sponsor.Protect.KeyData[0]};
				
			if(config.Sponsor.Compress.Handler!=null)
				_sponsorCompresserType=SecurityExtensionConfigure.GetTargetType(config.Sponsor.Compress.Handler);
			
			// Always one item, the compress level, which is what DefaultCompresser.SetParams(true,
			// ...) requires.
			_sponsorCompresserParmas=new object[1]{config.Sponsor.Compress.Level};
			
			//configure with environment
			if(config.Supporter.Passport.Handler!=null)
				_supporterPassportType=SecurityExtensionConfigure.GetTargetType(config.Supporter.Passport.Handler);
			
			if(config.Supporter.Passport.KeyData!=null)
				_supporterPassportParmas=new object[2]{config.PassportLevel,config.Supporter.Passport.KeyData[0]};
			
			if(config.Supporter.Protect.Handler!=null)
				_supporterProtecterType=SecurityExtensionConfigure.GetTargetType(config.Supporter.Protect.Handler);
			
			if(config.Supporter.Protect.KeyData!=null)
				_supporterProtecterParmas=new object[1]{config.Supporter.Protect.KeyData[0]};
				
			if(config.Supporter.Compress.Handler!=null)
				_supporterCompresserType=SecurityExtensionConfigure.GetTargetType(config.Supporter.Compress.Handler);
			
			// Empty, since DefaultCompresser's receiving side takes no parameters and reads
			// everything from the message.
			_supporterCompresserParmas=new object[0];								
		}
		
		public override Type ExtensionType
		{
			get{return typeof(SecurityExtension);}
		}

		/// <summary>
		/// The SOAP framework uses this value to order extensions; it starts at zero.
		/// </summary>
		public override int Priority 
		{
			get{return priority;}
			set{priority=value;}
		}
	
		public Type SponsorPassporterType
		{
			get{return _sponsorPassportType;}
			set{_sponsorPassportType=value;}
		}

		public object[] SponsorPassportParmas
		{
			get{return _sponsorPassportParmas;}
			// Passes through ModifyKeyData, so a Base64 string can stand in for a key array.
			set{_sponsorPassportParmas=ModifyKeyData(value);}
		}

		public Type SponsorProtecterType
		{
			get{return _sponsorProtecterType;}
			set{_sponsorProtecterType=value;}
		}

		public object[] SponsorProtecterParmas
		{
			get{return _sponsorProtecterParmas;}
			set{_sponsorProtecterParmas=ModifyKeyData(value);}
		}

		public Type SponsorCompresserType
		{
			get{return _sponsorCompresserType;}
			set{_sponsorCompresserType=value;}
		}

		public object[] SponsorCompresserParmas
		{
			get{return _sponsorCompresserParmas;}
			// Compresser parameters are stored as given, without Base64 conversion.
			set{_sponsorCompresserParmas=value;}
		}

		public Type SupporterPassporterType
		{
			get{return _supporterPassportType;}
			set{_supporterPassportType=value;}
		}

		public object[] SupporterPassportParmas
		{
			get{return _supporterPassportParmas;}
			set{_supporterPassportParmas=ModifyKeyData(value);}
		}

		public Type SupporterProtecterType
		{
			get{return _supporterProtecterType;}
			set{_supporterProtecterType=value;}
		}

		public object[] SupporterProtecterParmas
		{
			get{return _supporterProtecterParmas;}
			set{_supporterProtecterParmas=ModifyKeyData(value);}
		}

		public Type SupporterCompresserType
		{
			get{return _supporterCompresserType;}
			set{_supporterCompresserType=value;}
		}

		public object[] SupporterCompresserParmas
		{
			get{return _supporterCompresserParmas;}
			set{_supporterCompresserParmas=value;}
		}

		/// <summary>
		/// Selects client or server handling; the extension supports only the client.
		/// </summary>
		public PortType Port
		{
			get{return _port;}
			set{_port=value;}
		}

		/// <summary>
		/// It is nesecessary that changing the keydata into bytearray type, esepically for the xmltype data
		/// </summary>
		protected object[] ModifyKeyData(object[] param)
		{
			// Returns a new array in which every string element becomes the bytes it
			// Base64-encodes and other elements are copied as they are; example: {1, "AQID"}
			// becomes {1, byte[]{1,2,3}}.
			object[] objects=new object[param.Length];
			for(int i=0;i<param.Length;i++)
				if(param[i] is string)
					 objects[i]=Convert.FromBase64String((string)param[i]);
				else
					objects[i]=param[i];
					
			return objects;
		}
	}
}
