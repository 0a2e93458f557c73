namespace DorraVex.Core.Store {
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Proxy for automatic bucketing in data stores.
	/// </summary>
	internal class DataStoreBucketInjectorProxy : IDataStore, IClearable
	{
		/// <summary>
		/// The identifier of the data store bucket.
		/// </summary>
		protected readonly string BucketId;

		/// <summary>
		/// Original store.
		/// </summary>
		protected readonly IBucketedDataStore Store;

		/// <summary>
		/// The bucket id may be null; only the store is required.
		/// </summary>
		public DataStoreBucketInjectorProxy(string bucketId, IBucketedDataStore bucketedDataStore) {
			BucketId = bucketId;
			Store = bucketedDataStore ?? throw new ArgumentNullException(nameof(bucketedDataStore));
		}

		public object this[string key]
		{
			get => Store.Get(BucketId, key);
			set => Store.Set(BucketId, key, value);
		}

		/// <summary>
		/// Lists only the keys of this proxy's bucket.
		/// </summary>
		public IEnumerable<string> Keys => Store.GetKeys(BucketId);

		public void Initialize(IDictionary<string, string> parameters) {
			Store.Initialize(parameters);
		}

		public void Remove(string key) {
			Store.Remove(BucketId, key);
		}

		public void Clear() {
			Store.Clear(BucketId);
		}
	}
}
