/*
 * Proxy that keeps values only in the local cache and drops them when a configured group is
 * invalidated in the shared store.
 */
namespace DorraVex.Core.Store
{
	#region Class: LocalCachingOnlyProxy

	internal class LocalCachingOnlyProxy : LocalCachingProxyBase
	{
		#region Constructors: Public

		public LocalCachingOnlyProxy(LocalCacheStorage cache, params string[] groupNames)
			: base(cache, groupNames) {
		}

		#endregion

		#region Properties: Public

		#region Indexers

		public override object this[string key] {
			get {
				// Passes no item names, so only group markers are read, and only when a local copy
				// exists.
				return GetValue(key, () => GetExpirationState(new string[0]));
			}
			set {
				// Nothing is written to the shared store.
				LocalCache[key] = new LocalCacheObject(value);
			}
		}

		#endregion

		#endregion
	}

	#endregion
}
