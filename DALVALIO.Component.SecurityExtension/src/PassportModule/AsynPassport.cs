/*
 * Tracks the asynchronous request IDs registered under one transaction ID. Each ID may be added
 * only once, and registering a repeat throws InvalidPassportException.
 */
using System;
using System.Collections;

namespace DALVALIO.Component.SecurityExtension.PassportModule
{
	/// <summary>
	/// 异步通信通行证
	/// </summary>
	internal class AsynPassport
	{
		public AsynPassport(Guid tranid) 
		{
			_tranid = tranid;
			hash = new Hashtable();
		}

		/// <summary>
		/// 获取异步通行证的事务ID
		/// </summary>
		public Guid TransactionID 
		{ 
			get { return _tranid; }
		}

		/// <summary>
		/// 增加异步请求ID。
		/// </summary>
		/// <param name="asynid"></param>
		public void AddAsynRegister(Guid asynid) 
		{ 
			if (hash.Contains(asynid))
				throw new InvalidPassportException("invalid asynid");
			// The ID is stored as both key and value; only the key is used, for the duplicate
			// check.
			hash.Add(asynid, asynid);
		}
    
		#region Fields

		/// <summary>
		/// 包含了所有正在异步通行中的ID。
		/// </summary>
		private Hashtable hash;
		private Guid _tranid;

		#endregion
	}
}
