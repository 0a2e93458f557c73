/*
 * Keeps a setting's cached rights in step by asking the data provider to reload them by setting
 * code. The rights object passed to TrySetValue is not read.
 */
using DorraVex.Core.SystemSettings.DataProvider;
using DorraVex.Core.SystemSettings.Objects;

namespace DorraVex.Core.SystemSettings.Writers
{
	internal class CacheSysSettingsRightsWriter : ISysSettingsRightsWriter
	{
		internal CacheSysSettingsRightsWriter(ISysSettingsDataProvider dataProvider)
		{
			DataProvider = dataProvider;
		}

		private ISysSettingsDataProvider DataProvider { get; }

		#region IsSysSettingsValueWriter Members

		public bool TrySetValue(ISysSettings settings, ISysSettingsRights settingsRights)
		{
			return DataProvider.SettingsRights.TryReload(settings.Code);
		}

		public bool TryRemoveValue(ISysSettings settings)
		{
			// Reports success exactly when the reload reports false.
			return !DataProvider.SettingsRights.TryReload(settings.Code);
		}

		public bool TryActualizeValues(ISysSettings settings)
		{
			return DataProvider.SettingsRights.TryReload(settings.Code);
		}

		#endregion
	}
}
