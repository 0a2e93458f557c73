/*
 * Resolves admin units before asking a subclass for rights. The executor id given at construction,
 * and for the per-unit overload the target id, are looked up through a SysAdminUnitManager built
 * on a data provider from the shared factory. A missing setting, executor or target unit yields
 * None without calling the subclass.
 */
using System;
using DorraVex.Core.SystemSettings.DataProvider;
using DorraVex.Core.SystemSettings.Managers;
using DorraVex.Core.SystemSettings.Notification;
using DorraVex.Core.SystemSettings.Objects;

namespace DorraVex.Core.SystemSettings.RightsEngine
{
	/// <inheritdoc cref="BaseSysSettingsRightsEngine"/>
	internal abstract class UserSysSettingsRightsEngine : BaseSysSettingsRightsEngine
	{
		#region Properties: Private

		private Guid ExecutorAdminUnitId { get; }

		private ISysAdminUnitManager AdminUnitManager { get; }

		#endregion

		#region Constructors: Protected

		protected UserSysSettingsRightsEngine(UserConnection userConnection, ISysSettingsNotifier sysSettingsNotifier,
			Guid executorAdminUnitId) : base(userConnection, sysSettingsNotifier)
		{
			ExecutorAdminUnitId = executorAdminUnitId;

			ISysSettingsDataProvider dataProvider = SysSettingsDataProviderFactory.Instance.Create(userConnection);

			AdminUnitManager = new SysAdminUnitManager(dataProvider);
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Turns the manager's try pattern into null when the unit is not found.
		/// </summary>
		private SysAdminUnit GetAdminUnit(Guid adminUnitId)
		{
			return AdminUnitManager.TryGetValue(adminUnitId, out var result)
				? result
				: null;
		}

		#endregion

		#region Methods: Protected

		/// <inheritdoc cref="BaseSysSettingsRightsEngine.GetSysSettingsRightsOperations()"/>
		protected override SysSettingsRightsOperations GetSysSettingsRightsOperations()
		{
			var executorAdminUnit = GetAdminUnit(ExecutorAdminUnitId);

			if (executorAdminUnit == null)
			{
				return SysSettingsRightsOperations.None;
			}

			return InternalGetSysSettingsRightsOperations(executorAdminUnit);
		}

		/// <inheritdoc cref="BaseSysSettingsRightsEngine.GetSysSettingsRightsOperations(string)"/>
		protected override SysSettingsRightsOperations GetSysSettingsRightsOperations(string settingsCode)
		{
			ISysSettings settings = GetSettings(settingsCode);

			if (settings == null)
			{
				return SysSettingsRightsOperations.None;
			}

			var executorAdminUnit = GetAdminUnit(ExecutorAdminUnitId);

			if (executorAdminUnit == null)
			{
				return SysSettingsRightsOperations.None;
			}

			// The executor is passed as both units, so subclass checks that compare unit ids
			// always treat this overload as the executor's own unit.
			return InternalGetSysSettingsRightsOperations(settings, executorAdminUnit, executorAdminUnit);
		}

		/// <inheritdoc cref="BaseSysSettingsRightsEngine.GetSysSettingsRightsOperations(string, Guid)"/>
		protected override SysSettingsRightsOperations GetSysSettingsRightsOperations(
			string settingsCode, Guid adminUnitId)
		{
			ISysSettings settings = GetSettings(settingsCode);

			if (settings == null)
			{
				return SysSettingsRightsOperations.None;
			}

			var executorAdminUnit = GetAdminUnit(ExecutorAdminUnitId);

			if (executorAdminUnit == null)
			{
				return SysSettingsRightsOperations.None;
			}

			var adminUnit = GetAdminUnit(adminUnitId);

			if (adminUnit == null)
			{
				return SysSettingsRightsOperations.None;
			}
			
			return InternalGetSysSettingsRightsOperations(settings, executorAdminUnit, adminUnit);
		}

		/// <summary>
		/// This hook is used by the general, setting-free check and receives a non-null executor.
		/// </summary>
		protected abstract SysSettingsRightsOperations InternalGetSysSettingsRightsOperations(
			SysAdminUnit executorAdminUnit);

		/// <summary>
		/// This hook receives a non-null setting, executor and target unit; the target may be the
		/// executor itself.
		/// </summary>
		protected abstract SysSettingsRightsOperations InternalGetSysSettingsRightsOperations(
			ISysSettings settings, SysAdminUnit executorAdminUnit, SysAdminUnit adminUnit);

		#endregion
	}
}
