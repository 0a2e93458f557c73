/*
 * Loads the system settings values for one setting code.
 */
namespace DorraVex.Core.SystemSettings.DbLoaders
{
	using DorraVex.Core.SystemSettings.Objects;

	internal interface IDbSysSettingsValuesLoader
	{
		SysSettingsValues Load(string code);
	}
}
