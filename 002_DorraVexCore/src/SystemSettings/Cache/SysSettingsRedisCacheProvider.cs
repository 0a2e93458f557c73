/*
 * Keeps each cached dictionary in an IDataStore under its cache name, instead of in process
 * memory. Expiring and removing both delete that key from the store. Every cache name shares one
 * static lock, which serialises only threads within this process.
 */
using DorraVex.Core.Store;
using System.Collections.Generic;

namespace DorraVex.Core.SystemSettings.Cache
{
	internal class SysSettingsRedisCacheProvider : BaseSysSettingsCacheProvider
	{
		private static readonly object _lock = new object();

		public SysSettingsRedisCacheProvider(IDataStore dataStore)
		{
			DataStore = dataStore;
		}

		private IDataStore DataStore { get; }

		protected override Dictionary<TKey, TValue> GetCache<TKey, TValue>(string cacheName)
		{
			return CacheStoreUtilities.GetValue<Dictionary<TKey, TValue>>(DataStore, cacheName);
		}

		protected override void SetCache<TKey, TValue>(string cacheName, Dictionary<TKey, TValue> cache)
		{
			DataStore[cacheName] = cache;
		}

		protected override void ExpireCache(string cacheName)
		{
			RemoveCache(cacheName);
		}

		protected override bool RemoveCache(string cacheName)
		{
			DataStore.Remove(cacheName);
			// Returns true whether or not the key existed.
			return true;
		}

		/// <summary>
		/// The same object is returned for every name, so a reload of one cache blocks loads of any
		/// other cache in this process.
		/// </summary>
		protected override object GetLocker(string cacheName)
		{
			return _lock;
		}
	}
}
