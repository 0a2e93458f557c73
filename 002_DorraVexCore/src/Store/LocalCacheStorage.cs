/*
 * Wraps a cache store so that every key is stored under a fixed prefix and read back as a
 * LocalCacheObject.
 */
using System;

namespace DorraVex.Core.Store
{
	#region Class: LocalCacheStorage

	internal class LocalCacheStorage
	{
		#region Fields: Private

		private readonly ICacheStore _cache;

		private readonly string _prefix;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Both arguments are required, but an empty prefix is allowed and leaves keys unchanged.
		/// </summary>
		public LocalCacheStorage(ICacheStore cache, string prefix) {
			if ((cache == null)) {
				throw new System.ArgumentNullException("cache");
			}
			if ((prefix == null)) {
				throw new System.ArgumentNullException("prefix");
			}
			this._cache = cache;
			this._prefix = prefix;
		}

		#endregion

		#region Properties: Public

		public DorraVex.Core.Store.LocalCacheObject this[string key] {
			get {
				string localItemName = this.GetLocalItemName(key);
				// The cast throws if the stored value under this prefixed key is some other type.
				return ((DorraVex.Core.Store.LocalCacheObject)(this._cache[localItemName]));
			}
			set {
				string localItemName = this.GetLocalItemName(key);
				((IBaseStore)this._cache)[localItemName] = value;
			}
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// For example, prefix "Local:" and key "a" give "Local:a".
		/// </summary>
		private string GetLocalItemName(string key) {
			return (this._prefix + key);
		}

		#endregion

		#region Methods: Public

		public void Remove(string key) {
			string cacheKey = this.GetLocalItemName(key);
			this._cache.Remove(cacheKey);
		}

		#endregion
	}

	#endregion
}
