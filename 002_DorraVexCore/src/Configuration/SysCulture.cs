/*
 * Loads the SysCulture table's Id, Name and Active columns once into the application cache,
 * turning each name into a CultureInfo. It serves the result as culture lists or as an Id-to-name
 * map. Two more cache keys hold projections built from that list on first request. A successful
 * insert, update or delete through this entity clears all three keys and reinitializes the
 * application culture, so the next read queries the table again.
 */
namespace DorraVex.Core.Configuration
{
	#region Class: SysCulture

	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Globalization;
	using System.Linq;

	using DorraVex.Common;
	using DorraVex.Common.Culture;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Factories;
	using DorraVex.Core.Store;

	public class SysCulture : SysBaseLookup
	{
		
		#region Constants: Internal
		
		internal const string SysCulturesCacheKey = "SysCultures";
		internal const string SysCultureEntitiesCacheKey = "SysCultureEntities";
		internal const string AppCulturesInfoCacheKey = "AppCulturesInfo";
		
		#endregion

		private IQueryExecutor _queryExecutor;

		#region Constructors: Public

		public SysCulture(UserConnection userConnection) : base(userConnection)
		{
			SchemaName = "SysCulture";
		}

		public SysCulture(SysCulture source) : base(source)
		{ }
		
		#endregion

		#region Properties: Internal

		internal IQueryExecutor QueryExecutor {
			// Created lazily from the current UserConnection on first read; the internal setter
			// lets another executor be supplied before any query runs.
			get => _queryExecutor ?? (_queryExecutor = new QueryExecutor(UserConnection));
			set => _queryExecutor = value;
		}

		#endregion

		#region Methods: Private

		private static IEnumerable<AppCultureInfo> GetAppCulturesInfo(UserConnection userConnection)
		{
			SysCulture sysCulture = new SysCulture(userConnection);
			IEnumerable<AppCultureInfo> appCulturesInfo = sysCulture.GetAppCulturesInfo();
			return appCulturesInfo;
		}

		#endregion

		internal IEnumerable<AppCultureInfo> GetAppCulturesInfo(bool useInactiveCultures = false)
		{
			IEnumerable<AppCultureInfo> appCulturesInfo = UserConnection.ApplicationCache[AppCulturesInfoCacheKey] as IEnumerable<AppCultureInfo>;
			if (appCulturesInfo == null) {
				List<AppCultureInfo> result = new List<AppCultureInfo>();
				Select select = new Select().Column("Id").Column("Name").Column("Active").From("SysCulture");
				select.InitializeParameters();
				QueryExecutor.ExecuteReader(select, dataReader => {
					while (dataReader.Read()) {
						Guid id = dataReader.GetColumnValue<Guid>("Id");
						string name = dataReader.GetColumnValue<string>("Name");
						bool active = dataReader.GetColumnValue<bool>("Active");
						// CultureInfo.GetCultureInfo throws CultureNotFoundException for a name
						// the runtime does not recognise, which aborts the whole load and leaves
						// nothing cached.
						AppCultureInfo appCultureInfo = new AppCultureInfo(CultureInfo.GetCultureInfo(name)) {
							Id = id,
							Active = active
						};
						result.Add(appCultureInfo);
					}
				});
				// The cached list holds every row, inactive ones included; filtering is applied
				// afterwards on each call.
				UserConnection.ApplicationCache[AppCulturesInfoCacheKey] = appCulturesInfo = result;
			}
			if (useInactiveCultures || GlobalAppSettings.UseInactiveCultures) {
				return appCulturesInfo;
			}
			// For rows ru-RU (active) and en-US (inactive), this returns only ru-RU; the Where is
			// deferred, so it runs over the cached list each time the result is enumerated.
			return appCulturesInfo.Where(appCultureInfo => appCultureInfo.Active);
		}

		#region Methods: Public

		public static IList<CultureInfo> GetCultures(UserConnection userConnection) {
			var serverConfigurationCultures = userConnection.ApplicationCache[SysCulturesCacheKey] as IList<CultureInfo>;
			if (serverConfigurationCultures == null) {
				// Built from the active-only set unless inactive cultures are enabled globally;
				// the setting's value at first call stays cached until a reset.
				serverConfigurationCultures = GetAppCulturesInfo(userConnection).Select(appCultureInfo => appCultureInfo.CultureInfo).ToList();
				userConnection.ApplicationCache[SysCulturesCacheKey] = serverConfigurationCultures;
			}
			return serverConfigurationCultures;
		}

		public static Dictionary<Guid, string> GetSysCultures(UserConnection userConnection) {
			var result = userConnection.ApplicationCache[SysCultureEntitiesCacheKey] as Dictionary<Guid, string>;
			if (result == null) {
				// Keyed by row Id; ToDictionary throws if two rows share an Id.
				result = GetAppCulturesInfo(userConnection).ToDictionary(appCultureInfo => appCultureInfo.Id,
					appCultureInfo => appCultureInfo.CultureInfo.Name);
				userConnection.ApplicationCache[SysCultureEntitiesCacheKey] = result;
			}
			return result;
		}

		public static void ResetSysCulturesCache(UserConnection userConnection) {
			// All three keys are removed together because the other two are projections of the
			// AppCulturesInfo list and would otherwise stay stale.
			userConnection.ApplicationCache.Remove(SysCulturesCacheKey);
			userConnection.ApplicationCache.Remove(SysCultureEntitiesCacheKey);
			userConnection.ApplicationCache.Remove(AppCulturesInfoCacheKey);
			userConnection.AppConnection.InitializeCulture();
		}
		
		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysCulture(this);
		}
		
		#endregion
		
		#region Methods: Public

		public override bool InsertToDB(bool skipLookupColumnValues = false, bool validateRequired = true) {
			bool result = base.InsertToDB(skipLookupColumnValues, validateRequired);
			// The cache is cleared only after a successful write, so a failed insert leaves cached
			// cultures untouched; update and delete below follow the same rule.
			if (result) {
				ResetSysCulturesCache(UserConnection);
			}
			return result;
		}

		public override bool UpdateInDB(bool validateRequired = true) {
			bool result = base.UpdateInDB(validateRequired);
			if (result) {
				ResetSysCulturesCache(UserConnection);
			}
			return result;
		}

		public override bool Delete(object keyValue) {
			bool result = base.Delete(keyValue);
			if (result) {
				ResetSysCulturesCache(UserConnection);
			}
			return result;
		}
		
		#endregion

	}
	
	#endregion

}
