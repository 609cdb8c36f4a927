/*
 * Keeps one process-wide passport logged in with the access service, together with the
 * configuration and passporters the exchanges use. LoadConfigure must run first, because it sets
 * the static configuration, both passporters, the access service and the stored credentials that
 * GetInstance relies on. GetInstance logs in once and caches the manager; later passport headers,
 * logout and async disposal are checked against and update that single Passport.
 */
using System;
using System.Xml;
using DALVALIO.Component.SecurityExtension;
using DALVALIO.Component.SecurityExtension.Util;

namespace DALVALIO.Component.SecurityExtension.PassportModule
{
	/// <summary>
	/// the single instance manager for passport
	/// </summary>
	public class SingerPassportManager
	{											
		protected static SingerPassportManager manager;
		protected static string username;
		protected static string password;
		protected static IPassportAccess access;
		protected static IPassporter sponsorPassporter;
		protected static IPassporter supporterPassporter;
				
		private Passport passport;	
		
		internal static SecurityExtensionConfigure Configure;
		
		public static void LoadConfigure(string filename)
		{			
			XmlDocument config=new XmlDocument();
			config.Load(filename);
			
			// Comments are skipped; each known section is handled and continues the loop, and any
			// other element name throws a ConfigurationException.
			foreach(XmlNode section in config.DocumentElement.ChildNodes)
			{				
				if(section.NodeType==XmlNodeType.Comment)
					continue;
				switch (section.Name)
				{
					case "Configure":											
						SecurityExtensionConfigureHandler handler=new SecurityExtensionConfigureHandler();
						Configure=(SecurityExtensionConfigure)handler.Create(section);						
						
						//passporters
						sponsorPassporter=(IPassporter)Activator.CreateInstance(SecurityExtensionConfigure.GetTargetType(Configure.Sponsor.Passport.Handler));						
						// The sponsor passporter encodes outgoing records and the supporter
						// passporter decodes incoming ones; both get the passport level and their
						// side's first key.
						sponsorPassporter.SetParams(true,Configure.PassportLevel,Configure.Sponsor.Passport.KeyData[0]);
						
						supporterPassporter=(IPassporter)Activator.CreateInstance(SecurityExtensionConfigure.GetTargetType(Configure.Supporter.Passport.Handler));
						supporterPassporter.SetParams(false,Configure.PassportLevel,Configure.Supporter.Passport.KeyData[0]);												
						continue;				
					case "PassportAccount":
						PassportAccountHandler paHandler=new PassportAccountHandler();
						object result=paHandler.Create(null,null,section);
						if(result==null)
							continue;
						
						object[] ResultArray=(object[])result;
						username=(string)ResultArray[0];
						password=(string)ResultArray[1];
						continue;
					case "AccessService":
						AccessServiceHandler accHandler=new AccessServiceHandler();
						access=(IPassportAccess)accHandler.Create(section);
						continue;
				}
				
				throw new ConfigurationException(section.Name,"invalid node");												
			}
		}						
		
        /// <summary>
        /// the private constructor
        /// </summary>
        /// <param name="passportid">the passport id</param>
        private SingerPassportManager(Guid passportid)
		{												
			passport=new Passport(passportid);			
		}

		public virtual IPassportAccess PassportAccess
		{
			get
			{
				return access;
			}
		}
		
		/// <summary>
		/// Always overwrites the stored credentials, but logs in only when no manager exists yet.
		/// </summary>
		public static SingerPassportManager GetInstance(string username,string password)
		{		
			SingerPassportManager.username=username;
			SingerPassportManager.password=password;
			
			if(manager==null)
			{
				SingerPassportManager created=new SingerPassportManager(GuidUtil.CreateNewGuid());						

				//send modiefied request for new passport id to access
				PassportInfoPacker packer=new PassportInfoPacker();					
				// Login uses request type 1 with a freshly generated passport id; the response
				// must carry that id or UpdatePassport throws, and manager is assigned only after
				// that succeeds, so a failed login leaves it null.
				string request=packer.PackForAccess(sponsorPassporter,Configure.PassportLevel,(int)PortType.Client,1,created.GetPassport(),username,password,Guid.Empty);
				string response=access.Login(request);
				PassportInfo info=packer.UnpackForAccess(supporterPassporter,response);
				created.UpdatePassport(info,Configure.PassportLevel);				
				manager=created;
			}
			
			return manager;
		}				
		
		public static SingerPassportManager GetInstance()
		{			
			manager=GetInstance(username,password);

			if(manager==null)
				throw new InvalidPassportException("singer passport manager can not be created.");			
			return manager;
		}	
		
		public static void SetAccessService(IPassportAccess access)
		{			
			SingerPassportManager.access=access;
		}
		
		public void DisposePassport()
		{
			PassportInfoPacker packer=new PassportInfoPacker();			
			// Request type 15 asks the access service to end the passport; clearing manager makes
			// the next GetInstance log in again with a new id.
			string request=packer.PackForAccess(sponsorPassporter,Configure.PassportLevel,(int)PortType.Client,15,manager.GetPassport(),"","",Guid.Empty);
			access.Logout(request);
			
			manager=null;
		}
		
		public Passport GetPassport()
		{
			return passport;
		}	
				
		/// <summary>
		/// Rejects responses that fail CheckPassport; at the TransPassport level the transaction id
		/// advances, and a response with request type 5 clears the async id.
		/// </summary>
		internal void UpdatePassport(PassportInfo pi,int level)
		{
			if(!CheckPassport(pi,level))
				throw new InvalidPassportException("invalid passport");
			
			//new id maybe be accept or not
			if(level==(int)PassportSecurityLevel.TransPassport)				
				passport.UpdateTransaction(pi.TransactionID);
			
			if(pi.RequestType==5)
				passport.InternalAsynID=Guid.Empty;			
		}
		
		public void NewAsnyRequest()
		{
			passport.InternalAsynID=GuidUtil.CreateNewGuid();			
		}
		
		public void DisposeAsynPassport()
		{
			PassportInfoPacker packer=new PassportInfoPacker();			
			// Always sent at the TransPassport level with request type 5; the response is then
			// checked and applied through UpdatePassport.
			string request=packer.PackForAccess(sponsorPassporter,(int)PassportSecurityLevel.TransPassport,(int)PortType.Client,5,manager.GetPassport(),"","",Guid.Empty);
			string response=access.DisposeAsynPassport(request);
			PassportInfo info=packer.UnpackForAccess(supporterPassporter,response);
			
			manager.UpdatePassport(info,Configure.PassportLevel);
		}
		
		/// <summary>
		/// The passport id must match. At the TransPassport level, type 2 also needs the response's
		/// previous transaction id to equal the current one, and type 4 needs the same async id.
		/// Example: after transaction A, a type-2 reply naming A as its last transaction passes.
		/// </summary>
		private bool CheckPassport(PassportInfo pi,int level)
		{
			if(passport.PassportID!=pi.PassportID)
				return false;			
			
			if(level==(int)PassportSecurityLevel.TransPassport)
				if(pi.RequestType==2)
				{
					if(passport.TransactionID!=pi.LastTransactionID)
						return false;
				}
				else if(pi.RequestType==4)
				{
					if(passport.AsynID!=pi.AsynID)
						return false;
				}		

			return true;
		}
	}

	public class UnExpectedRequestException:Exception
	{
		public UnExpectedRequestException():base("unexpected request."){}
	}

}
