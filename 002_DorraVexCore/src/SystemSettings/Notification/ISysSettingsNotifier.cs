/*
 * Internal notifier whose three methods match the ISysSettingsListener callbacks one to one, each
 * taking the same arguments.
 */
using System;
using DorraVex.Core.SystemSettings.Objects;

namespace DorraVex.Core.SystemSettings.Notification
{
	internal interface ISysSettingsNotifier
	{
		void NotifyOnSysSettingsChanged(UserConnection userConnection, ISysSettings sysSettings);

		void NotifyOnSysSettingsValueChanged(UserConnection userConnection, ISysSettings sysSettings, Guid sysAdminUnitId, object sysSettingsValue);

		void NotifyOnSysSettingsRightsChanged(UserConnection userConnection, ISysSettings sysSettings, ISysSettingsRights sysSettingsRights);
	}
}
