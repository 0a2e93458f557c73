/*
 * Grants rights for ordinary connections. Holders of the CanManageSysSettings operation get
 * ManageAll. Others get per-setting rights only for their own admin unit, where reading and
 * changing depend on the operation codes stored in the setting's rights. A setting with no stored
 * rights, or with empty codes, is both readable and changeable.
 */
using System;
using System.Security;
using DorraVex.Core.SystemSettings.Managers;
using DorraVex.Core.SystemSettings.Notification;
using DorraVex.Core.SystemSettings.Objects;

namespace DorraVex.Core.SystemSettings.RightsEngine
{
	/// <inheritdoc cref="SysSettingsRightsEngine"/>
	internal class GeneralSysSettingsRightsEngine : UserSysSettingsRightsEngine
	{
		private const string CanManageSysSettingsOperationCode = "CanManageSysSettings";

		#region Constructors: Internal

		internal GeneralSysSettingsRightsEngine(UserConnection userConnection, ISysSettingsNotifier sysSettingsNotifier, 
			Guid executorAdminUnitId) : base(userConnection, sysSettingsNotifier, executorAdminUnitId)
		{
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Read is granted when no rights or no read code are stored, when the read code is
		/// allowed, or when the read-write code is allowed. For example, with the read code denied
		/// and the read-write code allowed, the result is still ReadSelfHierarchyValue.
		/// </summary>
		private SysSettingsRightsOperations GetReadValueRights(ISysSettingsRights settingsRights, Guid adminUnitId)
		{
			if (settingsRights == null)
			{
				return SysSettingsRightsOperations.ReadSelfHierarchyValue;
			}

			string readOperationCode = settingsRights.ReadOperationCode;
			string readWriteOperationCode = settingsRights.ReadWriteOperationCode;

			if (string.IsNullOrEmpty(readOperationCode))
			{
				return SysSettingsRightsOperations.ReadSelfHierarchyValue;
			}

			bool canReadSettingsValue = CanExecuteOperation(readOperationCode, adminUnitId);

			if (canReadSettingsValue)
			{
				return SysSettingsRightsOperations.ReadSelfHierarchyValue;
			}

			bool canReadSettingsValueByReadWriteRights =
				!string.IsNullOrEmpty(readWriteOperationCode)
				&& CanExecuteOperation(readWriteOperationCode, adminUnitId);

			if (canReadSettingsValueByReadWriteRights)
			{
				return SysSettingsRightsOperations.ReadSelfHierarchyValue;
			}

			return SysSettingsRightsOperations.None;
		}

		/// <summary>
		/// Change depends only on the read-write code, so an executor allowed just the read code
		/// gets None here.
		/// </summary>
		private SysSettingsRightsOperations GetWriteValueRights(ISysSettingsRights settingsRights, Guid adminUnitId)
		{
			if (settingsRights == null)
			{
				return SysSettingsRightsOperations.ChangeValue;
			}

			string readWriteOperationCode = settingsRights.ReadWriteOperationCode;

			if (string.IsNullOrEmpty(readWriteOperationCode))
			{
				return SysSettingsRightsOperations.ChangeValue;
			}

			bool canReadSettingsValueByReadWriteRights = CanExecuteOperation(readWriteOperationCode, adminUnitId);

			if (canReadSettingsValueByReadWriteRights)
			{
				return SysSettingsRightsOperations.ChangeValue;
			}

			return SysSettingsRightsOperations.None;
		}

		#endregion

		#region Methods: Protected

		/// <inheritdoc cref="UserSysSettingsRightsEngine.InternalGetSysSettingsRightsOperations(SysAdminUnit)"/>
		protected override SysSettingsRightsOperations InternalGetSysSettingsRightsOperations(SysAdminUnit executorAdminUnit)
		{
			// Without a setting, only ManageAll or None can come out.
			bool canManageSysSettings = CanExecuteOperation(CanManageSysSettingsOperationCode, executorAdminUnit.Id);

			return canManageSysSettings ? SysSettingsRightsOperations.ManageAll : SysSettingsRightsOperations.None;
		}

		/// <inheritdoc cref="UserSysSettingsRightsEngine.InternalGetSysSettingsRightsOperations(ISysSettings, SysAdminUnit, SysAdminUnit)"/>
		protected override SysSettingsRightsOperations InternalGetSysSettingsRightsOperations(
			ISysSettings settings, SysAdminUnit executorAdminUnit, SysAdminUnit adminUnit)
		{
			bool canManageSysSettings = CanExecuteOperation(CanManageSysSettingsOperationCode, executorAdminUnit.Id);

			if (canManageSysSettings)
			{
				return SysSettingsRightsOperations.ManageAll;
			}

			// Without the manage operation, a request concerning another unit gets nothing, not
			// even read.
			bool isCurrentAdminUnit = executorAdminUnit.Id == adminUnit.Id;

			if (!isCurrentAdminUnit)
			{
				return SysSettingsRightsOperations.None;
			}

			Guid adminUnitId = executorAdminUnit.Id;

			ISysSettingsRights settingsRights = GetSysSettingsRights(settings);

			SysSettingsRightsOperations readValueRights = GetReadValueRights(settingsRights, adminUnitId);

			SysSettingsRightsOperations writeValueRights = GetWriteValueRights(settingsRights, adminUnitId);

			// The two results are independent; for example, read allowed and change denied gives
			// ReadSelfHierarchyValue alone.
			return readValueRights | writeValueRights;
		}

		#endregion
	}
}
