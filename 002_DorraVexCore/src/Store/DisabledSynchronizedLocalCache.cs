namespace DorraVex.Core.Store
{
	using System;

	/// <summary>
	/// Represent a synchonized local cache, state depending on an environment setting.
	/// </summary>
	internal class DisabledSynchronizedLocalCache : ISynchronizedLocalCache
	{
		#region Constructors: Private

		private DisabledSynchronizedLocalCache() {
		}

		#endregion

		#region Properties: Internal

		/// <summary>
		/// Shared instance of the disabled cache.
		/// </summary>
		internal static ISynchronizedLocalCache Instance { get; } = new DisabledSynchronizedLocalCache();

		#endregion

		#region Methods: Public

		/// <summary>
		/// Nothing is cached: the init action runs on every call and its value is returned
		/// directly.
		/// </summary>
		public T GetOrInit<T>(string key, Action<ICacheEntry> initEntryAction) {
			var emptyCacheEntry = new CacheEntry();
			initEntryAction(emptyCacheEntry);
			return (T)emptyCacheEntry.Value;
		}

		/// <summary>
		/// Always reports a miss, so callers fall through to the persistent source.
		/// </summary>
		public bool TryGetValue<T>(string key, out T value) {
			value = default(T);
			return false;
		}

		public void Update<T>(string key, T value) { }

		public void Update<T>(string key, DateTimeOffset? absoluteExpiration, T value) { }

		public void Expire() { }

		public bool Remove(string key) {
			return false;
		}

		#endregion

	}
}
