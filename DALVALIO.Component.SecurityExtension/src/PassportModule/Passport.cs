/*
 * Represents one side of an exchange, holding a fixed passport ID, a current transaction ID that
 * starts as Guid.Empty, and the last asynchronous ID. UpdateTransaction(PassportInfo) takes one of
 * two paths. For a type-2 request it checks that the transaction ID matches, then rolls to a new
 * random ID. For any other request it records the asynchronous ID in a lazily created
 * AsynPassport. DisposeAsynPassport needs the current transaction ID, then drops that record and
 * rolls the transaction.
 */
using System;

namespace DALVALIO.Component.SecurityExtension.PassportModule
{
	/// <summary>
	/// 表示一个用于保障数据交换行为安全的通行证。此类不可继承。
	/// </summary>
	public sealed class Passport
	{
		public Passport(Guid passportid) 
		{ 
			// 此ID用于保障数据交换双方的安全。
			_passportid = passportid;
			// 事务ID，用于当前通行证的事务标识。
			_transid = Guid.Empty;
			InternalAsynID = Guid.Empty;
		}
      
		/// <summary>
		/// 表示此通行证的唯一ID。
		/// </summary>
		public Guid PassportID 
		{ 
			get { return _passportid; }
		}

		/// <summary>
		/// 获取一个值，表示当前被通行证通行器进行缓存的异步通行证ID。
		/// </summary>
		public Guid AsynID 
		{ 
			get { return InternalAsynID; }
		}

		public Guid TransactionID 
		{ 
			get { return _transid; }
		}
		
		/// <summary>
		/// 返回异步通行证对象
		/// </summary>
		internal AsynPassport AsynPassport
		{ 
			get
			{
				// The AsynPassport is created on first access and captures the transaction ID
				// current at that moment.
				if (_asynPassport == null)
					_asynPassport = new AsynPassport(_transid);
				return _asynPassport;  
			}  
		}

      
		/// <summary>
		/// 更新双方通行的事务ID
		/// </summary>
		internal void UpdateTransaction(Guid newid) 
		{ 
			_transid = newid;
		}

		internal void UpdateTransaction(PassportInfo pi)
		{
			// Every request type other than 2 is treated as an asynchronous registration.
			if (pi.RequestType == 2) 
			{
				if (this.TransactionID != pi.TransactionID) 
					throw new InvalidPassportException("invalid transaction." + 
						"(expect \"" + this.TransactionID
						+ "\" but \"" + pi.TransactionID + "\". "
						+ "PassportID: \"" + this.PassportID + "\")");

				// 产生下一个事务
				this.UpdateTransaction();
				return;
			}
			// 保存异步请求。
			this.InternalAsynID = pi.AsynID; 
			this.AsynPassport.AddAsynRegister(pi.AsynID); 
		}

		internal void UpdateTransaction() 
		{
			_transid = Guid.NewGuid(); 
		}

		/// <summary>
		/// 判断当前请求是否异步请求
		/// </summary>
		internal bool IsAysnRequest() 
		{
			return InternalAsynID != Guid.Empty;  
		}

		internal void DisposeAsynPassport(Guid tranid)
		{ 
			if (tranid != TransactionID)
				throw new InvalidPassportException("invalid transaction id");

			// After the transaction rolls, the next access builds a fresh AsynPassport bound to
			// the new ID.
			_asynPassport = null;
			UpdateTransaction();
		}

		internal Guid InternalAsynID;
		#region Fields
		/// <summary>
		/// broker 交换的 id
		/// </summary>
		private Guid _passportid;

		/// <summary>
		/// 本次交换的事务ID
		/// </summary>
		private Guid _transid;

		/// <summary>
		/// 异步通行证。
		/// </summary>
		private AsynPassport _asynPassport;

		#endregion
	}
}
