/*
 * Returns a setting's rights from the data provider's SettingsRights store, keyed by the setting
 * code. The result and the success flag come straight from TryGet.
 */
using DorraVex.Core.SystemSettings.DataProvider;
using DorraVex.Core.SystemSettings.Objects;

namespace DorraVex.Core.SystemSettings.Readers
{
	/// <inheritdoc cref="ISysSettingsRightsReader"/>
	internal class CacheSysSettingsRightsReader : ISysSettingsRightsReader
	{
		private ISysSettingsDataProvider DataProvider { get; }

		internal CacheSysSettingsRightsReader(ISysSettingsDataProvider dataProvider)
		{
			DataProvider = dataProvider;
		}

		/// <inheritdoc cref="ISysSettingsRightsReader.TryGetValue"/>
		public bool TryGetValue(ISysSettings settings, out ISysSettingsRights result)
		{
			return DataProvider.SettingsRights.TryGet(settings.Code, out result);
		}
	}
}
