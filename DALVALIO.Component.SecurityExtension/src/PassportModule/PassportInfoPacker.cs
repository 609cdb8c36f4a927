using System;
using System.Collections;

namespace DALVALIO.Component.SecurityExtension.PassportModule
{
	/// <remarks> 
	/// This class is passport information packager. It is used to pack or 
	/// unpack info to/from XML or soapheader. 
	/// </remarks>
	public class PassportInfoPacker
	{
		private Hashtable fieldMasks;
		private byte[] fieldFlags;
		/// <summary>
		/// construct function.
		/// </summary>
		public PassportInfoPacker()
		{
			fieldMasks = new Hashtable();
			fieldMasks.Add ("002",0);
				fieldMasks.Add ("012",0);
			fieldMasks.Add ("101",56);
				fieldMasks.Add ("201",56);
			fieldMasks.Add ("111",32);
				fieldMasks.Add ("211",36);
			fieldMasks.Add ("102",32);
				fieldMasks.Add ("202",36);
			fieldMasks.Add ("112",32);
				fieldMasks.Add ("212",38);
			fieldMasks.Add ("204",37);
				fieldMasks.Add ("214",37);
			fieldMasks.Add ("205",36);
				fieldMasks.Add ("215",38);
			fieldMasks.Add ("10f",32);
				fieldMasks.Add ("20f",32);
			fieldFlags = new byte[]{1,2,4,8,16,32};
		}
		/// <summary>
		/// combine passport information.
		/// </summary>
		/// <param name="requestType">request type</param>
		/// <param name="ps">passport</param>
		/// <param name="username">username</param>
		/// <param name="password">password</param>
		/// <param name="lastTransID">last transaction id</param>
		/// <returns></returns>
		protected PassportInfo CombinePassport (int requestType, Passport ps, string username, string password, Guid lastTransID)
		{
			PassportInfo info = new PassportInfo();
			info.RequestType = requestType;
			info.PassportID = ps.PassportID;
			info.Username = username;
			info.Password = password;
			info.TransactionID = ps.TransactionID;
			info.AsynID = ps.AsynID;
			info.LastTransactionID = lastTransID;
			return info;
		}
		/// <summary>
		/// combine passport information.
		/// </summary>
		/// <param name="requestType">request type</param>
		/// <param name="ps">passport</param>
		/// <param name="username">username</param>
		/// <param name="password">password</param>
		/// <returns></returns>
		protected PassportInfo CombinePassport (int requestType, Passport ps, string username, string password)
		{
			return CombinePassport (requestType,ps,username,password, Guid.Empty);
		}
		/// <summary>
		/// combine passport information.
		/// </summary>
		/// <param name="requestType">request type</param>
		/// <param name="ps">passport</param>
		/// <returns></returns>
		protected PassportInfo CombinePassport (int requestType, Passport ps)
		{
			return CombinePassport (requestType,ps,"","",Guid.Empty);
		}
		/// <summary>
		/// combine passport information.
		/// </summary>
		/// <param name="requestType">request type</param>
		/// <param name="ps">passport</param>
		/// <param name="lastTransID">last transaction id</param>
		/// <returns></returns>
		protected PassportInfo CombinePassport (int requestType, Passport ps, Guid lastTransID)
		{
			return CombinePassport (requestType,ps,"","",lastTransID);
		}
		/// <summary>
		/// serialize passport info to binary format data
		/// </summary>
		/// <param name="level">passport level</param>
		/// <param name="direction">request from client is 0, server is 1</param>
		/// <param name="info">passport information</param>
		/// <returns></returns>
		protected byte[] SerializePassportInfo (int level, int direction, PassportInfo info)
		{
			int requestType=2;
			if (info != null)
				requestType = info.RequestType;

			string param = level.ToString() + direction.ToString() + requestType.ToString("x");
			if (param.StartsWith("0"))
				param = "002";
			if (!fieldMasks.Contains(param))
				throw new InvalidPassportException ("the passport protocal param is invalid.");
			int fieldMask = (int)fieldMasks[param];
			int length =4;
			for (int i=0;i<fieldFlags.Length;i++)
			{
				if ((fieldMask&fieldFlags[i]) == fieldFlags[i])
					length += 16;
			}

			byte[] ret = new byte[length];
			ret[0] = (byte)'P';
			ret[1] = (byte)'S';
			if (direction == (int)PortType.Server)
				ret[2] = 0x01;
			requestType <<= 4;
			ret[3] = (byte)(level + requestType);
			int point=4;
			for (int i=fieldFlags.Length-1;i>-1;i--)
			{
				if ((fieldMask&fieldFlags[i]) == fieldFlags[i])
				{
					byte[] temp;
					switch (fieldFlags[i])
					{
						case 0x20:
							temp = info.PassportID.ToByteArray();
							break;
						case 0x10:
							temp = System.Text.Encoding.ASCII.GetBytes(info.Username);
							break;
						case 0x8:
							temp = System.Text.Encoding.ASCII.GetBytes(info.Password);
							break;
						case 0x4:
							temp = info.TransactionID.ToByteArray();
							break;
						case 0x2:
							temp = info.LastTransactionID.ToByteArray();
							break;
						case 0x1:
							temp = info.AsynID.ToByteArray();
							break;
						default:
							temp = null;
							break;
					}
					if (temp.Length > 16)
						throw new InvalidPassportException ("the username or password is longer than 16 characters.");
					Array.Copy (temp,0,ret,point,temp.Length);
					point += 16;
				}
			}
			return ret;
		}
		/// <summary>
		/// unserialize the binary format data to passport info.
		/// </summary>
		/// <param name="input">binary format data</param>
		/// <returns></returns>
		protected PassportInfo DeserializePassportInfo (byte[] input)
		{
			if (input.Length < 4)
				throw new InvalidPassportException ("the passport data is invalid.(head length)");
			if (input[0] != (byte)'P' || input[1] != (byte)'S' )
				throw new InvalidPassportException ("the passport data is invalid.(head label)");
			int direction = input[2]&0x1;
			int level = input[3]&0xf;
			int requestType = (input[3]>>4) & 0xf;
			string param = level.ToString()+direction.ToString()+requestType.ToString("x");
			if (!fieldMasks.Contains(param))
				throw new InvalidPassportException ("the passport protocal param is invalid.");
			int fieldMask = (int)fieldMasks[param];
			int length =4;
			for (int i=0;i<fieldFlags.Length;i++)
			{
				if ((fieldMask&fieldFlags[i]) == fieldFlags[i])
					length += 16;
			}
			if (input.Length != length)
				throw new InvalidPassportException ("the passport data is invalid.(length)");
			int point = 4;
			PassportInfo info=new PassportInfo();
			info.RequestType = requestType;
			for (int i=fieldFlags.Length-1;i>-1;i--)
			{
				if ((fieldMask&fieldFlags[i]) == fieldFlags[i])
				{
					byte[] temp = new byte[16];
					Array.Copy(input,point,temp,0,16);
					switch (fieldFlags[i])
					{
						case 0x20:
							info.PassportID = new Guid(temp);
							break;
						case 0x10:
							int count=16;
							for (int j=0;j<16;j++)
							{
								if (temp[j] == 0x0)
								{
									count = j;
									break;
								}
							}
							info.Username = System.Text.Encoding.ASCII.GetString (temp,0,count);
							break;
						case 0x8:
							int count2=16;
							for (int j=0;j<16;j++)
							{
								if (temp[j] == 0x0)
								{
									count2 = j;
									break;
								}
							}
							info.Password = System.Text.Encoding.ASCII.GetString (temp,0,count2);
							break;
						case 0x4:
							info.TransactionID = new Guid (temp);
							break;
						case 0x2:
							info.LastTransactionID = new Guid (temp);
							break;
						case 0x1:
							info.AsynID = new Guid (temp);
							break;
					}
					point += 16;
				}
			}
			return info;
		}
		/// <summary>
		/// pack for accesser.
		/// </summary>
		/// <param name="passporter">passporter</param>
		/// <param name="level">passport level</param>
		/// <param name="direction">request from client is 0, server is 1</param>
		/// <param name="requestType">request type</param>
		/// <param name="ps">passport</param>
		/// <param name="username">username</param>
		/// <param name="password">password</param>
		/// <param name="lastTransID">last transaction id</param>
		/// <returns></returns>
		public virtual string PackForAccess (IPassporter passporter, int level, int direction,int requestType,
			Passport ps, string username, string password, Guid lastTransID)
		{
			PassportInfo info = CombinePassport (requestType,ps,username,password,lastTransID);
			byte[] msg = SerializePassportInfo (level,direction,info);
			msg = passporter.Encode (msg);
			return System.Convert.ToBase64String (msg);
		}
		/// <summary>
		/// unpack passport for accesser.
		/// </summary>
		/// <param name="passporter">passporter</param>
		/// <param name="psString">binary data</param>
		/// <returns></returns>
		public virtual PassportInfo UnpackForAccess (IPassporter passporter, string psString)
		{
			byte[] msg = System.Convert.FromBase64String(psString);
			msg = passporter.Decode (msg);
			return DeserializePassportInfo (msg);
		}

		/// <summary>
		/// pack for remote server, and pack the information into the soap request header.
		/// </summary>
		/// <param name="passporter">passporter</param>
		/// <param name="message">soap request information</param>
		/// <param name="level">passport level</param>
		/// <param name="info">passport information</param>
		public virtual void PackForServer (IPassporter passporter, System.Web.Services.Protocols.SoapMessage message, int level, PassportInfo info)
		{
			PassportHeader header = new PassportHeader ();
			header.Actor = "Passport";
			byte[] data;
			if (level == (int)PassportSecurityLevel.None)
				data = SerializePassportInfo (level, (int)PortType.Server, null);
			else
			{
				PassportManager manager = PassportManager.GetInstance ();
				data = SerializePassportInfo (level,(int)PortType.Server,CombinePassport(info.RequestType,manager.GetPassport(info.PassportID),info.TransactionID));
			}
			data = passporter.Encode (data);
			header.Passport = System.Convert.ToBase64String (data);
			message.Headers.Add (header);
		}

		/// <summary>
		/// pack for client, and pack the information into the soap response header.
		/// </summary>
		/// <param name="passporter">passporter</param>
		/// <param name="message">soap response information</param>
		/// <param name="level">passport level</param>
		public virtual void PackForClient (IPassporter passporter, System.Web.Services.Protocols.SoapMessage message, int level)
		{
			PassportHeader header = new PassportHeader ();
			header.Actor = "Passport";
			byte[] data;
			if (level == (int)PassportSecurityLevel.None)
				data = SerializePassportInfo ((int)PassportSecurityLevel.None, (int)PortType.Client, null);
			else
			{
				SingerPassportManager manager = SingerPassportManager.GetInstance ();
				data = SerializePassportInfo (level, (int)PortType.Client, CombinePassport (manager.GetPassport().IsAysnRequest()?4:2, manager.GetPassport ()));
			}
			data = passporter.Encode (data);
			header.Passport = System.Convert.ToBase64String (data);
			message.Headers.Add (header);
		}

		/// <summary>
		/// umpack the server response, get the passport information in the soap response header.
		/// </summary>
		/// <param name="passporter">passporter</param>
		/// <param name="message">soap response information</param>
		/// <param name="level">passport level</param>
		/// <returns></returns>
		public virtual PassportInfo UnpackForServer (IPassporter passporter, System.Web.Services.Protocols.SoapMessage message, int level)
		{
			string psString="";
			foreach (System.Web.Services.Protocols.SoapHeader header in message.Headers)
			{
				if (header.Actor == "Passport")
				{
					System.Web.Services.Protocols.SoapUnknownHeader h = header as System.Web.Services.Protocols.SoapUnknownHeader;
					psString = h.Element.InnerText;
					break;
				}
			}
			if (psString=="" && level != 0)
				throw new Exception ("the passport header is missing.");

			if (level == (int)PassportSecurityLevel.None)
				return null;

			byte[] msg = System.Convert.FromBase64String(psString);
			msg = passporter.Decode (msg);
			PassportInfo info = DeserializePassportInfo (msg);
			PassportManager manager = PassportManager.GetInstance();
			Passport passport = manager.GetPassport(info.PassportID);
			if (passport == null)
				throw new InvalidPassportException ("passport is missing");
			if (level == (int)PassportSecurityLevel.TransPassport)
				passport.UpdateTransaction (info);
			return info;
		}

		/// <summary>
		/// umpack the client request, get the passport information in the soap request header and check it.
		/// </summary>
		/// <param name="passporter">passporter</param>
		/// <param name="message">soap request information</param>
		/// <param name="level">passport level</param>
		public virtual void UnpackForClient (IPassporter passporter, System.Web.Services.Protocols.SoapMessage message, int level)
		{
			string psString="";
			foreach (System.Web.Services.Protocols.SoapHeader header in message.Headers)
			{
				if (header.Actor == "Passport")
				{
					System.Web.Services.Protocols.SoapUnknownHeader h = header as System.Web.Services.Protocols.SoapUnknownHeader;
					psString = h.Element.InnerText;
					break;
				}
			}
			if (psString=="" && level != 0)
				throw new Exception ("the passport header is missing.");

			if (level == (int)PassportSecurityLevel.None)
				return;

			byte[] msg = System.Convert.FromBase64String(psString);
			msg = passporter.Decode (msg);
			PassportInfo info = DeserializePassportInfo (msg);
			SingerPassportManager manager = SingerPassportManager.GetInstance();
			SecurityExtensionConfigure sec = (SecurityExtensionConfigure)System.Configuration.ConfigurationSettings.GetConfig("SecurityExtension/Configure");
			manager.UpdatePassport(info,sec.PassportLevel);
		}
	}
}
