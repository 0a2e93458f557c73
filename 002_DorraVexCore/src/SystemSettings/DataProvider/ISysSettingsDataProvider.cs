/*
 * Groups four keyed data items: settings, their values and their rights keyed by string, and admin
 * units keyed by Guid.
 */
namespace DorraVex.Core.SystemSettings.DataProvider
{
	using DorraVex.Core.SystemSettings.Objects;

	internal interface ISysSettingsDataProvider
	{
		IDataItem<string, ISysSettings> SysSettings { get; }

		IDataItem<string, SysSettingsValues> AllSettingsValues { get; }

		IDataItem<System.Guid, SysAdminUnit> AdminUnits { get; }

		IDataItem<string, ISysSettingsRights> SettingsRights { get; }
	}
}
