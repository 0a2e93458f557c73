namespace DorraVex.Core.Store
{
	#region Class: StaticStoreProvider

	/// <summary>
	/// Ignores the session id and user key: every caller gets the same process-wide stores for each
	/// level.
	/// </summary>
	internal class StaticStoreProvider : IStoreProvider
	{
		#region Methods: Public

		public IDataStore GetRequestDataStore(string sessionId) {
			return Store.Data[DataLevel.Request];
		}

		/// <summary>
		/// Gets infrastructure store with session's scope. Data is not persisted
		/// </summary>
		/// <param name="sessionId">
		/// Session id
		/// </param>
		public IDataStore GetSessionDataStore(string sessionId) {
			return Store.Data[DataLevel.Session];
		}

		/// <summary>
		/// Get logic store, which exists in session's scope. Sessions of single user has shared cache.
		/// </summary>
		/// <param name="userKey">
		/// User Key
		/// </param>
		/// <param name="sessionId">
		/// Session Id
		/// </param>
		public ICacheStore GetSessionCacheStore(string userKey, string sessionId) {
			return Store.Cache[CacheLevel.Session];
		}

		#endregion
	}

	#endregion
}
