/*
 * Caches whole dictionaries under a cache name, loading them on demand, while subclasses supply
 * the storage, the lock object and the expiry signal. Reads first check the cache without locking.
 * On a miss they check again under the name's locker before calling the loader's LoadAll, so
 * threads sharing that locker load only once. Each value handed out is a Clone of the cached one.
 * TryReload never edits the stored dictionary in place: it builds a new one and stores that
 * instead.
 */
using DorraVex.Core.Store;
using System;
using System.Collections.Generic;
using System.Linq;
using DorraVex.Core.SystemSettings.DbLoaders;

namespace DorraVex.Core.SystemSettings.Cache
{
	internal abstract class BaseSysSettingsCacheProvider : ISysSettingsCacheProvider
	{
		protected abstract Dictionary<TKey, TValue> GetCache<TKey, TValue>(string cacheName);

		protected abstract void SetCache<TKey, TValue>(string cacheName, Dictionary<TKey, TValue> cache);

		protected abstract object GetLocker(string cacheName);

		protected abstract void ExpireCache(string cacheName);

		protected abstract bool RemoveCache(string cacheName);

		public Dictionary<TKey, TValue> GetAll<TKey, TValue>(string cacheName, IDataLoader<TKey, TValue> loader)
			where TValue : class, ICloneable
		{
			Dictionary<TKey, TValue> cache = GetCache<TKey, TValue>(cacheName);
			if (cache == null)
			{
				lock (GetLocker(cacheName))
				{
					cache = GetCache<TKey, TValue>(cacheName);
					if (cache == null)
					{
						cache = loader.LoadAll();
						SetCache(cacheName, cache);
					}
				}
			}
			// Keys are copied as they are and values are cloned. The copy uses the default key
			// comparer, not the comparer of the cached dictionary.
			return cache.ToDictionary(x => x.Key, y => (TValue)y.Value.Clone());
		}

		/// <summary>
		/// Loads lazily the same way as GetAll. A key missing from the loaded dictionary returns
		/// false with a null value, and loader.Load is not called. The key stays missing until
		/// TryReload or Expire.
		/// </summary>
		public bool TryGet<TKey, TValue>(string cacheName, TKey key, out TValue value, IDataLoader<TKey, TValue> loader)
			where TValue : class, ICloneable
		{
			Dictionary<TKey, TValue> cache = GetCache<TKey, TValue>(cacheName);
			if (cache == null)
			{
				lock (GetLocker(cacheName))
				{
					cache = GetCache<TKey, TValue>(cacheName);
					if (cache == null)
					{
						cache = loader.LoadAll();
						SetCache(cacheName, cache);
					}
				}
			}
			if (cache.TryGetValue(key, out var rawValue))
			{
				value = (TValue)rawValue.Clone();
				return true;
			}
			value = null;
			return false;
		}

		/// <summary>
		/// Runs entirely under the locker. With nothing cached it does a full load. Otherwise it
		/// copies the dictionary, keeping its comparer, and refetches only this key. A null from
		/// Load means the key stays removed. Example: with A and B cached, Load(B) returns null, so
		/// A alone is stored and the result is false.
		/// </summary>
		public bool TryReload<TKey, TValue>(string cacheName, TKey key, IDataLoader<TKey, TValue> loader)
			where TValue : class, ICloneable
		{
			lock (GetLocker(cacheName))
			{
				Dictionary<TKey, TValue> cache = GetCache<TKey, TValue>(cacheName);
				if (cache == null)
				{
					cache = loader.LoadAll();
				}
				else
				{
					cache = new Dictionary<TKey, TValue>(cache, cache.Comparer);
					cache.Remove(key);
					TValue valueFromDb = loader.Load(key);
					if (valueFromDb != null)
					{
						cache.Add(key, valueFromDb);
					}
				}
				
				// ExpireCache must run before SetCache. In the store-backed subclass ExpireCache
				// deletes the stored entry, so the opposite order would erase the dictionary just
				// written.
				ExpireCache(cacheName);
				SetCache(cacheName, cache);
				return cache.ContainsKey(key);
			}
		}

		/// <summary>
		/// Drops the cached dictionary and signals expiry, so the next read reloads it through the
		/// loader.
		/// </summary>
		public void Expire(string cacheName)
		{
			lock (GetLocker(cacheName))
			{
				RemoveCache(cacheName);
				ExpireCache(cacheName);
			}
		}
	}
}
