namespace DorraVex.Core.Store {

	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Proxy, which adds prefixes to the keys of the nested cacheStore.
	/// </summary>
	public abstract class KeyTransformerProxy : ICacheStoreProxy
	{
		#region Methods: Protected

		/// <summary>
		/// Converts external cache key to internal.
		/// </summary>
		/// <returns>Value in internal cache.</returns>
		protected abstract string TransformKey(string key);

		#endregion

		#region Properties: Public

		public virtual bool IsLocalCache
		{
			get { return CacheStore.IsLocalCache; }
		}

		public object this[string key]
		{
			get
			{
				key = TransformKey(key);
				return CacheStore[key];
			}
			set
			{
				key = TransformKey(key);
				CacheStore[key] = value;
			}
		}

		/// <summary>
		/// Cache store.
		/// </summary>
		public ICacheStore CacheStore { get; set; }

		#endregion

		#region Methods: Public

		/// <summary>
		/// Return all values for the given keys.
		/// </summary>
		/// <param name="keys">Keys for items.</param>
		/// <returns>Dictionary where: key is an original key in the cache, the value is an item from the cache that was wrapped with the proxy.
		/// (To work with the wrapped object, provided by proxy, you need to unwrap it first).</returns>
		public IDictionary<string, object> GetValues(IEnumerable<string> keys) {
			// The inner result must contain every transformed key, or the indexer below throws
			// KeyNotFoundException.
			var partlyTransformedKeys = CacheStore.GetValues(keys.Select(TransformKey));
			var result = new Dictionary<string, object>(partlyTransformedKeys.Count);
			foreach (var key in keys) {
				// Results are re-keyed by the caller's original keys; duplicate input keys throw
				// on Add.
				result.Add(key, partlyTransformedKeys[TransformKey(key)]);
			}
			return result;
		}

		/// <summary>
		/// Remove value by key in internal cache.
		/// </summary>
		/// <param name="key">Key.</param>
		public void Remove(string key)
		{
			CacheStore.Remove(TransformKey(key));
		}

		public virtual void Initialize(IDictionary<string, string> parameters)
		{
		}

		#endregion
	}
}
