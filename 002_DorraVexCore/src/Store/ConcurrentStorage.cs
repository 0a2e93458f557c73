/*
 * Keeps values in a database provider with a synchronized local cache in front of it. Writes and
 * removals go to the database first and then to the local cache. Reads try the local cache and
 * fall back to the database, filling the cache on the way. Database calls take the raw key and
 * group key, while the local cache uses the combined path from GetKeyFullPath.
 */
namespace DorraVex.Core.Store
{
	using System;
	using DorraVex.Common;

	/// <summary>
	/// Represents a stored data value. Synchronized using a local cache and DB cache.
	/// </summary>
	internal class ConcurrentStorage<TItem> : IConcurrentStorage<TItem>
	{
		#region Fields: Private

		private readonly ISynchronizedLocalCache _localCache;
		private readonly IPersistentStoreDBProvider _dbProvider;

		#endregion

		#region Constructors: Internal

		internal ConcurrentStorage(ISynchronizedLocalCache localCache, IPersistentStoreDBProvider dbProvider) {
			ValidateUtilities.CheckDependencyNull(localCache, nameof(localCache));
			ValidateUtilities.CheckDependencyNull(dbProvider, nameof(dbProvider));
			_localCache = localCache;
			_dbProvider = dbProvider;
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Joins the keys as "group:key", or uses whichever one is set alone: key "a" with group
		/// "g" gives "g:a", and key "a" with no group gives "a". When both are empty, it throws.
		/// </summary>
		private static string GetKeyFullPath(string key, string groupKey) {
			bool hasGroupKey = groupKey.IsNotNullAndNotEmpty();
			bool hasKey = key.IsNotNullAndNotEmpty();
			if (!hasGroupKey && !hasKey) {
				throw new ArgumentNullOrEmptyException(
					new LocalizableString("DorraVex.Core", "PersistentStore.Exception.FunctionKeyGroupArgumentsAreUndefined"));
			}
			if (!hasGroupKey) {
				return key;
			}
			return hasKey ? $"{groupKey}:{key}" : groupKey;
		}

		#endregion

		#region Methods: Public

		public void Remove(string key, string groupKey) {
			string cacheKey = GetKeyFullPath(key, groupKey);
			_dbProvider.Remove(key, groupKey);
			_localCache.Remove(cacheKey);
		}

		public void AddOrUpdate(string key, string groupKey, TItem value, Func<TItem, object> updateValueFactory,
			Func<TItem, TItem, bool> shouldSkip) {
			string cacheKey = GetKeyFullPath(key, groupKey);
			var localObject = _localCache.TryGetValue(cacheKey, out TItem currentLocalValue);
			// The skip check runs only when a local value exists; with nothing cached, the write
			// always proceeds.
			if (localObject && shouldSkip != null && shouldSkip(currentLocalValue, value)) {
				return;
			}
			AddOrUpdate(key, groupKey, value, updateValueFactory);
		}

		public void AddOrUpdate(string key, string groupKey, TItem value, Func<TItem, object> updateValueFactory) {
			string cacheKey = GetKeyFullPath(key, groupKey);
			// The factory shapes only what goes to the database; the local cache keeps the
			// original value.
			var valueToStore = updateValueFactory != null ? updateValueFactory(value) : value;
			_dbProvider.Add(key, valueToStore, groupKey);
			_localCache.Update(cacheKey, value);
		}

		public TItem GetOrInit(string key, string groupKey, Func<object, object> valueFactory) {
			string cacheKey = GetKeyFullPath(key, groupKey);
			return (TItem)_localCache.GetOrInit<TItem>(cacheKey, cacheEntry => {
				var data = _dbProvider.Get(key, groupKey);
				cacheEntry.Value = valueFactory == null ? data : valueFactory(data);
			});
		}

		public bool TryGetOrInitValue(string key, string groupKey, out TItem value, Func<object, object> castValue) {
			string cacheKey = GetKeyFullPath(key, groupKey);
			if (_localCache.TryGetValue(cacheKey, out object currentLocalValue)) {
				value = castValue != null ? (TItem) castValue(currentLocalValue) : (TItem) currentLocalValue;
				return true;
			}
			object dataValue = _dbProvider.Get(key, groupKey);
			if (dataValue == null) {
				value = default(TItem);
				return false;
			}
			value = castValue != null ? (TItem) castValue(dataValue) : (TItem) dataValue;
			// The cache receives the raw database value, not the cast one, so later cache hits
			// cast it again through castValue.
			_localCache.Update(cacheKey, dataValue);
			return true;
		}

		#endregion

	}

}
