/*
 * Keeps a table of user names and passwords behind one shared instance, and saves or loads it as
 * DES-encrypted XML. Save writes every entry as an Account element under AccountList, encodes the
 * text as UTF-16, encrypts it and writes the file. Load reads the whole file, decrypts it with the
 * same key field, parses it and replaces the table's entries. A file must therefore be read under
 * the same SecurityExtensionAccountKey setting it was written with.
 */
using System.Collections;
using System.Text;
using System.Xml;
using DALVALIO.Component.SecurityExtension.Cryptography;
using System.IO;

namespace DALVALIO.Component.SecurityExtension.Util
{
	/// <summary>
	/// AccountManager 用于管理SE穿梭管理器的登陆帐户，
	/// 使生命周期得到有效管理。
	/// </summary>
	public class AccountManager
	{
		private static AccountManager manager;
		/// <summary>
		/// Maps a user name to its password string; names are unique because AddAccount rejects a
		/// duplicate.
		/// </summary>
		private Hashtable hash;
		//the key is the app setting SecurityExtensionAccountKey (Base64), or all zero when it is not set
		private byte[] key = System.Configuration.ConfigurationSettings.AppSettings["SecurityExtensionAccountKey"] == null
			? new byte[] {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00}
			: System.Convert.FromBase64String(System.Configuration.ConfigurationSettings.AppSettings["SecurityExtensionAccountKey"]);
		
		private AccountManager()
		{
			hash = new Hashtable();
		}

		public int Count
		{
			get
			{
				return hash.Count;
			}
		}

		/// <summary>
		/// Creates the instance on the first call; every later call returns that same object.
		/// </summary>
		public static AccountManager GetInstance()
		{
			if(manager == null)
				manager = new AccountManager();
			return manager;
		}

		public void AddAccount(string uid, string pwd)
		{
			if(hash.Contains(uid))
				throw new System.ArgumentException("the username has exist", "uid");
			hash.Add(uid, pwd);
		}

		public void DeleteAccount(string uid)
		{
			hash.Remove(uid);
		}

		/// <summary>
		/// An unknown name returns false rather than throwing; otherwise the stored string is
		/// compared with pwd by value.
		/// </summary>
		public bool ValidateAccount(string uid, string pwd)
		{
			if(!hash.Contains(uid))
				return false;
			return hash[uid].Equals(pwd);
		}

		public void ModifyAccount(string uid, string newpwd)
		{
			if(!hash.Contains(uid))
				throw new System.ArgumentException("the username is not exist", "uid");
			hash[uid] = newpwd;
		}

		public void Clear()
		{
			hash.Clear();
		}

		public ICollection GetAccountList()
		{
			return hash.Keys;
		}

		public void Load(string filename)
		{
			FileStream fs = new FileStream(filename, FileMode.Open);
			byte[] buffer = new byte[fs.Length];
			fs.Read(buffer, 0, (int)fs.Length);
			fs.Close();
			Deserialize(buffer);
		}

		public void Save(string filename)
		{
			byte[] buffer = Serialize();
			FileStream fs = new FileStream(filename, FileMode.Create);
			fs.Write(buffer, 0, buffer.Length);
			fs.Close();
		}

		private byte[] Serialize()
		{
			System.Text.StringBuilder sb = new StringBuilder();
			System.IO.StringWriter sw = new StringWriter(sb);

			XmlTextWriter xtw = new XmlTextWriter(sw);
			xtw.WriteStartElement("AccountList");
			foreach(string uid in hash.Keys)
			{
				xtw.WriteStartElement("Account");
				xtw.WriteAttributeString("uid", uid);
				xtw.WriteAttributeString("pwd", hash[uid].ToString());
				xtw.WriteEndElement();
			}
			xtw.WriteEndElement();
			xtw.Flush();

			// The text is captured as UTF-16 before the writers close, and Deserialize decodes it
			// with the same encoding.
			byte[] buf = Encoding.Unicode.GetBytes(sb.ToString());
			xtw.Close();
			sw.Close();

			//加密处理
			DES des = new DES();
			des.SetKey(key);
			buf = des.Encrypt(buf, 0, buf.Length);
			return buf;
		}

		private void Deserialize(byte[] buffer)
		{	
			//加密处理
			DES des = new DES();
			des.SetKey(key);
			buffer = des.Decrypt(buffer);
			
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(Encoding.Unicode.GetString(buffer, 0, buffer.Length));
			// The table is cleared only after decryption and parsing succeed, so a file failing
			// those steps leaves it unchanged; a duplicate uid in the file makes Add throw part
			// way through the loop.
			hash.Clear();
			foreach(XmlNode node in doc.GetElementsByTagName("Account"))
				hash.Add(node.Attributes["uid"].Value, node.Attributes["pwd"].Value);
		}

	}
}
