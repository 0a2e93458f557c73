/*
 * Lazily builds bucket-injecting proxies over the request data, session data and session cache
 * stores found in Store, one proxy per field for each provider instance. Each field uses
 * double-checked locking with its own lock. The session id, and the user key, passed on the first
 * successful call become the proxy's bucket, and later calls get that same proxy whatever they
 * pass. If the registered store is not bucketed, the field stays null, null is returned and the
 * next call tries again.
 */
namespace DorraVex.Core.Store
{
	/// <summary>
	/// Storage provider, which supports splitting into buckets.
	/// </summary>
	internal class BucketedStoreProvider : IStoreProvider
	{
		#region Fields: Private

		private readonly object _requestDataLock = new object();
		private readonly object _sessionDataLock = new object();
		private readonly object _sessionCacheLock = new object();

		/// <summary>
		/// Null until first built; it is read outside the lock, so the common path needs no
		/// locking.
		/// </summary>
		private IDataStore _requestData;
		private IDataStore _sessionData;
		private ICacheStore _sessionCache;

		#endregion

		#region Methods: Public

		/// <summary>
		/// Gets the inner request data store.
		/// </summary>
		public IDataStore GetRequestDataStore(string sessionId) {
			if (_requestData == null) {
				lock (_requestDataLock) {
					if (_requestData == null) {
						if (Store.Data[DataLevel.Request] is IBucketedDataStore dataStore) {
							_requestData = new DataStoreBucketInjectorProxy(sessionId, dataStore);
						}
					}
				}
			}
			return _requestData;
		}

		/// <summary>
		/// Gets the inner session cache store.
		/// </summary>
		public ICacheStore GetSessionCacheStore(string userKey, string sessionId) {
			if (_sessionCache == null) {
				lock (_sessionCacheLock) {
					if (_sessionCache == null) {
						if (Store.Cache[CacheLevel.Session] is IBucketedCacheStore cacheStore) {
							_sessionCache = new CacheStoreBucketInjectorProxy(userKey, sessionId, cacheStore);
						}
					}
				}
			}
			return _sessionCache;
		}

		/// <summary>
		/// Gets the inner session data store.
		/// </summary>
		public IDataStore GetSessionDataStore(string sessionId) {
			if (_sessionData == null) {
				lock (_sessionDataLock) {
					if (_sessionData == null) {
						if (Store.Data[DataLevel.Session] is IBucketedDataStore dataStore) {
							_sessionData = new DataStoreBucketInjectorProxy(sessionId, dataStore);
						}
					}
				}
			}
			return _sessionData;
		}

		#endregion
	}
}
