/*
 * Keeps system-setting rights in step between the database and the cache. Reads come from the
 * cache reader only. Set, remove and actualize calls go to the database writer first and then to
 * the cache writer.
 */
namespace DorraVex.Core.SystemSettings.Managers
{
	using DorraVex.Common;
	using DorraVex.Core.SystemSettings.DataProvider;
	using DorraVex.Core.SystemSettings.Objects;
	using DorraVex.Core.SystemSettings.Readers;
	using DorraVex.Core.SystemSettings.Writers;
	using System.Collections.Generic;
	using System.Linq;

	#region Class: SysSettingsRightsManager

	internal class SysSettingsRightsManager : ISysSettingsRightsManager
	{
		#region Constructors: Internal

		internal SysSettingsRightsManager(UserConnection userConnection, ISysSettingsDataProvider dataProvider) {
			CacheReader = new CacheSysSettingsRightsReader(dataProvider);
			CacheWriter = new CacheSysSettingsRightsWriter(dataProvider);
			DbWriter = new DbSysSettingsRightsWriter(userConnection);
		}

		#endregion

		#region Properties: Private

		private ISysSettingsRightsReader CacheReader {
			get;
		}

		private ISysSettingsRightsWriter CacheWriter {
			get;
		}

		private ISysSettingsRightsWriter DbWriter {
			get;
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Order matters here. Enumerable.All stops at the first false, so when the database writer
		/// fails, the cache writer is not called and the cache is not changed for a write that
		/// never reached the database.
		/// </summary>
		private IEnumerable<ISysSettingsRightsWriter> GetWriters() {
			yield return DbWriter;
			yield return CacheWriter;
		}

		#endregion

		#region Methods: Public

		public bool TryGetValue(ISysSettings settings, out ISysSettingsRights result) {
			return CacheReader.TryGetValue(settings, out result);
		}

		public bool TrySetValue(ISysSettings settings, ISysSettingsRights settingsRights) {
			// Returns true only when both writers return true.
			return GetWriters().All(x => x.TrySetValue(settings, settingsRights));
		}

		public bool TryRemoveValue(ISysSettings settings) {
			return GetWriters().All(x => x.TryRemoveValue(settings));
		}

		public bool TryActualizeValues(ISysSettings settings) {
			return GetWriters().All(x => x.TryActualizeValues(settings));
		}

		#endregion
	}

	#endregion
}
