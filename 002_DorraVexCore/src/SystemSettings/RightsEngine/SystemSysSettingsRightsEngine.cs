/*
 * Gives the system engine full rights on system settings, except that a code whose setting cannot
 * be found gets no rights at all.
 */
namespace DorraVex.Core.SystemSettings.RightsEngine
{
	using System;
	using DorraVex.Core.SystemSettings.Notification;

	/// <summary>
	/// Define common SysSettings basic operation rights for system engine
	/// </summary>
	internal class SystemSysSettingsRightsEngine : BaseSysSettingsRightsEngine
	{
		internal SystemSysSettingsRightsEngine(UserConnection userConnection, ISysSettingsNotifier sysSettingsNotifier) :
			base(userConnection, sysSettingsNotifier) { }
		
		private SysSettingsRightsOperations InternalGetSysSettingsRightsOperations(string settingsCode)
		{		
			// A null lookup means no setting has this code, so no operation is allowed on it.
			if (GetSettings(settingsCode) == null)
			{
				return SysSettingsRightsOperations.None;
			}
			
			return SysSettingsRightsOperations.ManageAll;
		}

		protected override SysSettingsRightsOperations GetSysSettingsRightsOperations()
		{
			// With no code there is nothing to look up, so full rights are returned.
			return SysSettingsRightsOperations.ManageAll;
		}

		protected override SysSettingsRightsOperations GetSysSettingsRightsOperations(string settingsCode)
		{
			return InternalGetSysSettingsRightsOperations(settingsCode);
		}

		protected override SysSettingsRightsOperations GetSysSettingsRightsOperations(string settingsCode, Guid adminUnitId)
		{
			// The admin unit is ignored, so the result depends only on whether the setting exists.
			return InternalGetSysSettingsRightsOperations(settingsCode);
		}
	}
}
