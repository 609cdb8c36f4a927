using System;
using System.Collections;
using System.Web;
using System.Web.Caching;

namespace DALVALIO.Component.SecurityExtension.PassportModule
{
	/// <remarks>
	/// 实现方法：在 Cache 中保存 Guid 的 ToString() 字符串作为 key，同时在 hash 中按 Guid 保存通行证。
	/// 添加 Passport 的时候，检测 hash 是否包含有此 ID，如果有，则放弃添加，如果没有则添
	/// 加到 hash 以及 Cache 中。条目从 Cache 移除时，也从 hash 中移除。
	/// </remarks>

	internal class PassportCollection : IEnumerable
	{
		#region 构造函数
		public PassportCollection() 
		{
			// Must be built during a web request, because the cache comes from the current
			// HttpContext.
			if (HttpContext.Current == null)
			{
				throw new Exception("非 Web 上下文。");
			}

			cache = HttpContext.Current.Cache;
			hash = new Hashtable();
			// Default 20 minutes; a change applies only to passports added afterwards.
			_slidingExpiration = TimeSpan.FromMinutes(20);
		}

		#endregion
    
		/// <summary>
		/// 获取集合当前保存的通行证的数量。
		/// </summary>
		public int Count 
		{ 
			get { return hash.Count; } 
		}

		/// <summary>
		/// 获取或设置集合中当前保存的通行证的生存时间。
		/// </summary>
		public TimeSpan SlidingExpiration
		{ 
			get { return _slidingExpiration; }
			set { _slidingExpiration = value; }
		}

		/// <summary>
		/// 获取关联了所给的 ID 的通行证。
		/// </summary>
		public Passport GetPassport(Guid passportid) 
		{
			// An id never added here yields null, and so does one the cache has already dropped.
			if (!hash.Contains(passportid))
				return null;
			return (Passport)cache[passportid.ToString()];
		}
    
		/// <summary>
		/// 向集合中添加一个通行证。
		/// </summary>
		/// <param name="passportid">通行证 ID</param>
		public Passport Add(Guid passportid) 
		{ 
			if (hash.Contains(passportid))
				return null;
          
			Passport passport = new Passport(passportid);
			// 移除时的回调方法。
			CacheItemRemovedCallback callback = new CacheItemRemovedCallback(RemovedCallback); 
			// The cache key is the Guid's string form, which RemovedCallback parses back.
			cache.Add(passportid.ToString(), passport, null, Cache.NoAbsoluteExpiration, 
			          _slidingExpiration, CacheItemPriority.Default, callback); 
			hash.Add(passportid, passport); 
			return passport;
		}

		/// <summary>
		/// 按 ID 移除指定的通行证。
		/// </summary>
		public void Remove(Guid passportid) 
		{
			// Removing from the cache also runs RemovedCallback; removing an absent key from hash
			// does nothing.
			cache.Remove(passportid.ToString()); 
			hash.Remove(passportid);
		}

		#region IEnumerable 成员

		public IEnumerator GetEnumerator() 
		{
			return hash.Values.GetEnumerator(); 
		}
		#endregion

		/// <summary>
		/// 当条目移除 cache 时进行回调的方法。
		/// </summary>
		public void RemovedCallback(string key, object value, CacheItemRemovedReason callbackreason) 
		{ 
			// Runs for any removal reason, including expiry, so hash stays in step with the cache.
			hash.Remove(new Guid(key)); 
		}

		private TimeSpan _slidingExpiration;

		/// <summary>
		/// 保存在此集合中的通行证。
		/// </summary>
		private Cache cache;
		// 保存 guid
		private Hashtable hash; 
	}
}
