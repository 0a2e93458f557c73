/*
 * Reads a setting value for an admin unit, returning success and the value through an out
 * parameter.
 */
namespace DorraVex.Core.SystemSettings.Readers
{
	using DorraVex.Core.SystemSettings.Objects;

	internal interface ISysSettingsValueReader
	{
		bool TryGetValue(ISysSettings settings, SysAdminUnit adminUnit, out object value);
	}
}
