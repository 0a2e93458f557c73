namespace DorraVex.Core.Store {
	using System.Collections.Generic;
	using System.Collections.Concurrent;
	using System.Linq;

	/// <summary>
	/// Cache and storage adapter based on a ConcurrentDictionary.
	/// </summary>
	public class ConcurrentDictionaryAdapter : IBucketedCacheStore, IBucketedDataStore
	{

		#region Fields: Private

		private readonly ConcurrentDictionary<string, object> _store = new ConcurrentDictionary<string, object>();

		#endregion

		#region Properties: Public

		public object this[string key]
		{
			get
			{
				object value;
				// A missing key returns null, so a stored null and an absent key look the same.
				if (!_store.TryGetValue(key, out value))
				{
					return null;
				}
				return value;
			}
			set => _store[key] = value;
		}

		public IEnumerable<string> Keys => _store.Keys;

		/// <summary>
		/// Reports itself as local, so WithLocalCaching returns it without a proxy.
		/// </summary>
		public virtual bool IsLocalCache => true;

		#endregion

		#region Methods: Public

		public IDictionary<string, object> GetValues(IEnumerable<string> keys) {
			return keys.ToDictionary(key => key, key => this[key]);
		}

		public void Initialize(IDictionary<string, string> parameters) {
		}

		public void Remove(string key) {
			object outputValue;
			_store.TryRemove(key, out outputValue);
		}

		public void Clear() {
			_store.Clear();
		}

		/// <summary>
		/// Bucket ids are ignored: all buckets share one dictionary, and clearing any bucket clears
		/// everything.
		/// </summary>
		object IBucketedStore.Get(string bucketId, string key) {
			return this[key];
		}

		void IBucketedStore.Set(string bucketId, string key, object value) {
			this[key] = value;
		}

		void IBucketedStore.Clear(string bucketId) {
			Clear();
		}

		void IBucketedStore.Remove(string bucketId, string key) {
			Remove(key);
		}

		/// <summary>
		/// Returns every key regardless of bucket.
		/// </summary>
		IEnumerable<string> IBucketedDataStore.GetKeys(string bucketId) {
			return Keys;
		}

		IDictionary<string, object> IBucketedCacheStore.GetValues(string bucketId, IEnumerable<string> keys) {
			return GetValues(keys);
		}
		#endregion
	}
}
