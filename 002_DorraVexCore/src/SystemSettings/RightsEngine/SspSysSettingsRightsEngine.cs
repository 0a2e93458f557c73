/*
 * Serves SSP users. It grants nothing at the general level. Per setting, it grants only
 * ReadSelfHierarchyValue, and only when the setting is marked SSP-available and the request
 * concerns the executor's own admin unit.
 */
using System;
using DorraVex.Core.SystemSettings.Managers;
using DorraVex.Core.SystemSettings.Notification;
using DorraVex.Core.SystemSettings.Objects;

namespace DorraVex.Core.SystemSettings.RightsEngine
{
	/// <inheritdoc cref="SysSettingsRightsEngine"/>
	internal class SspSysSettingsRightsEngine : UserSysSettingsRightsEngine
	{
		#region Constructors: Internal

		internal SspSysSettingsRightsEngine(UserConnection userConnection, ISysSettingsNotifier sysSettingsNotifier, 
			Guid executorAdminUnitId) : base(userConnection, sysSettingsNotifier, executorAdminUnitId)
		{
		}

		#endregion

		#region Methods: Protected

		protected override SysSettingsRightsOperations InternalGetSysSettingsRightsOperations(
			SysAdminUnit executorAdminUnit)
		{
			// No operation is granted without a specific setting.
			return SysSettingsRightsOperations.None;
		}

		/// <inheritdoc cref="UserSysSettingsRightsEngine.InternalGetSysSettingsRightsOperations(ISysSettings, SysAdminUnit, SysAdminUnit)"/>
		protected override SysSettingsRightsOperations InternalGetSysSettingsRightsOperations(
			ISysSettings settings, SysAdminUnit executorAdminUnit, SysAdminUnit adminUnit)
		{
			// Both conditions must hold; if either fails, None is returned.
			if (!settings.IsSSPAvailable)
			{
				return SysSettingsRightsOperations.None;
			}

			if (executorAdminUnit.Id != adminUnit.Id)
			{
				return SysSettingsRightsOperations.None;
			}

			return SysSettingsRightsOperations.ReadSelfHierarchyValue;
		}

		#endregion
	}
}
