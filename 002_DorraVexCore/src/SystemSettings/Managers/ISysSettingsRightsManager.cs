/*
 * Gets, sets, removes and actualizes the rights of a setting, and each operation reports success
 * as a boolean.
 */
namespace DorraVex.Core.SystemSettings.Managers
{
	using DorraVex.Core.SystemSettings.Objects;

	internal interface ISysSettingsRightsManager
	{
		bool TryGetValue(ISysSettings settings, out ISysSettingsRights result);

		bool TrySetValue(ISysSettings settings, ISysSettingsRights settingsRights);

		bool TryRemoveValue(ISysSettings settings);

		bool TryActualizeValues(ISysSettings settings);
	}
}
