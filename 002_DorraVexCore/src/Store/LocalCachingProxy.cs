/*
 * Proxy that keeps a local copy of each shared-store value and reloads it when the value's sync
 * marker in the shared store is newer.
 */
using System;

namespace DorraVex.Core.Store
{
	#region Class: LocalCachingProxy

	internal class LocalCachingProxy : LocalCachingProxyBase
	{
		#region Constructors: Public

		public LocalCachingProxy(LocalCacheStorage cache, params string[] groupNames)
			: base (cache, groupNames) { }

		#endregion

		#region Properties: Public

		#region Indexers

		public override object this[string key] {
			get {
				ExpirationState expiration = GetExpirationState(new[] { key });
				// The key is always present here because GetExpirationState adds an entry for
				// every requested name.
				DateTime itemSyncTime = expiration.ItemsSyncTime[key];
				// With no sync marker in the shared store, only the local copy is dropped.
				if (itemSyncTime == DateTime.MinValue) {
					base.Remove(key);
					return null;
				}
				#region проверка принадлежности ключа к какой-либо группе
				// A group invalidated after this item's sync time removes the local copy, the
				// shared marker and the shared value.
				if (expiration.MaxExpiredGroupTime > itemSyncTime) {
					Remove(key);
					return null;
				}
				#endregion
				LocalCacheObject localItem = LocalCache[key];
				// For example, a local SyncDate of 10:00 and a marker of 10:05 trigger a reload
				// from the shared store, stamped with 10:05.
				if ((localItem == null) || (itemSyncTime > localItem.SyncDate)) {
					localItem = new LocalCacheObject(CacheStore[key]) {
						SyncDate = itemSyncTime
					};
					LocalCache[key] = localItem;
				}
				return localItem.Source;
			}
			// The shared value and its marker are both written from the new local object, so the
			// marker matches the local SyncDate.
			set {
				var localItem = new LocalCacheObject(value);
				LocalCache[key] = localItem;
				string syncItemKey = GetSyncItemName(key);
				((IBaseStore)CacheStore)[key] = localItem.Source;
				((IBaseStore)CacheStore)[syncItemKey] = localItem.SyncDate;
			}
		}

		#endregion

		#endregion

		#region Methods: Public

		/// <summary>
		/// Clears the local copy first, then the shared marker and the shared value.
		/// </summary>
		public override void Remove(string key) {
			base.Remove(key);
			CacheStore.Remove(GetSyncItemName(key));
			CacheStore.Remove(key);
		}

		#endregion
	}

	#endregion
}
