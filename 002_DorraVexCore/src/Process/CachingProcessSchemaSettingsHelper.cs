namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using Common;
	using Store;

	/// <summary>
	/// Mechanism for caching the process schema settings helper.
	/// </summary>
	internal class CachingProcessSchemaSettingsHelper: IBaseProcessSchemaSettingsHelper
	{

		#region Constants: Private

		private const string DisabledProcessesCacheKey = "DisabledProcesses";

		#endregion

		#region Fields: Private

		private readonly IBaseProcessSchemaSettingsHelper _helper;
		private readonly ISynchronizedLocalCache _cache;
		/// <summary>
		/// Entry stays cached while it keeps being read within 12 hours.
		/// </summary>
		private readonly TimeSpan _cacheEntrySlidingExpiration = TimeSpan.FromHours(12);

		#endregion

		#region Constructors: Internal

		/// <summary>Initializes a new instance of the class.
		/// <param name="helper">Process schema settings helper.</param>
		/// <param name="cache">Synchronized local cache.</param>
		/// </summary>
		public CachingProcessSchemaSettingsHelper(IBaseProcessSchemaSettingsHelper helper, ISynchronizedLocalCache cache) {
			// Both dependencies are required; the checks throw when one is missing.
			ValidateUtilities.CheckDependencyNull(cache, "cache");
			ValidateUtilities.CheckDependencyNull(helper, "helper");
			_cache = cache;
			_helper = helper;
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Returns the synchronized local cache.
		/// </summary>
		internal static ISynchronizedLocalCache GetCache() {
			// Local-only cache, so each node keeps its own copy of the disabled list.
			var cache = CacheStoreUtilities.LocalOnly(Store.Cache, "BaseProcessSchemaSettingsHelper");
			return cache;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns a process state.
		/// </summary>
		/// <param name="sysSchemaId"><see cref="IBaseProcessSchema.UId"/></param>
		public bool GetIsProcessEnabled(Guid sysSchemaId) {
			var disabledProcesses = GetDisabledProcesses();
			return !disabledProcesses.ContainsKey(sysSchemaId);
		}

		/// <summary>
		/// Returns the processes that are excluded from execution. The first value in the pair is the schema <see cref="IBaseProcessSchema.UId"/>.
		/// </summary>
		public IDictionary<Guid, Guid> GetDisabledProcesses() {
			return _cache.GetOrInit<IDictionary<Guid, Guid>>(DisabledProcessesCacheKey, (cacheEntry) => {
				var disabledProcesses = _helper.GetDisabledProcesses();
				// Wrapped in a ConcurrentDictionary because callers mutate the cached dictionary
				// in place.
				cacheEntry.Value = new ConcurrentDictionary<Guid, Guid>(disabledProcesses);
				cacheEntry.SlidingExpiration = _cacheEntrySlidingExpiration;
			});
		}

		/// <summary>
		/// Adds the process schema to the exception list.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <param name="sysSchemaId"><see cref="IBaseProcessSchema.UId"/>.</param>
		public void DisableProcess(UserConnection userConnection, Guid sysSchemaId) {
			// The store is written first, and the cache is updated only if that succeeds.
			_helper.DisableProcess(userConnection, sysSchemaId);
			var disabledProcesses = GetDisabledProcesses();
			disabledProcesses[sysSchemaId] = sysSchemaId;
			_cache.Update(DisabledProcessesCacheKey, disabledProcesses);
		}

		/// <summary>
		/// Removes the process schema from the exception list.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <param name="sysSchemaId"><see cref="IBaseProcessSchema.UId"/>.</param>
		public void EnableProcess(UserConnection userConnection, Guid sysSchemaId) {
			_helper.EnableProcess(userConnection, sysSchemaId);
			var disabledProcesses = GetDisabledProcesses();
			// The cache is rewritten only when the id was actually in it.
			if (disabledProcesses.Remove(sysSchemaId)) {
				_cache.Update(DisabledProcessesCacheKey, disabledProcesses);
			}
		}
		#endregion

	}

}
