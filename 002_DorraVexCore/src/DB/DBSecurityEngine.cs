/*
 * Works out what the current user may do with schemas, columns, records and named admin operations
 * by running queries over the rights tables, and keeps the results in session, application or
 * local caches. Column rights start from a default of CanEdit for every used column, then rows
 * from SysEntitySchemaColumnRight override that default, and the CanUpdateEverything or
 * CanSelectEverything operations raise the results. Operation checks pick, for each operation, the
 * grant at the lowest Position among the roles the user belongs to. Record-rights rows are written
 * through prepared Insert and Update commands. When deny rights are in use, a stored procedure
 * then moves each new row to position 0 inside one transaction.
 */
namespace DorraVex.Core.DB
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DI;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Process;
	using DorraVex.Core.Store;
	using IDataReader = System.Data.IDataReader;

	/// <summary>
	/// Represents the base database security engine.
	/// </summary>
	public abstract partial class DBSecurityEngine: IOperationRightsChecker
 {

	#region Constants: Private

		/// <summary>
		/// Schema that holds operation rights for external services, passed as a table name where
		/// an operations-right schema is needed.
		/// </summary>
		private const string ExtServiceOperationsRightSchemaName = "SysExtServiceOperationRight";
		/// <summary>
		/// Schema that holds per-schema operation rights (read, append, edit, delete) for admin
		/// units.
		/// </summary>
		private const string EntitySchemaOperationsRightSchemaName = "SysEntitySchemaOperationRight";
		private const string EntitySchemaOperationRightsCacheKey = "DBSecurityEngine:EntitySchemaOperationRights:";

	#endregion

	#region Fields: Private

		/// <summary>
		/// Values from here down are filled lazily by the properties below, each on first read from
		/// the user connection.
		/// </summary>
		private string _currentUserName;
		private QueryColumnExpressionCollection _currentUserAdminUnitExpressions;
		private Select _baseSSPUserGroupSelect;
		private SysWorkspace _workspace;
		private SystemEntitySchemaManager _systemEntitySchemaManager;
		private Dictionary<string, EntitySchema> _recordRightsEntitySchemas;
		private Dictionary<string, string> _realRecordRightSchemaNames;
		private ICacheStore _loadedColumnRightLevels;
		private ICacheStore _loadedOperationRightLevels;
		private IProcessSecurityEngine _processSecurityEngine;
		private IRightsStorage _rightsStorage;
	
		private DBTypeConverter _typeConverter;
		private Guid _currentUserId;
		private UserConnection _userConnection;

	#endregion

	#region Methods: Private

		/// <summary>
		/// Builds the records-by-right filter used when deny record rights are enabled; each
		/// database-specific subclass supplies its own query shape.
		/// </summary>
		protected abstract QueryCondition GetRecordsByRightConditionUseDenyRecordRights(RecordsByRightOptions options);

	#endregion

	#region Fields: Protected
		
		/// <summary>
		/// Data isolation helper.
		/// </summary>
		protected IDataIsolationHelper DataIsolationHelper { get; set; }

		protected internal virtual bool IsReadOnlyMode { get; set; }

		#endregion

	
		#region Properties

		/// <summary>
		/// A connection with system operations restricted gets its own session key, so a restricted
		/// and an unrestricted session never read each other's cached column rights.
		/// </summary>
		private string CurrentUserLoadedColumnRightLevelsKey
		{
			get
			{
				if (!UserConnection.IsSystemOperationsRestricted) {
					return "CurrentUserLoadedColumnRightLevels";
				}
				return "CurrentUserLoadedColumnRightLevels_Restricted";
			}
		}

		/// <summary>
		/// Same split by restriction as the column-rights key, because the result of an operation
		/// check can differ when system operations are restricted.
		/// </summary>
		private string CurrentUserAdministratedOperationsKey {
			get {
				if (!UserConnection.IsSystemOperationsRestricted) {
					return "CurrentUserAdministratedOperations";
				}
				return "CurrentUserAdministratedOperations_Restricted";
			}
		}

		/// <summary>
		/// Split by restriction like the other session keys, for the per-schema operation rights
		/// cached in the session.
		/// </summary>
		private string CurrentUserLoadedOperationRightLevelsKey {
			get {
				if (!UserConnection.IsSystemOperationsRestricted) {
					return "CurrentUserLoadedOperationRightLevels";
				}
				return "CurrentUserLoadedOperationRightLevels_Restricted";
			}
		}

		/// <summary>
		/// Built on first use by InitializeBaseSSPUserGroupSelect and then reused by this instance.
		/// </summary>
		private Select BaseSSPUserGroupSelect {
			get {
				if (_baseSSPUserGroupSelect is null) {
					InitializeBaseSSPUserGroupSelect();
				}

				return _baseSSPUserGroupSelect;
			}
		}

		private SysWorkspace Workspace {
			get {
				return _workspace ?? (_workspace = UserConnection.Workspace);
			}
		}

		private SystemEntitySchemaManager SystemEntitySchemaManager {
			get {
				return _systemEntitySchemaManager ?? (_systemEntitySchemaManager = UserConnection.SystemEntitySchemaManager);
			}
		}

		private Dictionary<string, EntitySchema> RecordRightsEntitySchemas {
			get {
				return _recordRightsEntitySchemas ?? (_recordRightsEntitySchemas = UserConnection.AppConnection.RecordRightsEntitySchemas);
			}
		}

		/// <summary>
		/// Memo of schema name to the real name used for record rights; filled by
		/// GetEntitySchemaNameAdministratedByRecords and empty until first needed.
		/// </summary>
		private Dictionary<string, string> RealRecordRightSchemaNames {
			get {
				return _realRecordRightSchemaNames ??
					(_realRecordRightSchemaNames = new Dictionary<string, string>());
			}
		}

		/// <summary>
		/// Each read wraps the backing store again with a local caching layer named for this store.
		/// </summary>
		private ICacheStore LoadedColumnRightLevels {
			get {
				return _loadedColumnRightLevels.WithLocalCaching("LoadedColumnRightLevels");
			}
		}

		private ICacheStore LoadedOperationRightLevels {
			get {
				return _loadedOperationRightLevels.WithLocalCaching("LoadedOperationRightLevels");
			}
		}

		/// <summary>
		/// Double-checked load: a fast read without the lock, then a second read inside the lock so
		/// that only one thread runs the database query when the cache is empty, and the rest reuse
		/// its result.
		/// </summary>
		private Dictionary<string, EntitySchemaColumnRightLevel> CurrentUserLoadedColumnRightLevels {
			get {
				Dictionary<string, EntitySchemaColumnRightLevel> loadedColumnRightLevels() {
					return UserConnection.GetSessionCacheItemWithRequestDataCaching<Dictionary<string, EntitySchemaColumnRightLevel>>(CurrentUserLoadedColumnRightLevelsKey);
				};
				var result = loadedColumnRightLevels();
				if (result is null) {
					lock (_columnRightsCacheLockObject) {
						result = loadedColumnRightLevels();
						if (result is null) {
							CurrentUserLoadedColumnRightLevels = result = GetEntitySchemaColumnsRightLevels();
						}
					}
				}
				return result;
			}
			set {
				UserConnection.SetSessionCacheItemWithRequestDataCaching<Dictionary<string, EntitySchemaColumnRightLevel>>(
					CurrentUserLoadedColumnRightLevelsKey, value);
			}
		}

		/// <summary>
		/// Session-cached map of operation code to its result; it can be null until something
		/// stores it.
		/// </summary>
		private Dictionary<string, bool> CurrentUserAdministratedOperations {
			get {
				return UserConnection.GetSessionCacheItemWithRequestDataCaching<Dictionary<string, bool>>(CurrentUserAdministratedOperationsKey);
			}
			set {
				UserConnection.SetSessionCacheItemWithRequestDataCaching<Dictionary<string, bool>>(CurrentUserAdministratedOperationsKey, value);
			}
		}

		/// <summary>
		/// Kept in the application cache rather than the session, so the dictionary is keyed by
		/// Guid and shared by all readers of that cache.
		/// </summary>
		private ConcurrentDictionary<Guid, Collection<Guid>> CurrentUserAdminUnitCollection {
			get {
				return UserConnection.ApplicationCache.WithLocalCaching()["CurrentUserAdminUnitCollection"]
					as ConcurrentDictionary<Guid, Collection<Guid>>;
			}
			set {
				UserConnection.ApplicationCache.WithLocalCaching().SetOrRemoveValue("CurrentUserAdminUnitCollection", value);
			}
		}

		private ConcurrentDictionary<Guid, Collection<Guid>> CurrentUserAdminUnitWithoutUserTypesCollection {
			get {
				return UserConnection.ApplicationCache.WithLocalCaching()["CurrentUserAdminUnitWithoutUserTypesCollection"]
					as ConcurrentDictionary<Guid, Collection<Guid>>;
			}
			set {
				UserConnection.ApplicationCache.WithLocalCaching().SetOrRemoveValue(
					"CurrentUserAdminUnitWithoutUserTypesCollection", value);
			}
		}
		
		/// <summary>
		/// Where this is stored depends on a global setting: either a local cache entry keyed per
		/// user id that expires, or the session cache under the restriction-aware key.
		/// </summary>
		private ConcurrentDictionary<string, SchemaOperationRightLevels> CurrentUserLoadedOperationRightLevels {
			get {
				// The local-cache branch returns null when the user's entry is missing or has
				// expired.
				if (GlobalAppSettings.UseAppLocalCacheForUserEntityOperationRights) {
					GetLocalCache().TryGetValue(
						GetUserEntitySchemaOperationRightsCacheKey(CurrentUserId), out ConcurrentDictionary<string, SchemaOperationRightLevels> value);
					return value;
				}
				return GetCurrentUserLoadedOperationRightLevels();
			}
			set {
				if (GlobalAppSettings.UseAppLocalCacheForUserEntityOperationRights) {
					// Expiry is counted in minutes from now; for example, a setting of 30 makes an
					// entry written at 10:00 expire at 10:30.
					int entityOperationRightsCacheExpireTimeInMinutes = GlobalAppSettings.UserEntityOperationRightsCacheExpireTime;
					GetLocalCache().Update(GetUserEntitySchemaOperationRightsCacheKey(CurrentUserId),
						DateTimeOffset.Now.AddMinutes(entityOperationRightsCacheExpireTimeInMinutes), value);
				} else {
					UserConnection.SetSessionCacheItemWithRequestDataCaching<ConcurrentDictionary<string, SchemaOperationRightLevels>>(CurrentUserLoadedOperationRightLevelsKey, value);
				}
			}
		}

		/// <summary>
		/// Static, so every engine instance in the process works with the same named local-only
		/// cache.
		/// </summary>
		private static ISynchronizedLocalCache GetLocalCache() {
			return Store.Cache.LocalOnly("DBSecurityEngine");
		}

		private ConcurrentDictionary<string, SchemaOperationRightLevels> GetCurrentUserLoadedOperationRightLevels() {
			return UserConnection.GetSessionCacheItemWithRequestDataCaching<ConcurrentDictionary<string, SchemaOperationRightLevels>>(CurrentUserLoadedOperationRightLevelsKey);
		}

		/// <summary>
		/// Builds a default level from the four "Everything" operations, and only for schemas
		/// administrated by operations; for example, holding CanSelectEverything and
		/// CanDeleteEverything alone gives CanRead | CanDelete. For any other schema the result is
		/// None.
		/// </summary>
		private SchemaOperationRightLevels GetDefOperationRightLevel(bool isEntitySchemaAdministratedByOperations) {
			SchemaOperationRightLevels result = SchemaOperationRightLevels.None;
			if (isEntitySchemaAdministratedByOperations) {
				if (GetCanExecuteOperation("CanSelectEverything")) {
					result |= SchemaOperationRightLevels.CanRead;
				}
				if (GetCanExecuteOperation("CanInsertEverything")) {
					result |= SchemaOperationRightLevels.CanAppend;
				}
				if (GetCanExecuteOperation("CanUpdateEverything")) {
					result |= SchemaOperationRightLevels.CanEdit;
				}
				if (GetCanExecuteOperation("CanDeleteEverything")) {
					result |= SchemaOperationRightLevels.CanDelete;
				}
			}
			return result;
		}

		/// <summary>
		/// Key shape is the schema name, a dot, then the column UId as 32 uppercase hex digits
		/// without dashes, such as "Contact." followed by those digits; the column-rights
		/// dictionary is looked up with this exact text.
		/// </summary>
		private string GetEntitySchemaColumnRightIndexName(string schemaName, Guid columnUId) {
			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append(schemaName);
			stringBuilder.Append(".");
			stringBuilder.Append(columnUId.ToString("N").ToUpper());
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Default map: every column whose usage type is not None, in each schema administrated by
		/// columns, starts at CanEdit until a stored right replaces it.
		/// </summary>
		private Dictionary<string, EntitySchemaColumnRightLevel> GetCachedColumnRights() {
			var result = new Dictionary<string, EntitySchemaColumnRightLevel>();
			foreach (ISchemaManagerItem<EntitySchema> item in UserConnection.EntitySchemaManager.GetItems()) {
				if (!GetIsEntitySchemaAdministratedByColumns(item.Name)) {
					continue;
				}
				EntitySchema schema = item.Instance;
				foreach (EntitySchemaColumn column in schema.Columns) {
					if (column.UsageType == EntitySchemaColumnUsageType.None) {
						continue;
					}
					string indexName = GetEntitySchemaColumnRightIndexName(schema.Name, column.UId);
					result[indexName] = EntitySchemaColumnRightLevel.CanEdit;
				}
			}
			return result;
		}

		/// <summary>
		/// For each schema and column, the query keeps only the rows at the lowest Position among
		/// rights given to roles that the current user belongs to, so the highest-priority right
		/// wins.
		/// </summary>
		private Dictionary<string, EntitySchemaColumnRightLevel> GetEntitySchemaColumnsRightLevels() {
			Dictionary<string, EntitySchemaColumnRightLevel> result = GetCachedColumnRights();
			var readIndexNames = new HashSet<string>();
			Select select = new Select(UserConnection).Column("SubjectSchemaUId").Column("SubjectColumnUId").Column("RightLevel")
				.From("SysEntitySchemaColumnRight")
				.Where()
					.Exists(
						new Select(UserConnection).Column(Column.Const(1))
							.From("SysAdminUnitInRole")
							.Where("SysAdminUnitInRole", "SysAdminUnitId").IsEqual(Column.Parameter(_currentUserId))
								.And("SysAdminUnitInRole", "SysAdminUnitRoleId").IsEqual("SysEntitySchemaColumnRight", "SysAdminUnitId")
						)
					.And("Position")
					.IsEqual(new Select(UserConnection).Column(Func.Min("MinRightPosition", "Position"))
						.From("SysEntitySchemaColumnRight").As("MinRightPosition")
						.Where()
							.Exists(
								new Select(UserConnection).Column(Column.Const(1))
									.From("SysAdminUnitInRole")
									.Where("SysAdminUnitInRole", "SysAdminUnitId").IsEqual(Column.Parameter(_currentUserId))
										.And("SysAdminUnitInRole", "SysAdminUnitRoleId").IsEqual("MinRightPosition", "SysAdminUnitId")
							)
							.And("MinRightPosition", "SubjectSchemaUId").IsEqual("SysEntitySchemaColumnRight", "SubjectSchemaUId")
							.And("MinRightPosition", "SubjectColumnUId").IsEqual("SysEntitySchemaColumnRight", "SubjectColumnUId")) as Select;
			// The connection is disposed once the reader is drained; all rows are read inside it.
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
					while (reader.Read()) {
						Guid schemaUId = reader.GetColumnValue<Guid>("SubjectSchemaUId");
						// Rows whose schema UId no longer resolves to a schema name are skipped,
						// so their columns keep the CanEdit default.
						string schemaName = FindEntitySchemaNameByUId(schemaUId);
						if (string.IsNullOrEmpty(schemaName)) {
							continue;
						}
						Guid columnUId = reader.GetColumnValue<Guid>("SubjectColumnUId");
						string indexName = GetEntitySchemaColumnRightIndexName(schemaName, columnUId);
						// A row overrides the default from GetCachedColumnRights; of several rows
						// for one key, the first read is kept.
						if (!readIndexNames.Add(indexName)) {
							continue;
						}
						var rightLevel = reader.GetColumnValue<EntitySchemaColumnRightLevel>("RightLevel");
						// The stored level is raised but never lowered by the "Everything"
						// operations: CanRead becomes CanEdit when the user holds
						// CanUpdateEverything.
						rightLevel = ApplyEverythingEntitySchemaColumnRightLevel(rightLevel);
						result[indexName] = rightLevel;
					}
				}
			}
			
			return result;
		}

		/// <summary>
		/// Returns true on the first row that grants the operation, unless that operation uses
		/// system restrictions while this connection is restricted. Rows that are all denials give
		/// false. No rows at all, meaning no operation has any of the codes, throws a
		/// SecurityException listing the codes.
		/// </summary>
		private bool GetCanExecuteOperationInternal(Guid adminUnitId, params string[] codes) {
			Select select = GetAdministratedOperationSelect(adminUnitId, codes);
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
					// Stays true only while no row has been read, which marks the
					// unknown-operation case.
					bool isValueReaded = true;
					while (reader.Read()) {
						isValueReaded = false;
						bool useSystemOperationRestrictions = reader.GetColumnValue<bool>("UseSystemOperationRestrictions");
						if (reader.GetColumnValue<bool>("CanExecute") &&
							(!useSystemOperationRestrictions || !UserConnection.IsSystemOperationsRestricted)) {
							return true;
						}
					}
					if (isValueReaded) {
						throw new System.Security.SecurityException(string.Format(
							new LocalizableString("DorraVex.Core", "DBSecurityEngine.Exception.Admin.OperationNotFound"),
							string.Join(",", codes)));
					}
					return false;
				}
			}
		}

		/// <summary>
		/// One row per operation whose Code is in codes, each carrying a nested CanExecute value
		/// and a restriction flag. The flag is the constant 0 when external access restrictions are
		/// off, so restrictions are then ignored.
		/// </summary>
		private Select GetAdministratedOperationSelect(Guid adminUnitId, params string[] codes) {
			QueryColumnExpression systemOperationRestrictionColumn =
				GlobalAppSettings.FeatureExternalAccessRestrictions
					? Column.SourceColumn("UseSystemOperationRestrictions")
					: Column.Const(0);
			Select grantSelect = new Select(UserConnection);
			// Several grants can share the lowest Position; taking Min on Oracle and Top 1 in
			// ascending order elsewhere both pick the false value, so a denial wins such a tie.
			if (UserConnection.DBEngine.DBEngineType == DBEngineType.Oracle) {
				grantSelect.Column(Func.Min("Grantee", "CanExecute")).As("CanExecute");
			} else {
				grantSelect.Top(1).Column("Grantee", "CanExecute").As("CanExecute");
			}
			grantSelect.From("SysAdminOperationGrantee").As("Grantee")
			.Where("SysAdminOperation", "Id").IsEqual("Grantee", "SysAdminOperationId")
			.And()
			.Exists(
				new Select(UserConnection).Column(Column.Const(1))
					.From("SysAdminUnitInRole")
					.Where("SysAdminUnitInRole", "SysAdminUnitId").IsEqual(Column.Parameter(adminUnitId))
						.And("SysAdminUnitInRole", "SysAdminUnitRoleId").IsEqual("Grantee", "SysAdminUnitId"))
			.And("Grantee", "Position")
			.IsEqual(new Select(UserConnection).Column(Func.Min("MinRightPosition", "Position"))
				.From("SysAdminOperationGrantee").As("MinRightPosition")
				.Where("SysAdminOperation", "Id").IsEqual("MinRightPosition", "SysAdminOperationId")
				.And()
				.Exists(
					new Select(UserConnection).Column(Column.Const(1))
						.From("SysAdminUnitInRole")
						.Where("SysAdminUnitInRole", "SysAdminUnitId").IsEqual(Column.Parameter(adminUnitId))
							.And("SysAdminUnitInRole", "SysAdminUnitRoleId").IsEqual("MinRightPosition", "SysAdminUnitId")));
			// Oracle already gets the single value from Min, so only the Top 1 form needs the
			// ordering.
			if (UserConnection.DBEngine.DBEngineType != DBEngineType.Oracle) {
				grantSelect.OrderByAsc("Grantee", "CanExecute");
			}
			var select = new Select(UserConnection)
				.Column(grantSelect).As("CanExecute")
				.Column(systemOperationRestrictionColumn).As("UseSystemOperationRestrictions")
				.From("SysAdminOperation")
				.Where("SysAdminOperation", "Code").In(Column.Parameters<string>(codes)) as Select;
			return select;
		}

		/// <summary>
		/// Returns the Id of the first rights row for this schema and admin unit in the given
		/// table, or Guid.Empty when none exists.
		/// </summary>
		private Guid GetOperationsRightLevelRecordId(Guid adminUnitId, Guid schemaUId, string operationsRightSchemaName) {
			Select select = new Select(UserConnection)
				.Column("Id").From(operationsRightSchemaName)
					.Where("SubjectSchemaUId")
						.IsEqual(Column.Parameter(schemaUId)).And("SysAdminUnitId").IsEqual(Column.Parameter(adminUnitId)) as Select;
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
					if (reader.Read()) {
						return reader.GetColumnValue<Guid>("Id");
					}
				}
			}
			return Guid.Empty;
		}

		/// <summary>
		/// An entity counts for SSP when it is licensed and on the SSP-use list, or when it is an
		/// unlicensed custom entity that is available to SSP.
		/// </summary>
		private bool GetIsSspUsedEntity(string schemaName) {
			return (UserConnection.LicHelper.LicEntities.Contains(schemaName) && UserConnection.LicHelper.SspUseEntities.Contains(schemaName))
				 || GetIsSspCustomEntity(schemaName);
		}

		/// <summary>
		/// The SSP count is checked before the list scan, so with a count of 0 the available schema
		/// items are never listed.
		/// </summary>
		private bool GetIsSspCustomEntity(string schemaName) {
			return !UserConnection.LicHelper.LicEntities.Contains(schemaName)
				&& UserConnection.LicHelper.SspCustomEntityCount != 0
				&& GetSspAvailableSchemaItems().ToList().Any(item => item.Name.Equals(schemaName,
						System.StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Finds a rights row for this record, admin unit and operation whose source is empty or
		/// any source other than the owner, so rights granted through ownership are not matched.
		/// </summary>
		private Guid GetEntitySchemaRecordRightLevelRecordIdWithOwnerIgnoring(Guid adminUnitId, string recordRightsSchemaName,
				Guid administratedRecordId, EntitySchemaRecordRightOperation operation) {
			Select select = new Select(UserConnection)
				.Column("Id")
					.From(recordRightsSchemaName)
						.Where("RecordId").IsEqual(new QueryParameter("RecordId", administratedRecordId))
							.And("SysAdminUnitId").IsEqual(new QueryParameter("SysAdminUnitId", adminUnitId))
							.And("Operation").IsEqual(new QueryParameter("Operation", operation))
							.And()
								.OpenBlock("SourceId").IsNull()
									.Or("SourceId").IsNotEqual(Column.Parameter(RecordRightSource.Owner, "OwnerSourceId",
									default(ParameterDirection)))
								.CloseBlock() as Select;
			return select.ExecuteScalar<Guid>();
		}

		/// <summary>
		/// Builds a reusable Insert with empty parameters that callers fill per row. Position is
		/// always 0, and SourceId is typed as Guid so it can take a null value.
		/// </summary>
		private Insert GetRecordRightInsert(string recordRightsSchemaName) {
			var insert = new Insert(UserConnection)
				.Into(recordRightsSchemaName)
				.Set("Id", new QueryParameter("Id", (System.IO.Stream)null))
				.Set("RecordId", new QueryParameter("RecordId", (System.IO.Stream)null))
				.Set("SysAdminUnitId", new QueryParameter("SysAdminUnitId", (System.IO.Stream)null))
				.Set("Operation", new QueryParameter("Operation", (System.IO.Stream)null))
				.Set("RightLevel", new QueryParameter("RightLevel", (System.IO.Stream)null))
				.Set("Position", Column.Parameter(0))
				.Set("CreatedById", new QueryParameter("CreatedById", (System.IO.Stream)null))
				.Set("ModifiedById", new QueryParameter("ModifiedById", (System.IO.Stream)null))
				.Set("SourceId", new QueryParameter("SourceId", (object)null, UserConnection.DataValueTypeManager.GetInstanceByName("Guid")));
			// Parameters must be initialised here so that later code can find them by name and set
			// their values.
			insert.InitializeParameters();
			return insert;
		}

		/// <summary>
		/// Same raising rule as the overload below, but checks the "Everything" operations for the
		/// given user id instead of the current user.
		/// </summary>
		private EntitySchemaColumnRightLevel ApplyEverythingEntitySchemaColumnRightLevel(EntitySchemaColumnRightLevel result, Guid userId) {
			if (GetCanExecuteOperation("CanUpdateEverything", userId)) {
				if (result < EntitySchemaColumnRightLevel.CanEdit) {
					result = EntitySchemaColumnRightLevel.CanEdit;
				}
			} else if (GetCanExecuteOperation("CanSelectEverything", userId)) {
				if (result < EntitySchemaColumnRightLevel.CanRead) {
					result = EntitySchemaColumnRightLevel.CanRead;
				}
			}
			return result;
		}

		/// <summary>
		/// Relies on the level enum's order: the level is only raised, to CanEdit with
		/// update-everything or else to CanRead with select-everything.
		/// </summary>
		private EntitySchemaColumnRightLevel ApplyEverythingEntitySchemaColumnRightLevel(EntitySchemaColumnRightLevel result) {
			if (GetCanExecuteOperation("CanUpdateEverything")) {
				if (result < EntitySchemaColumnRightLevel.CanEdit) {
					result = EntitySchemaColumnRightLevel.CanEdit;
				}
			} else if (GetCanExecuteOperation("CanSelectEverything")) {
				if (result < EntitySchemaColumnRightLevel.CanRead) {
					result = EntitySchemaColumnRightLevel.CanRead;
				}
			}
			return result;
		}

		/// <summary>
		/// Record rights are skipped only for reads of a schema on the ignore list. Even then they
		/// still apply when that entry lists columns and either the options switched to a master
		/// record or the query uses one of those columns.
		/// </summary>
		private bool IsIgnoreSelectAdministratedByRecordsRights(RecordsByRightOptions options) {
			Dictionary<string, IEnumerable<string>> ignoreSelectRightsSchemaNames = UserConnection.GetIgnoreSelectRightsSchemaNames();
			if (options.Operation == EntitySchemaRecordRightOperation.Read && !ignoreSelectRightsSchemaNames.IsNullOrEmpty() && ignoreSelectRightsSchemaNames.ContainsKey(options.EntitySchemaName)) {
				var administratedColumnNames = ignoreSelectRightsSchemaNames[options.EntitySchemaName]?.ToArray();
				var optionsColumnNames = options.QueryColumnNames;
				if (!administratedColumnNames.IsNullOrEmpty() &&
					(options.ChangedToMasterRecordOptions || optionsColumnNames.Any(x => administratedColumnNames.Contains(x)))) {
					return false;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Resolves the schema name through the system schema manager and memoizes the result;
		/// unknown names are returned unchanged and are not memoized.
		/// </summary>
		private string GetEntitySchemaNameAdministratedByRecords(string schemaName) {
			if (RealRecordRightSchemaNames.ContainsKey(schemaName)) {
				return RealRecordRightSchemaNames[schemaName];
			}
			ISchemaManagerItem<EntitySchema> systemSchemaManagerItem = FindSystemEntitySchemaManagerItem(schemaName);
			if (systemSchemaManagerItem == null) {
				return schemaName;
			}
			EntitySchema instance = systemSchemaManagerItem.ForceGetInstance();
			RealRecordRightSchemaNames.Add(schemaName, instance.Name);
			return instance.Name;
		}

		/// <summary>
		/// Updates one default-rights row by Id, stamping the current user and the local time as
		/// the modifier.
		/// </summary>
		private void ExecuteUpdateRecordDefRights(Guid recordId, EntitySchemaRecordRightOperation operation, EntitySchemaRecordRightLevel rightLevel) {
			Update update = new Update(UserConnection, "SysEntitySchemaRecordDefRight")
				.Set("ModifiedOn", Column.Parameter(System.DateTime.Now, "DateTime"))
				.Set("ModifiedById", Column.Parameter(_currentUserId))
				.Set("Operation", Column.Parameter(operation))
				.Set("RightLevel", Column.Parameter(rightLevel))
				.Where("Id").IsEqual(Column.Parameter(recordId)) as Update;
			update.InitializeParameters();
			update.Execute();
		}

		private void ExecuteUpdateEntitySchemaRecordRightLevel(string recordRightsSchemaName, EntitySchemaRecordRightOperation operation,
				EntitySchemaRecordRightLevel rightLevel, Guid recordId, Guid sourceId) {
			// The row-lock hint limits locking to the updated row; an empty source id is written
			// as a database null instead of Guid.Empty.
			Update update = new Update(UserConnection, recordRightsSchemaName).WithHints(Hints.RowLock)
				.Set("Operation", new QueryParameter("Operation", operation))
				.Set("RightLevel", new QueryParameter("RightLevel", rightLevel))
				.Set("SourceId", new QueryParameter("SourceId",
					sourceId.IsEmpty() ? (Guid?)null : sourceId, UserConnection.DataValueTypeManager.GetInstanceByName("Guid")))
				.Set("ModifiedById", new QueryParameter("ModifiedById", UserConnection.CurrentUser.ContactId))
				.Set("ModifiedOn", new QueryParameter("ModifiedOn", UserConnection.CurrentUser.GetCurrentDateTime()))
				.Where("Id").IsEqual(new QueryParameter("RecordId", recordId)) as Update;
			update.InitializeParameters();
			update.Execute();
		}

		/// <summary>
		/// Fills only Id, Operation and RightLevel, so the other parameters of the insert from
		/// GetRecordRightInsert must already be set by the caller. The new row's Id is returned.
		/// </summary>
		private Guid ExecuteInsertEntitySchemaRecordRightLevel(EntitySchemaRecordRightOperation operation, EntitySchemaRecordRightLevel rightLevel, Insert recordRightsInsert, string recordRightsSchemaName, bool useDenyRecordRights) {
			Guid recordId = Guid.NewGuid();
			StoredProcedure moverCall = null;
			// With deny rights, tsp_SetRecordPosition moves the new row to position 0 within its
			// RecordId and Operation group, so it gets top priority there.
			if (useDenyRecordRights) {
				moverCall = new StoredProcedure(UserConnection, "tsp_SetRecordPosition")
					.WithParameter("TableName", recordRightsSchemaName)
					.WithParameter("PrimaryColumnName", "Id")
					.WithParameter("PrimaryColumnValue", recordId)
					.WithParameter("GrouppingColumnNames", "RecordId, Operation")
					.WithParameter("Position", 0) as StoredProcedure;
				moverCall.PackageName = UserConnection.DBEngine.SystemPackageName;
			}
			recordRightsInsert.Parameters.GetByName("Id").Value = recordId;
			recordRightsInsert.Parameters.GetByName("Operation").Value = operation;
			recordRightsInsert.Parameters.GetByName("RightLevel").Value = rightLevel;
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				// The insert and the reposition share one transaction, so the row is never
				// committed without its position.
				dbExecutor.StartTransaction();
				recordRightsInsert.Execute(dbExecutor);
				if (moverCall != null) {
					moverCall.Execute(dbExecutor);
				}
				dbExecutor.CommitTransaction();
			}
			return recordId;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// User connection.
		/// </summary>
		public virtual UserConnection UserConnection {
			get {
				return _userConnection;
			}
		}

		/// <inheritdoc cref="IRightsStorage.GetRecordRightsSource"/>
		public EntitySchemaRecordRightSource RecordRightSource {
			get {
				return RightsStorage.GetRecordRightsSource();
			}
		}

		/// <summary>
		/// The name of the SQL index by which the record of the original source is searched: a new one for each
		/// rights schema built, since a database may want index names unique in its schema.
		/// </summary>
		protected virtual string RecordSourceIndexName =>
			DBUtilities.GetUniqueDBObjectName("IRecordSource", Guid.NewGuid());

		/// <summary>
		/// The name of the SQL index by which the record of the original level of operation is chosen: a new one for
		/// each rights schema built.
		/// </summary>
		protected virtual string RecordSysAdminUnitOperationRightLevelIndexName =>
			DBUtilities.GetUniqueDBObjectName("IRecordLevel", Guid.NewGuid());

		/// <summary>
		/// Created once per engine on first use through the factory below.
		/// </summary>
		private IRightsStorage RightsStorage {
			get {
				return _rightsStorage ?? (_rightsStorage = RightsStorageFactory.Invoke(UserConnection));
			}
		}

		protected DBTypeConverter TypeConverter {
			get {
				return _typeConverter ?? (_typeConverter = UserConnection.DBTypeConverter);
			}
		}

		protected Guid CurrentUserId {
			get {
				return _currentUserId;
			}
		}

		private ProcessSecurityEngineFactory ProcessSecurityEngineFactory {
			get {
				return CoreApiContainer.Resolve<ProcessSecurityEngineFactory>();
			}
		}

		/// <summary>
		/// Created once per engine from the factory that is resolved from the container.
		/// </summary>
		private IProcessSecurityEngine ProcessSecurityEngine {
			get {
				return _processSecurityEngine ?? (_processSecurityEngine = ProcessSecurityEngineFactory(UserConnection));
			}
		}

		/// <summary>
		/// Falls back to the default RightsStorage when the container provides no factory.
		/// </summary>
		private RightsStorageFactory RightsStorageFactory {
			get {
				var result = CoreApiContainer.Resolve<RightsStorageFactory>();
				if (result != null) {
					return result;
				}
				return userConnection => new RightsStorage(userConnection);
			}
		}

	

		#endregion
	}
}
