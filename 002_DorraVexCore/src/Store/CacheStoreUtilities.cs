namespace DorraVex.Core.Store
{
	using DorraVex.Common;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Microsoft.Extensions.Caching.Memory;

	/// <summary>
	/// Utilities for work with cache.
	/// </summary>
	public static class CacheStoreUtilities
	{
		#region Fields: Private

		private static readonly object _syncAddNewProxy = new object();
		/// <summary>
		/// Holds the local caching proxies themselves, keyed by identifier, and their locally
		/// cached values under the "LCStore:" prefix.
		/// </summary>
		private static readonly ICacheStore _localCache = new MemoryCacheStore("LocalCacheProxy",
			GlobalAppSettings.MemoryCacheStoreSlidingExpiration);

		/// <summary>
		/// Separate from the proxy cache; holds only the ISynchronizedLocalCache holders returned
		/// by LocalOnly.
		/// </summary>
		private static readonly MemoryCache _localOnlyCache = new MemoryCache(new MemoryCacheOptions());

		#endregion

		#region Methods: Private

		private static int GetCacheStoreIdentity(ICacheStore cacheStore) {
			return cacheStore.GetHashCode();
		}

		private static string BuildProxyIdentifier(ICacheStore source, string groupName, bool ignoreUserIdentity) {
			int cacheID = GetCacheStoreIdentity(source);
			// E.g. a store with hash 42 and group "Lookups" gives "42-Lookups"; for a per-user
			// proxy with user key "u1" the result is "42-Lookups-u1".
			var result = $"{cacheID}-{groupName}";
			if (ignoreUserIdentity) {
				return result;
			}
			if (source is CacheStoreBucketInjectorProxy cacheStoreProxy) {
				return $"{result}-{cacheStoreProxy.UserKey}";
			}
			return result;
		}

		private static ICacheStoreProxy GetCacheProxy(this ICacheStore source, string groupName,
			Func<LocalCacheStorage, string, ICacheStoreProxy> createProxyMethod, bool ignoreUserIdentity) {
			string identifier = BuildProxyIdentifier(source, groupName, ignoreUserIdentity);
			// Lock-free fast path; the lock is taken only when no proxy is cached yet.
			var proxy = (ICacheStoreProxy)_localCache[identifier];
			if (proxy != null) {
				return proxy;
			}
			lock (_syncAddNewProxy) {
				// Checked again under the lock so two threads racing on a miss do not each create
				// and store a proxy.
				proxy = (ICacheStoreProxy)_localCache[identifier];
				if (proxy != null) {
					return proxy;
				}
				proxy = createProxyMethod(new LocalCacheStorage(_localCache, "LCStore:" + identifier + ":"), groupName);
				// Assigned before publishing, so no other thread can fetch a proxy that has no
				// inner store.
				proxy.CacheStore = source;
				_localCache[identifier] = proxy;
			}
			return proxy;
		}

		#endregion

		#region Methods: Internal

		internal static string GetSyncGroupName(string syncGroupName) {
			return "SyncGroup:" + syncGroupName;
		}

		/// <summary>
		/// Returns synchronized <see cref="ISynchronizedLocalCache"/> local cache.
		/// <param name="groupName">Group name.</param>
		/// </summary>
		internal static ISynchronizedLocalCache LocalOnly(this CacheStoreProvider source, string groupName) {
			// With DateTimeOffset.MaxValue the holder never expires by time.
			return LocalOnly(source, groupName, DateTimeOffset.MaxValue);
		}

		/// <summary>
		/// Returns synchronized <see cref="ISynchronizedLocalCache"/> local cache.
		/// </summary>
		/// <param name="absoluteExpiration">Absolute expiration date for cache object.</param>
		/// <param name="groupName">Group name.</param>
		internal static ISynchronizedLocalCache LocalOnly(this CacheStoreProvider source, string groupName, DateTimeOffset absoluteExpiration) {
			if (string.IsNullOrWhiteSpace(groupName)) {
				throw new ArgumentException(nameof(groupName));
			}
			string identifier = "LocalOnlyCache:ApplicationScope:" + groupName;
			
			// The holder is looked up before the disable flag is checked, so a holder cached while
			// it was off is still returned afterwards.
			var localObjHolder = _localOnlyCache.Get(identifier) as ISynchronizedLocalCache;
			if (localObjHolder != null) {
				return localObjHolder;
			}
			if (GlobalAppSettings.DisableLocalSynchronizedCache) {
				return DisabledSynchronizedLocalCache.Instance;
			}
			ICacheStore applicationCacheStore = source[CacheLevel.Application];
			// A purely local cache is used when the application store is already local, or in
			// single-app mode without a web farm; otherwise the holder synchronizes through the
			// application cache store.
			localObjHolder = applicationCacheStore.IsLocalCache ||
				GlobalAppSettings.FeatureUseSynchronizedLocalCacheSingleAppMode && !GlobalAppSettings.WebFarmEnabled
				? (ISynchronizedLocalCache)new LocalCache("Application", groupName, _localOnlyCache)
				: (ISynchronizedLocalCache)new SynchronizedLocalCache("Application", groupName,
					_localOnlyCache, applicationCacheStore);
			_localOnlyCache.Set(identifier, localObjHolder, absoluteExpiration);
			return localObjHolder;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the proxy object that adds caching at the local level.
		/// </summary>
		public static ICacheStore WithLocalCaching(this ICacheStore source, string groupName) {
			// A store that is already local gains nothing from another local layer, so it is
			// returned unwrapped.
			if (source.IsLocalCache) {
				return source;
			}
			return GetCacheProxy(source, groupName,
				(storage, name) => new LocalCachingProxy(storage, new[] { name }), false);
		}

		/// <summary>
		/// Returns the proxy object that adds caching at the local level.
		/// </summary>
		public static ICacheStore WithLocalCaching(this ICacheStore source) {
			// Passes a null group name; this overload does not validate it, unlike
			// WithLocalCachingOnly.
			return WithLocalCaching(source, null);
		}

		/// <summary>
		/// Returns a proxy object combining the original storage and the local storage.
		/// The original store is only synchronized when writing. The local store is used when reading.
		/// </summary>
		public static ICacheStore WithLocalCachingOnly(this ICacheStore source, string groupName, bool ignoreUserIdentity = false) {
			if (string.IsNullOrWhiteSpace(groupName)) {
				throw new ArgumentException(nameof(groupName));
			}
			if (source.IsLocalCache) {
				return source;
			}
			return GetCacheProxy(source, groupName,
				(storage, name) => new LocalCachingOnlyProxy(storage, new[] { name }), ignoreUserIdentity);
		}

		/// <summary>
		/// Forces all other nodes to invalidate instances of objects in the cache store by the given group name.
		/// </summary>
		public static void ExpireGroup(this ICacheStore source, string groupName) {
			// Writes a timestamp slightly in the future under the group's sync key; other nodes
			// compare it to invalidate their local copies.
			source[GetSyncGroupName(groupName)] = DateTime.UtcNow.AddMilliseconds(1);
		}

		/// <summary>
		/// Stores new value of the key or removes the key if value is null.
		/// </summary>
		public static void SetOrRemoveValue(this ICacheStore source, string key, object value) {
			// A null value is never stored; it removes the key instead.
			if (value == null) {
				source.Remove(key);
				return;
			}
			source[key] = value;
		}

		/// <summary>
		/// Gets value of a source store.
		/// </summary>
		/// <param name="key">A key of the store element.</param>
		/// <typeparam name="T">Type of stored value.</typeparam>
		public static T GetValue<T>(this IBaseStore source, string key) where T : class {
			// Throws InvalidCastException when the stored value has another type; a missing key
			// gives null.
			return (T)source[key];
		}

		/// <summary>
		/// Gets value of a source store.
		/// </summary>
		/// <param name="key">A key of the store element.</param>
		/// <param name="defaultValue">Default value, if store of the item is undefined.</param>
		/// <typeparam name="T">Type of stored value.</typeparam>
		public static T GetValue<T>(this IBaseStore source, string key, T defaultValue) {
			var value = source[key];
			if (value == null) {
				return defaultValue;
			}
			// Only null is replaced by the default; a value of another type still throws on the
			// cast.
			return (T)value;
		}

		/// <summary>
		/// Gets the value of a source store and removes the value.
		/// </summary>
		/// <param name="key">A key of the store element.</param>
		/// <typeparam name="T">Type of stored value.</typeparam>
		public static T Pop<T>(this IDataStore source, string key) where T : class
		{
			// Read and remove are separate calls, so another thread may read the same value in
			// between.
			object value = source[key];
			if (value == null)
			{
				return null;
			}
			source.Remove(key);
			return (T)value;
		}

		/// <summary>
		/// Returns all values.
		/// </summary>
		/// <param name="source">Cache storage.</param>
		/// <param name="keys">Keys, the values of which are necessary to receive from cache.</param>
		/// <returns>Dictionary where: key is the key in cache, and the value is a value in cache, which can be unloaded.</returns>
		public static IDictionary<string, object> GetValues(this ICacheStore source, params string[] keys) {
			return source.GetValues(keys);
		}

		/// <summary>
		/// Return ultimate store.
		/// </summary>
		/// <param name="source">The original inspected for wrapping.</param>
		/// <returns>Root store.</returns>
		public static ICacheStore GetRootStore(this ICacheStore source) {
			var parentCacheStore = source;
			// Follows CacheStore links until a store that is not a proxy is reached.
			while (parentCacheStore is ICacheStoreProxy storeProxy) {
				parentCacheStore = storeProxy.CacheStore;
			}
			return parentCacheStore;
		}

		/// <summary>
		/// Return ultimate store.
		/// </summary>
		/// <param name="source">The original inspected for wrapping.</param>
		/// <returns>Root store.</returns>
		public static IDataStore GetRootStore(this IDataStore source) {
			var parentDataStore = source;
			while (parentDataStore is IDataStoreProxy storeProxy) {
				parentDataStore = storeProxy.DataStore;
			}
			return parentDataStore;
		}

		/// <summary>
		/// The method allows method GetValues to unify the return value.
		/// </summary>
		/// <param name="keys">Enumerable of keys.</param>
		/// <param name="rawGetValuesResult">The result of the base ICacheStore.GetValues method.</param>
		public static IDictionary<string, object> AdjustRawGetValuesResult(IEnumerable<string> keys, IDictionary<string, object> rawGetValuesResult) {
			var keysEnumerable = keys as string[] ?? keys.ToArray();
			if (rawGetValuesResult == null) {
				// A null raw result maps every requested key to null, so callers always get one
				// entry per key.
				return keysEnumerable.ToDictionary(key => key, key => (object)null);
			}
			// When the counts already match, the raw dictionary is returned as is, assuming its
			// keys are the requested ones.
			if (rawGetValuesResult.Count == keysEnumerable.Length) {
				return rawGetValuesResult;
			}
			// A read-only result is copied so the missing keys can be added as nulls.
			IDictionary<string, object> result = rawGetValuesResult.IsReadOnly
				? new Dictionary<string, object>(rawGetValuesResult)
				: rawGetValuesResult;
			foreach (var key in keysEnumerable) {
				if (!result.ContainsKey(key)) {
					result.Add(key, null);
				}
			}
			return result;
		}
		#endregion

	}
}
