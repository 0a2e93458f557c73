/*
 * Serves reads, writes, removal and refresh of system setting values for one user connection,
 * keyed by a setting code and, outside the default-value methods, an admin unit id. Each public
 * method first resolves the setting's metadata through SysSettingsMetaData. All but
 * ActualizeValues then ask the rights engine whether the operation is allowed, and only after that
 * hand the work to the value manager. The Try methods fold a missing setting, a missing admin unit
 * or a denied right into a false result with a null value, while the Get and Set methods throw for
 * each case. Successful writes and removals are reported through the notifier.
 */
using System;
using DorraVex.Common;
using DorraVex.Core.SystemSettings.Managers;
using DorraVex.Core.SystemSettings.Notification;
using DorraVex.Core.SystemSettings.Objects;
using DorraVex.Core.SystemSettings.RightsEngine;
using System.Security;

namespace DorraVex.Core.SystemSettings
{
	internal class SysSettingsEngine : ISysSettingsEngine
	{
		/// <summary>
		/// Rejects null arguments before storing them, then builds one data provider for the
		/// connection and passes that same instance to both the admin unit manager and the value
		/// manager.
		/// </summary>
		internal SysSettingsEngine(UserConnection userConnection, ISysSettingsRightsEngine rightsEngine, ISysSettingsNotifier sysSettingsNotifier)
		{
			ValidateUtilities.CheckArgumentNull(userConnection, nameof(userConnection));
			ValidateUtilities.CheckArgumentNull(rightsEngine, nameof(rightsEngine));
			ValidateUtilities.CheckArgumentNull(sysSettingsNotifier, nameof(sysSettingsNotifier));
			UserConnection = userConnection;
			RightsEngine = rightsEngine;
			SysSettingsNotifier = sysSettingsNotifier;
			var dataProvider = DataProvider.SysSettingsDataProviderFactory.Instance.Create(userConnection);
			AdminUnitManager = new SysAdminUnitManager(dataProvider);
			SysSettingsValueManager = new SysSettingsValueManager(userConnection, dataProvider);
		}

		private UserConnection UserConnection { get; }

		private ISysAdminUnitManager AdminUnitManager { get; }

		private ISysSettingsValueManager SysSettingsValueManager { get; }

		private ISysSettingsRightsEngine RightsEngine { get; }

		private ISysSettingsNotifier SysSettingsNotifier { get; }

		private ISysSettings GetSettings(string code)
		{
			return SysSettingsMetaData.Fetch(UserConnection, code);
		}

		/// <summary>
		/// Returns null instead of throwing when the id is unknown; callers turn that null into a
		/// false result or an ItemNotFoundException.
		/// </summary>
		private SysAdminUnit GetAdminUnit(Guid adminUnitId)
		{
			if (!AdminUnitManager.TryGetValue(adminUnitId, out SysAdminUnit adminUnit))
			{
				return null;
			}
			return adminUnit;
		}

		/// <summary>
		/// Overload without an admin unit, used by the default-value and whole-setting methods; the
		/// overload below scopes the check to one admin unit.
		/// </summary>
		private bool CheckRights(string code, SysSettingsRightsOperations checkingOperation)
		{
			return RightsEngine.CanExecuteOperation(code, checkingOperation);
		}

		private bool CheckRights(string code, Guid adminUnitId, SysSettingsRightsOperations checkingOperation)
		{
			return RightsEngine.CanExecuteOperation(code, adminUnitId, checkingOperation);
		}

		/// <inheritdoc cref="ISysSettingsEngine.TryGetSettingsValue(String, Guid, out Object)"/>
		public bool TryGetSettingsValue(string code, Guid adminUnitId, out object value)
		{
			// A null result means the code names no setting, and the method then falls through to
			// the false result without checking rights or reading values.
			ISysSettings settings = GetSettings(code);
			if (settings != null)
			{
				SysAdminUnit adminUnit = GetAdminUnit(adminUnitId);
				// The rights check runs only for a resolved admin unit, and it uses the id read
				// from that unit rather than the argument.
				if ((adminUnit != null)
					&& CheckRights(code, adminUnit.Id, SysSettingsRightsOperations.ReadSelfHierarchyValue))
				{
					return SysSettingsValueManager.TryGetValue(settings, adminUnit, out value);
				}
			}
			// Reached for an unknown code, an unknown admin unit or a denied read right, so
			// callers cannot tell these cases apart.
			value = null;
			return false;
		}

		/// <inheritdoc cref="ISysSettingsEngine.TryGetDefaultSettingsValue(String, out object)"/>
		public bool TryGetDefaultSettingsValue(string code, out object value)
		{
			ISysSettings settings = GetSettings(code);
			if (settings != null
				&& CheckRights(code, SysSettingsRightsOperations.ReadSelfHierarchyValue))
			{
				// Default values are kept against the general root admin unit group, so reading
				// the default means reading that group's value.
				SysAdminUnit defaultAdminUnit = SysAdminUnit.GetGeneralRootAdminUnitGroup();
				return SysSettingsValueManager.TryGetValue(settings, defaultAdminUnit, out value);
			}
			value = null;
			return false;
		}

		/// <inheritdoc cref="ISysSettingsEngine.GetSettingsValue(String, Guid)"/>
		public object GetSettingsValue(string code, Guid adminUnitId)
		{
			// The checks run in a fixed order: setting, then admin unit, then read right, then
			// value. The first step that fails decides which exception the caller sees.
			ISysSettings settings = GetSettings(code) ??
				throw new ItemNotFoundException(string.Format(new LocalizableString("DorraVex.Core", "SysSettings.Exception.SysSettingNotFound"), code));
			SysAdminUnit adminUnit = GetAdminUnit(adminUnitId) ??
				throw new ItemNotFoundException(string.Format(new LocalizableString("DorraVex.Core", "SysSettings.Exception.SysAdminUnitNotFound"), adminUnitId));
			if (!CheckRights(code, adminUnit.Id, SysSettingsRightsOperations.ReadSelfHierarchyValue))
			{
				throw new SecurityException(string.Format(new LocalizableString("DorraVex.Core", "SysSettings.Exception.CanNotReadSysSettingValues"), code));
			}
			// A stored value is still required after the rights check passes; if none is found,
			// this throws ItemNotFoundException instead of returning null.
			return SysSettingsValueManager.TryGetValue(settings, adminUnit, out object value)
				? value
				: throw new ItemNotFoundException(string.Format(new LocalizableString("DorraVex.Core", "SysSettings.Exception.SysSettingValueNotFound"),
					code));
		}

		/// <inheritdoc cref="ISysSettingsEngine.GetDefaultSettingsValue(String)"/>
		public object GetDefaultSettingsValue(string code)
		{
			ISysSettings settings = GetSettings(code) ??
				throw new ItemNotFoundException(string.Format(new LocalizableString("DorraVex.Core", "SysSettings.Exception.SysSettingNotFound"), code));
			if (!CheckRights(code, SysSettingsRightsOperations.ReadSelfHierarchyValue))
			{
				throw new SecurityException(string.Format(new LocalizableString("DorraVex.Core", "SysSettings.Exception.CanNotReadSysSettingValues"), code));
			}
			SysAdminUnit defaultAdminUnit = SysAdminUnit.GetGeneralRootAdminUnitGroup();
			return SysSettingsValueManager.TryGetValue(settings, defaultAdminUnit, out object value)
				? value
				: throw new ItemNotFoundException(string.Format(new LocalizableString("DorraVex.Core", "SysSettings.Exception.SysSettingValueNotFound"), code));
		}

		/// <inheritdoc cref="ISysSettingsEngine.SetSettingsValue(String, Guid, Object)"/>
		public bool SetSettingsValue(string code, Guid adminUnitId, object value)
		{
			ISysSettings settings = GetSettings(code) ??
				throw new ItemNotFoundException(string.Format(new LocalizableString("DorraVex.Core", "SysSettings.Exception.SysSettingNotFound"), code));
			SysAdminUnit adminUnit = GetAdminUnit(adminUnitId) ??
				throw new ItemNotFoundException(string.Format(new LocalizableString("DorraVex.Core", "SysSettings.Exception.SysAdminUnitNotFound"), adminUnitId));
			// Writing needs the ChangeValue right, which differs from the ReadSelfHierarchyValue
			// right that the readers check.
			if (!CheckRights(code, adminUnit.Id, SysSettingsRightsOperations.ChangeValue))
			{
				throw new SecurityException(string.Format(new LocalizableString("DorraVex.Core", "SysSettings.Exception.CanNotEditSysSettingValues"), code));
			}
			bool isSuccessfull = SysSettingsValueManager.TrySetValue(settings, adminUnit, value);
			if (isSuccessfull)
			{
				// Notifies only after the value manager reports success, passing the caller's
				// admin unit id and the new value. A failed write returns false and sends no
				// notification.
				SysSettingsNotifier.NotifyOnSysSettingsValueChanged(UserConnection, settings, adminUnitId, value);
			}
			return isSuccessfull;
		}

		/// <inheritdoc cref="ISysSettingsEngine.SetDefaultSettingsValue(String, Object)"/>
		public bool SetDefaultSettingsValue(string code, object value)
		{
			ISysSettings settings = GetSettings(code) ??
				throw new ItemNotFoundException(string.Format(new LocalizableString("DorraVex.Core", "SysSettings.Exception.SysSettingNotFound"), code));
			if (!CheckRights(code, SysSettingsRightsOperations.ChangeValue))
			{
				throw new SecurityException(string.Format(new LocalizableString("DorraVex.Core", "SysSettings.Exception.CanNotEditSysSettingValues"), code));
			}
			var defaultAdminUnit = SysAdminUnit.GetGeneralRootAdminUnitGroup();
			bool isSuccessfull = SysSettingsValueManager.TrySetValue(settings, defaultAdminUnit, value);
			if (isSuccessfull)
			{
				// The notification carries the root group's id, which matches the unit the value
				// was written to.
				SysSettingsNotifier.NotifyOnSysSettingsValueChanged(UserConnection, settings, defaultAdminUnit.Id, value);
			}
			return isSuccessfull;
		}

		/// <inheritdoc cref="ISysSettingsEngine.RemoveValues(String)"/>
		public bool RemoveValues(string code)
		{
			ISysSettings settings = GetSettings(code) ??
				throw new ItemNotFoundException(string.Format(new LocalizableString("DorraVex.Core", "SysSettings.Exception.SysSettingNotFound"), code));
			if (!CheckRights(code, SysSettingsRightsOperations.ChangeValue))
			{
				throw new SecurityException(string.Format(new LocalizableString("DorraVex.Core", "SysSettings.Exception.CanNotEditSysSettingValues"), code));
			}
			// Removes the values of the whole setting rather than one unit's value, so the broader
			// NotifyOnSysSettingsChanged is sent instead of the value-changed notice.
			bool isSuccessfull = SysSettingsValueManager.TryRemoveValues(settings);
			if (isSuccessfull)
			{
				SysSettingsNotifier.NotifyOnSysSettingsChanged(UserConnection, settings);
			}
			return isSuccessfull;
		}

		/// <inheritdoc cref="ISysSettingsEngine.ActualizeValues(String)"/>
		public bool ActualizeValues(string code)
		{
			ISysSettings settings = GetSettings(code);
			// Returns false for an unknown code; otherwise the result is whatever the value
			// manager reports, and no notification is sent.
			return settings != null && SysSettingsValueManager.TryActualizeValues(settings);
		}
	}
}
