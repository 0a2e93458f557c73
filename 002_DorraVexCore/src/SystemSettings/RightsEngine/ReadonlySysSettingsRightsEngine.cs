/*
 * Gives view-only rights that depend solely on the current connection's CanViewConfiguration
 * operation, not on the admin units passed in. With it, the general check yields
 * ReadSelfHierarchyValue and every per-setting check yields ReadValue; without it, both yield
 * None. Reading a setting's rights requires that operation instead of the manage permission.
 */
using System;
using DorraVex.Core.SystemSettings.Managers;
using DorraVex.Core.SystemSettings.Notification;
using DorraVex.Core.SystemSettings.Objects;

namespace DorraVex.Core.SystemSettings.RightsEngine
{
	/// <inheritdoc cref="SysSettingsRightsEngine"/>
	internal class ReadonlySysSettingsRightsEngine : UserSysSettingsRightsEngine
	{
		private const string CanViewConfigurationOperationCode = "CanViewConfiguration";

		#region Constructors: Internal

		internal ReadonlySysSettingsRightsEngine(UserConnection userConnection, ISysSettingsNotifier sysSettingsNotifier,
			Guid executorAdminUnitId) : base(userConnection, sysSettingsNotifier, executorAdminUnitId)
		{
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Throws from the security engine when the operation is not allowed, unlike
		/// IsCanViewConfiguration, which returns a flag.
		/// </summary>
		private void CheckCanViewConfiguration()
		{
			UserConnection.DBSecurityEngine.CheckCanExecuteOperation(CanViewConfigurationOperationCode);
		}
		
		private bool IsCanViewConfiguration()
		{
			return UserConnection.DBSecurityEngine.GetCanExecuteOperation(CanViewConfigurationOperationCode);
		}

		#endregion

		#region Methods: Protected

		/// <inheritdoc cref="BaseSysSettingsRightsEngine.InternalGetSysSettingsRights"/>
		protected override ISysSettingsRights InternalGetSysSettingsRights(ISysSettings settings)
		{
			// Replaces the base manage check on the read path only; setting rights still goes
			// through the base check.
			CheckCanViewConfiguration();

			return GetSysSettingsRights(settings) ?? new SysSettingsRights();
		}

		protected override SysSettingsRightsOperations InternalGetSysSettingsRightsOperations(SysAdminUnit executorAdminUnit)
		{
			bool isCanViewConfiguration = IsCanViewConfiguration();

			if (!isCanViewConfiguration)
			{
				return SysSettingsRightsOperations.None;
			}

			return SysSettingsRightsOperations.ReadSelfHierarchyValue;
		}

		protected override SysSettingsRightsOperations InternalGetSysSettingsRightsOperations(
			ISysSettings settings, SysAdminUnit executorAdminUnit, SysAdminUnit adminUnit)
		{
			bool isCanViewConfiguration = IsCanViewConfiguration();

			if (!isCanViewConfiguration)
			{
				return SysSettingsRightsOperations.None;
			}

			// The setting and both admin units are ignored here.
			return SysSettingsRightsOperations.ReadValue;
		}

		#endregion
	}
}
