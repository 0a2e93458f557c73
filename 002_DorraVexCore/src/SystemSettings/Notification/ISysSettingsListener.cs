/*
 * Public callback contract for settings changes. There is one call for a change to the setting
 * itself, one for a value change with the admin unit id and the value, and one for a rights
 * change.
 */
namespace DorraVex.Core.SystemSettings.Notification
{
	using System;
	using DorraVex.Core;
	using DorraVex.Core.SystemSettings.DataProvider;
	using DorraVex.Core.SystemSettings.Objects;

	public interface ISysSettingsListener
	{
		void OnSysSettingsChanged(UserConnection userConnection, ISysSettings sysSettings);

		void OnSysSettingsValueChanged(UserConnection userConnection, ISysSettings sysSettings, Guid sysAdminUnitId, object sysSettingsValue);

		void OnSysSettingsRightsChanged(UserConnection userConnection, ISysSettings sysSettings, ISysSettingsRights sysSettingsRights);
	}
}
