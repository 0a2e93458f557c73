/*
 * Refreshes a setting's cached values by asking the data provider to reload them by setting code.
 * The admin unit and value passed to TrySetValue are not read.
 */
using DorraVex.Core.SystemSettings.DataProvider;
using DorraVex.Core.SystemSettings.Objects;

namespace DorraVex.Core.SystemSettings.Writers
{
	internal class CacheSysSettingsValueWriter : ISysSettingsValueWriter
	{
		internal CacheSysSettingsValueWriter(ISysSettingsDataProvider dataProvider)
		{
			DataProvider = dataProvider;
		}

		private ISysSettingsDataProvider DataProvider { get; }

		#region IsSysSettingsValueWriter Members

		public bool TrySetValue(ISysSettings settings, SysAdminUnit adminUnit, object value)
		{
			return DataProvider.AllSettingsValues.TryReload(settings.Code);
		}

		public bool TryRemoveValues(ISysSettings settings)
		{
			return !DataProvider.AllSettingsValues.TryReload(settings.Code);
		}

		public bool TryActualizeValues(ISysSettings settings)
		{
			// True when the reload outcome equals IsCacheable. A cacheable setting that reloads
			// gives true, and so does a non-cacheable one whose reload returns false; either
			// mismatch gives false.
			return DataProvider.AllSettingsValues.TryReload(settings.Code) == settings.IsCacheable;
		}

		#endregion
	}
}
