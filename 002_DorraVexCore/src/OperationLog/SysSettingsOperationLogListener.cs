/*
 * Forwards system setting value changes to the operation logger; the other two notifications are
 * ignored.
 */
namespace DorraVex.Core.OperationLog
{
	using System;
	using DorraVex.Core.SystemSettings.Notification;
	using DorraVex.Core.SystemSettings.Objects;

	/// <exclude/>
	public class SysSettingsOperationLogListener : ISysSettingsListener
	{
		#region Methods: Public

		/// <exclude/>
		public void OnSysSettingsChanged(UserConnection userConnection,
				ISysSettings sysSettings) {
			}

		/// <exclude/>
		public void OnSysSettingsValueChanged(UserConnection userConnection,
				ISysSettings sysSettings, Guid sysAdminUnitId, object sysSettingsValue) {
					// Only a value set for the general root admin unit group is logged; values set
					// for any other user or role pass silently.
					if (sysAdminUnitId == SysAdminUnit.GeneralRootAdminUnitGroupId) {
						OperationLogger.Instance.LogSettingsEdit(userConnection, sysSettings, sysSettingsValue);
					}
				}

		/// <exclude/>
		public void OnSysSettingsRightsChanged(UserConnection userConnection,
				ISysSettings sysSettings,
				ISysSettingsRights sysSettingsRights) {
			}

		#endregion
	}
}
