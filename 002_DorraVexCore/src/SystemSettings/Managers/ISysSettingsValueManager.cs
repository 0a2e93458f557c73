/*
 * Gets and sets a setting value for an admin unit, and removes or actualizes the values of a
 * setting; each operation reports success as a boolean.
 */
namespace DorraVex.Core.SystemSettings.Managers
{
	using DorraVex.Core.SystemSettings.Objects;

	internal interface ISysSettingsValueManager
	{
		bool TryGetValue(ISysSettings settings, SysAdminUnit adminUnit, out object value);

		bool TrySetValue(ISysSettings settings, SysAdminUnit adminUnit, object value);

		bool TryRemoveValues(ISysSettings settings);

		bool TryActualizeValues(ISysSettings settings);
	}
}
