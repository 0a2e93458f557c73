/*
 * Base for proxies that keep local copies in a LocalCacheStorage and check them against expiration
 * markers held in the shared CacheStore. Item markers live under "SyncItem:" keys and group
 * markers under names derived from the constructor's group names. GetExpirationState reads all
 * these markers in one batch call. GetValue and GetValues use them to drop local copies older than
 * the newest group invalidation. CacheStore must be assigned before any read that needs markers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorraVex.Core.Store
{
	#region Class: LocalCachingProxyBase

	internal abstract class LocalCachingProxyBase : ICacheStoreProxy
	{
		#region Class: ExpirationState

		/// <summary>
		/// Holds each requested item's marker time, or MinValue if it has none, plus the newest
		/// group marker. MaxExpiredGroupTime stays MinValue when no group has a marker.
		/// </summary>
		protected class ExpirationState
		{
			public ExpirationState(int capacity) : base() {
				MaxExpiredGroupTime = DateTime.MinValue; 
				ItemsSyncTime = new Dictionary<string, DateTime>(capacity);
			}

			public DateTime MaxExpiredGroupTime {
				get; set;
			}

			public IDictionary<string, DateTime> ItemsSyncTime {
				get; private set;
			}
		}

		#endregion

		#region Fields: Private

		private readonly string[] _syncGroupNames;

		#endregion

		#region Constructors: Public

		protected LocalCachingProxyBase(LocalCacheStorage cache, params string[] groupNames) : base() {
			if (cache == null) {
				throw new System.ArgumentNullException("cache");
			}
			LocalCache = cache;
			// Group names are converted to their sync marker names once, here. A null array makes
			// Select throw.
			_syncGroupNames = groupNames.Select(CacheStoreUtilities.GetSyncGroupName).ToArray();
		}

		#endregion

		#region Properties: Protected

		protected LocalCacheStorage LocalCache { get; private set; }

		#endregion

		#region Properties: Public

		public virtual bool IsLocalCache {
			get {
				return false;
			}
		}

		#region Indexers

		public abstract object this[string key] { get; set; }

		#endregion

		/// <summary>
		/// Settable after construction; every marker lookup reads through it.
		/// </summary>
		public ICacheStore CacheStore {
			get; set;
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// For example, "a" gives "SyncItem:a".
		/// </summary>
		protected string GetSyncItemName(string itemKey) {
			return ("SyncItem:" + itemKey);
		}

		/// <summary>
		/// The expiration callback runs only when a local copy exists, so cache misses cost no
		/// shared-store read. Remove is virtual, so a subclass can also clear shared entries when a
		/// copy has expired.
		/// </summary>
		protected object GetValue(string key,
			Func<ExpirationState> getExpirationStateFunc) {
			var localItem = LocalCache[key];
			if (localItem == null) {
				return null;
			}
			ExpirationState expiration = getExpirationStateFunc();
			if (expiration.MaxExpiredGroupTime > localItem.SyncDate) {
				Remove(key);
				return null;
			}
			return localItem.Source;
		}

		/// <summary>
		/// Получает состояние устаревания значений для указанных элементов.
		/// </summary>
		/// <param name="itemNames"> Имена элементов в кеше. </param>
		/// <returns> Состояния устаревания. </returns>
		protected ExpirationState GetExpirationState(IEnumerable<string> itemNames) {
			// Item and group markers are fetched in a single GetValues call.
			var syncItemNames = itemNames.Select(GetSyncItemName).ToArray();
			IDictionary<string, object> expirationTimes = CacheStore.GetValues(syncItemNames.Concat(_syncGroupNames));
			var state = new ExpirationState(syncItemNames.Length);
			foreach (string key in itemNames) {
				// The indexer throws on an absent key, so GetValues must return an entry, possibly
				// null, for every requested key.
				object time = expirationTimes[GetSyncItemName(key)];
				state.ItemsSyncTime.Add(key, time == null ? DateTime.MinValue : (DateTime)time);
			}
			// Groups without a marker are skipped; the newest of the rest is kept.
			var groupTimes = _syncGroupNames
				.Select(syncGroupName => expirationTimes[syncGroupName])
				.Where(groupExpiration => groupExpiration != null).Cast<DateTime>().ToArray();
			if (groupTimes.Length > 0) {
				state.MaxExpiredGroupTime = groupTimes.Max();
			}
			return state;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Получает набор значений для указанных ключей.
		/// </summary>
		/// <param name="keys"> Набор ключей. </param>
		/// <returns> Набор значений с ключами. </returns>
		public virtual IDictionary<string, object> GetValues(IEnumerable<string> keys) {
			// The closure shares one expiration state across all keys, so markers are fetched at
			// most once per call, and only if some key has a local copy. Duplicate keys make
			// ToDictionary throw.
			ExpirationState expiration = null;
			return keys.ToDictionary(
				key => key,
				key => GetValue(key, () => expiration ?? (expiration = GetExpirationState(new string[0]))));
		}

		/// <summary>
		/// No parameters are used here.
		/// </summary>
		public virtual void Initialize(System.Collections.Generic.IDictionary<string, string> parameters) {
		}

		public virtual void Remove(string key) {
			LocalCache.Remove(key);
		}

		#endregion
	}

	#endregion
}
