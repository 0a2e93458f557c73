/*
 * A cache store that keeps nothing: writes and removes are ignored, every read yields null, and
 * GetValues maps each requested key to null.
 */
namespace DorraVex.Core.Store {	
	using System.Collections.Generic;

	/// <summary>
	/// Empty cache adapter.
	/// </summary>
	public class EmptyCacheStoreAdapter : ICacheStore
	{
		#region Properties: Public

		public object this[string key]
		{
			get { return null; }
			set { }
		}

		public bool IsLocalCache {
			get { return false; }
		}

		public IDictionary<string, object> GetValues(IEnumerable<string> keys)
		{
			return CacheStoreUtilities.AdjustRawGetValuesResult(keys, null);
		}

		#endregion

		#region Methods: Public

		public void Remove(string key) {}

		public void Initialize(IDictionary<string, string> parameters) {}

		#endregion

	}
}
