/*
 * Local memory cache whose entries also expire when a shared cache store holds a sync marker at
 * least as new as the entry. Each update and removal writes to or clears that marker.
 */
using System;
using Microsoft.Extensions.Caching.Memory;
using DorraVex.Common;

namespace DorraVex.Core.Store
{
	#region Class: SynchronizedLocalCache
	
	internal class SynchronizedLocalCache : LocalCache
	{
		#region Fields: Private
		
		private readonly ICacheStore _cacheStore;
		
		#endregion
		
		#region Constructors: Public
		
		public SynchronizedLocalCache(string localCachePrefix, string groupName, MemoryCache memoryCache, ICacheStore cacheStore) 
			: base(localCachePrefix, groupName, memoryCache) {
			ValidateUtilities.CheckArgumentNull(cacheStore, nameof(cacheStore));
			_cacheStore = cacheStore;
		}
		
		#endregion
		
		#region Methods: Protected
		
		protected override bool GetIsExpired(CacheEntry currentEntry) {
			// A missing marker, or one that is not a DateTimeOffset, becomes MinValue, so only the
			// base expiry rule applies.
			DateTimeOffset syncDate = (_cacheStore[currentEntry.Key] as DateTimeOffset?) ?? DateTimeOffset.MinValue;
			// An entry synced at or before the marker is treated as expired.
			return (currentEntry.SyncDate <= syncDate) || base.GetIsExpired(currentEntry);
		}

		protected override void UpdateEntry<T>(CacheEntry currentEntry, T value) {
			// The marker is set 5 ms before the entry's SyncDate, so the entry just written does
			// not count as expired. For example, SyncDate .100 gives marker .095: this entry
			// survives, and another instance's entry synced at .050 is expired.
			base.UpdateEntry(currentEntry, value);
			((IBaseStore)_cacheStore)[currentEntry.Key] = currentEntry.SyncDate.AddMilliseconds(-5);
		}

		#endregion
		
		#region Methods: Public
		
		/// <summary>
		/// Clears the shared marker as well, but returns only the result of the local removal.
		/// </summary>
		public override bool Remove(string key) {
			bool res = base.Remove(key);
			_cacheStore.Remove(key);
			return res;
		}


		#endregion

	}
	
	#endregion
}
