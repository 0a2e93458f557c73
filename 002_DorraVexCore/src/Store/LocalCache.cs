/*
 * A synchronized local cache backed only by an in-process MemoryCache, with no check against other
 * nodes; GetIsExpired reports every entry as fresh unless a subclass overrides it. Each item is
 * wrapped in a CacheEntry under prefix + group name + key, so several groups can share one
 * MemoryCache. GetOrInit fills a missed key through the caller's init action, and Update changes a
 * stored entry in place.
 */
namespace DorraVex.Core.Store {

	using System;
	using DorraVex.Common;
	using Microsoft.Extensions.Caching.Memory;

	/// <summary>
	/// Represents a cache based on a local store (Memory).
	/// </summary>
	internal class LocalCache : ISynchronizedLocalCache {

		#region Constructors: Public

		public LocalCache(string localCachePrefix, string groupName, MemoryCache memoryCache)
		{
			ValidateUtilities.CheckArgumentNullOrWhiteSpace(groupName, nameof(groupName));
			ValidateUtilities.CheckArgumentNullOrWhiteSpace(localCachePrefix, nameof(localCachePrefix));
			ValidateUtilities.CheckArgumentNull(memoryCache, nameof(memoryCache));
			GroupName = groupName;
			LocalCachePrefix = localCachePrefix;
			_memoryCache = memoryCache;
		}

		#endregion

		#region ReadOnlyFields: Private

		private readonly MemoryCache _memoryCache;

		#endregion

		#region Properties: Protected

		protected string GroupName { get; }

		protected virtual string LocalCachePrefix { get; }

		#endregion

		#region Methods: Private

		private string GetLocalCacheKey(string itemKey) {
			// The parts are concatenated with no separator: prefix "Application", group "G" and
			// key "1" give "ApplicationG1", as do group "G1" and an empty key.
			return LocalCachePrefix + GroupName + itemKey;
		}

		private bool TryGetValueInternal<T>(
			string localCacheKey,
			out T value) {
			if (_memoryCache.Get(localCacheKey) is CacheEntry currentEntry) {
				value = (T)currentEntry.Value;
				// The value is assigned even for an entry counted as expired, but the false return
				// tells the caller to ignore it.
				return !GetIsExpired(currentEntry);
			}
			value = default(T);
			return false;
		}

		private CacheEntry Set(string key, string localCacheKey, Action<ICacheEntry> initEntryAction) {
			var cacheEntry = new CacheEntry {
				Key = key
			};
			initEntryAction(cacheEntry);
			var cacheEntryOptions = new MemoryCacheEntryOptions();
			// Sliding expiration is chosen first, and the global sliding default applies when
			// neither is set. An absolute expiration is then added in any case, so both limits can
			// apply together.
			if (cacheEntry.SlidingExpiration.HasValue) {
				cacheEntryOptions.SlidingExpiration = cacheEntry.SlidingExpiration.Value;
			} else if (cacheEntry.AbsoluteExpiration.HasValue) {
				cacheEntryOptions.AbsoluteExpiration = cacheEntry.AbsoluteExpiration.Value;
			} else {
				// Default behavior
				cacheEntryOptions.SlidingExpiration = GlobalAppSettings.MemoryCacheStoreSlidingExpiration;
			}
			if (cacheEntry.AbsoluteExpiration.HasValue) {
				cacheEntryOptions.AbsoluteExpiration = cacheEntry.AbsoluteExpiration.Value;
			}
			_memoryCache.Set(localCacheKey, cacheEntry, cacheEntryOptions);
			return cacheEntry;
		}

		#endregion

		#region Methods: Protected

		protected virtual bool GetIsExpired(CacheEntry currentEntry) {
			return false;
		}

		protected virtual void UpdateEntry<T>(CacheEntry cacheEntry, T value) {
			cacheEntry.Value = value;
			cacheEntry.SyncDate = DateTime.UtcNow;
		}

		#endregion

		#region Methods: Public

		public T GetOrInit<T>(string key, Action<ICacheEntry> initEntryAction) {
			string localCacheKey = GetLocalCacheKey(key);
			if (TryGetValueInternal(localCacheKey, out T value)) {
				return value;
			}
			// Nothing is locked between the miss and Set, so concurrent callers may each run the
			// init action, and the last Set wins.
			CacheEntry cacheEntry = Set(key, localCacheKey, initEntryAction);
			return (T)cacheEntry.Value;
		}

		public void Update<T>(string key, T value) {
			ValidateUtilities.CheckArgumentNullOrEmpty(key, nameof(key));
			string localCacheKey = GetLocalCacheKey(key);
			var currentCache = _memoryCache.Get(localCacheKey);
			CacheEntry currentEntry;
			if (currentCache == null) {
				currentEntry = Set(key, localCacheKey, cacheEntry => {
					cacheEntry.SlidingExpiration = GlobalAppSettings.MemoryCacheStoreSlidingExpiration;
				});
			} else {
				// An existing entry is changed in place, so its MemoryCache expiration settings
				// stay as first set.
				currentEntry = (CacheEntry)currentCache;
			}
			UpdateEntry(currentEntry, value);
		}

		public void Update<T>(string key, DateTimeOffset? absoluteExpiration, T value) {
			ValidateUtilities.CheckArgumentNullOrEmpty(key, nameof(key));
			string localCacheKey = GetLocalCacheKey(key);
			var currentCache = _memoryCache.Get(localCacheKey);
			CacheEntry currentEntry;
			if (currentCache == null) {
				currentEntry = Set(key, localCacheKey, cacheEntry => {
					cacheEntry.AbsoluteExpiration = absoluteExpiration;
				});
			} else {
				// Here too an existing entry keeps its original expiration; absoluteExpiration
				// applies only when the entry is created.
				currentEntry = (CacheEntry)currentCache;
			}
			UpdateEntry(currentEntry, value);
		}

		/// <summary>
		/// Removes a value by key.
		/// </summary>
		/// <param name="key">A key of the item being deleted.</param>
		public virtual bool Remove(string key) {
			var localCacheKey = GetLocalCacheKey(key);
			// Returns false when nothing is stored under the key, so callers can tell a real
			// removal from a no-op.
			if (!_memoryCache.TryGetValue(localCacheKey, out _)) {
				return false;
			}
			_memoryCache.Remove(localCacheKey);
			return true;
		}

		public bool TryGetValue<T>(string key, out T value) {
			string localCacheKey = GetLocalCacheKey(key);
			return TryGetValueInternal(localCacheKey, out value);
		}

		#endregion

	}
}
