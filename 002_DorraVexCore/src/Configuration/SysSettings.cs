/*
 * Represents one system setting as an entity, with two paths chosen at each call by
 * GlobalAppSettings.FeatureUseSysSettingsEngine. When the flag is set, reads and writes go through
 * a settings engine, a rights engine and data-provider caches, all built on demand by factories.
 * When it is clear, reads go through UserConnection settings helpers, and writes run Update and
 * Insert queries against SysSettingsValue directly. An instance keeps its default value either in
 * _defValue (engine path) or in a companion SysSettingsValue entity; the Loaded, Inserted and
 * Updated handlers wired in the constructor load and save that value around the base entity's own
 * load and save. Static methods work on a setting code, and instance methods pass their own Code
 * to the same paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using DorraVex.Common;
using DorraVex.Core.Configuration;
using DorraVex.Core.DB;
using DorraVex.Core.Entities;
using DorraVex.Core.OperationLog;
using DorraVex.Core;
using DorraVex.Core.Store;
using DorraVex.Core.SystemSettings;
using DorraVex.Core.SystemSettings.DataProvider;
using DorraVex.Core.SystemSettings.Notification;
using DorraVex.Core.SystemSettings.Objects;
using DorraVex.Core.SystemSettings.RightsEngine;

namespace DorraVex.Core.Configuration {

	#region Class: SysSettings

	/// <exclude/>
	public class SysSettings : SysCodeLookup, ISysSettings
	{
		/// <summary>
		/// Companion row that holds the default value (IsDef true) on the non-engine path; DefValue
		/// reads and writes its column named by ValueFieldName.
		/// </summary>
		private readonly SysSettingsValue _settingsDefValue;
		/// <summary>
		/// Set by the DefValue setter. UpdateDefValue and the engine branch of UpdateInDB read it
		/// to decide whether the default must be saved. InsertSettingsDefInfo clears it once the
		/// default row is written.
		/// </summary>
		private bool _isDefValueChanged = false;

		/// <summary>
		/// The rights check runs first and throws SecurityException when ManageSysSettings is
		/// denied, so no instance is built without passing it. The three event subscriptions tie
		/// saving the default value to the base entity's load, insert and update.
		/// </summary>
		public SysSettings(UserConnection userConnection, bool isSystemUser) : base(userConnection) {
			SchemaName = "SysSettings";
			CheckCanManageSysSettings(UserConnection, isSystemUser);
			_settingsDefValue = new SysSettingsValue(userConnection);
			Loaded += LoadDefValue;
			Inserted += InsertSettingsDefInfo;
			Updated += UpdateDefValue;
		}

		/// <summary>
		/// Same as the two-argument constructor with isSystemUser set to true.
		/// </summary>
		public SysSettings(UserConnection userConnection) : this(userConnection, true) {}

		/// <summary>
		/// Used by Clone. It runs no rights check and subscribes no handlers, and _settingsDefValue
		/// is not assigned here.
		/// </summary>
		public SysSettings(SysSettings source) : base(source) {}

		/// <summary>
		/// A separate flag marks the cache as filled, because the field is reset to null by the
		/// ValueTypeName setter.
		/// </summary>
		private bool _isDBDataValueTypeInitialized;
		private DBDataValueType _dbDataValueType;
		internal DBDataValueType DBDataValueType {
			get {
				if (!_isDBDataValueTypeInitialized) {
					// Resolved by ValueTypeName and cast to DBDataValueType. The cast throws if
					// the manager returns another kind of value type.
					_dbDataValueType = (DBDataValueType)UserConnection.DataValueTypeManager.GetInstanceByName(ValueTypeName);
					_isDBDataValueTypeInitialized = true;
				}
				return _dbDataValueType;
			}
		}

		private string _valueFieldName;
		/// <summary>
		/// Name of the SysSettingsValue column that stores this setting's value: the base DB type
		/// name plus "Value". For example, a base type named "Integer" gives "IntegerValue". The
		/// result is cached until ValueTypeName changes.
		/// </summary>
		internal string ValueFieldName {
			get {
				if (!string.IsNullOrEmpty(_valueFieldName)) {
					return _valueFieldName;
				}
				_valueFieldName = DBDataValueType.GetBaseDBType().Name + "Value";
				return _valueFieldName;
			}
		}

		public string ValueTypeName {
			get {
				return GetTypedColumnValue<string>("ValueTypeName");
			}
			set {
				SetColumnValue("ValueTypeName", value);
				// Compares the new value with the old column value; only a real change clears the
				// cached column name and value type, so both are resolved again on next read.
				if (!string.Equals(GetTypedOldColumnValue<string>("ValueTypeName"), value)) {
					_valueFieldName = null;
					_isDBDataValueTypeInitialized = false;
					_dbDataValueType = null;
				}
			}
		}

		/// <summary>
		/// Read from the value type resolved by ValueTypeName.
		/// </summary>
		public bool IsLookupType => DBDataValueType.IsLookup;

		public Guid SysFolderId {
			get {
				return GetTypedColumnValue<Guid>("SysFolderId");
			}
			set {
				SetColumnValue("SysFolderId", value);
				// Drops the cached folder entity, so the next SysFolder read loads the one
				// matching the new id.
				_sysFolder = null;
			}
		}

		public string SysFolderName {
			get {
				return GetTypedColumnValue<string>("SysFolderName");
			}
			set {
				SetColumnValue("SysFolderName", value);
				// A folder that is already loaded is kept and renamed, not discarded.
				if (_sysFolder != null) {
					_sysFolder.Name = value;
				}
			}
		}

		private SysSettingsFolder _sysFolder;
		public SysSettingsFolder SysFolder {
			get {
				// Loaded once from the lookup column entities. The result is null when that entity
				// is not a SysSettingsFolder.
				return _sysFolder ?? (_sysFolder = LookupColumnEntities.GetEntity("SysFolder") as SysSettingsFolder);
			}
		}
		
		public bool IsPersonal {
			get {
				return GetTypedColumnValue<bool>("IsPersonal");
			}
			set {
				SetColumnValue("IsPersonal", value);
			}
		}

		public bool IsCacheable {
			get {
				return GetTypedColumnValue<bool>("IsCacheable");
			}
			set {
				SetColumnValue("IsCacheable", value);
			}
		}

		public Guid ReferenceSchemaUId {
			get {
				return GetTypedColumnValue<Guid>("ReferenceSchemaUId");
			}
			set {
				SetColumnValue("ReferenceSchemaUId", value);
			}
		}

		public bool IsSSPAvailable {
			get {
				return GetTypedColumnValue<bool>("IsSSPAvailable");
			}
			set {
				SetColumnValue("IsSSPAvailable", value);
			}
		}

		/// <summary>
		/// Default value on the engine path; null means none was set, and the getter then falls
		/// back to the value type's own DefValue.
		/// </summary>
		private object _defValue;
		public object DefValue {
			get {
				if (GlobalAppSettings.FeatureUseSysSettingsEngine) {
					return _defValue ?? UserConnection.DataValueTypeManager.GetInstanceByName(ValueTypeName).DefValue;
				}
				// On the non-engine path the value comes from the companion entity's column.
				// SecureText values pass through GetValueForLoad, which mirrors the
				// GetValueForSave call in the setter.
				object value = _settingsDefValue.GetColumnValue(ValueFieldName);
				return ValueTypeName == "SecureText" ? DBDataValueType.GetValueForLoad(UserConnection, value) : value;
			}
			set {
				if (GlobalAppSettings.FeatureUseSysSettingsEngine) {
					// Leaves everything as is when both values are null or Equals reports them
					// equal, so an unchanged assignment neither sets the flag nor marks the entity
					// changed.
					if (_defValue == null && value == null) {
						return;
					}
					if (_defValue != null && value != null && _defValue.Equals(value)) {
						return;
					}
					_defValue = value;
					_isDefValueChanged = true;
					// The entity is marked Changed even when no column of its own was set, so a
					// change to the default value alone still counts as a change.
					if (StoringState == StoringObjectState.UnChanged) {
						StoringState = StoringObjectState.Changed;
					}
					return;
				}
				// Binary defaults are written as a stream; the cast throws InvalidCastException
				// when a non-null value is not a Stream.
				if (string.CompareOrdinal(ValueTypeName, "Binary") == 0) {
					_settingsDefValue.SetStreamValue(ValueFieldName, (Stream)value);
				} else if (ValueTypeName == "SecureText") {
					_settingsDefValue.SetColumnValue(ValueFieldName, DBDataValueType.GetValueForSave(UserConnection, value));
				} else {
					_settingsDefValue.SetColumnValue(ValueFieldName, value);
				}
				if (StoringState == StoringObjectState.UnChanged) {
					StoringState = StoringObjectState.Changed;
				}
				_isDefValueChanged = true;
			}
		}

		/// <summary>
		/// Reacts only to the code "UserSessionTimeout" with a boxed int. For example, a value of
		/// 30 sets GlobalAppSettings.UserSessionTimeout to 30, while a long 30L or any other code
		/// is ignored.
		/// </summary>
		private static void OnDefValueChanged(string code, object defValue) {
			if (code == "UserSessionTimeout" && defValue is int) {
				var userSessionTimeout = (int)defValue;
				GlobalAppSettings.UserSessionTimeout = userSessionTimeout;
			}
		}

		/// <summary>
		/// Updates only the IsDef = true row of the setting. When no such row exists, nothing is
		/// written and no row is inserted. It then runs the session-timeout hook and resets the
		/// cached value for the code.
		/// </summary>
		private static void InternalSetDefSettingsValue(UserConnection userConnection, SysSettings settings, object value) {
			string valueField = settings.ValueFieldName;
			var updateQuery = new Update(userConnection, "SysSettingsValue")
				.Set(valueField, Column.Parameter(value, settings.ValueTypeName))
				.Where("SysSettingsId").IsEqual(Column.Parameter(settings.Id))
				.And("IsDef").IsEqual(Column.Parameter(true));
			updateQuery.Execute();
			OnDefValueChanged(settings.Code, value);
			userConnection.ResetSettingsCache(settings.Code);
		}

		/// <summary>
		/// Upsert of a per-admin-unit value. It first updates the non-default row for this setting
		/// and unit; if no row was affected, it inserts one and places it with
		/// tsp_SetRecordPosition. The settings cache for the code is reset in both cases.
		/// </summary>
		private static void InternalSetSettingsValue(UserConnection userConnection, Guid adminUnitId, SysSettings settings, object value) {
			#region SetValue
			string valueField = settings.ValueFieldName;
			DataValueTypeManager dataValueTypeManager = userConnection.DataValueTypeManager;
			// The parameter carries the setting's own value type, so the provider binds it with
			// that type, not one inferred from the value.
			var valueParam = new QueryParameter {
				Name = "SysSettingsValue",
				ValueType = dataValueTypeManager.GetInstanceByName(settings.ValueTypeName)
			};
			// Binary values are copied from the given stream into a MemoryStream, which then
			// becomes the parameter value.
			if (string.CompareOrdinal(valueField, "BinaryValue") == 0) {
				var stream = value as Stream;
				var ms = new MemoryStream();
				StreamUtilities.Write(stream, ms);
				valueParam.Value = ms;
			} else {
				valueParam.Value = value;
			}
			var updateQuery = new Update(userConnection, "SysSettingsValue")
				.Set(valueField, valueParam)
				.Where("SysSettingsId").IsEqual(Column.Parameter(settings.Id))
				.And("SysAdminUnitId").IsEqual(Column.Parameter(adminUnitId))
				.And("IsDef").IsEqual(Column.Parameter(false));
			int affectedRows = updateQuery.Execute();
			#endregion
			// Zero affected rows means no value row yet exists for this setting and admin unit.
			if (affectedRows == 0) {
				#region InsertValue
				if (string.CompareOrdinal(valueField, "BinaryValue") == 0) {
					var stream = value as Stream;
					var ms = new MemoryStream();
					StreamUtilities.Write(stream, ms);
					valueParam.Value = ms;
				}
				// CreatedOn and ModifiedOn share one parameter, so both get the same DateTime.Now
				// local time.
				var now = new QueryParameter("now", DateTime.Now, "DateTime");
				var currentUserId = new QueryParameter("currentUserId", userConnection.CurrentUser.ContactId);
				// The id is made here, not by the database, because the stored procedure below
				// needs it to find the new row.
				var id = Guid.NewGuid();
				var insertQuery = new Insert(userConnection)
					.Into("SysSettingsValue")
					.Set("Id", Column.Parameter(id))
					.Set("CreatedOn", now)
					.Set("CreatedById", currentUserId)
					.Set("ModifiedOn", now)
					.Set("ModifiedById", currentUserId)
					.Set("SysSettingsId", Column.Parameter(settings.Id))
					.Set("SysAdminUnitId", Column.Parameter(adminUnitId))
					.Set("IsDef", Column.Parameter(false))
					.Set(valueField, valueParam);
				insertQuery.Execute();

				// Places the new row at position 0 among the rows grouped by SysSettingsId; the
				// default row, by contrast, is saved with position int.MaxValue in
				// InsertSettingsDefInfo.
				var storedProcedure = (StoredProcedure) new StoredProcedure(userConnection, "tsp_SetRecordPosition")
					.WithParameter("TableName", "SysSettingsValue")
					.WithParameter("PrimaryColumnName", "Id")
					.WithParameter("PrimaryColumnValue", id)
					.WithParameter("GrouppingColumnNames", "SysSettingsId")
					.WithParameter("Position", 0);
				// The procedure is called in the DB engine's system package.
				storedProcedure.PackageName = userConnection.DBEngine.SystemPackageName;
				storedProcedure.Execute();
				#endregion
			}
			userConnection.ResetSettingsCache(settings.Code);
		}

		/// <summary>
		/// isSystemUser false is what the *WithRightsChecking methods pass, so the engine applies
		/// the current user's rights; the other callers pass true.
		/// </summary>
		private static ISysSettingsRightsEngine CreateSysSettingsRightsEngine(UserConnection userConnection, bool isSystemUser) {
			return SysSettingsRightsEngineFactory.Instance.Create(userConnection, isSystemUser);
		}

		private static ISysSettingsEngine CreateSysSettingsEngine(UserConnection userConnection, bool isSystemUser) {
			return SysSettingsEngineFactory.Instance.Create(userConnection, isSystemUser);
		}

		private static ISysSettingsNotifier GetSysSettingsNotifier() {
			return new SysSettingsNotifier();
		}

		/// <summary>
		/// Static so the constructor and ClearCacheWithRightsChecking can both use it; denial
		/// throws SecurityException with a localizable message.
		/// </summary>
		private static void CheckCanManageSysSettings(UserConnection userConnection, bool isSystemUser) {
			if (!CreateSysSettingsRightsEngine(userConnection, isSystemUser).CanExecuteOperation(
				SysSettingsRightsOperations.ManageSysSettings)) {
				throw new SecurityException(new LocalizableString("DorraVex.Core", "SysSettings.Exception.CanNotManageSysSetting"));
			}
		}

		/// <summary>
		/// Static form of ValueFieldName for callers that hold only a value type name; it computes
		/// the same name each time without caching.
		/// </summary>
		private static string GetValueColumnName(UserConnection userConnection, string valueTypeName) {
			return ((DBDataValueType)userConnection.DataValueTypeManager.GetInstanceByName(valueTypeName)).GetBaseDBType().Name + "Value";
		}
		
		/// <summary>
		/// Sends a metadata snapshot built from this instance's current state to a new notifier.
		/// </summary>
		private void NotifyOnSysSettingsChanged() {
			var sysSettingsNotifier = GetSysSettingsNotifier();
			var sysSettingsMetaData = new SysSettingsMetaData(this);
			sysSettingsNotifier.NotifyOnSysSettingsChanged(UserConnection, sysSettingsMetaData);
		}

		/// <summary>
		/// On the engine path the default is fetched from the engine by Code into _defValue.
		/// Otherwise each companion column is paired with a column of the loaded data source, so
		/// the query that loaded this record must also return the default row's columns.
		/// </summary>
		private void LoadDefValue(object sender, EntityAfterLoadEventArgs e) {
			if (GlobalAppSettings.FeatureUseSysSettingsEngine) {
				CreateSysSettingsEngine(UserConnection, true).TryGetDefaultSettingsValue(Code, out _defValue);
				return;
			}
			var schemaColumnMap = new EntitySchemaColumnMap {
				{ "SysSettingsId", "Id"},
				{ "Id", "SettingsValueId" },
				{ "SysAdminUnitId", "SysAdminUnitId" },
				{ "IsDef", "IsDef" },
				{ "TextValue", "TextValue" },
				{ "IntegerValue", "IntegerValue" },
				{ "FloatValue", "FloatValue" },
				{ "BooleanValue", "BooleanValue" },
				{ "DateTimeValue", "DateTimeValue" },
				{ "GuidValue", "GuidValue" },
				{ "BinaryValue", "BinaryValue" }
			};
			_settingsDefValue.Load(e.DataSource, schemaColumnMap);
		}

		/// <summary>
		/// Runs after the base insert on the non-engine path only. It saves the companion default
		/// row linked to the new Id, under the general root admin unit group, with IsDef true and
		/// position int.MaxValue. It then clears the flag so the next update does not save it
		/// again.
		/// </summary>
		private void InsertSettingsDefInfo(object sender, EntityAfterEventArgs e) {
			if (GlobalAppSettings.FeatureUseSysSettingsEngine) {
				return;
			}
			_settingsDefValue.SysSettingsId = Id;
			_settingsDefValue.SysAdminUnitId = UserConnection.GeneralRootAdminUnitGroupId;
			_settingsDefValue.IsDef = true;
			_settingsDefValue.Position = int.MaxValue;
			_settingsDefValue.Save(true, true);
			_isDefValueChanged = false;
		}

		/// <summary>
		/// Runs after the base update on the non-engine path, and only when DefValue was set since
		/// the last save.
		/// </summary>
		private void UpdateDefValue(object sender, EntityAfterEventArgs e) {
			if (GlobalAppSettings.FeatureUseSysSettingsEngine) {
				return;
			}
			if (!_isDefValueChanged)  {
				return;
			}
			object newValue = null;
			// Takes the first changed column with General usage as the new value for the log. A
			// Binary column stops the loop but leaves newValue null, so no stream is logged.
			foreach (EntityColumnValue change in _settingsDefValue.GetChangedColumnValues()) {
				if (change.Column.UsageType == EntitySchemaColumnUsageType.General) {
					if (change.Column.DataValueType.Name != "Binary") {
						newValue = change.Value;
					}
					break;
				}
			}
			// The companion row is saved before logging and before the cache reset, so both see
			// the stored value.
			_settingsDefValue.Save(true, true);
			OperationLogger.Instance.LogSettingsEdit(UserConnection, this, newValue);
			UserConnection.ResetSettingsCache(Code);
		}

		/// <summary>
		/// Clears SSP available settings cache.
		/// </summary>
		private void ResetSSPAvailableSettingsCache() {
			// Removes the "SSPAvailableSettings" entry, with local caching enabled, after every
			// non-engine insert, update and delete.
			UserConnection.ApplicationCache
				.WithLocalCaching()
				.Remove("SSPAvailableSettings");
		}
		
		/// <summary>
		/// Checks if the settings value actualization is needed after save.
		/// </summary>
		/// <returns>Returns True if actualization is needed, otherwise False.</returns>
		private bool NeedActualizeSettingsValuesAfterSave() {
			// Only an IsCacheable change asks for actualization; UpdateInDB checks this only when
			// the default value did not change.
			return ColumnValues.GetByName("IsCacheable").IsChanged;
		}
		#region ISysSettings new methods

		/// <summary>
		/// This and the other internal engine methods below throw NotImplementedException when the
		/// engine flag is off.
		/// </summary>
		internal static IEnumerable<ISysSettings> GetAll(UserConnection userConnection) {
			if (!GlobalAppSettings.FeatureUseSysSettingsEngine) {
				throw new NotImplementedException();
			}
			// Projects the Value of each entry the data provider returns.
			return SysSettingsDataProviderFactory.Instance
				.Create(userConnection)
				.SysSettings.GetAll().Select(x => x.Value);
		}

		internal static ISysSettings Fetch(UserConnection userConnection, string code) {
			if (!GlobalAppSettings.FeatureUseSysSettingsEngine) {
				throw new NotImplementedException();
			}
			return SysSettingsMetaData.Fetch(userConnection, code);
		}

		internal static bool TryGetDefValue(UserConnection userConnection, string code, out object value) {
			if (!GlobalAppSettings.FeatureUseSysSettingsEngine) {
				throw new NotImplementedException();
			}
			return CreateSysSettingsEngine(userConnection, true).TryGetDefaultSettingsValue(code, out value);
		}

		internal static T GetDefValue<T>(UserConnection userConnection, string code, T defaultValue) {
			if (!GlobalAppSettings.FeatureUseSysSettingsEngine) {
				throw new NotImplementedException();
			}
			object value;
			if (CreateSysSettingsEngine(userConnection, true).TryGetDefaultSettingsValue(code, out value)) {
				// A found null gives default(T); otherwise the value is cast directly, which
				// throws when types differ. For example, a boxed int read as long throws
				// InvalidCastException.
				return value == null ? default(T) : (T)value;
			}
			return defaultValue;
		}

		internal static object GetValueWithRightsChecking(UserConnection userConnection, string code) {
			if (!GlobalAppSettings.FeatureUseSysSettingsEngine) {
				throw new NotImplementedException();
			}
			// Passes false, so the engine checks the current user's rights before reading.
			return CreateSysSettingsEngine(userConnection, false).GetSettingsValue(code, userConnection.CurrentUser.Id);
		}

		internal static bool SetValueWithRightsChecking(UserConnection userConnection, string code, object value) {
			if (!GlobalAppSettings.FeatureUseSysSettingsEngine) {
				throw new NotImplementedException();
			}
			return CreateSysSettingsEngine(userConnection, false).SetSettingsValue(code, userConnection.CurrentUser.Id, value);
		}

		internal static bool SetDefValueWithRightsChecking(UserConnection userConnection, string code, object value) {
			if (!GlobalAppSettings.FeatureUseSysSettingsEngine) {
				throw new NotImplementedException();
			}
			// The session-timeout hook runs only when the engine reports success.
			bool result = CreateSysSettingsEngine(userConnection, false).SetDefaultSettingsValue(code, value);
			if (result) {
				OnDefValueChanged(code, value);
			}
			return result;
		}

		internal static ISysSettingsRights GetSysSettingsRightsWithRightsChecking(UserConnection userConnection, string code) {
			if (!GlobalAppSettings.FeatureUseSysSettingsEngine) {
				throw new NotImplementedException();
			}
			return CreateSysSettingsRightsEngine(userConnection, false).GetSysSettingsRights(code);
		}

		internal static bool SetSysSettingsRightsWithRightsChecking(UserConnection userConnection, string code,
			ISysSettingsRights sysSettingsRights) {
			if (!GlobalAppSettings.FeatureUseSysSettingsEngine) {
				throw new NotImplementedException();
			}
			return CreateSysSettingsRightsEngine(userConnection, false).SetSysSettingsRights(code, sysSettingsRights);
		}

		/// <summary>
		/// Public, yet available only with the engine flag on; a missing code gives false.
		/// </summary>
		public static bool Exists(UserConnection userConnection, string code) {
			if (!GlobalAppSettings.FeatureUseSysSettingsEngine) {
				throw new NotImplementedException();
			}
			return SysSettingsMetaData.Fetch(userConnection, code) != null;
		}

		[Obsolete("7.13.0 | Method is deprecated and will be removed in upcoming releases.")]
		public static void SetValue(UserConnection userConnection, Guid adminUnitId, string code, object value) {
			if (GlobalAppSettings.FeatureUseSysSettingsEngine) {
				CreateSysSettingsEngine(userConnection, true).SetSettingsValue(code, adminUnitId, value);
				return;
			}
			if (userConnection is SSPUserConnection) {
				throw new SecurityException(new LocalizableString("DorraVex.Core",
					"SysSettings.Exception.CannotChangeValue.SSPUser"));
			}
			var settings = new SysSettings(userConnection);
			if (!settings.FetchFromDB("Code", code, true)) {
				throw new ItemNotFoundException(
					String.Format(new LocalizableString("DorraVex.Core", "SysSettings.Exception.Settings.ByCodeNotFound"), code));
			}
			if (settings.IsPersonal) {
				throw new SecurityException(
					String.Format(new LocalizableString("DorraVex.Core", "SysSettings.Exception.Settings.IsPersonal"), settings.Name));
			}
			InternalSetSettingsValue(userConnection, adminUnitId, settings, value);
		}

		/// <summary>
		/// Counterpart for personal settings: the non-engine path accepts only settings with
		/// IsPersonal set and writes under the current user's Id.
		/// </summary>
		public static void SetValue(UserConnection userConnection, string code, object value) {
			if (GlobalAppSettings.FeatureUseSysSettingsEngine) {
				CreateSysSettingsEngine(userConnection, true).SetSettingsValue(code, userConnection.CurrentUser.Id, value);
				return;
			}
			if (userConnection is SSPUserConnection) {
				throw new SecurityException(new LocalizableString("DorraVex.Core",
					"SysSettings.Exception.CannotChangeValue.SSPUser"));
			}
			var settings = new SysSettings(userConnection);
			if (!settings.FetchFromDB("Code", code, true)) {
				throw new ItemNotFoundException(
					String.Format(new LocalizableString("DorraVex.Core", "SysSettings.Exception.Settings.ByCodeNotFound"), code));
			}
			if (!settings.IsPersonal) {
				throw new SecurityException(
					String.Format(new LocalizableString("DorraVex.Core", "SysSettings.Exception.Settings.IsNotPersonal"), settings.Name));
			}
			InternalSetSettingsValue(userConnection, userConnection.CurrentUser.Id, settings, value);
		}

		/// <summary>
		/// The non-engine path does not check IsPersonal and changes only the existing default row.
		/// </summary>
		public static void SetDefValue(UserConnection userConnection, string code, object value) {
			if (GlobalAppSettings.FeatureUseSysSettingsEngine) {
				CreateSysSettingsEngine(userConnection, true).SetDefaultSettingsValue(code, value);
				return;
			}
			if (userConnection is SSPUserConnection) {
				throw new SecurityException(new LocalizableString("DorraVex.Core",
					"SysSettings.Exception.CannotChangeValue.SSPUser"));
			}
			var settings = new SysSettings(userConnection);
			if (!settings.FetchFromDB("Code", code, true)) {
				throw new ItemNotFoundException(
					String.Format(new LocalizableString("DorraVex.Core", "SysSettings.Exception.Settings.ByCodeNotFound"), code));
			}
			InternalSetDefSettingsValue(userConnection, settings, value);
		}

		[Obsolete("7.13.0 | Use SysSettings.TryGetValue instead")]
		public static bool GetValueExists(UserConnection userConnection, string code) {
			if (GlobalAppSettings.FeatureUseSysSettingsEngine) {
				object value;
				return CreateSysSettingsEngine(userConnection, true).TryGetSettingsValue(code, userConnection.CurrentUser.Id, out value);
			}
			return userConnection.GetSettingsValueExists(code);
		}

		/// <summary>
		/// defaultValue is returned only when no value is found; a found null gives default(T)
		/// instead.
		/// </summary>
		public static T GetValue<T>(UserConnection userConnection, string code, T defaultValue) {
			if (GlobalAppSettings.FeatureUseSysSettingsEngine) {
				object value;
				if (CreateSysSettingsEngine(userConnection, true).TryGetSettingsValue(code, userConnection.CurrentUser.Id, out value)) {
					return value == null ? default(T) : (T)value;
				}
				return defaultValue;
			}
			return userConnection.GetSettingsValue(code, defaultValue);
		}

		public static object GetValue(UserConnection userConnection, string code) {
			if (GlobalAppSettings.FeatureUseSysSettingsEngine) {
				return CreateSysSettingsEngine(userConnection, true).GetSettingsValue(code, userConnection.CurrentUser.Id);
			}
			return userConnection.GetSettingsValue(code);
		}

		public static object GetValue(UserConnection userConnection, Guid adminUnitId, string code) {
			if (GlobalAppSettings.FeatureUseSysSettingsEngine) {
				// For SSP connections the given admin unit is replaced with the system user's Id
				// before the lookup.
				if (userConnection.CurrentUser.ConnectionType == UserType.SSP) {
					adminUnitId = userConnection.AppConnection.SystemUserConnection.CurrentUser.Id;
				}
				return CreateSysSettingsEngine(userConnection, true).GetSettingsValue(code, adminUnitId);
			}
			return userConnection.GetSettingsValue(adminUnitId, code);
		}

		public static bool TryGetValue(UserConnection userConnection, string code, out object value) {
			if (GlobalAppSettings.FeatureUseSysSettingsEngine) {
				return CreateSysSettingsEngine(userConnection, true).TryGetSettingsValue(code, userConnection.CurrentUser.Id, out value);
			}
			return userConnection.TryGetSettingsValue(code, out value);
		}

		public static object GetDefValue(UserConnection userConnection, string code) {
			if (GlobalAppSettings.FeatureUseSysSettingsEngine) {
				return CreateSysSettingsEngine(userConnection, true).GetDefaultSettingsValue(code);
			}
			// The non-engine path reads the default without caching.
			return userConnection.GetDefSettingsValueWithoutCaching(code);
		}

		[Obsolete("7.13.0 | Use SysSettings.TryGetValue instead")]
		public static bool TryGetValueFromCache(UserConnection userConnection, string code, out object value) {
			if (GlobalAppSettings.FeatureUseSysSettingsEngine) {
				return CreateSysSettingsEngine(userConnection, true).TryGetSettingsValue(code, userConnection.CurrentUser.Id, out value);
			}
			return userConnection.TryGetSettingsValueFromCache(code, out value);
		}

		public static bool TryGetValueWithRightsChecking(UserConnection userConnection, string code, out object value) {
			if (!GlobalAppSettings.FeatureUseSysSettingsEngine) {
				throw new NotImplementedException();
			}
			return CreateSysSettingsEngine(userConnection, false).TryGetSettingsValue(code, userConnection.CurrentUser.Id, out value);
		}

		/// <summary>
		/// Does nothing when the engine flag is off. Otherwise it expires the cached settings,
		/// values, admin units and rights of the data provider.
		/// </summary>
		public static void ClearCache(UserConnection userConnection) {
			if (GlobalAppSettings.FeatureUseSysSettingsEngine) {
				ISysSettingsDataProvider dataProvider = SysSettingsDataProviderFactory.Instance.Create(userConnection);
				dataProvider.SysSettings.Expire();
				dataProvider.AllSettingsValues.Expire();
				dataProvider.AdminUnits.Expire();
				dataProvider.SettingsRights.Expire();
			}
		}
		
		public static bool ClearCacheWithRightsChecking(UserConnection userConnection) {
			if (!GlobalAppSettings.FeatureUseSysSettingsEngine) {
				throw new NotImplementedException();
			}
			// Rights are checked without system-user status, so the caller needs
			// ManageSysSettings.
			CheckCanManageSysSettings(userConnection, false);
			ClearCache(userConnection);
			return true;
		}

		/// <summary>
		/// Returns false without doing anything when SysSettingsId or SysAdminUnitId is not loaded,
		/// when no setting has that id, or when the value column is not loaded. For example, an
		/// Integer setting needs "IntegerValue" loaded. Otherwise the engine actualizes the code
		/// and a notice is sent.
		/// </summary>
		public static bool ActualizeValues(UserConnection userConnection, SysSettingsValue settingsValue, EntityChangeType entityChangeType) {
			if (!GlobalAppSettings.FeatureUseSysSettingsEngine) {
				throw new NotImplementedException();
			}
			bool isRequiredFieldsLoaded = settingsValue.IsColumnValueLoaded("SysSettingsId") && settingsValue.IsColumnValueLoaded("SysAdminUnitId");
			if (!isRequiredFieldsLoaded) {
				return false;
			}
			// Looks the setting up by Id with a linear scan of all settings.
			ISysSettings settings = GetAll(userConnection).FirstOrDefault(x => x.Id == settingsValue.SysSettingsId);
			if (settings == null) {
				return false;
			}
			string valueColumnName = GetValueColumnName(userConnection, settings.ValueTypeName);
			if (!settingsValue.IsColumnValueLoaded(valueColumnName)) {
				return false;
			}
			CreateSysSettingsEngine(userConnection, true).ActualizeValues(settings.Code);
			ISysSettingsNotifier sysSettingsNotifier = GetSysSettingsNotifier();
			Guid adminUnitId = settingsValue.SysAdminUnitId;
			object settingsValueChanged = settingsValue.GetColumnValue(valueColumnName);
			// Inserts and updates send the new value for the admin unit; a delete sends a
			// settings-changed notice instead.
			if (entityChangeType == EntityChangeType.Inserted || entityChangeType == EntityChangeType.Updated) {
				sysSettingsNotifier.NotifyOnSysSettingsValueChanged(userConnection, settings, adminUnitId, settingsValueChanged);
			}
			if (entityChangeType == EntityChangeType.Deleted) {
				sysSettingsNotifier.NotifyOnSysSettingsChanged(userConnection, settings);
			}
			return true;
		}

		/// <summary>
		/// Needs SysSettingsCode and both operation codes loaded and the setting to exist;
		/// otherwise it returns false. After the rights engine actualizes, inserts and updates send
		/// the new rights, and a delete sends an empty rights object.
		/// </summary>
		public static bool ActualizeRights(UserConnection userConnection, SysSettingsRights rights, EntityChangeType entityChangeType) {
			if (!GlobalAppSettings.FeatureUseSysSettingsEngine) {
				throw new NotImplementedException();
			}
			bool isRequiredFieldsLoaded = rights.IsColumnValueLoaded("SysSettingsCode")
											&& rights.IsColumnValueLoaded("ReadOperationCode")
											&& rights.IsColumnValueLoaded("ReadWriteOperationCode");
			if (!isRequiredFieldsLoaded) {
				return false;
			}
			ISysSettings settings = Fetch(userConnection, rights.SysSettingsCode);
			if (settings == null) {
				return false;
			}
			CreateSysSettingsRightsEngine(userConnection, true).ActualizeRights(rights.SysSettingsCode);
			ISysSettingsNotifier sysSettingsNotifier = GetSysSettingsNotifier();
			if (entityChangeType == EntityChangeType.Inserted || entityChangeType == EntityChangeType.Updated) {
				sysSettingsNotifier.NotifyOnSysSettingsRightsChanged(userConnection, settings, new DorraVex.Core.SystemSettings.Objects.SysSettingsRights(
					rights.ReadOperationCode, rights.ReadWriteOperationCode));
			}
			if (entityChangeType == EntityChangeType.Deleted) {
				sysSettingsNotifier.NotifyOnSysSettingsRightsChanged(userConnection, settings, new DorraVex.Core.SystemSettings.Objects.SysSettingsRights());
			}
			return true;
		}
		#endregion
		/// <exclude/>
		public override object Clone() {
			// The copy gets no event handlers and no companion default entity.
			return new SysSettings(this);
		}

		/// <summary>
		/// Loads the record by its Code column and returns whether it was found.
		/// </summary>
		public bool Fetch(string code) {
			return FetchFromDB("Code", code);
		}

		/// <summary>
		/// On the engine path, after a base insert that succeeds, the metadata is cached, a change
		/// notice is sent and _defValue is passed to the engine as the default, even when it is
		/// null. On the non-engine path SSP connections are refused before inserting, and the
		/// Inserted handler saves the default row.
		/// </summary>
		public override bool InsertToDB(bool skipLookupColumnValues = false, bool validateRequired = true) {
			if (GlobalAppSettings.FeatureUseSysSettingsEngine) {
				if (!base.InsertToDB(skipLookupColumnValues, validateRequired)) {
					return false;
				}
				SysSettingsMetaData.PutToCache(UserConnection, this);
				NotifyOnSysSettingsChanged();
				CreateSysSettingsEngine(UserConnection, true).SetDefaultSettingsValue(Code, _defValue);
				return true;
			}
			if (UserConnection is SSPUserConnection) {
				throw new SecurityException(new LocalizableString("DorraVex.Core", "SysSettings.Exception.CannotChangeValue.SSPUser"));
			}
			if (!base.InsertToDB(skipLookupColumnValues, validateRequired)) {
				return false;
			}
			ResetSSPAvailableSettingsCache();
			return true;
		}

		/// <summary>
		/// On the engine path, after a base update that succeeds, the metadata is recached and a
		/// notice is sent. The engine then gets the new default, or is asked to actualize values
		/// when IsCacheable changed. The session-timeout hook runs with the current DefValue.
		/// </summary>
		public override bool UpdateInDB(bool validateRequired = true) {
			if (GlobalAppSettings.FeatureUseSysSettingsEngine) {
				if (!base.UpdateInDB(validateRequired)) {
					return false;
				}
				SysSettingsMetaData.PutToCache(UserConnection, this);
				NotifyOnSysSettingsChanged();
				if (_isDefValueChanged) {
					CreateSysSettingsEngine(UserConnection, true).SetDefaultSettingsValue(Code, _defValue);
				} else if (NeedActualizeSettingsValuesAfterSave()) {
					CreateSysSettingsEngine(UserConnection, true).ActualizeValues(Code);
				}
				OnDefValueChanged(Code, DefValue);
				return true;
			}
			if (UserConnection is SSPUserConnection) {
				throw new SecurityException(new LocalizableString("DorraVex.Core", "SysSettings.Exception.CannotChangeValue.SSPUser"));
			}
			if (!base.UpdateInDB(validateRequired)) {
				return false;
			}
			ResetSSPAvailableSettingsCache();
			// When IsCacheable is loaded and false, it returns before the cache reset and the
			// session-timeout hook.
			if (GetIsColumnValueLoaded("IsCacheable") && !IsCacheable) {
				return true;
			}
			UserConnection.ResetSettingsCache(Code);
			OnDefValueChanged(Code, DefValue);
			return true;
		}

		/// <summary>
		/// On the engine path the base row is deleted first. Values, rights and cached metadata are
		/// then removed in turn; &amp;&amp; stops at the first false. A notice is sent only when
		/// all succeed, so a later false still leaves the row deleted but returns false.
		/// </summary>
		public override bool Delete(object keyValue) {
			if (GlobalAppSettings.FeatureUseSysSettingsEngine) {
				if (!base.Delete(keyValue)) {
					return false;
				}
				ISysSettingsEngine sysSettingsEngine = CreateSysSettingsEngine(UserConnection, true);
				ISysSettingsRightsEngine sysSettingsRightsEngine = CreateSysSettingsRightsEngine(UserConnection, true);
				bool result = sysSettingsEngine.RemoveValues(Code)
					&& sysSettingsRightsEngine.SetSysSettingsRights(Code, null)
					&& SysSettingsMetaData.RemoveFromCache(UserConnection, Code);
				if (result) {
					NotifyOnSysSettingsChanged();
				}
				return result;
			}
			if (UserConnection is SSPUserConnection) {
				throw new SecurityException(new LocalizableString("DorraVex.Core", "SysSettings.Exception.CannotChangeValue.SSPUser"));
			}
			if (base.Delete(keyValue)) {
				ResetSSPAvailableSettingsCache();
				return true;
			}
			return false;
		}

		
		[DorraVexObsolete("7.13.0")]
		public void SetValue(Guid adminUnitId, object value) {
			if (GlobalAppSettings.FeatureUseSysSettingsEngine) {
				CreateSysSettingsEngine(UserConnection, true).SetSettingsValue(Code, adminUnitId, value);
				return;
			}

			if (UserConnection is SSPUserConnection) {
				throw new SecurityException(new LocalizableString("DorraVex.Core",
					"SysSettings.Exception.CannotChangeValue.SSPUser"));
			}
			if (IsPersonal) {
				throw new SecurityException(
					String.Format(new LocalizableString("DorraVex.Core", "SysSettings.Exception.Settings.IsPersonal"), Name));
			}
			InternalSetSettingsValue(UserConnection, adminUnitId, this, value);
		}

		/// <summary>
		/// Instance form for personal settings that writes under the current user's Id. The
		/// non-engine path refuses SSP connections and settings without IsPersonal.
		/// </summary>
		public void SetValue(object value) {
			if (GlobalAppSettings.FeatureUseSysSettingsEngine) {
				CreateSysSettingsEngine(UserConnection, true).SetSettingsValue(Code, UserConnection.CurrentUser.Id, value);
				return;
			}
			if (UserConnection is SSPUserConnection) {
				throw new SecurityException(new LocalizableString("DorraVex.Core",
					"SysSettings.Exception.CannotChangeValue.SSPUser"));
			}
			if (!IsPersonal) {
				throw new SecurityException(
					String.Format(new LocalizableString("DorraVex.Core", "SysSettings.Exception.Settings.IsNotPersonal"), Name));
			}
			InternalSetSettingsValue(UserConnection, UserConnection.CurrentUser.Id, this, value);
		}

		/// <exclude/>
		public object GetValue() {
			// Delegates to the static GetValue with this record's Code, so the value is resolved
			// for the current user.
			return GetValue(UserConnection, Code);
		}

	}

	#endregion

}
