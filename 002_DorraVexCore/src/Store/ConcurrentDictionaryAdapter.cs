/*
 * A thread-safe in-memory store that serves both as a flat key-value store and as a bucketed
 * store. Plain keys live in one dictionary, and each bucket is a separate dictionary created on
 * first use, so the same key in different buckets, or outside any bucket, never collides. It
 * reports itself as a local cache, and Initialize does nothing. The parameterless Clear empties
 * both the flat items and all buckets.
 */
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
		private readonly ConcurrentDictionary<string, ConcurrentDictionary<string, object>> _buckets =
			new ConcurrentDictionary<string, ConcurrentDictionary<string, object>>();

		#endregion

		#region Properties: Public

		public object this[string key]
		{
			get
			{
				object value;
				// A missing key reads as null, so a stored null and an absent key look the same.
				if (!_store.TryGetValue(key, out value))
				{
					return null;
				}
				return value;
			}
			set => _store[key] = value;
		}

		public IEnumerable<string> Keys => _store.Keys;

		public virtual bool IsLocalCache => true;

		#endregion

		#region Methods: Private

		private ConcurrentDictionary<string, object> GetBucket(string bucketId) {
			// A null bucket id maps to the empty-string bucket; reads, Keys and removes on an
			// unknown bucket create it empty as a side effect.
			return _buckets.GetOrAdd(bucketId ?? string.Empty, id => new ConcurrentDictionary<string, object>());
		}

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
			_buckets.Clear();
		}

		/// <summary>
		/// Each bucket keeps its own items apart from the other buckets and from the items stored without a bucket.
		/// </summary>
		object IBucketedStore.Get(string bucketId, string key) {
			return GetBucket(bucketId).TryGetValue(key, out object value) ? value : null;
		}

		void IBucketedStore.Set(string bucketId, string key, object value) {
			GetBucket(bucketId)[key] = value;
		}

		void IBucketedStore.Clear(string bucketId) {
			// Drops the whole bucket dictionary rather than emptying it; the next access recreates
			// it.
			_buckets.TryRemove(bucketId ?? string.Empty, out _);
		}

		void IBucketedStore.Remove(string bucketId, string key) {
			GetBucket(bucketId).TryRemove(key, out _);
		}

		/// <summary>
		/// Returns the keys of the bucket.
		/// </summary>
		IEnumerable<string> IBucketedDataStore.GetKeys(string bucketId) {
			return GetBucket(bucketId).Keys;
		}

		IDictionary<string, object> IBucketedCacheStore.GetValues(string bucketId, IEnumerable<string> keys) {
			return keys.ToDictionary(key => key, key => ((IBucketedStore)this).Get(bucketId, key));
		}
		#endregion
	}
}
