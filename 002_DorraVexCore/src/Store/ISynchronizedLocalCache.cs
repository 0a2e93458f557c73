/*
 * Typed local cache with get-or-initialize, try-get, update with an optional absolute expiration,
 * and a remove that returns a boolean.
 */
namespace DorraVex.Core.Store
{

	#region Interface: ISynchronizedLocalCache

	/// <summary>
	/// Synchronizes local cache with global.
	/// </summary>
	internal interface ISynchronizedLocalCache
	{

		#region Methods : Public

		/// <summary>
		/// The action receives an ICacheEntry whose value and expirations it can set.
		/// </summary>
		T GetOrInit<T>(string key, System.Action<ICacheEntry> initEntryAction);

		bool TryGetValue<T>(string key, out T value);

		void Update<T>(string key, T value);

		void Update<T>(string key, System.DateTimeOffset? absoluteExpiration, T value);

		bool Remove(string key);

		#endregion
	}

	#endregion
}
