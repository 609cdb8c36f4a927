/*
 * Converts passport details to and from a fixed binary record and transports it, encoded by an
 * IPassporter and then Base64, either as a string for the access service or in a SOAP header with
 * actor "Passport". The record is a four-byte header plus one 16-byte slot per field, and which
 * fields appear depends on a key built from level, direction and request type.
 * SerializePassportInfo and DeserializePassportInfo must stay symmetric: both compute capacity the
 * same way and walk the field flags from highest to lowest. Client-side packing and unpacking use
 * the SingerPassportManager singleton for the current passport.
 */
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
		/// <summary>
		/// Maps keys of level, direction and request type in hex to a bit mask of the fields the
		/// record holds; example: "101" maps to 56 = 0x20|0x10|0x08, the passport id, username and
		/// password slots. Any key not listed is rejected.
		/// </summary>
		private Hashtable fieldMasks;		
		private byte[] fieldFlags;
		
		public PassportInfoPacker()
		{			
			fieldMasks=new Hashtable();
			fieldMasks.Add("002",0);
			fieldMasks.Add("012",0);
			fieldMasks.Add("101",56);
			fieldMasks.Add("201",56);   
			fieldMasks.Add("111",32);
			fieldMasks.Add("211",36);
			fieldMasks.Add("102",32);
			fieldMasks.Add("202",36);
			fieldMasks.Add("112",32);
			fieldMasks.Add("212",38);
			fieldMasks.Add("204",37);
			fieldMasks.Add("214",37);
			fieldMasks.Add("205",36);
			fieldMasks.Add("215",38);
			fieldMasks.Add("10f",32);
			fieldMasks.Add("20f",32);		
			
			// One bit per field, from 0x01 (async id) to 0x20 (passport id), matching the switch
			// cases in both serializers.
			fieldFlags=new byte[6]{0x01,0x02,0x04,0x08,0x10,0x20};
		}
		
		/// <summary>
		/// Copies the ids from the current passport and pairs them with the request type,
		/// credentials and previous transaction id; the overloads below fill absent credentials
		/// with empty strings and an absent previous id with Guid.Empty.
		/// </summary>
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
			int requestType=2;
			if(info!=null)
				requestType=info.RequestType;
			
			// Example: level 1, direction 0 and request type 15 give "10f"; any key starting with
			// "0" is forced to "002", whose mask of 0 yields a header-only record.
			string param=level.ToString()+direction.ToString()+requestType.ToString("x");
			if(param.StartsWith("0"))
				param="002";
							
			if(!fieldMasks.Contains(param))
				throw new InvalidPassportException("the passport protocal param is invalid.");
			
			int fieldMask=(int)fieldMasks[param];				
			
			//calculate capacity
			int capacity=4;
			// Each set flag adds a 16-byte slot; example: mask 56 has three bits set, so 4 + 48 =
			// 52 bytes.
			for(int i=0;i<fieldFlags.Length;i++)
			{
				if((fieldMask&fieldFlags[i])==fieldFlags[i])
					capacity+=16;
			}
				
			byte[] buffer=new byte[capacity];
				
			//write header
			buffer[0]=0x50;
			buffer[1]=0x53;
			if(direction==(int)PortType.Server)
				buffer[2]=0x01;
			
			// The level fills the low nibble of byte 3 and the request type the high nibble;
			// example: level 1 with type 5 gives 0x51. Both must be below 16 to read back
			// correctly.
			requestType<<=4;
			buffer[3]=(byte)(level+requestType);
				
			// Slots are written from the highest flag down, so the passport id comes before
			// username, password and the transaction ids; DeserializePassportInfo reads them in
			// the same order.
			int pos=4;
			//write information
			for(int i=fieldFlags.Length-1;i>-1;i--)
			{
				if((fieldMask&fieldFlags[i])==fieldFlags[i])
				{
					byte[] temp_buffer;
					switch(fieldFlags[i])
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
				
					// Guids always give 16 bytes; ASCII names may be shorter and are padded by the
					// zeroed buffer, which is why the reader stops at the first zero byte.
					if(temp_buffer.Length>16)
						throw new InvalidPassportException("the username or password is longer than 16 characters.");
					Array.Copy(temp_buffer,0,buffer,pos,temp_buffer.Length);
					pos+=16;
				}
			}
			
			return buffer;
		}
		
		/// <summary>
		/// Checks the marker bytes, rebuilds the key from bytes 2 and 3, requires exactly the
		/// length that key's mask implies, and fills a PassportInfo from each present slot; fields
		/// without a slot are not set.
		/// </summary>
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
			string param=level.ToString()+direction.ToString()+requestType.ToString("x");
			
			if(!fieldMasks.Contains(param))
				throw new InvalidPassportException("the passport protocal param is invalid.");
			
			int fieldMask=(int)fieldMasks[param];				
			
			//resolve capacity
			int capacity=4;
			for(int i=0;i<fieldFlags.Length;i++)
			{
				if((fieldMask&fieldFlags[i])==fieldFlags[i])
					capacity+=16;
			}
			
			if(input.Length!=capacity)
				throw new InvalidPassportException("the passport data is invalid.(length)");
			
			//read header
			int pos=4;
			PassportInfo pi=new PassportInfo();
			pi.RequestType=requestType;
								
			//read information
			for(int i=fieldFlags.Length-1;i>-1;i--)
			{
				if((fieldMask&fieldFlags[i])==fieldFlags[i])
				{
					byte[] temp_buffer=new byte[16];
					Array.Copy(input,pos,temp_buffer,0,16);
										
					switch(fieldFlags[i])
					{
						case 0x20:
							pi.PassportID=new Guid(temp_buffer);
							break;
						case 0x10:
							int head=16;
							// Text ends at the first zero byte, or after all 16 bytes if there is
							// none; example: "abc" followed by zeros gives a head of 3.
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
		
		/// <summary>
		/// Used for calls to the access service: the record is encoded by the given passporter and
		/// returned as Base64 text.
		/// </summary>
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
			// With no security level the record is built without passport info, so the singleton
			// is never touched.
			if(level==(int)PassportSecurityLevel.None)
				buffer=SerializePassportInfo((int)PassportSecurityLevel.None,(int)PortType.Client,null);
			else			
			{
				SingerPassportManager spm=SingerPassportManager.GetInstance();
				// Request type 4 is used when the current passport reports an asynchronous
				// request, otherwise 2; GetInstance may log in first if no manager exists yet.
				buffer=SerializePassportInfo(level,(int)PortType.Client,CombinePassport(spm.GetPassport().IsAysnRequest()?4:2,spm.GetPassport()));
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
				// The first header with actor "Passport" wins; it arrives as an unknown header, so
				// its Base64 text is read from the raw element.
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
			// The record is decoded and validated even at level None, so a malformed header still
			// throws before the early return.
			PassportInfo passportInfo=DeserializePassportInfo(buffer);
			
			if(level==(int)PassportSecurityLevel.None)
				return;
			
			SingerPassportManager spu=SingerPassportManager.GetInstance();
			// The configured passport level is used here, not the level argument.
			spu.UpdatePassport(passportInfo,SingerPassportManager.Configure.PassportLevel);
		}
	}
	
	public class PassportInfoPackException:Exception
	{
		public PassportInfoPackException(Exception ex):base("pack or unpack passport has a exception",ex){}
	}
}
