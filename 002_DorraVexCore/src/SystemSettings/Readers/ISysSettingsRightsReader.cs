/*
 * Reads the rights of a setting, returning success and the rights through an out parameter.
 */
namespace DorraVex.Core.SystemSettings.Readers
{
	using DorraVex.Core.SystemSettings.Objects;

	internal interface ISysSettingsRightsReader
	{
		bool TryGetValue(ISysSettings settings, out ISysSettingsRights result);
	}
}
