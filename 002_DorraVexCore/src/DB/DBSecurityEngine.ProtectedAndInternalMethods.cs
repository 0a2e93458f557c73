/*
 * Builds the database queries and in-memory bookkeeping that DBSecurityEngine uses to decide what
 * the current user may do: admin operation flags, schema operation rights, record right conditions
 * and default record rights. Most queries find the user's effective grant by joining
 * SysAdminUnitInRole to get the roles that contain the user, then keeping the row with the lowest
 * Position among them. Several methods read _currentUserId, so SetCurrentUserInfo must have run
 * before them. Record right conditions are cached in dictionaries keyed by schema name. The
 * Set...Administrated... methods add or remove schema names and UIds in the lists that Workspace
 * exposes, and the delete and set methods write an OperationLogger entry after the change.
 */
namespace DorraVex.Core.DB
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Data;
	using System.Diagnostics;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.Entities;
	using DorraVex.Core.OperationLog;

	public partial class DBSecurityEngine {

		#region Methods: Public


		/// <summary>
		/// Returns a dictionary of the types of admin operations with flag by the current user.
		/// </summary>
		/// <returns>Dictionary of the types of admin operations with flag by the current user.</returns>
		protected virtual Dictionary<string, bool> GetCurrentUserAdminOperationsFromDB() {
			// When the external access restrictions feature is off, every row gets the constant 0
			// in place of UseSystemOperationRestrictions, so the connection's restriction flag
			// never affects the result below.
			var isSystemOperationsRestricted = GlobalAppSettings.FeatureExternalAccessRestrictions ? Column.SourceColumn("UseSystemOperationRestrictions") : Column.Const(0);
			// For each admin operation, finds the lowest Position among grantee rows whose
			// SysAdminUnitId is a role containing the current user; that row's grant takes
			// precedence.
			Select minAdminOperationPositions = (Select)new Select(UserConnection)
				.Column(  "MinPosition", "SysAdminOperationId")
				.Column(Func.Min("MinPosition", "Position")).As("MinPosition")
				.From( "SysAdminOperationGrantee").As("MinPosition")
				.InnerJoin("SysAdminUnitInRole").On("SysAdminUnitInRole", "SysAdminUnitRoleId").IsEqual("MinPosition", "SysAdminUnitId")
				.Where("SysAdminUnitInRole", "SysAdminUnitId").IsEqual(Column.Parameter(_currentUserId))
				.GroupBy("MinPosition", "SysAdminOperationId");
			// Joins back to the grantee table to fetch CanExecute from the row at that minimum
			// position. If two such rows differ in CanExecute, both survive Distinct, and the one
			// read later overwrites the dictionary entry.
			Select adminOperationGrantee = (Select)new Select(UserConnection)
				.Distinct()
				.Column("OperationGrantee", "SysAdminOperationId")
				.Column("OperationGrantee", "CanExecute")
				.From("SysAdminOperationGrantee").As("OperationGrantee")
				.InnerJoin(minAdminOperationPositions).As("MinPosition")
				.On("MinPosition", "SysAdminOperationId").IsEqual("OperationGrantee", "SysAdminOperationId")
				.And("MinPosition", "MinPosition").IsEqual("OperationGrantee", "Position");
			// The left join from SysAdminOperation gives every operation code a row, including
			// operations with no grant for the user, whose CanExecute column is then null.
			Select sysAdminOperationGrantee = (Select)new Select(UserConnection)
				.Column("Code")
				.Column("OperationGrantee", "CanExecute")
				.Column(isSystemOperationsRestricted).As("UseSystemOperationRestrictions")
				.From( "SysAdminOperation")
				.LeftOuterJoin(adminOperationGrantee).As("OperationGrantee")
				.On("SysAdminOperation", "Id").IsEqual("OperationGrantee", "SysAdminOperationId");
			// Keys are operation codes; a repeated code overwrites the earlier value.
			Dictionary<string, bool> result = new Dictionary<string, bool>();
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader dr = sysAdminOperationGrantee.ExecuteReader(dbExecutor)) {
					while (dr.Read()) {
						string code = dr.GetString(0);
						bool canExecuteOperation = dr.GetColumnValue<bool>("CanExecute");
						bool useSystemOperationRestrictions = dr.GetColumnValue<bool>("UseSystemOperationRestrictions");
						// An operation is allowed only if it is granted and not blocked by system
						// restrictions. Example: CanExecute true, UseSystemOperationRestrictions
						// true and UserConnection.IsSystemOperationsRestricted true give false;
						// the same row on an unrestricted connection gives true.
						result[code] = canExecuteOperation && (!useSystemOperationRestrictions || !UserConnection.IsSystemOperationsRestricted);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Returns Guid.Empty when the schema manager has no item with that name.
		/// </summary>
		protected virtual Guid GetEntitySchemaUId(string schemaName) {
			return FindEntitySchemaManagerItem(schemaName)?.UId ?? Guid.Empty;
		}

		/// <summary>
		/// Resolves a column UId from its column value name, returning Guid.Empty when either the
		/// schema or the column is not found.
		/// </summary>
		protected virtual Guid GetEntitySchemaColumnUId(string schemaName, string columnValueName) {
			ISchemaManagerItem<EntitySchema> schemaItem = FindEntitySchemaManagerItem(schemaName);
			EntitySchemaColumn entitySchemaColumn = null;
			if (schemaItem != null) {
				// Loads the schema instance so that Instance.Columns can be searched.
				schemaItem.ForceGetInstance();
				entitySchemaColumn = schemaItem.Instance.Columns.FindByColumnValueName(columnValueName);
			}
			return entitySchemaColumn == null ? Guid.Empty : entitySchemaColumn.UId;
		}

		/// <summary>
		/// Returns an empty string rather than null when no item matches; callers in this class
		/// test for that empty string to skip unknown schemas.
		/// </summary>
		protected virtual string FindEntitySchemaNameByUId(Guid entitySchemaUId) {
			ISchemaManagerItem<EntitySchema> schemaItem = FindSystemEntitySchemaManagerItem(entitySchemaUId);
			return schemaItem == null ? string.Empty : schemaItem.Name;
		}

		/// <summary>
		/// Lists schema items whose IsSSPAvailable extra property is true, treating a missing
		/// property as false. It keeps one item per name, the first of each group in AllItems
		/// order. The query is deferred, so it is evaluated again each time the result is
		/// enumerated.
		/// </summary>
		protected virtual IEnumerable<ISchemaManagerItem<EntitySchema>> GetSspAvailableSchemaItems() {
			return from item in UserConnection.EntitySchemaManager.AllItems
				where item.ExtraProperties.FindValueByName("IsSSPAvailable", false)
				group item by item.Name
				into items
				select items.First();
		}

		/// <summary>
		/// Unlike FindEntitySchemaNameByUId there is no fallback here, so the UId must resolve to
		/// an item.
		/// </summary>
		protected virtual string GetEntitySchemaName(Guid schemaUId) {
			return FindSystemEntitySchemaManagerItem(schemaUId).Name;
		}

		/// <summary>
		/// Resolves a column's value name from the schema UId and the column UId.
		/// </summary>
		protected virtual string GetEntitySchemaColumnValueName(Guid schemaUId, Guid columnUId) {
			EntitySchemaColumn entitySchemaColumn = null;
			ISchemaManagerItem<EntitySchema> schemaItem = FindEntitySchemaManagerItem(schemaUId);
			if (schemaItem != null) {
				schemaItem.ForceGetInstance();
				entitySchemaColumn = schemaItem.Instance.Columns.FindByUId(columnUId);
			}
			// Falls back to the column UId as text, so a log entry still names something when the
			// schema or column cannot be found.
			return entitySchemaColumn == null ? columnUId.ToString() : entitySchemaColumn.ColumnValueName;
		}

		/// <summary>
		/// Builds an EXISTS condition tied to the outer query's row through
		/// options.EntitySchemaSourceAlias and options.PrimaryColumnName, so the caller's query
		/// must expose that alias. The condition holds when the rights table has a row for the
		/// record with the requested Operation, a RightLevel of at least 1, and a SysAdminUnitId
		/// that is a role of the chosen user.
		/// </summary>
		protected virtual QueryCondition GetRecordsByRightConditionWithoutDenyRecordRights(RecordsByRightOptions options) {
			var result = new QueryCondition();
			var recordRightSchemaName = options.RightEntitySchemaName;
			// A null or empty UserId falls back to the engine's current user.
			Guid adminUnitGuid = options.UserId.ValueIsNullOrEmpty() ? _currentUserId : options.UserId;
			var adminUnitConditionSelect = (Select)new Select(UserConnection)
				.Column(Column.Const(1))
					.From("SysAdminUnitInRole")
					.Where("SysAdminUnitInRole", "SysAdminUnitId")
						.IsEqual(new QueryParameter("CurrentUserIdParam", adminUnitGuid))
					.And("SysAdminUnitInRole", "SysAdminUnitRoleId")
					.IsEqual(recordRightSchemaName, "SysAdminUnitId");
						
					// Filters role membership by bit mask: a membership row counts when its Source
					// shares at least one bit with the requested sources. Example: mask 3 with
					// Source 2 gives 2 & 3 = 2, so the row is kept; Source 4 gives 0, so it is
					// dropped. None and All add no filter.
					if (options.AdminUnitRoleSources != AdminUnitRoleSources.None && options.AdminUnitRoleSources != AdminUnitRoleSources.All) {
						adminUnitConditionSelect.And(Column.SourceColumn("SysAdminUnitInRole", "Source") & Column.Parameter((int)options.AdminUnitRoleSources))
							.IsGreater(Column.Parameter(0));
					}

			// Asks for no-lock hints on MS SQL for both subqueries.
			HintsHelper.SpecifyNoLockHints(adminUnitConditionSelect, hintIfMsSql: true);
			var innerSubQuery = (Select)new Select(UserConnection)
				.Column(Column.Const(null))
					.From(recordRightSchemaName)
					.Where(recordRightSchemaName, "RecordId")
						.IsEqual(options.EntitySchemaSourceAlias, options.PrimaryColumnName)
					.And().Exists(adminUnitConditionSelect)
					.And(recordRightSchemaName, "RightLevel")
						.IsGreaterOrEqual(Column.Const(1))
					.And(recordRightSchemaName, "Operation")
						.IsEqual(Column.Const((int)options.Operation));
			HintsHelper.SpecifyNoLockHints(innerSubQuery, hintIfMsSql: true);
			// The returned condition holds only this EXISTS; the caller combines it with its own
			// query.
			result.Exists(innerSubQuery);
			return result;
		}

		/// <summary>
		/// When the schema takes its rights from a master record, the answer is whether the master
		/// schema uses its own record rights; otherwise it is the schema's own flag.
		/// </summary>
		protected bool GetIsEntitySchemaAdministratedByRecordsInternal(Guid schemaUId) {
			if (GetSchemaUseMasterRecordRights(schemaUId)) {
				var masterSchemaName = GetMasterRecordSchemaName(schemaUId);
				return GetSchemaUseOwnRecordRights(masterSchemaName);
			}
			return GetSchemaUseOwnRecordRights(schemaUId);
		}

		/// <summary>
		/// Follows the same rule as the UId overload, except that names listed in
		/// GlobalAppSettings.ForceAdministratedByRecordsSchemaNames return true before any other
		/// check.
		/// </summary>
		protected bool GetIsEntitySchemaAdministratedByRecordsInternal(string schemaName) {
			if (GlobalAppSettings.ForceAdministratedByRecordsSchemaNames.Contains(schemaName)) {
				return true;
			}
			if (GetSchemaUseMasterRecordRights(schemaName)) {
				var masterSchemaName = GetMasterRecordSchemaName(schemaName);
				return GetSchemaUseOwnRecordRights(masterSchemaName);
			}
			return GetSchemaUseOwnRecordRights(schemaName);
		}

		/// <summary>
		/// Возвращает право для схемы по операциям операциям для текущего пользователя. Если установлено право с наивысшим 
		/// положением, то оно и возвращается, в противном случае, право формируется из 
		/// прав назначенных разными субъектам-администраторам (пользователям или ролям).
		/// </summary>
		/// <returns>Права для схемы по операциям для текущего пользователя.</returns>
		protected virtual ConcurrentDictionary<string, SchemaOperationRightLevels> GetEntitySchemaOperationsRightLevels(string schemaName = null) {
			// The result is keyed by schema name, and only the first row read for each name is
			// kept.
			var result = new ConcurrentDictionary<string, SchemaOperationRightLevels>();
			// Membership test: the right row's SysAdminUnitId must be a role that contains the
			// current user.
			var sysAdminUnitInRoleSelect = new Select(UserConnection)
				.Column(Column.Const(1))
					.From("SysAdminUnitInRole")
					.Where("SysAdminUnitInRole", "SysAdminUnitId").IsEqual(Column.Parameter(_currentUserId))
						.And("SysAdminUnitInRole", "SysAdminUnitRoleId")
						.IsEqual(EntitySchemaOperationsRightSchemaName, "SysAdminUnitId") as Select;
			// Subquery tied to the outer row's SubjectSchemaUId that gives the lowest Position
			// among rows assigned to the user's roles; the outer query keeps only rows at that
			// position.
			var minRightPositionSelect = new Select(UserConnection)
				.Column(Func.Min("Position"))
					.From(EntitySchemaOperationsRightSchemaName).As("MinRightPosition")
					.Where()
					.Exists(new Select(UserConnection)
						.Column(Column.Const(1))
						.From("SysAdminUnitInRole")
						.Where("SysAdminUnitInRole", "SysAdminUnitId").IsEqual(Column.Parameter(_currentUserId))
						.And("SysAdminUnitInRole", "SysAdminUnitRoleId").IsEqual("MinRightPosition", "SysAdminUnitId") as Select)
					.And("MinRightPosition", "SubjectSchemaUId").IsEqual(EntitySchemaOperationsRightSchemaName, "SubjectSchemaUId");
			var select = new Select(UserConnection)
				.Column("SubjectSchemaUId")
				.Column("CanRead")
				.Column("CanAppend")
				.Column("CanEdit")
				.Column("CanDelete")
					.From(EntitySchemaOperationsRightSchemaName);
			// With a schema name, joins SysSchema and SysPackage so the name can be matched within
			// the current workspace below; without one, rights for all schemas are read.
			if (!string.IsNullOrEmpty(schemaName)) {
				select.InnerJoin("SysSchema").On("SysSchema", "UId").IsEqual(EntitySchemaOperationsRightSchemaName, "SubjectSchemaUId")
					  .InnerJoin("SysPackage").On("SysPackage", "Id").IsEqual("SysSchema", "SysPackageId");
			}
			select.Where()
				.Exists(sysAdminUnitInRoleSelect)
					.And(EntitySchemaOperationsRightSchemaName, "Position")
					.IsEqual(minRightPositionSelect);
			// These conditions need the joins added above, which is why both blocks test the same
			// schemaName condition.
			if (!string.IsNullOrEmpty(schemaName)) {
				var workspaceId = UserConnection.Workspace.Id;
				select
					.And("SysSchema", "Name").IsEqual(Column.Parameter(schemaName))
					.And("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(workspaceId));
			}
			// Сортировка добавлена для корректного выбора записи, если прав более чем на одну запись.
			select.OrderByDesc(EntitySchemaOperationsRightSchemaName, "ModifiedOn");
			using (var dbExecutor = UserConnection.EnsureDBConnection())
			using (IDataReader dr = select.ExecuteReader(dbExecutor)) {
				while (dr.Read()) {
					var rightLevels = SchemaOperationRightLevels.None;
					// A SubjectSchemaUId that no longer resolves to a schema gives an empty name,
					// and the row is skipped.
					var entitySchemaName = FindEntitySchemaNameByUId(dr.GetColumnValue<Guid>("SubjectSchemaUId"));
					if (!string.IsNullOrEmpty(entitySchemaName)) {
						// Rows arrive newest ModifiedOn first, so the most recently modified row
						// wins; each later row for the same name, whether from equal positions or
						// from the joins, only produces a warning.
						if (result.ContainsKey(entitySchemaName)) {
							_log.WarnFormat(string.Format((string)new LocalizableString("DorraVex.Core", "DBSecurityEngine.Exception.Admin.SchemaHasSeveralIdenticalPositionsOnDistributionRightsForOperations"), entitySchemaName));
						} else {
							// Each flag comes either from its column being 1 or from the matching
							// global operation. Example: CanRead 0 with CanSelectEverything
							// allowed still sets CanRead, while CanDelete 0 without
							// CanDeleteEverything leaves CanDelete clear.
							if (dr.GetColumnValue<int>("CanRead") == 1
								|| GetCanExecuteOperation("CanSelectEverything")) {
								rightLevels |= SchemaOperationRightLevels.CanRead;
							}
							if (dr.GetColumnValue<int>("CanAppend") == 1
								|| GetCanExecuteOperation("CanInsertEverything")) {
								rightLevels |= SchemaOperationRightLevels.CanAppend;
							}
							if (dr.GetColumnValue<int>("CanEdit") == 1
								|| GetCanExecuteOperation("CanUpdateEverything")) {
								rightLevels |= SchemaOperationRightLevels.CanEdit;
							}
							if (dr.GetColumnValue<int>("CanDelete") == 1
								|| GetCanExecuteOperation("CanDeleteEverything")) {
								rightLevels |= SchemaOperationRightLevels.CanDelete;
							}
							// The dictionary is local to this loop and ContainsKey was checked
							// just above, so TryAdd adds the entry here.
							result.TryAdd(entitySchemaName, rightLevels);
						}
					}
				}
			}
			return result;
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Copies Id and Name from the user info into the engine's current-user fields.
		/// </summary>
		internal void SetCurrentUserInfo(SysUserInfo currentUser) {
			SetCurrentUserInfo(currentUser.Id, currentUser.Name);
		}

		/// <summary>
		/// Задает информацию о текущем пользователе.
		/// </summary>
		/// <param name="currentUserId">Идентификатор пользователя.</param>
		/// <param name="currentUserName">Логин пользователя.</param>
		internal void SetCurrentUserInfo(Guid currentUserId, string currentUserName) {
			// These fields feed the admin operation, schema operation right and record right
			// queries in this class, which use whatever values were set last.
			_currentUserId = currentUserId;
			_currentUserName = currentUserName;
		}

		/// <summary>
		/// Возвращает запрос к таблице предопределенных прав пользователя.
		/// </summary>
		/// <param name="userId">Идентификатор пользователя или роли.</param>
		/// <param name="schemaUIdParameter">Параметр.</param>
		/// <returns></returns>
		internal virtual Select GetRecordDefRightsSelect(Guid userId, QueryParameter schemaUIdParameter) {
			// For each grantee and operation, finds the lowest Position among this schema's
			// default rights whose author is a role containing userId. It is tied to the outer row
			// through GranteeSysAdminUnitId and Operation.
			var minRightPositionSelect = new Select(UserConnection)
				.Column(Func.Min("MinRightPosition", "Position"))
				.From("SysEntitySchemaRecordDefRight").As("MinRightPosition")
				.Where("MinRightPosition", "SubjectSchemaUId").IsEqual(schemaUIdParameter)
				.And().Exists(new Select(UserConnection)
					.Column(Column.Const(1))
						.From("SysAdminUnitInRole")
						.Where("SysAdminUnitInRole", "SysAdminUnitId").IsEqual(Column.Parameter(userId))
						.And("SysAdminUnitInRole", "SysAdminUnitRoleId").IsEqual("MinRightPosition", "AuthorSysAdminUnitId") as Select)
					.And("MinRightPosition", "GranteeSysAdminUnitId").IsEqual("SysEntitySchemaRecordDefRight", "GranteeSysAdminUnitId")
					.And("MinRightPosition", "Operation").IsEqual("SysEntitySchemaRecordDefRight", "Operation");
			// Returns the default rights whose author is one of userId's roles and whose Position
			// equals that minimum. Columns are matched by position when combined by Union with
			// GetRecordDefRightsSelectByOperation, so the order must stay: grantee, operation,
			// right level, position, source, priority.
			return new Select(UserConnection)
				.Column("GranteeSysAdminUnitId")
				.Column("Operation")
				.Column("RightLevel")
				.Column("Position")
				.Column(Column.Parameter(RecordRightSource.Def)).As("SourceId")
				.Column(Column.Parameter(1)).As("Priority")
				.From("SysEntitySchemaRecordDefRight").WithHints(new NoLockHint())
				.Where("SubjectSchemaUId").IsEqual(schemaUIdParameter)
				.And().Exists(new Select(UserConnection)
					.Column(Column.Const(1))
						.From("SysAdminUnitInRole").WithHints(new NoLockHint())
						.Where("SysAdminUnitInRole", "SysAdminUnitId").IsEqual(Column.Parameter(userId))
						.And("SysAdminUnitInRole", "SysAdminUnitRoleId").IsEqual("SysEntitySchemaRecordDefRight", "AuthorSysAdminUnitId") as Select)
				.And("Position").IsEqual(minRightPositionSelect) as Select;
		}

		/// <summary>
		/// Builds one row of constants that grants the given user the operation, with RightLevel 2,
		/// Position 0, SourceId Author and Priority 0. It reads from SysOneRecord so that it can be
		/// unioned with the default rights query.
		/// </summary>
		internal Select GetRecordDefRightsSelectByOperation(QueryParameter userIdParameter, EntitySchemaRecordRightOperation operation) {
			return new Select(UserConnection)
				.Column(userIdParameter)
					.As("GranteeSysAdminUnitId")
				.Column(Column.Parameter((int)operation))
				.Column(Column.Parameter(2))
				.Column(Column.Parameter(0))
					.As("Position")
				.Column(Column.Parameter(RecordRightSource.Author))
					.As("SourceId")
				.Column(Column.Parameter(0))
					.As("Priority")
			.From("SysOneRecord")
				.As("CreatorDefRightsSelect");
		}

		/// <summary>
		/// Возвращает запрос на копирование предопределенных прав на новую запись.
		/// </summary>
		/// <param name="userId">Идентификатор пользователя или роли.</param>
		/// <param name="contactId">Глобальный идентификатор контакта в SystemOptions</param>
		/// <param name="schemaUId">Уникальный идентификатор схемы сущности.</param>
		/// <param name="recordId">Идентификатор записи.</param>
		/// <param name="ownerId">Идентификатор пользователя или роли - владельца записи.</param>
		/// <param name="isNewRecord">Является ли запись новой.</param>
		/// <returns></returns>
		internal virtual InsertSelect GetRecordDefRightsInsert(Guid userId, Guid contactId, Guid schemaUId, Guid recordId,
				Guid ownerId, bool isNewRecord) {
			// Returns null whenever no rights should be copied, so callers must check for null
			// before executing.
			var entitySchemaName = FindEntitySchemaNameByUId(schemaUId);
			if (string.IsNullOrEmpty(entitySchemaName)) {
				return null;
			}

			// For a schema that uses master record rights, this check passes on the master's flag,
			// so the next check on the schema's own flag is still needed.
			if (!GetIsEntitySchemaAdministratedByRecordsInternal(entitySchemaName)) {
				return null;
			}
			if (!GetSchemaUseOwnRecordRights(entitySchemaName)) {
				return null;
			}
			var userIdParameter = new QueryParameter("UserId", userId);
			var schemaUIdParameter = new QueryParameter("SchemaUId", schemaUId);
			var recordIdParameter = new QueryParameter("RecordId", recordId);
			var contactIdParameter = new QueryParameter("ContactId",  contactId);
			var defRightsSelect = GetRecordDefRightsSelect(userId, schemaUIdParameter);
			// Only new records get explicit Read, Edit and Delete rows for the user, appended to
			// the default rights by Union.
			if (isNewRecord) {
				defRightsSelect.Union(GetRecordDefRightsSelectByOperation(userIdParameter, EntitySchemaRecordRightOperation.Read))
					.Union(GetRecordDefRightsSelectByOperation(userIdParameter, EntitySchemaRecordRightOperation.Edit))
					.Union(GetRecordDefRightsSelectByOperation(userIdParameter, EntitySchemaRecordRightOperation.Delete));
			}
			// Wraps the unioned rights to put the record id first and the contact id twice at the
			// end; the Priority column is not carried over.
			Query selectWithRecordId = new Select(UserConnection)
				.Column(recordIdParameter).As("RecordId")
				.Column("GranteeSysAdminUnitId").As("GranteeSysAdminUnitId")
				.Column("Operation").As("Operation")
				.Column("RightLevel").As("RightLevel")
				.Column("Position").As("Position")
				.Column("SourceId").As("SourceId")
				.Column(contactIdParameter)
				.Column(contactIdParameter)
				.From(defRightsSelect)
				.As("DefRightsSelect");
			// Values map to the Set columns by position: RecordId, the grantee into
			// SysAdminUnitId, Operation, RightLevel, Position, SourceId, then the contact id into
			// both CreatedById and ModifiedById.
			var result = new InsertSelect(UserConnection)
				.Into(GetRecordRightsSchemaName(entitySchemaName))
				.Set("RecordId", "SysAdminUnitId", "Operation", "RightLevel", "Position", "SourceId", "CreatedById", "ModifiedById")
				.FromSelect(selectWithRecordId);
			result.InitializeParameters();
			return result;
		}

		/// <summary>
		/// Возвращает запрос на копирование предопределенных прав на новую запись.
		/// </summary>
		/// <param name="userId">Идентификатор пользователя или роли.</param>
		/// <param name="schemaUId">Уникальный идентификатор схемы сущности.</param>
		/// <param name="recordId">Идентификатор записи.</param>
		/// <param name="ownerId">Идентификатор пользователя или роли - владельца записи.</param>
		/// <param name="isNewRecord">Является ли запись новой.</param>
		/// <returns></returns>
		internal InsertSelect GetRecordDefRightsInsert(Guid userId, Guid schemaUId, Guid recordId,
				Guid ownerId, bool isNewRecord) {
			// Supplies the current user's contact for CreatedById and ModifiedById.
			return GetRecordDefRightsInsert(userId, UserConnection.CurrentUser.ContactId, schemaUId, recordId, ownerId, isNewRecord);
		}

		/// <summary>
		/// Maps an owner change to one rights-storage call. Example: old Empty and new X registers
		/// rights for X; old X and new Empty deletes them; old X and new Y updates them to Y; equal
		/// values, including both empty, do nothing.
		/// </summary>
		internal void SynchronizeOwnerRecordRights(string schemaName, Guid recordId, Guid ownerId, Guid oldOwnerId) {
			if (oldOwnerId == ownerId) {
				return;
			}
			var recordRightsSchemaName = GetRecordRightsSchemaName(schemaName);
			if (GuidUtilities.IsEmpty(oldOwnerId)) {
				RightsStorage.RegisterOwnerRecordRights(recordRightsSchemaName, recordId, ownerId);
				return;
			}
			if (GuidUtilities.IsEmpty(ownerId)) {
				RightsStorage.DeleteOwnerRecordRights(recordRightsSchemaName, recordId);
				return;
			}
			RightsStorage.UpdateOwnerRecordRights(recordRightsSchemaName, recordId, ownerId);
		}

		/// <summary>
		/// Applies the same transition rules as SynchronizeOwnerRecordRights to the rights of the
		/// owning role.
		/// </summary>
		internal void SynchronizeOwnerAdminUnitRecordRights(string schemaName, Guid recordId, Guid roleId, Guid oldRoleId) {
			if (oldRoleId == roleId) {
				return;
			}
			var recordRightsSchemaName = GetRecordRightsSchemaName(schemaName);
			if (GuidUtilities.IsEmpty(oldRoleId)) {
				RightsStorage.RegisterOwnerAdminUnitRecordRights(recordRightsSchemaName, recordId, roleId);
				return;
			}
			if (GuidUtilities.IsEmpty(roleId)) {
				RightsStorage.DeleteOwnerAdminUnitRecordRights(recordRightsSchemaName, recordId);
				return;
			}
			RightsStorage.UpdateOwnerAdminUnitRecordRights(recordRightsSchemaName, recordId, roleId);
		}

		/// <summary>
		/// Возвращает условия выборки записей схемы, на которые у текущего пользователя есть права на чтение.
		/// </summary>
		/// <param name="owner">Генератор кода.</param>
		/// <param name="schema">Схема для которой формируются условия.</param>
		/// <param name="schemaAlias">Псевдоним схемы.</param>
		/// <returns></returns>
		internal QueryCondition GetReadRecordRightConditions(string owner, EntitySchema schema, string schemaAlias) {
			var entitySchemaName = schema.Name;
			// The key joins owner, schema name and alias with no separator; for example "Gen",
			// "Account" and "A" give "GenAccountA".
			var cacheKey = owner + entitySchemaName + schemaAlias;
			QueryCondition condition;
			// A cached entry can be null, and a null entry is returned as is.
			if (_readRecordRightConditions.TryGetValue(cacheKey, out condition)) {
				if (condition != null) {
					// The cached instance is shared, so each hit sets its LogicalOperation back to
					// And, whatever a previous caller left there.
					condition.LogicalOperation = LogicalOperation.And;
				}
				return condition;
			}
			var entitySchemaRightsSourceName = GetRecordRightsSchemaName(entitySchemaName);
			condition = GetRecordsByRightCondition(new RecordsByRightOptions() {
				EntitySchemaName = entitySchemaName,
				RightEntitySchemaName = entitySchemaRightsSourceName,
				EntitySchemaSourceAlias = schemaAlias,
				PrimaryColumnName = schema.GetDBPrimaryColumnName(),
				Operation = EntitySchemaRecordRightOperation.Read,
				UserId = UserConnection.CurrentUser.Id,
				UseDenyRecordRights = schema.UseDenyRecordRights
			});
			// Stores even a null condition, so later calls do not rebuild it.
			_readRecordRightConditions[cacheKey] = condition;
			return condition;
		}

		/// <summary>
		/// Возвращает условия выборки записей схемы, на которые у текущего пользователя есть права на изменение.
		/// </summary>
		/// <param name="schema">Схема для которой формируются условия.</param>
		/// <returns></returns>
		internal QueryCondition GetEditRecordRightConditions(EntitySchema schema) {
			// Cached by schema name alone. The schema name also serves as the source alias, so the
			// outer query must use it.
			var entitySchemaName = schema.Name;
			QueryCondition condition;
			if (_editRecordRightConditions.TryGetValue(entitySchemaName, out condition)) {
				return condition;
			}
			condition = GetRecordsByRightCondition(new RecordsByRightOptions() {
				EntitySchemaName = entitySchemaName,
				RightEntitySchemaName = GetRecordRightsSchemaName(schema.Name),
				EntitySchemaSourceAlias = entitySchemaName,
				PrimaryColumnName = schema.GetDBPrimaryColumnName(),
				Operation = EntitySchemaRecordRightOperation.Edit,
				UserId = UserConnection.CurrentUser.Id,
				UseDenyRecordRights = schema.UseDenyRecordRights
			});
			_editRecordRightConditions[entitySchemaName] = condition;
			return condition;
		}

		/// <summary>
		/// Возвращает условия выборки записей схемы, на которые у текущего пользователя есть права на удаление.
		/// </summary>
		/// <param name="schema">Схема для которой формируются условия.</param>
		/// <returns></returns>
		internal QueryCondition GetDeleteRecordRightConditions(EntitySchema schema) {
			// Uses the same caching and alias rule as GetEditRecordRightConditions, with the
			// Delete operation.
			var entitySchemaName = schema.Name;
			QueryCondition condition;
			if (_deleteRecordRightConditions.TryGetValue(entitySchemaName, out condition)) {
				return condition;
			}
			condition = GetRecordsByRightCondition(new RecordsByRightOptions() {
				EntitySchemaName = entitySchemaName,
				RightEntitySchemaName = GetRecordRightsSchemaName(entitySchemaName),
				EntitySchemaSourceAlias = entitySchemaName,
				PrimaryColumnName = schema.GetDBPrimaryColumnName(),
				Operation = EntitySchemaRecordRightOperation.Delete,
				UserId = UserConnection.CurrentUser.Id,
				UseDenyRecordRights = schema.UseDenyRecordRights
			});
			_deleteRecordRightConditions[entitySchemaName] = condition;
			return condition;
		}

		/// <summary>
		/// Deletes first and logs afterwards; the schema name for the log comes from the schema
		/// manager, not from the deleted row.
		/// </summary>
		internal virtual void DeleteEntitySchemaOperationRightLevel(Guid adminUnitId, Guid schemaUId) {
			InternalDeleteEntitySchemaOperationRightLevel(adminUnitId, schemaUId);
			OperationLogger.Instance.LogEntitySchemaOperationRightDelete(UserConnection,
				FindEntitySchemaNameByUId(schemaUId), adminUnitId);
		}

		/// <summary>
		/// Stores the right in the operations rights table through the shared internal setter, then
		/// logs the returned id.
		/// </summary>
		internal virtual Guid SetEntitySchemaOperationsRightLevel(Guid adminUnitId, Guid schemaUId, int position,
				SchemaOperationRightLevels rightLevel) {
			var result = SetOperationsRightLevelInternal(adminUnitId, schemaUId, rightLevel, position, EntitySchemaOperationsRightSchemaName);
			OperationLogger.Instance.LogEntitySchemaOperationRightEdit(UserConnection, result);
			return result;
		}

		/// <summary>
		/// Deletes the default rights for this author and grantee on the schema, then logs them by
		/// grantee and schema name.
		/// </summary>
		internal virtual void DeleteEntitySchemaRecordDefRightLevel(Guid authorId, Guid granteeId, Guid schemaUId) {
			InternalDeleteEntitySchemaRecordDefRightLevel(authorId, granteeId, schemaUId);
			OperationLogger.Instance.LogEntitySchemaRecordDefRightDelete(UserConnection, granteeId, FindEntitySchemaNameByUId(schemaUId));
		}

		/// <summary>
		/// Limits the deletion to one operation; the log entry carries the schema UId, both admin
		/// units and the operation.
		/// </summary>
		internal virtual void DeleteEntitySchemaRecordDefRightLevel(Guid authorId, Guid granteeId, Guid schemaUId,
				EntitySchemaRecordRightOperation operation) {
			InternalDeleteEntitySchemaRecordDefRightLevel(authorId, granteeId, schemaUId, operation);
			OperationLogger.Instance.LogEntitySchemaRecordDefRightDelete(UserConnection, schemaUId, authorId, granteeId, operation);
		}

		/// <summary>
		/// The operation check comes before the delete and the log entry. The logged column name
		/// falls back to the column UId text if it cannot be resolved.
		/// </summary>
		internal virtual void DeleteEntitySchemaColumnRightLevel(Guid adminUnitId, Guid schemaUId, Guid columnUId) {
			CheckCanExecuteOperation("CanChangeEntitySchemaColumnRightLevel");
			InternalDeleteEntitySchemaColumnRightLevel(adminUnitId, schemaUId, columnUId);
			OperationLogger.Instance.LogEntitySchemaColumnRightDelete(UserConnection, adminUnitId, 
				FindEntitySchemaNameByUId(schemaUId), GetEntitySchemaColumnValueName(schemaUId, columnUId));
		}

		/// <summary>
		/// Adds the name to the workspace list or removes it. The Contains checks keep duplicates
		/// out of the list, and a call that matches the current state does nothing. No operation
		/// right is checked.
		/// </summary>
		internal virtual void SetEntitySchemaAdministratedByMasterRecords(string schemaName, bool isAdministrated) {
			var	administratedByMasterRecordsSchemaNames = Workspace.AdministratedByMasterRecordsSchemaNames;
			if (isAdministrated && !administratedByMasterRecordsSchemaNames.Contains(schemaName)) {
				administratedByMasterRecordsSchemaNames.Add(schemaName);
				return;
			}
			if (!isAdministrated && administratedByMasterRecordsSchemaNames.Contains(schemaName)){
				administratedByMasterRecordsSchemaNames.Remove(schemaName);
			}
		}

		/// <summary>
		/// UId counterpart of the name overload, with the same add and remove rules and no
		/// operation right check.
		/// </summary>
		internal virtual void SetEntitySchemaAdministratedByMasterRecords(Guid schemaUId, bool isAdministrated) {
			var administratedByMasterRecordsSchemaUIds = Workspace.AdministratedByMasterRecordsSchemaUIds;
			if (isAdministrated && !administratedByMasterRecordsSchemaUIds.Contains(schemaUId)) {
				administratedByMasterRecordsSchemaUIds.Add(schemaUId);
				return;
			}
			if (!isAdministrated && administratedByMasterRecordsSchemaUIds.Contains(schemaUId)){
				administratedByMasterRecordsSchemaUIds.Remove(schemaUId);
			}
		}

		/// <summary>
		/// The operation right check runs only when checkOperationRights is true. When
		/// LogAdministratedSchemasCacheChanges is on, each actual change is logged as a warning
		/// with the current stack trace.
		/// </summary>
		internal void SetEntitySchemaAdministratedByOperations(string schemaName, bool isAdministrated,
				bool checkOperationRights) {
			if (checkOperationRights) {
				CheckCanExecuteOperation("CanChangeEntitySchemaAdministraitedByOperations");
			}
			List<string> administratedByOperationsSchemaNames = Workspace.AdministratedByOperationsSchemaNames;
			if (isAdministrated && !administratedByOperationsSchemaNames.Contains(schemaName)) {
				administratedByOperationsSchemaNames.Add(schemaName);
				if (GlobalAppSettings.LogAdministratedSchemasCacheChanges) {
					_log.WarnFormat("{0} added to AdministratedByOperationsSchemaNames\nTrace:{1}", schemaName, new StackTrace().ToString());
				}
			} else if (!isAdministrated && administratedByOperationsSchemaNames.Contains(schemaName)) {
				administratedByOperationsSchemaNames.Remove(schemaName);
				if (GlobalAppSettings.LogAdministratedSchemasCacheChanges) {
					_log.WarnFormat("{0} removed from AdministratedByOperationsSchemaNames\nTrace:{1}", schemaName, new StackTrace().ToString());
				}
			}
		}

		/// <summary>
		/// Unlike the name overload, changes made here are not logged.
		/// </summary>
		internal void SetEntitySchemaAdministratedByOperations(Guid schemaUId, bool isAdministrated,
				bool checkOperationRights) {
			if (checkOperationRights) {
				CheckCanExecuteOperation("CanChangeEntitySchemaAdministraitedByOperations");
			}
			var administratedByOperationsSchemaUIds = Workspace.AdministratedByOperationsSchemaUIds;
			if (isAdministrated && !administratedByOperationsSchemaUIds.Contains(schemaUId)) {
				administratedByOperationsSchemaUIds.Add(schemaUId);
				return;
			}
			if (!isAdministrated && administratedByOperationsSchemaUIds.Contains(schemaUId)) {
				administratedByOperationsSchemaUIds.Remove(schemaUId);
			}
		}

		/// <summary>
		/// Follows the same check and logging rules as the operations name overload, applied to the
		/// records list.
		/// </summary>
		internal void SetEntitySchemaAdministratedByRecords(string schemaName, bool isAdministrated,
				bool checkOperationRights) {
			if (checkOperationRights) {
				CheckCanExecuteOperation("CanChangeEntitySchemaAdministraitedByRecords");
			}
			IList<string> administratedByRecordsSchemaNames = Workspace.AdministratedByRecordsSchemaNames;
			if (isAdministrated && !administratedByRecordsSchemaNames.Contains(schemaName)) {
				administratedByRecordsSchemaNames.Add(schemaName);
				if (GlobalAppSettings.LogAdministratedSchemasCacheChanges) {
					_log.WarnFormat("{0} added to AdministratedByRecordsSchemaNames\nTrace:{1}", schemaName, new StackTrace().ToString());
				}
			} else if (!isAdministrated && administratedByRecordsSchemaNames.Contains(schemaName)) {
				administratedByRecordsSchemaNames.Remove(schemaName);
				if (GlobalAppSettings.LogAdministratedSchemasCacheChanges) {
					_log.WarnFormat("{0} removed from AdministratedByRecordsSchemaNames\nTrace:{1}", schemaName, new StackTrace().ToString());
				}
			}
		}

		/// <summary>
		/// Follows the same rules as the name overload, but changes are not logged.
		/// </summary>
		internal void SetEntitySchemaAdministratedByRecords(Guid schemaUId, bool isAdministrated,
				bool checkOperationRights) {
			if (checkOperationRights) {
				CheckCanExecuteOperation("CanChangeEntitySchemaAdministraitedByRecords");
			}
			IList<Guid> administratedByRecordsSchemaUIds = Workspace.AdministratedByRecordsSchemaUIds;
			if (isAdministrated && !administratedByRecordsSchemaUIds.Contains(schemaUId)) {
				administratedByRecordsSchemaUIds.Add(schemaUId);
				return;
			}
			if (!isAdministrated && administratedByRecordsSchemaUIds.Contains(schemaUId)) {
				administratedByRecordsSchemaUIds.Remove(schemaUId);
			}
		}

		/// <summary>
		/// Applies the add and remove rules to the columns UId list, with no change logging.
		/// </summary>
		internal void SetEntitySchemaAdministratedByColumns(Guid schemaUId, bool isAdministrated,
				bool checkOperationRights) {
			if (checkOperationRights) {
				CheckCanExecuteOperation("CanChangeEntitySchemaAdministraitedByColumns");
			}
			IList<Guid> administratedByColumnsSchemaUIds = Workspace.AdministratedByColumnsSchemaUIds;
			if (isAdministrated && !administratedByColumnsSchemaUIds.Contains(schemaUId)) {
				administratedByColumnsSchemaUIds.Add(schemaUId);
				return;
			}
			if (!isAdministrated && administratedByColumnsSchemaUIds.Contains(schemaUId)) {
				administratedByColumnsSchemaUIds.Remove(schemaUId);
			}
		}

		/// <summary>
		/// Applies the add and remove rules to the columns name list, logging each actual change
		/// when LogAdministratedSchemasCacheChanges is on.
		/// </summary>
		internal void SetEntitySchemaAdministratedByColumns(string schemaName, bool isAdministrated,
				bool checkOperationRights) {
			if (checkOperationRights) {
				CheckCanExecuteOperation("CanChangeEntitySchemaAdministraitedByColumns");
			}
			IList<string> administratedByColumnsSchemaNames = Workspace.AdministratedByColumnsSchemaNames;
			if (isAdministrated && !administratedByColumnsSchemaNames.Contains(schemaName)) {
				administratedByColumnsSchemaNames.Add(schemaName);
				if (GlobalAppSettings.LogAdministratedSchemasCacheChanges) {
					_log.WarnFormat("{0} added to AdministratedByColumnsSchemaNames\nTrace:{1}", schemaName, new StackTrace().ToString());
				}
			} else if (!isAdministrated && administratedByColumnsSchemaNames.Contains(schemaName)) {
				administratedByColumnsSchemaNames.Remove(schemaName);
				if (GlobalAppSettings.LogAdministratedSchemasCacheChanges) {
					_log.WarnFormat("{0} removed from AdministratedByColumnsSchemaNames\nTrace:{1}", schemaName, new StackTrace().ToString());
				}
			}
		}
		#endregion
	}
}
