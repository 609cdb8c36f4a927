/*
 * Data carrier for one passport request: request type, username and password, passport ID, current
 * and previous transaction IDs, and asynchronous ID. Username and password start as empty strings,
 * and every Guid starts as Guid.Empty.
 */
using System;
using System.Security.Cryptography;

namespace DALVALIO.Component.SecurityExtension.PassportModule
{
	/// <summary>
	/// 通行证通行信息。
	/// </summary>
	public class PassportInfo
	{ 
		/// <summary>
		/// 设置或获取请求的类型。
		/// </summary>
		public int RequestType 
		{ 
			get { return _requestType; }
			set { _requestType = value; }
		}

		/// <summary>
		/// 设置或获取通行请求的用户名。
		/// </summary>
		public string Username 
		{
			get { return _username; }
			set { _username = value; }
		}
		/// <summary>
		/// 设置或获取通行请求的密码。
		/// </summary>
		public string Password
		{
			get { return _password; }
			set { _password = value; }
		}

		public Guid PassportID 
		{
			get { return _passportid; }
			set { _passportid = value; }
		}

		public Guid TransactionID 
		{
			get { return _transid; }
			set { _transid = value; }
		}


		/// <summary>
		/// 上一次通行的请求唯一id。
		/// </summary>
		public Guid LastTransactionID 
		{ 
			get { return _lastTransid; }
			set { _lastTransid = value; }
		}

		/// <summary>
		/// 异步通行证的指纹
		/// </summary>
		public Guid AsynID 
		{ 
			get { return _asynid; }
			set { _asynid = value; }
		}


		#region Fields
		/// <summary>
		/// Passport.UpdateTransaction treats value 2 as the synchronous path and any other value as
		/// an asynchronous registration.
		/// </summary>
		private int _requestType;
		private string _username = "";
		private string _password = "";
		private Guid _passportid;
		private Guid _transid;
		private Guid _lastTransid;
		private Guid _asynid;
		#endregion
	}
}
