/*
 * Declares a base store in which every key is addressed within a bucket id. It also declares a
 * cache variant that adds a batch value lookup per bucket, and a data variant that lists the keys
 * of a bucket.
 */
namespace DorraVex.Core.Store
{
	using System.Collections.Generic;

	internal interface IBucketedCacheStore : IBucketedStore, ICacheStore
	{
		IDictionary<string, object> GetValues(string bucketId, IEnumerable<string> keys);
	}

	internal interface IBucketedDataStore : IBucketedStore, IDataStore
	{
		IEnumerable<string> GetKeys(string bucketId);
	}

	internal interface IBucketedStore : IBaseStore
	{
		#region Methods: Public

		object Get(string bucketId, string key);

		void Set(string bucketId, string key, object value);

		void Remove(string bucketId, string key);

		void Clear(string bucketId);

		#endregion
	}
}
