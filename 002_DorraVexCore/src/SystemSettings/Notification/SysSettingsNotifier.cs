/*
 * Broadcasts system-setting events to listeners resolved from the core container. Each public
 * method wraps its arguments in a call to the matching listener method and hands it to
 * OnSysSettingsEvent. That method resolves every registered ISysSettingsListener on each
 * notification and runs the call on each one in turn.
 */
namespace DorraVex.Core.SystemSettings.Notification
{
	using DorraVex.Core.DI;
	using DorraVex.Core.SystemSettings.Objects;
	using DorraVex.Common;
	using System;

	#region Class: SysSettingsNotifier

	internal class SysSettingsNotifier : ISysSettingsNotifier
	{
		private void OnSysSettingsEvent (Action<ISysSettingsListener> method) {
			CoreApiContainer.ResolveAll<ISysSettingsListener>().ForEach(method);
		}

		#region Methods: Public

		public void NotifyOnSysSettingsChanged(UserConnection userConnection, ISysSettings sysSettings) {
			OnSysSettingsEvent(listener => listener.OnSysSettingsChanged(userConnection, sysSettings));
		}
		
		public void NotifyOnSysSettingsValueChanged(UserConnection userConnection, ISysSettings sysSettings, 
			Guid sysAdminUnitId, object sysSettingsValue) {
			OnSysSettingsEvent(listener => listener.OnSysSettingsValueChanged(userConnection, sysSettings, 
				sysAdminUnitId, sysSettingsValue));
		}

		public void NotifyOnSysSettingsRightsChanged(UserConnection userConnection, ISysSettings sysSettings, 
			ISysSettingsRights sysSettingsRights) {
			OnSysSettingsEvent(listener => listener.OnSysSettingsRightsChanged(userConnection, sysSettings, 
			sysSettingsRights));
		}

		#endregion
	}

	#endregion
}
