/*
 * Routes reads and writes of system-setting values by the setting's IsCacheable flag. Cacheable
 * settings are read from the cache reader and written to the database, then the cache. Other
 * settings are read from and written to the database only. Actualization always runs both writers,
 * and values being set may first be converted to the setting's value type when a global flag is
 * on.
 */
namespace DorraVex.Core.SystemSettings.Managers
{
	using DorraVex.Core.DI;
	using DorraVex.Core.Entities;
	using DorraVex.Core.SystemSettings.DataProvider;
	using DorraVex.Core.SystemSettings.Objects;
	using DorraVex.Core.SystemSettings.Readers;
	using DorraVex.Core.SystemSettings.Writers;
	using System.Collections.Generic;
	using DorraVex.Common;
	using System.Linq;

	#region Class: SysSettingsValueManager

	internal class SysSettingsValueManager : ISysSettingsValueManager
	{
		#region Constructors: Internal

		internal SysSettingsValueManager(UserConnection userConnection, ISysSettingsDataProvider dataProvider) {
			CacheReader = new CacheSysSettingsValueReader(userConnection, dataProvider);
			CacheWriter = new CacheSysSettingsValueWriter(dataProvider);
			DbReader = new DbSysSettingsValueReader(userConnection);
			DbWriter = new DbSysSettingsValueWriter(userConnection);
		}

		#endregion

		#region Properties: Private

		private ISysSettingsValueReader CacheReader {
			get;
		}

		private ISysSettingsValueWriter CacheWriter {
			get;
		}

		private ISysSettingsValueReader DbReader {
			get;
		}

		private ISysSettingsValueWriter DbWriter {
			get;
		}

		#endregion

		#region Methods: Private

		private ISysSettingsValueReader GetReader(ISysSettings settings) {
			return settings.IsCacheable ? CacheReader : DbReader;
		}

		/// <summary>
		/// The database writer comes first in both branches. Since All stops at the first false, a
		/// failed database write leaves the cache untouched.
		/// </summary>
		private IEnumerable<ISysSettingsValueWriter> GetWriters(ISysSettings settings) {
			if (settings.IsCacheable) {
				yield return DbWriter;
				yield return CacheWriter;
			} else {
				yield return DbWriter;
			}
		}

		/// <summary>
		/// Ignores IsCacheable, so the cache writer is asked to actualize even settings that are
		/// not cacheable.
		/// </summary>
		private IEnumerable<ISysSettingsValueWriter> GetWritersForActualization() {
			yield return DbWriter;
			yield return CacheWriter;
		}

		/// <summary>
		/// Resolves the converter from the container on every call and converts by the value type
		/// name stored in the setting.
		/// </summary>
		private object ConvertObjectToDataValueType(ISysSettings settings, object value) {
			value = CoreApiContainer.Resolve<IDataValueTypeConverter>()
				.ConvertToDataValueType(value, settings.ValueTypeName);
			return value;
		}

		#endregion

		#region Methods: Public

		public bool TryGetValue(ISysSettings settings, SysAdminUnit adminUnit, out object value) {
			return GetReader(settings).TryGetValue(settings, adminUnit, out value);
		}

		public bool TrySetValue(ISysSettings settings, SysAdminUnit adminUnit, object value) {
			// Conversion happens once, before any writer runs, so the database and the cache
			// receive the same converted value.
			if (GlobalAppSettings.UseDataValueTypeConverterInSysSettingsEngine) {
				value = ConvertObjectToDataValueType(settings, value);
			}
			return GetWriters(settings).All(x => x.TrySetValue(settings, adminUnit, value));
		}

		public bool TryRemoveValues(ISysSettings settings) {
			return GetWriters(settings).All(x => x.TryRemoveValues(settings));
		}

		public bool TryActualizeValues(ISysSettings settings) {
			return GetWritersForActualization().All(x => x.TryActualizeValues(settings));
		}

		#endregion
	}

	#endregion
}
