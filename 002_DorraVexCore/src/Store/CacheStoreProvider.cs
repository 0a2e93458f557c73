namespace DorraVex.Core.Store {
	
	/// <summary>
	/// Cache provider.
	/// </summary>
	public class CacheStoreProvider : BaseStoreProvider<ICacheStore, CacheLevel> {
		#region Constructors: Public

		/// <summary>
		/// Cache provider constructor.
		/// </summary>
		public CacheStoreProvider() {
			// Every level starts with the shared empty store, so the indexer here never throws for
			// an unset level.
			foreach (CacheLevel level in System.Enum.GetValues(typeof(CacheLevel))) {
				this[level] = Empty;
			}
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Empty cache.
		/// </summary>
		public static ICacheStore Empty { get; } = new EmptyCacheStoreAdapter();

		#endregion

	}
}
