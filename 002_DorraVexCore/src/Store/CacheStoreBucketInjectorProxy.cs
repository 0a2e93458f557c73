/*
 * Presents one bucket of a bucketed cache store as an ordinary cache store. Reads, writes,
 * removals, bulk reads and Clear are forwarded with the bucket id fixed at construction, so Clear
 * empties only this bucket. Initialize, however, reaches the whole underlying store. UserKey is
 * stored but plays no part in the forwarding.
 */
namespace DorraVex.Core.Store
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Proxy for automatic bucketing in cache.
	/// </summary>
	internal class CacheStoreBucketInjectorProxy : ICacheStore, IClearable
	{
		#region Fields: Private

		private readonly string _bucketId;
		private readonly IBucketedCacheStore _store;

		#endregion

		#region Constructors: Public

		public CacheStoreBucketInjectorProxy(string userKey, string bucketId, IBucketedCacheStore bucketedCacheStore) {
			UserKey = userKey;
			_bucketId = bucketId;
			_store = bucketedCacheStore ?? throw new ArgumentNullException(nameof(bucketedCacheStore));
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// User key.
		/// </summary>
		public string UserKey { get; }

		public object this[string key]
		{
			get => _store.Get(_bucketId, key);
			set => _store.Set(_bucketId, key, value);
		}

		public bool IsLocalCache => _store.IsLocalCache;

		#endregion

		#region Methods: Public

		public void Initialize(IDictionary<string, string> parameters) {
			_store.Initialize(parameters);
		}

		public void Clear() {
			_store.Clear(_bucketId);
		}

		public IDictionary<string, object> GetValues(IEnumerable<string> keys) {
			return _store.GetValues(_bucketId, keys);
		}

		public void Remove(string key) {
			_store.Remove(_bucketId, key);
		}

		/// <summary>
		/// The hash code is the wrapped store's, so proxies over the same store hash alike
		/// regardless of bucket; Equals compares the wrapped store with the argument.
		/// </summary>
		public override bool Equals(object obj) {
			return _store.Equals(obj);
		}

		public override int GetHashCode() {
			return _store.GetHashCode();
		}
		#endregion
	}
}
