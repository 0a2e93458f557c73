/*
 * Decides what a self-service portal user may do with entity schemas, columns and records,
 * layering portal rules over the base database security engine. Schema rights are settled first by
 * portal rules (system schemas, the workspace's portal access list, license read-only mode); only
 * when those give no answer does the call fall through to the base engine. Column rights are
 * checked against a per-schema allow list that is built once, shared through the application cache
 * and cleared by the static method. Record rights extend the base default-rights select with the
 * user's account organisation roles and use position-ordered deny rows.
 */
namespace DorraVex.Core
{
	#region Using Directives

	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Collections.Immutable;
	using System.Collections.ObjectModel;
	using System.Data;
	using System.Linq;
	using global::Common.Logging;
	using DorraVex.Common;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.Store;
	using DorraVex.Core.DB;

	#endregion

	#region Class: SSPSecurityEngine

	/// <summary>
	/// Represents the class for build SSP portal security engine.
	/// </summary>
	public class SSPSecurityEngine : DBSecurityEngine
	{

		#region Fields: Private

		/// <summary>
		/// Static logger shared by every engine instance; read-only mode and denied portal columns
		/// are reported through it.
		/// </summary>
		private static readonly ILog _log = LogManager.GetLogger("SSPUserOperation");
		/// <summary>
		/// System schemas that stay reachable from the portal when the system-schema restriction
		/// feature is on; every other system schema is then restricted.
		/// </summary>
		private readonly List<string> _allowedSystemSchemas = new List<string> {
			"SysSchema", "SysPackage", "SysSettings", "SysAdminUnitInRole", "SysUserInRole", "SysCulture"
		};
		/// <summary>
		/// Guards the first load of the portal access list so concurrent callers build it once per
		/// instance.
		/// </summary>
		private readonly object _schemaAccessNamesLock = new object();
		/// <summary>
		/// Set by InitializeReadOnlyMode or the IsReadOnlyMode setter, so the license checks run at
		/// most once unless the value is assigned directly.
		/// </summary>
		private bool _isReadOnlyModeInitialized;
		private bool _isReadOnlyMode;
		#endregion

		#region Properties: Private

		/// <summary>
		/// Volatile so the unlocked null check in SchemaAccessNames sees a fully built set
		/// published by another thread.
		/// </summary>
		private volatile ImmutableHashSet<string> _schemaAccessNames;
		public const string AllowedPortalColumnsCacheKey = "PortalSchemaAllowedColumns";
		private bool _isAllowedPortalColumnsInitialized;
		/// <summary>
		/// Maps a schema name to the column names the portal may read. A schema missing from the
		/// map has no column restriction at all.
		/// </summary>
		private ConcurrentDictionary<string, List<string>> _allowedPortalColumns;

		/// <summary>
		/// Double-checked lazy load: the fast path skips the lock once the set exists, and the
		/// second check inside the lock stops a thread that waited from querying again.
		/// </summary>
		private ImmutableHashSet<string> SchemaAccessNames {
			get {
				if (_schemaAccessNames != null) {
					return _schemaAccessNames;
				}
				lock (_schemaAccessNamesLock) {
					return _schemaAccessNames ?? (_schemaAccessNames = GetSchemaAccessNames());
				}
			}
		}

		/// <summary>
		/// The flag is set only when this instance builds the map itself. If the cache already held
		/// a map, the flag stays false and every later read goes back to the cache. A map built
		/// here is kept even after ClearCachedAllowedColumns empties the cache.
		/// </summary>
		private ConcurrentDictionary<string, List<string>> AllowedPortalColumns {
			get {
				if (!_isAllowedPortalColumnsInitialized) {
					_allowedPortalColumns = CacheStoreUtilities.GetValue<ConcurrentDictionary<string, List<string>>>(
						CacheStoreUtilities.WithLocalCaching(UserConnection.ApplicationCache),
						AllowedPortalColumnsCacheKey);
					if (_allowedPortalColumns == null) {
						InitializeAllowedPortalColumns();

						_isAllowedPortalColumnsInitialized = true;
					}
				}
				return _allowedPortalColumns;
			}
		}

		#endregion

		#region Properties: Protected

		protected override internal bool IsReadOnlyMode {
			get {
				if (!_isReadOnlyModeInitialized) {
					InitializeReadOnlyMode();
				}
				return _isReadOnlyMode;
			}
			set {
				_isReadOnlyMode = value;
				_isReadOnlyModeInitialized = true;
			}
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Loads the names of schemas on the portal access list that belong to the current
		/// workspace, joined through the workspace schema view by schema UId. It runs without
		/// locks, and duplicate names collapse in the set.
		/// </summary>
		private ImmutableHashSet<string> GetSchemaAccessNames() {
			var schemaAccessNames =  ImmutableHashSet.CreateBuilder<string>();
			new Select(UserConnection)
			.Column("WorkspaceSchema", "Name").As("Name")
			.From("SysSSPEntitySchemaAccessList").As("SchemaAccess")
				.WithHints(Hints.NoLock)
			.InnerJoin("VwSysEntitySchemaInWorkspace").As("WorkspaceSchema")
				.WithHints(Hints.NoLock)
				.On("WorkspaceSchema", "UId")
				.IsEqual("SchemaAccess", "EntitySchemaUId")
			.Where("WorkspaceSchema", "SysWorkspaceId")
				.IsEqual(Column.Parameter(UserConnection.Workspace.Id))
			.ExecuteReader(dataReader => {
				var name = dataReader.GetColumnValue<string>("Name");
				schemaAccessNames.Add(name);
			});
			return schemaAccessNames.ToImmutable();
		}

		private void InitializeAllowedPortalColumns()
		{
			// Starts a fresh map so rows from an earlier build never mix into this one.
			_allowedPortalColumns = new ConcurrentDictionary<string, List<string>>();
			GetPortalAccessColumnSelect()
				.ExecuteReader(dataReader => {
					var schemaName = dataReader.GetColumnValue<string>("AccessEntitySchemaName");
					var columnName = GetColumnName(dataReader);
					// Each schema's list is created with "Id" first, so the primary column always
					// stays allowed. For example, rows (Case, Subject) and (Case, Status) give
					// Case → {Id, Subject, Status}.
					if (_allowedPortalColumns.ContainsKey(schemaName)) {
						_allowedPortalColumns[schemaName].Add(columnName);
					} else {
						_allowedPortalColumns[schemaName] = new List<string> { "Id", columnName };
					}
				});
			// Publishes the map to the local-caching application cache, so other engines read it
			// instead of querying.
			CacheStoreUtilities.SetOrRemoveValue(CacheStoreUtilities.WithLocalCaching(UserConnection.ApplicationCache),
				AllowedPortalColumnsCacheKey, _allowedPortalColumns);

		}

		/// <summary>
		/// A stored column name wins. When it is empty, the name is resolved from the schema and
		/// column UIds. With the left outer join, a listed schema with no column rows also reaches
		/// this fallback.
		/// </summary>
		private string GetColumnName(IDataReader dataReader) {
			var columnName = dataReader.GetColumnValue<string>("ColumnName");
			return StringUtilities.IsNotNullOrEmpty(columnName)
				? columnName
				: GetEntitySchemaColumnValueName(
					dataReader.GetColumnValue<Guid>("SchemaUId"),
					dataReader.GetColumnValue<Guid>("ColumnUId"));
		}

		/// <summary>
		/// Left outer join so a schema on the portal list yields a row even without column entries;
		/// rows without a SchemaUId are skipped.
		/// </summary>
		private Select GetPortalAccessColumnSelect() {
			return new Select(UserConnection)
				.Column("PortalSchemaAccessList", "AccessEntitySchemaName")
				.Column("PortalColumnAccessList", "ColumnName")
				.Column("PortalSchemaAccessList", "SchemaUId")
				.Column("PortalColumnAccessList", "ColumnUId")
				.From("PortalSchemaAccessList")
				.LeftOuterJoin("PortalColumnAccessList")
					.On("PortalColumnAccessList", "PortalSchemaListId")
					.IsEqual("PortalSchemaAccessList", "Id")
				.Where("PortalSchemaAccessList", "SchemaUId").Not().IsNull() as Select;
		}

		/// <summary>
		/// Denies only when the global setting is on, the schema is in the map and the column is
		/// absent from its list. For example, with Case → {Id, Subject}, Case.Owner is denied,
		/// Case.Subject is not, and any column of an unlisted schema passes.
		/// </summary>
		private bool IsColumnUnavailableOnPortal(string schemaName, string columnName) {
			return GlobalAppSettings.UsePortalSchemaAllowedColumns && AllowedPortalColumns.ContainsKey(schemaName)
				&& !AllowedPortalColumns[schemaName].Contains(columnName);
		}


		private string GetSspReadOnlyLogMessage(string resourceItemName) {
			return string.Format(new LocalizableString("DorraVex.Core", resourceItemName), UserConnection.CurrentUser.ContactName);
		}

		/// <summary>
		/// Finds the organisation roles the user is a direct member of that are tied to an account
		/// and have a parent role; these are the account roles whose default rights are added
		/// below.
		/// </summary>
		private Collection<Guid> GetUserAccountAdminUnitIds(Guid userId) {
			var accountAdminUnitIdsSelect = new Select(UserConnection)
				.Column("Role", "Id")
				.From("SysAdminUnitInRole")
				.InnerJoin("SysAdminUnit").As("Role")
					.On("SysAdminUnitInRole", "SysAdminUnitRoleId").IsEqual("Role", "Id")
				.Where("SysAdminUnitId")
					.IsEqual(Column.Parameter(userId))
					.And("Role", "SysAdminUnitTypeValue")
					.IsEqual(Column.Parameter(SysAdminUnitType.Organisation))
					.And("Role", "AccountId").Not().IsNull()
					.And("Role", "ParentRoleId").Not().IsNull() as Select;
			var accountAdminUnitIds = new Collection<Guid>();
			accountAdminUnitIdsSelect.ExecuteReader(dataReader => {
				accountAdminUnitIds.Add(dataReader.GetColumnValue<Guid>("Id"));
			});
			return accountAdminUnitIds;
		}

		/// <summary>
		/// Wraps the given default-rights select as a derived table and reports whether any of its
		/// rows is granted to the role. It opens its own connection for this single read.
		/// </summary>
		private bool GetIsDefAccountAdminUnitRightExists(Guid accountAdminUnitId, Select defRightsSelect) {
			var sqlQuery = new Select(UserConnection)
				.Column(Column.Const(1))
				.From(defRightsSelect).As("DefRights")
				.Where("DefRights", "GranteeSysAdminUnitId")
					.IsEqual(Column.Parameter(accountAdminUnitId)) as Select;
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader dataReader = sqlQuery.ExecuteReader(dbExecutor)) {
					return dataReader.Read();
				}
			}
		}

		/// <summary>
		/// Read-only mode applies only under a typed portal license outside demo mode. The
		/// custom-entity check runs first, so when both limits are exceeded only that message is
		/// logged. When neither is exceeded, the current value is left as it is.
		/// </summary>
		private void InitializeReadOnlyMode() {
			if (UserConnection.LicHelper.IsEnabledTypedSspLicense && !UserConnection.AppConnection.IsDemoMode) {
				if (IsExceededAllowedSspCustomEntities()) {
					_log.Error(GetSspReadOnlyLogMessage("LicHelper.Message.UserInReadOnlyMode"));
					_isReadOnlyMode = true;
				} else if (IsExceededAllowedSspEntitySchemaCount()) {
					_log.Error(GetSspReadOnlyLogMessage("LicHelper.Message.UsedSSPEntitySchemaReadOnlyMode"));
					_isReadOnlyMode = true;
				}
			} else {
				_isReadOnlyMode = false;
			}
			_isReadOnlyModeInitialized = true;
		}

		private bool IsExceededAllowedSspCustomEntities() {
			// A license count of zero means no limit. Otherwise, for example, a limit of 5 with 6
			// available portal schema items exceeds it.
			return UserConnection.LicHelper.SspCustomEntityCount != 0
				&& GetSspAvailableSchemaItems().ToList().Count > UserConnection.LicHelper.SspCustomEntityCount;
		}

		private bool IsExceededAllowedSspEntitySchemaCount() {
			return UserConnection.LicHelper.IsSspAllowedSchemaCountNotValid;
		}

		private bool GetIsEntitySchemaAccessAllow(string schemaName) {
			return SchemaAccessNames.Contains(schemaName);
		}

		/// <summary>
		/// Schemas on the portal access list are never treated as system schemas here, so they fall
		/// through to the access-list checks instead of the read-only system path.
		/// </summary>
		private bool GetIsSystemEntitySchema(string schemaName) {
			if (StringUtilities.IsNullOrEmpty(schemaName) || GetIsEntitySchemaAccessAllow(schemaName)) {
				return false;
			}
			return UserConnection.SystemEntitySchemaManager.FindItemByName(schemaName) != null;
		}

		/// <summary>
		/// With the feature off, only SysAdminUnit is restricted. With it on, every system schema
		/// not in the allowed list is restricted, and non-system names are not.
		/// </summary>
		private bool IsSystemSchemaRestricted(string schemaName) {
			if (!GlobalAppSettings.FeatureSspSystemSchemaRestricted) {
				return schemaName == "SysAdminUnit";
			}
			return UserConnection.SystemEntitySchemaManager.AllItems
				 .Select(x => x.Name)
				 .Contains(schemaName)
				&& !_allowedSystemSchemas.Contains(schemaName);
		}

		/// <summary>
		/// Returns null when portal rules give no answer, telling callers to ask the base engine.
		/// The order matters. Unrestricted system schemas get CanRead even in read-only mode;
		/// anything not on the access list gets None; read-only mode caps listed schemas at
		/// CanRead. For example, SysCulture with the feature on gives CanRead.
		/// </summary>
		private SchemaOperationRightLevels? GetSspEntitySchemaOperationsRightLevel(string schemaName) {
			if (GetIsSystemEntitySchema(schemaName) && !IsSystemSchemaRestricted(schemaName)) {
				return SchemaOperationRightLevels.CanRead;
			}
			if (!GetIsEntitySchemaAccessAllow(schemaName)) {
				return SchemaOperationRightLevels.None;
			}
			if (IsReadOnlyMode) {
				return SchemaOperationRightLevels.CanRead;
			}
			return null;
		}

		/// <summary>
		/// Selects the memberships of the user in the role that owns a row of the given rights
		/// source, kept to the requested role sources.
		/// </summary>
		private Select GetUserInRoleSelect(string rightSchemaAlias, Guid userId, AdminUnitRoleSources adminUnitRoleSources) {
			// Correlated on the outer rights row's SysAdminUnitId, so it matches only when the
			// user is a member of the role that row grants to.
			var select = new Select(UserConnection)
				.Column(Column.Const(1))
				.From("SysAdminUnitInRole")
				.Where("SysAdminUnitInRole", "SysAdminUnitId").IsEqual(Column.Parameter(userId))
				.And("SysAdminUnitInRole", "SysAdminUnitRoleId").IsEqual(rightSchemaAlias, "SysAdminUnitId") as Select;
			// None and All add no filter. Otherwise the membership's Source bits are ANDed with
			// the requested flags and must be non-zero. For example, flags 5 (binary 101) and
			// Source 4 (binary 100) give 4, so the membership is kept.
			if (adminUnitRoleSources != AdminUnitRoleSources.None && adminUnitRoleSources != AdminUnitRoleSources.All) {
				select.And(Column.SourceColumn("SysAdminUnitInRole", "Source") & Column.Parameter((int)adminUnitRoleSources))
					.IsGreater(Column.Parameter(0));
			}
			return select;
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Gets the condition on the records the portal user may access when deny rights are used:
		/// of the record's rights rows for the operation granted to the user's roles, the one at the
		/// lowest position decides.
		/// </summary>
		protected override QueryCondition GetRecordsByRightConditionUseDenyRecordRights(RecordsByRightOptions options) {
			// When no user is given in the options, the current user is checked.
			var result = new QueryCondition();
			string rightSchemaName = options.RightEntitySchemaName;
			Guid userId = options.UserId.ValueIsNullOrEmpty() ? CurrentUserId : options.UserId;
			const string minPositionAlias = "MinRightPosition";
			// Finds the lowest position among this record's rows for the operation that belong to
			// the user's roles, whatever their right level.
			var minPositionSelect = new Select(UserConnection)
				.Column(Func.Min(minPositionAlias, "Position"))
				.From(rightSchemaName).As(minPositionAlias)
				.Where().Exists(GetUserInRoleSelect(minPositionAlias, userId, options.AdminUnitRoleSources))
				.And(minPositionAlias, "RecordId").IsEqual(options.EntitySchemaSourceAlias, options.PrimaryColumnName)
				.And(minPositionAlias, "Operation").IsEqual(Column.Const((int)options.Operation)) as Select;
			// Keeps the record only if a row at that lowest position grants a right level of at
			// least 1. For example, a deny at position 0 and a grant at position 1 give minimum 0;
			// the row at 0 has level 0, so the record is excluded.
			var rightSelect = new Select(UserConnection)
				.Column(Column.Const(null))
				.From(rightSchemaName)
				.Where(rightSchemaName, "RecordId").IsEqual(options.EntitySchemaSourceAlias, options.PrimaryColumnName)
				.And().Exists(GetUserInRoleSelect(rightSchemaName, userId, options.AdminUnitRoleSources))
				.And(rightSchemaName, "Operation").IsEqual(Column.Const((int)options.Operation))
				.And(rightSchemaName, "RightLevel").IsGreaterOrEqual(Column.Const(1))
				.And(rightSchemaName, "Position").IsEqual(minPositionSelect) as Select;
			HintsHelper.SpecifyNoLockHints(rightSelect, hintIfMsSql: true);
			result.Exists(rightSelect);
			return result;
		}

		/// <summary>
		/// Virtual hooks between the public overrides and the base engine, so a subclass can change
		/// the fallback without repeating the portal rules.
		/// </summary>
		protected virtual SchemaOperationRightLevels GetBaseEntitySchemaOperationsRightLevel(string name) {
			return base.GetEntitySchemaOperationsRightLevel(name);
		}

		protected virtual SchemaOperationRightLevels GetBaseEntitySchemaOperationsRightLevel(Guid userId, string name) {
			return base.GetEntitySchemaOperationsRightLevel(userId, name);
		}
		protected virtual EntitySchemaColumnRightLevel GetBaseEntitySchemaColumnRightLevel(string schemaName, string columnName,
			SchemaOperationRightLevels operation) {
			return base.GetEntitySchemaColumnRightLevel(schemaName, columnName, operation);
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Adds default read, edit and delete rights for each of the user's account roles. Empty
		/// ids are skipped, and so are roles the select already grants to, so the same role is not
		/// added twice. The unions are chained onto the base select, which is returned.
		/// </summary>
		internal override Select GetRecordDefRightsSelect(Guid userId, QueryParameter schemaUIdParameter) {
			Select baseDefRightsSelect = base.GetRecordDefRightsSelect(userId, schemaUIdParameter);
			foreach (var accountAdminUnitId in GetUserAccountAdminUnitIds(userId)) {
				if (GuidUtilities.IsEmpty(accountAdminUnitId) || GetIsDefAccountAdminUnitRightExists(accountAdminUnitId, baseDefRightsSelect)) {
					continue;
				}
				var accountAdminUnitIdParam = new QueryParameter(accountAdminUnitId);
				baseDefRightsSelect
					.Union(GetRecordDefRightsSelectByOperation(accountAdminUnitIdParam, EntitySchemaRecordRightOperation.Read))
					.Union(GetRecordDefRightsSelectByOperation(accountAdminUnitIdParam, EntitySchemaRecordRightOperation.Edit))
					.Union(GetRecordDefRightsSelectByOperation(accountAdminUnitIdParam, EntitySchemaRecordRightOperation.Delete));
			}
			return baseDefRightsSelect;
		}


		#endregion

		#region Methods: Public

		/// <summary>
		/// Removes the shared column map so the next engine to read it rebuilds it from the
		/// database; instances that already built their map keep it.
		/// </summary>
		public static void ClearCachedAllowedColumns(UserConnection userConnection) {
			CacheStoreUtilities.SetOrRemoveValue(CacheStoreUtilities.WithLocalCaching(userConnection.ApplicationCache),
				AllowedPortalColumnsCacheKey, null);
		}


		/// <summary>
		///  Gets an enumeration value defining the user's permission level for the scheme.
		/// </summary>
		/// <param name="userId">User id</param>
		/// <param name="schemaName">(EntitySchema) schema name</param>
		/// <returns>Enumeration value defining the user's permission level for the scheme</returns>
		public override SchemaOperationRightLevels GetEntitySchemaOperationsRightLevel(Guid userId, string schemaName) {
			// Portal rules decide first; null falls through to the base engine for this user.
			var sspOperationRightLevel = GetSspEntitySchemaOperationsRightLevel(schemaName);
			return sspOperationRightLevel ?? GetBaseEntitySchemaOperationsRightLevel(userId, schemaName);
		}

		/// <summary>
		/// Gets an enumeration value defining the user's permission level for the scheme.
		/// </summary>
		/// <param name="schemaName">(EntitySchema) schema name</param>
		/// <returns> the user's permission level for the scheme</returns>
		public override SchemaOperationRightLevels GetEntitySchemaOperationsRightLevel(string schemaName) {
			var sspOperationRightLevel = GetSspEntitySchemaOperationsRightLevel(schemaName);
			return sspOperationRightLevel ?? GetBaseEntitySchemaOperationsRightLevel(schemaName);
		}

		/// <summary>
		/// Returns True if rights managinment by operations enable on schema level.
		/// </summary>
		/// <param name="schemaUId">(EntitySchema) UId of scheme</param>
		/// <returns>True if rights managinment by operations enable on schema level</returns>
		public override bool GetIsEntitySchemaAdministratedByOperations(Guid schemaUId) {
			// Every schema is reported as administered by operations, whatever UId is passed.
			return true;
		}

		/// <summary>
		/// Returns True if rights managinment by operations enable on schema level.
		/// </summary>
		/// <param name="schemaName">(EntitySchema) schema name</param>
		/// <returns>True if rights managinment by operations enable on schema level</returns>
		public override bool GetIsEntitySchemaAdministratedByOperations(string schemaName) {
			return true;
		}

		/// <summary>
		/// Unrestricted system schemas are always available on the portal; others are decided by
		/// the base engine.
		/// </summary>
		public override bool GetIsAvailableOnSsp(string schemaName) {
			if (GetIsSystemEntitySchema(schemaName) && !IsSystemSchemaRestricted(schemaName)) {
				return true;
			}
			return base.GetIsAvailableOnSsp(schemaName);
		}

		public override EntitySchemaColumnRightLevel GetEntitySchemaColumnRightLevel(string schemaName, string columnName, SchemaOperationRightLevels operation)
		{
			// A column missing from its schema's allow list is denied and logged at debug level
			// before any base check runs.
			if (IsColumnUnavailableOnPortal(schemaName, columnName))
			{
				_log.DebugFormat(new LocalizableString("DorraVex.Core", "SspSecurityEngine.Exception.PortalSchemaNotAllowedColumns"), columnName, schemaName);
				return EntitySchemaColumnRightLevel.Deny;
			}
			return GetBaseEntitySchemaColumnRightLevel(schemaName, columnName, operation);
		}

		#endregion

	}

	#endregion

}
