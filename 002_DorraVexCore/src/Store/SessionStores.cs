namespace DorraVex.Core.Store
{
	#region Class: SessionStores

	internal class SessionStores: ISessionStores
	{
		#region Fields: Private

		private readonly IStoreProvider _storeProvider;

		#endregion

		#region Methods: Private

		private static IStoreProvider CreateStoreProvider() {
			return new BucketedStoreProvider();
		}

		private void ClearSessionData(string sessionId) {
			// Clearing happens on the root store beneath any proxies; stores that are not
			// IClearable are skipped silently.
			var cleanallble = CacheStoreUtilities.GetRootStore(_storeProvider.GetSessionDataStore(sessionId)) as IClearable;
			cleanallble?.Clear();
		}

		private void ClearSessionCache(string sessionId) {
			// An empty user key is passed here, so only a store reachable without the user key is
			// cleared.
			var cleanallble = CacheStoreUtilities.GetRootStore(_storeProvider.GetSessionCacheStore(string.Empty, sessionId)) as IClearable;
			cleanallble?.Clear();
		}

		#endregion

		#region Constructors: Public

		public SessionStores()
			:this(CreateStoreProvider()) {
		}

		public SessionStores(IStoreProvider storeProvider) {
			_storeProvider = storeProvider;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Get infrastructure store, which exists in session's scope
		/// </summary>
		/// <param name="sessionId">
		/// Session Id
		/// </param>
		public IDataStore GetSessionDataStore(string sessionId) {
			return _storeProvider.GetSessionDataStore(sessionId);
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
			return _storeProvider.GetSessionCacheStore(userKey, sessionId);
		}

		public void Clear(string sessionId) {
			// The cache is cleared before the session data store.
			ClearSessionCache(sessionId);
			ClearSessionData(sessionId);
		}

		#endregion
	}

	#endregion
}
