/*
 * Keeps an in-memory table of user names mapped to passwords behind one shared instance from
 * GetInstance, and persists it to a file. Add, delete, modify and validate work directly on that
 * table. Save turns the table into an XML document, encodes it as UTF-16 and DES-encrypts it with
 * the key field. Load reads the file, decrypts it with the same key and rebuilds the table,
 * dropping the entries held before.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Collections;
using DALVALIO.Component.SecurityExtension.Cryptography;

namespace DALVALIO.Component.SecurityExtension.Util 
{
	/// <summary>
	/// AccountManager
	/// </summary>    
	public class AccountManager
	{
		/// <summary>
		/// Shared instance, created on the first GetInstance call and then reused.
		/// </summary>
		private static AccountManager manager=null;//静态对象
		/// <summary>
		/// Maps user name (key) to password (value), both stored as the strings given.
		/// </summary>
		private Hashtable hash;
		//密钥：应用设置 SecurityExtensionAccountKey（Base64），未设置时为全零
		private byte[] key = System.Configuration.ConfigurationSettings.AppSettings["SecurityExtensionAccountKey"] == null
			? new byte[]{0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00}
			: Convert.FromBase64String(System.Configuration.ConfigurationSettings.AppSettings["SecurityExtensionAccountKey"]);

		/// <summary>
		/// AccountManager
		/// </summary>
		private AccountManager()
		{
			hash=new Hashtable(); //Hash表
		}

		#region 属性:Count
		/// <summary>
		/// 获得用户数
		/// </summary>
		public int Count
		{
			get{return hash.Count;}
		}
		#endregion

		#region 获得管理器实例:GetInstance()
		/// <summary>
		/// 获得管理器实例
		/// </summary>
		/// <returns>AccountManager实例</returns>
		public static AccountManager GetInstance()
		{
			// The first call creates the instance, and later calls return the same one, so all
			// callers share one account table.
			if (manager==null)  
			{
				manager=new AccountManager();
			}
			return manager;
		}
		#endregion

		#region 添加账号:AddAccount(uid,pwd)
		/// <summary>
		/// 添加账号
		/// </summary>
		/// <param name="uid">用户名</param>
		/// <param name="pwd">密码</param>
		public void AddAccount(string uid, string pwd)
		{
			// Duplicate names are rejected rather than overwritten; ModifyAccount is how an
			// existing password changes.
			if (hash.Contains(uid)) throw new ArgumentException("the username has exist","uid"); //判断输入条件
			hash.Add(uid,pwd);
		}
		#endregion

		#region 删除账号:DeleteAccount(uid)
		/// <summary>
		/// 删除账号
		/// </summary>
		/// <param name="uid">用户名</param>
		public void DeleteAccount(string uid)
		{
			// Removing a name that is not present does nothing.
			hash.Remove(uid);//删除账号
		}
		#endregion

		#region 验证账号:ValidateAccount(uid,pwd)
		/// <summary>
		/// 验证账号
		/// </summary>
		/// <param name="uid">用户名</param>
		/// <param name="pwd">密码</param>
		/// <returns>true:验证成功;false:验证失败</returns>
		public bool ValidateAccount(string uid, string pwd)
		{
			if(!hash.Contains(uid))  //用户名不存在,则返回失败
			{
				return false;
			}
			else
			{
				// Both values are strings, so this is an exact, case-sensitive comparison.
				return hash[uid].Equals(pwd); //比较密码
			}
		}
		#endregion

		#region 修改密码:ModifyAccount(uid,pwd)
		/// <summary>
		/// 修改密码
		/// </summary>
		/// <param name="uid">用户名</param>
		/// <param name="newpwd">新密码</param>
		public void ModifyAccount(string uid, string newpwd)
		{
			if (!hash.Contains(uid)) throw new ArgumentException("the username is not exist","uid"); //账号不存在,抛出异常
			// The check above keeps this indexer from silently adding a new account.
			hash[uid]=newpwd; // 替换新的密码
		}
		#endregion


		#region 清空列表:Clear()
		/// <summary>
		/// 清空列表
		/// </summary>
		public void Clear()
		{
			hash.Clear(); //清空列表
		}
		#endregion

		#region 获得用户列表:GetAccountList()
		/// <summary>
		/// 获得用户列表
		/// </summary>
		/// <returns>用户列表</returns>
		public ICollection GetAccountList()
		{
			// Returns the table's live key collection, so later additions and removals show in it.
			return hash.Keys;
		}
		#endregion


		#region 权限文件操作Load(filename)
		/// <summary>
		/// 载入权限文件
		/// </summary>
		/// <param name="filename">文件名</param>
		public void Load(string filename)
		{
			// FileMode.Open makes a missing file throw; the whole file goes into one buffer sized
			// from its length.
			FileStream stream = new FileStream(filename,FileMode.Open);  //打开文件
			byte[] buffer = new byte[ (int)stream.Length ];
			stream.Read(buffer,0,(int) stream.Length); //读取文件流
			stream.Close();
			Deserialize(buffer);   //根据文件内容装配成列表
		}
		#endregion

		#region 权限文件操作:Save(filename)
		/// <summary>
		/// 保存权限文件
		/// </summary>
		/// <param name="filename">文件名</param>
		public void Save(string filename)
		{
			// The buffer is built before the file is opened, so a failure while serializing leaves
			// any existing file untouched.
			byte[] buffer = Serialize(); //以加密XML存储在文件中
			FileStream stream = new FileStream(filename,FileMode.Create);
			stream.Write(buffer,0,buffer.Length);
			stream.Close();
		}
		#endregion

		#region 内部处理:Serialize()
		/// <summary>
		/// 把列表加密为XML文档,并且以字节流返回
		/// </summary>
		/// <returns>字节流</returns>
		private byte[] Serialize() //序列化
		{
			StringBuilder xmlstring = new StringBuilder();
			StringWriter swriter = new StringWriter(xmlstring);
			XmlTextWriter xmlwriter = new XmlTextWriter(swriter);
			// Root element AccountList holds one Account element per entry with uid and pwd
			// attributes, the shape Deserialize reads back.
			xmlwriter.WriteStartElement("AccountList");
			
			foreach(string key in hash.Keys) //遍历Hash表,放入到XML字符串中
			{
				xmlwriter.WriteStartElement("Account");
				xmlwriter.WriteAttributeString("uid",key);
				xmlwriter.WriteAttributeString("pwd",hash[key].ToString());
				xmlwriter.WriteEndElement();
			}
			xmlwriter.WriteEndElement();

			// Flushing puts all written XML into the StringBuilder before it is read; the UTF-16
			// encoding must match Deserialize.
			xmlwriter.Flush();
			byte[] buffer = Encoding.Unicode.GetBytes(xmlstring.ToString());

			xmlwriter.Close();
			swriter.Close();

			// Encrypted with the key field, so Load needs the same key to decrypt it.
			DES encrypter = new DES();
			encrypter.SetKey(key);
			buffer=encrypter.Encrypt(buffer,0,buffer.Length); //加密XML字符流

			return buffer;
		}
		#endregion

		#region 内部处理:Deserialize(buffer)
		/// <summary>
		/// 装配列表,传入参数为加密过的XML文档流
		/// </summary>
		/// <param name="buffer">字节流</param>
		private void Deserialize(byte[] buffer) //反序列化
		{
			DES encrypter = new DES();
			encrypter.SetKey(key);
			buffer=encrypter.Decrypt(buffer);  //解密字节流

			XmlDocument doc=new XmlDocument(); //初始化XML文档对象
			// With no resolver, LoadXml does not fetch external DTDs or entities that the file
			// refers to.
			doc.XmlResolver = null;
			doc.LoadXml(Encoding.Unicode.GetString(buffer));
			// The table is cleared only after decryption and parsing succeed; a duplicate uid or a
			// missing attribute throws in the loop and leaves only the entries read so far.
			hash.Clear();
			foreach(XmlNode node in doc.GetElementsByTagName("Account")) //遍历XML文档
			{
				hash.Add(node.Attributes["uid"].Value,node.Attributes["pwd"].Value); //读取每一个Account结点,并放入列表
			}
		}
		#endregion
	}
}
