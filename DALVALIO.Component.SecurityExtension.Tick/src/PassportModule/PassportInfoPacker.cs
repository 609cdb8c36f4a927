using System;
using System.Collections;
using System.Text;
using System.Web.Services.Protocols;
using DALVALIO.Component.SecurityExtension;
using DALVALIO.Component.SecurityExtension.Cryptography;

namespace DALVALIO.Component.SecurityExtension.PassportModule
{
	/// <summary>
	/// the class is used for pack and unpack the PassportInfo for transport.
	/// 1.decode a buffered string to a PassportInfo.
	/// 2.encode a PassportInfo to a string.
	/// </summary>
	public class PassportInfoPacker
	{				
		private Hashtable hash;		
		private byte[] helper;
		
		public PassportInfoPacker()
		{			
			hash=new Hashtable();
			hash.Add("002",0);
			hash.Add("012",0);
			hash.Add("101",56);
			hash.Add("201",56);   
			hash.Add("111",32);
			hash.Add("211",36);
			hash.Add("102",32);
			hash.Add("202",36);
			hash.Add("112",32);
			hash.Add("212",38);
			hash.Add("204",37);
			hash.Add("214",37);
			hash.Add("205",36);
			hash.Add("215",38);
			hash.Add("10f",32);
			hash.Add("20f",32);		
			
			helper=new byte[6]{0x01,0x02,0x04,0x08,0x10,0x20};
		}
		
		protected PassportInfo CombinePassport(int requestType,Passport ps,
			string username,string password,Guid lastTransID)
		{																					
			PassportInfo info=new PassportInfo();
			info.RequestType=requestType;				
			info.PassportID=ps.PassportID;	
			info.Username=username;
			info.Password=password;
			info.TransactionID=ps.TransactionID;
			info.AsynID=ps.AsynID;
			info.LastTransactionID=lastTransID;
			
			return info;
		}
		
		protected PassportInfo CombinePassport(int requestType,Passport ps,string username,string password)
		{			
			return CombinePassport(requestType,ps,username,password,Guid.Empty);			
		}
		
		protected PassportInfo CombinePassport(int requestType,Passport ps)
		{			
			return CombinePassport(requestType,ps,"","",Guid.Empty);			
		}					
													
		protected PassportInfo CombinePassport(int requestType,Passport ps,Guid lastTransID)
		{			
			return CombinePassport(requestType,ps,"","",lastTransID);
		}

		protected byte[] SerializePassportInfo(int level,int direction,PassportInfo info)
		{
			//information part
			int padRequestType=2;
			if(info!=null)
				padRequestType=info.RequestType;
			
			string temp=level.ToString()+direction.ToString()+padRequestType.ToString("x");
			if(temp.StartsWith("0"))
				temp="002";
							
			if(!hash.Contains(temp))
				throw new InvalidPassportException("the passport protocal param is invalid.");
			
			int passportParam=(int)hash[temp];				
			
			//calculate capacity
			int capacity=4;
			for(int i=0;i<helper.Length;i++)
			{
				if((passportParam&helper[i])==helper[i])
					capacity+=16;
			}
				
			byte[] buffer=new byte[capacity];
				
			//write header
			buffer[0]=0x50;
			buffer[1]=0x53;
			if(direction==1)
				buffer[2]=0x01;
			
			padRequestType<<=4;
			buffer[3]=(byte)(level+padRequestType);
				
			int pos=4;
			//write information
			for(int i=helper.Length-1;i>-1;i--)
			{
				if((passportParam&helper[i])==helper[i])
				{
					byte[] temp_buffer;
					switch(helper[i])
					{
						case 0x20:
							temp_buffer=info.PassportID.ToByteArray();
							break;
						case 0x10:
							temp_buffer=Encoding.ASCII.GetBytes(info.Username);
							break;
						case 0x08:
							temp_buffer=Encoding.ASCII.GetBytes(info.Password);
							break;
						case 0x04:
							temp_buffer=info.TransactionID.ToByteArray();
							break;
						case 0x02:
							temp_buffer=info.LastTransactionID.ToByteArray();
							break;
						case 0x01:
							temp_buffer=info.AsynID.ToByteArray();
							break;
						default:
							temp_buffer=null;
							break;
					}
				
					if(temp_buffer.Length>16)
						throw new InvalidPassportException("the username or password is longer than 16 characters.");
					Array.Copy(temp_buffer,0,buffer,pos,temp_buffer.Length);
					pos+=16;
				}
			}
			
			return buffer;
		}
		
		protected PassportInfo DeserializePassportInfo(byte[] input)
		{	
			//length
			if(input.Length<4)
				throw new InvalidPassportException("the passport data is invalid.(head length)");
								
			//header
			if(input[0]!=0x50||input[1]!=0x53)
				throw new InvalidPassportException("the passport data is invalid.(head label)");
			
			//resolve path
			int direction=input[2]&0x01; //00000001
			int level=input[3]&0x0f;     //00001111
			int requestType=(input[3]>>4)&0x0f;
			string temp=level.ToString()+direction.ToString()+requestType.ToString("x");
			
			if(!hash.Contains(temp))
				throw new InvalidPassportException("the passport protocal param is invalid.");
			
			int passportParam=(int)hash[temp];				
			
			//resolve capacity
			int capacity=4;
			for(int i=0;i<helper.Length;i++)
			{
				if((passportParam&helper[i])==helper[i])
					capacity+=16;
			}
			
			if(input.Length!=capacity)
				throw new InvalidPassportException("the passport data is invalid.(length)");
			
			//read header
			int pos=4;
			PassportInfo pi=new PassportInfo();
			pi.RequestType=requestType;
								
			//read information
			for(int i=helper.Length-1;i>-1;i--)
			{
				if((passportParam&helper[i])==helper[i])
				{
					byte[] temp_buffer=new byte[16];
					Array.Copy(input,pos,temp_buffer,0,16);
										
					switch(helper[i])
					{
						case 0x20:
							pi.PassportID=new Guid(temp_buffer);
							break;
						case 0x10:
							int head=16;
							for(int j=0;j<16;j++)
							{
								if(temp_buffer[j]==0)
								{
									head=j;
									break;
								}
							}
							pi.Username=Encoding.ASCII.GetString(temp_buffer,0,head);
							break;
						case 0x08:
							int head2=16;
							for(int j=0;j<16;j++)
							{
								if(temp_buffer[j]==0)
								{
									head2=j;
									break;
								}
							}
							pi.Password=Encoding.ASCII.GetString(temp_buffer,0,head2);
							break;
						case 0x04:
							pi.TransactionID=new Guid(temp_buffer);
							break;
						case 0x02:
							pi.LastTransactionID=new Guid(temp_buffer);
							break;
						case 0x01:
							pi.AsynID=new Guid(temp_buffer);
							break;
					}				
					
					pos+=16;
				}
			}
			
			return pi;
		}							
		
		public virtual string PackForAccess(IPassporter passporter,int level,int direction,int requestType,Passport ps,string username,string password,Guid lastTransID)
		{
			PassportInfo info=CombinePassport(requestType,ps,username,password,lastTransID);
			byte[] buffer=SerializePassportInfo(level,direction,info);
			buffer=passporter.Encode(buffer);
			return Convert.ToBase64String(buffer,0,buffer.Length);
		}			
		
		public virtual PassportInfo UnpackForAccess(IPassporter passporter,string psString)
		{
			byte[] buffer=Convert.FromBase64String(psString);
			buffer=passporter.Decode(buffer);
			return DeserializePassportInfo(buffer);					
		}
		
		public virtual void PackForClient(IPassporter passporter,SoapMessage message,int level)
		{			
			PassportHeader ph=new PassportHeader();			
			ph.Actor="Passport";
			
			byte[] buffer;
			if(level==0)
				buffer=SerializePassportInfo(0,0,null);
			else			
			{
				SingerPassportManager spm=SingerPassportManager.GetInstance();
				buffer=SerializePassportInfo(level,0,CombinePassport(spm.GetPassport().IsAysnRequest()?4:2,spm.GetPassport()));
			}
			
			
			buffer=passporter.Encode(buffer);
			
			ph.Passport=Convert.ToBase64String(buffer,0,buffer.Length);													
			message.Headers.Add(ph);
		}
		
		public virtual void UnpackForClient(IPassporter passporter,SoapMessage message,int level)
		{					
			//context receptory
			string base64string="";
			
			//search context in soap header
			foreach(SoapHeader sh in message.Headers)
			{
				if(sh.Actor=="Passport")
				{					
					SoapUnknownHeader su=sh as SoapUnknownHeader;					
					base64string=su.Element.InnerText;
					break;
				}
			}
			
			//valid context
			if(base64string=="")
				throw new Exception("the passport header is missing.");
			
			byte[] buffer=Convert.FromBase64String(base64string);
			buffer=passporter.Decode(buffer);
			PassportInfo passportInfo=DeserializePassportInfo(buffer);
			
			if(level==0)
				return;
			
			SingerPassportManager spu=SingerPassportManager.GetInstance();
			spu.UpdatePassport(passportInfo,SingerPassportManager.Configure.PassportLevel);
		}
	}
	
	public class PassportInfoPackException:Exception
	{
		public PassportInfoPackException(Exception ex):base("pack or unpack passport has a exception",ex){}
	}
}
