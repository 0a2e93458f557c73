/*
 * Decides and changes who may work with a system setting's rights. The three public
 * CanExecuteOperation overloads ask a subclass for the granted SysSettingsRightsOperations flags
 * and test that every requested flag is present. Reading or writing a setting's rights first
 * resolves the setting by code and throws if it is missing, then requires ManageSysSettingsRights.
 * Writes go through a rights manager built on the connection's data provider and raise a
 * notification only when something changed.
 */
using System;
using System.Security;
using DorraVex.Common;
using DorraVex.Core.SystemSettings.DataProvider;
using DorraVex.Core.SystemSettings.Managers;
using DorraVex.Core.SystemSettings.Notification;
using DorraVex.Core.SystemSettings.Objects;

namespace DorraVex.Core.SystemSettings.RightsEngine
{
	/// <inheritdoc cref="ISysSettingsRightsEngine"/>
	internal abstract class BaseSysSettingsRightsEngine : ISysSettingsRightsEngine
	{
		#region Properties: Protected

		protected UserConnection UserConnection { get; }

		protected ISysSettingsNotifier SysSettingsNotifier { get; }

		protected ISysSettingsRightsManager SettingsRightsManager { get; }

		#endregion

		#region Constructors: Protected

		protected BaseSysSettingsRightsEngine(UserConnection userConnection, ISysSettingsNotifier sysSettingsNotifier)
		{
			ValidateUtilities.CheckArgumentNull(userConnection, nameof(userConnection));
			ValidateUtilities.CheckArgumentNull(sysSettingsNotifier, nameof(sysSettingsNotifier));

			UserConnection = userConnection;
			SysSettingsNotifier = sysSettingsNotifier;

			// A data provider is created from the shared factory for each engine, and the rights
			// manager works on it.
			ISysSettingsDataProvider dataProvider = SysSettingsDataProviderFactory.Instance.Create(userConnection);

			SettingsRightsManager = new SysSettingsRightsManager(userConnection, dataProvider);
		}

		#endregion

		#region Methods: Protected

		protected abstract SysSettingsRightsOperations GetSysSettingsRightsOperations();

		protected abstract SysSettingsRightsOperations GetSysSettingsRightsOperations(string settingsCode);

		protected abstract SysSettingsRightsOperations GetSysSettingsRightsOperations(string settingsCode, Guid adminUnitId);

		#endregion

		#region Methods: Private

		/// <summary>
		/// A missing setting becomes a user-facing ItemNotFoundException, with the requested code
		/// formatted into its localized message.
		/// </summary>
		private void CheckSysSettingsNull(ISysSettings settings, string settingsCode)
		{
			if (settings == null)
			{
				throw new ItemNotFoundException(string.Format(
					new LocalizableString("DorraVex.Core", "SysSettings.Exception.SysSettingNotFound"), settingsCode),
					MessageType.UserType);
			}
		}

		/// <summary>
		/// Goes through the flag test below, so the subclass's GetSysSettingsRightsOperations()
		/// decides; a result lacking ManageSysSettingsRights throws SecurityException.
		/// </summary>
		private void CheckCanManageSysSettings()
		{
			if (!CanExecuteOperation(SysSettingsRightsOperations.ManageSysSettingsRights))
			{
				throw new SecurityException(new LocalizableString("DorraVex.Core", 
					"SysSettings.Exception.CanNotManageSysSetting"));
			}
		}

		private bool InternalSetSysSettingsRights(ISysSettingsRights sysSettingsRights, ISysSettings settings)
		{
			CheckCanManageSysSettings();

			// A null rights object is treated as empty rights, which removes the stored rights
			// instead of setting them. In either case the notifier is called only when the manager
			// reports a change, and it receives the empty object rather than null.
			var resultSettingsRights = sysSettingsRights ?? new SysSettingsRights();

			bool isChanged = !resultSettingsRights.IsEmpty
				? SettingsRightsManager.TrySetValue(settings, resultSettingsRights)
				: SettingsRightsManager.TryRemoveValue(settings);

			if (isChanged)
			{
				SysSettingsNotifier.NotifyOnSysSettingsRightsChanged(UserConnection, settings, resultSettingsRights);
			}

			return isChanged;
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Возвращает объект системной настройки.
		/// </summary>
		/// <param name="code">Код системной настройки.</param>
		protected ISysSettings GetSettings(string code)
		{
			return SysSettingsMetaData.Fetch(UserConnection, code);
		}

		protected ISysSettingsRights GetSysSettingsRights(ISysSettings settings)
		{
			return SettingsRightsManager.TryGetValue(settings, out var result)
				? result
				: null;
		}

		/// <summary>
		/// A null or empty operation code denies. A SecurityException from the security engine
		/// check becomes false, while any other exception propagates.
		/// </summary>
		protected bool CanExecuteOperation(string operationCode, Guid adminUnitId)
		{
			if (string.IsNullOrEmpty(operationCode))
			{
				return false;
			}

			try
			{
				UserConnection.DBSecurityEngine.CheckCanExecuteOperation(operationCode, adminUnitId);
				return true;
			}
			catch (SecurityException)
			{
				return false;
			}
		}

		/// <summary>
		/// Overridable so that a subclass can replace the permission check. When no rights are
		/// stored, an empty SysSettingsRights is returned instead of null.
		/// </summary>
		protected virtual ISysSettingsRights InternalGetSysSettingsRights(ISysSettings settings)
		{
			CheckCanManageSysSettings();

			return GetSysSettingsRights(settings) ?? new SysSettingsRights();
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc cref="ISysSettingsRightsEngine.CanExecuteOperation(SysSettingsRightsOperations)"/>
		public bool CanExecuteOperation(SysSettingsRightsOperations operation)
		{
			// This is a subset test on flags. If the request combines two flags and only one is
			// granted, the masked value differs from the request and the answer is false.
			return (GetSysSettingsRightsOperations() & operation) == operation;
		}

		/// <inheritdoc cref="ISysSettingsRightsEngine.CanExecuteOperation(string, SysSettingsRightsOperations)"/>
		public bool CanExecuteOperation(string settingsCode, SysSettingsRightsOperations operation)
		{
			return (GetSysSettingsRightsOperations(settingsCode) & operation) == operation;
		}

		/// <inheritdoc cref="ISysSettingsRightsEngine.CanExecuteOperation(string, Guid, SysSettingsRightsOperations)"/>
		public bool CanExecuteOperation(string settingsCode, Guid adminUnitId, SysSettingsRightsOperations operation)
		{
			return (GetSysSettingsRightsOperations(settingsCode, adminUnitId) & operation) == operation;
		}

		/// <inheritdoc cref="ISysSettingsRightsEngine.GetSysSettingsRights(string)"/>
		public ISysSettingsRights GetSysSettingsRights(string code)
		{
			ISysSettings settings = GetSettings(code);

			CheckSysSettingsNull(settings, code);

			return InternalGetSysSettingsRights(settings);
		}

		/// <inheritdoc cref="ISysSettingsRightsEngine.SetSysSettingsRights"/>
		public bool SetSysSettingsRights(string settingsCode, ISysSettingsRights sysSettingsRights)
		{
			ISysSettings settings = GetSettings(settingsCode);

			CheckSysSettingsNull(settings, settingsCode);

			return InternalSetSysSettingsRights(sysSettingsRights, settings);
		}

		/// <inheritdoc cref="ISysSettingsRightsEngine.ActualizeRights"/>
		public bool ActualizeRights(string code)
		{
			// Unlike get and set, an unknown code returns false rather than throwing, and no
			// permission check or notification happens here.
			ISysSettings settings = GetSettings(code);

			return settings != null && SettingsRightsManager.TryActualizeValues(settings);
		}

		#endregion
	}
}
