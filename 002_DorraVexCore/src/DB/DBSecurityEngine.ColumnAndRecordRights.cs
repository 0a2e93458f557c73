/*
 * Stores and evaluates access rights at two levels: per column of an entity schema
 * (SysEntitySchemaColumnRight) and per record, both as schema-wide defaults
 * (SysEntitySchemaRecordDefRight) and for individual records. Every setter follows the same path.
 * It checks that the caller may perform the matching operation, looks up an existing row by its
 * key columns, updates that row if one is found and inserts a new one otherwise, then records the
 * change through OperationLogger. The getters first return fixed answers when a schema is not
 * administered by records or the user may manage record rights. Only after that do they read the
 * stored rights. Setters that take a flag set split it into separate read, edit and delete levels
 * and then write one value per operation.
 */
using System;
using System.Data;
using DorraVex.Common;
using DorraVex.Core;
using DorraVex.Core.Configuration;
using DorraVex.Core.Entities;
using DorraVex.Core.OperationLog;


namespace DorraVex.Core.DB {

	#region Class: DBSecurityEngine

	/// <summary>
	/// Security engine based on DB functional role model.
	/// </summary>
	public abstract partial class DBSecurityEngine : IOperationRightsChecker {

		#region Methods: Public

		/// <summary>
		/// Grants a level on one column of one schema to adminUnitId and returns the Id of the
		/// SysEntitySchemaColumnRight row it updated or created. The row is keyed by schema UId,
		/// column UId and admin unit.
		/// </summary>
		public Guid SetEntitySchemaColumnRightLevel(Guid adminUnitId, Guid schemaUId, Guid columnUId,
			EntitySchemaColumnRightLevel rightLevel, int? position = null) {
			// The operation check runs before any name lookup or query, so a caller without this
			// operation never reaches a read or a write.
			CheckCanExecuteOperation("CanChangeEntitySchemaColumnRightLevel");
			var schemaName = GetEntitySchemaName(schemaUId);
			var columnName = GetEntitySchemaColumnValueName(schemaUId, columnUId);
			// Deny is never compared, so anyone holding the operation may set it. For CanRead or
			// CanEdit, the caller's own level on the column, evaluated for the matching schema
			// operation, must not be lower in enum order. For example, a caller whose own level is
			// CanRead who requests CanEdit gets a SecurityException naming schema.column.
			if (rightLevel != EntitySchemaColumnRightLevel.Deny) {
				var selfColumnRightLevel = GetEntitySchemaColumnRightLevel(schemaName, columnName,
					((rightLevel == EntitySchemaColumnRightLevel.CanRead) ? SchemaOperationRightLevels.CanRead :
					 SchemaOperationRightLevels.CanEdit));
				if (selfColumnRightLevel < rightLevel) {
					throw new System.Security.SecurityException(string.Format(
						new LocalizableString("DorraVex.Core", "DBSecurityEngine.Exception.NoDistributingMoreRightsFor.ColumnThanYouHave"),
						schemaName + "." + columnName));
				}
			}
			// Looks up an existing right row for this exact schema, column and admin unit. Only
			// the first row returned is used.
			Select readQuery = (Select)new Select(UserConnection)
					.Column("Id")
				.From("SysEntitySchemaColumnRight")
				.Where("SubjectSchemaUId").IsEqual(Column.Parameter(schemaUId))
				.And("SubjectColumnUId").IsEqual(Column.Parameter(columnUId))
				.And("SysAdminUnitId").IsEqual(Column.Parameter(adminUnitId));
			// Guid.Empty stays the marker for "no existing row" when the reader returns nothing.
			Guid rightId = Guid.Empty;
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader dr = readQuery.ExecuteReader(dbExecutor)) {
					if (dr.Read()) {
						rightId = UserConnection.DBTypeConverter.DBValueToGuid(dr[0]);
					}
				}
			}
			// Update path. Position is written only when the caller supplies it, so passing null
			// keeps the stored position. This path runs no transaction and does not call the
			// repositioning procedure.
			if (!rightId.Equals(Guid.Empty)) {
				var update = (Update)new Update(UserConnection, "SysEntitySchemaColumnRight")
						.Set("ModifiedOn", Column.Parameter(DateTime.Now, "DateTime"))
						.Set("ModifiedById", Column.Parameter(_currentUserId))
						.Set("RightLevel", Column.Parameter(rightLevel))
					.Where("Id").IsEqual(Column.Parameter(rightId));
				if (position.HasValue) {
					update.Set("Position", Column.Parameter(position.Value));
				}
				update.Execute();
				OperationLogger.Instance.LogEntitySchemaColumnRightEdit(UserConnection, rightId);
				return rightId;
			}
			// The Id is generated here rather than by the database, so the same value can be
			// stored, passed to the position procedure, logged and returned.
			rightId = Guid.NewGuid();
			// The shared now and currentUserId parameters make the Created and Modified columns of
			// the new row carry identical values.
			var now = new QueryParameter("now", DateTime.Now, "DateTime");
			var currentUserId = new QueryParameter("currentUserId", _currentUserId);
			var insert = new Insert(UserConnection)
				.Into("SysEntitySchemaColumnRight")
					.Set("Id", Column.Parameter(rightId))
					.Set("CreatedOn", now)
					.Set("CreatedById", currentUserId)
					.Set("ModifiedOn", now)
					.Set("ModifiedById", currentUserId)
					.Set("SubjectSchemaUId", Column.Parameter(schemaUId))
					.Set("SubjectColumnUId", Column.Parameter(columnUId))
					.Set("SysAdminUnitId", Column.Parameter(adminUnitId))
					.Set("RightLevel", Column.Parameter(rightLevel))
					.Set("Position", Column.Parameter(position));
			// tsp_SetRecordPosition orders rows grouped by schema and column. When position is
			// null, the procedure receives 0 while the insert passes the null through.
			var setPositionProcedure = (StoredProcedure)new StoredProcedure(UserConnection, "tsp_SetRecordPosition")
				.WithParameter("TableName", "SysEntitySchemaColumnRight")
				.WithParameter("PrimaryColumnName", "Id")
				.WithParameter("PrimaryColumnValue", rightId)
				.WithParameter("GrouppingColumnNames", "SubjectSchemaUId, SubjectColumnUId")
				.WithParameter("Position", position ?? default(int));
			// The procedure is called inside the database engine's system package, so its name is
			// qualified with that package.
			setPositionProcedure.PackageName = UserConnection.DBEngine.SystemPackageName;
			// The insert and the position procedure run on one executor inside one transaction, so
			// the new row and its position commit together. The log entry is written only after
			// the commit.
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				dbExecutor.StartTransaction();
				insert.Execute(dbExecutor);
				setPositionProcedure.Execute(dbExecutor);
				dbExecutor.CommitTransaction();
				OperationLogger.Instance.LogEntitySchemaColumnRightEdit(UserConnection, rightId);
			}
			return rightId;
		}

		/// <summary>
		/// Reading counts as allowed for any level except Deny, so both CanRead and CanEdit return
		/// true.
		/// </summary>
		public bool GetIsEntitySchemaColumnReadingAllowed(Guid userId, string schemaName,
			string columnName) {
			return !GetEntitySchemaColumnRightLevel(userId, schemaName, columnName,
				SchemaOperationRightLevels.CanRead).Equals(EntitySchemaColumnRightLevel.Deny);
		}

		/// <summary>
		/// Same check as the overload above, evaluated for the current user.
		/// </summary>
		public bool GetIsEntitySchemaColumnReadingAllowed(string schemaName, string columnName) {
			return !GetEntitySchemaColumnRightLevel(schemaName, columnName,
				SchemaOperationRightLevels.CanRead).Equals(EntitySchemaColumnRightLevel.Deny);
		}

		/// <summary>
		/// Appending is allowed only when the level evaluated for CanAppend is exactly CanEdit. A
		/// CanRead result returns false.
		/// </summary>
		public bool GetIsEntitySchemaColumnAppendingAllowed(Guid userId, string schemaName,
			string columnName) {
			return GetEntitySchemaColumnRightLevel(userId, schemaName, columnName,
				SchemaOperationRightLevels.CanAppend).Equals(EntitySchemaColumnRightLevel.CanEdit);
		}

		/// <summary>
		/// Current-user form of the append check; it also requires exactly CanEdit.
		/// </summary>
		public bool GetIsEntitySchemaColumnAppendingAllowed(string schemaName, string columnName) {
			return GetEntitySchemaColumnRightLevel(schemaName, columnName,
				SchemaOperationRightLevels.CanAppend).Equals(EntitySchemaColumnRightLevel.CanEdit);
		}

		/// <summary>
		/// Editing requires the level evaluated for CanEdit to equal CanEdit. Deny and CanRead both
		/// give false.
		/// </summary>
		public bool GetIsEntitySchemaColumnEditingAllowed(Guid userId, string schemaName,
			string columnName) {
			return GetEntitySchemaColumnRightLevel(userId, schemaName, columnName,
				SchemaOperationRightLevels.CanEdit).Equals(EntitySchemaColumnRightLevel.CanEdit);
		}

		/// <summary>
		/// Current-user form of the edit check.
		/// </summary>
		public bool GetIsEntitySchemaColumnEditingAllowed(string schemaName, string columnName) {
			return GetEntitySchemaColumnRightLevel(schemaName, columnName,
				SchemaOperationRightLevels.CanEdit).Equals(EntitySchemaColumnRightLevel.CanEdit);
		}

		/// <summary>
		/// Sets default record rights that author grants to grantee on a schema given by name, from
		/// a combined flag set. The lookup has no Operation filter, so any existing row for this
		/// schema, author and grantee counts as present. The Id of the first such row is then used
		/// for all three operation updates.
		/// </summary>
		[Obsolete("Используйте перегрузку метода с параметром Guid schemaUId. Текущий метод будет удален CR200454")]
		public Guid SetEntitySchemaRecordDefRightLevel(Guid authorId, Guid granteeId, string schemaName, SchemaRecordRightLevels rightLevel, bool useDenyRecordRights = true) {
			CheckCanExecuteOperation("CanChangeEntitySchemaRecordDefRight");
			Select readQuery = (Select)new Select(UserConnection)
					.Column("Id")
				.From("SysEntitySchemaRecordDefRight")
				.Where("SubjectSchemaUId").IsEqual(Column.Parameter(GetEntitySchemaUId(schemaName)))
				.And("AuthorSysAdminUnitId").IsEqual(Column.Parameter(authorId))
				.And("GranteeSysAdminUnitId").IsEqual(Column.Parameter(granteeId));
			var rightId = Guid.Empty;
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader dr = readQuery.ExecuteReader(dbExecutor)) {
					if (dr.Read()) {
						rightId = UserConnection.DBTypeConverter.DBValueToGuid(dr[0]);
					}
				}
			}
			// Each operation starts at Deny and becomes Allow for its base flag. Its CanChange
			// flag overrides that with AllowAndGrant, even when the base flag is absent. For
			// example, CanRead combined with CanChangeEditRight gives read Allow, edit
			// AllowAndGrant and delete Deny.
			EntitySchemaRecordRightLevel read = EntitySchemaRecordRightLevel.Deny;
			if ((rightLevel & SchemaRecordRightLevels.CanRead).Equals(SchemaRecordRightLevels.CanRead)) {
				read = EntitySchemaRecordRightLevel.Allow;
			}
			if ((rightLevel & SchemaRecordRightLevels.CanChangeReadRight).Equals(SchemaRecordRightLevels.CanChangeReadRight)) {
				read = EntitySchemaRecordRightLevel.AllowAndGrant;
			}
			EntitySchemaRecordRightLevel edit = EntitySchemaRecordRightLevel.Deny;
			if ((rightLevel & SchemaRecordRightLevels.CanEdit).Equals(SchemaRecordRightLevels.CanEdit)) {
				edit = EntitySchemaRecordRightLevel.Allow;
			}
			if ((rightLevel & SchemaRecordRightLevels.CanChangeEditRight).Equals(SchemaRecordRightLevels.CanChangeEditRight)) {
				edit = EntitySchemaRecordRightLevel.AllowAndGrant;
			}
			EntitySchemaRecordRightLevel delete = EntitySchemaRecordRightLevel.Deny;
			if ((rightLevel & SchemaRecordRightLevels.CanDelete).Equals(SchemaRecordRightLevels.CanDelete)) {
				delete = EntitySchemaRecordRightLevel.Allow;
			}
			if ((rightLevel & SchemaRecordRightLevels.CanChangeDeleteRight).Equals(SchemaRecordRightLevels.CanChangeDeleteRight)) {
				delete = EntitySchemaRecordRightLevel.AllowAndGrant;
			}
			// Update path: all three levels are written against the single Id found above, then
			// one log entry is made.
			if (!rightId.Equals(Guid.Empty)) {
				ExecuteUpdateRecordDefRights(rightId, EntitySchemaRecordRightOperation.Read, read);
				ExecuteUpdateRecordDefRights(rightId, EntitySchemaRecordRightOperation.Edit, edit);
				ExecuteUpdateRecordDefRights(rightId, EntitySchemaRecordRightOperation.Delete, delete);
				OperationLogger.Instance.LogEntitySchemaRecordDefRightEdit(UserConnection, rightId);
				return rightId;
			}
			// Insert template: Id, Operation and RightLevel are named parameters left null here,
			// and Position is always 0. The same insert object is passed to
			// ExecuteInsertRecordDefRights once per operation with that operation's level.
			var now = new QueryParameter("now", DateTime.Now, "DateTime");
			var currentUserId = new QueryParameter("currentUserId", _currentUserId);
			var insert = new Insert(UserConnection)
				.Into("SysEntitySchemaRecordDefRight")
					.Set("Id", new QueryParameter("Id", null))
					.Set("CreatedOn", now)
					.Set("CreatedById", currentUserId)
					.Set("ModifiedOn", now)
					.Set("ModifiedById", currentUserId)
					.Set("SubjectSchemaUId", Column.Parameter(GetEntitySchemaUId(schemaName)))
					.Set("AuthorSysAdminUnitId", Column.Parameter(authorId))
					.Set("GranteeSysAdminUnitId", Column.Parameter(granteeId))
					.Set("Position", Column.Parameter(0))
					.Set("Operation", new QueryParameter("Operation", null))
					.Set("RightLevel", new QueryParameter("RightLevel", null));
			ExecuteInsertRecordDefRights(EntitySchemaRecordRightOperation.Read, read, insert, useDenyRecordRights);
			ExecuteInsertRecordDefRights(EntitySchemaRecordRightOperation.Edit, edit, insert, useDenyRecordRights);
			// The Id that is logged and returned is the one from the Delete insert, the last of
			// the three.
			rightId = ExecuteInsertRecordDefRights(EntitySchemaRecordRightOperation.Delete, delete, insert, useDenyRecordRights);
			OperationLogger.Instance.LogEntitySchemaRecordDefRightEdit(UserConnection, rightId);
			return rightId;
		}

		/// <summary>
		/// Per-operation variant by schema name. The lookup also filters on Operation, so each
		/// operation for the same author, grantee and schema has its own row.
		/// </summary>
		[Obsolete("Используйте перегрузку метода с параметром Guid schemaUId. Текущий метод будет удален CR200454")]
		public Guid SetEntitySchemaRecordDefRightLevel(Guid authorId, Guid granteeId, string schemaName,
			EntitySchemaRecordRightOperation operation, EntitySchemaRecordRightLevel rightLevel, bool useDenyRecordRights = true) {
			CheckCanExecuteOperation("CanChangeEntitySchemaRecordDefRight");
			Select readQuery = (Select)new Select(UserConnection)
					.Column("Id")
				.From("SysEntitySchemaRecordDefRight")
				.Where("SubjectSchemaUId").IsEqual(Column.Parameter(GetEntitySchemaUId(schemaName)))
				.And("AuthorSysAdminUnitId").IsEqual(Column.Parameter(authorId))
				.And("GranteeSysAdminUnitId").IsEqual(Column.Parameter(granteeId))
				.And("Operation").IsEqual(Column.Parameter(operation));
			Guid rightId = Guid.Empty;
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader dr = readQuery.ExecuteReader(dbExecutor)) {
					if (dr.Read()) {
						rightId = UserConnection.DBTypeConverter.DBValueToGuid(dr[0]);
					}
				}
			}
			// An existing row for this operation gets only its level updated, and its Id is
			// returned.
			if (!rightId.Equals(Guid.Empty)) {
				ExecuteUpdateRecordDefRights(rightId, operation, rightLevel);
				OperationLogger.Instance.LogEntitySchemaRecordDefRightEdit(UserConnection, rightId);
				return rightId;
			}
			var now = new QueryParameter("now", DateTime.Now, "DateTime");
			var currentUserId = new QueryParameter("currentUserId", _currentUserId);
			var insert = new Insert(UserConnection)
				.Into("SysEntitySchemaRecordDefRight")
					.Set("Id", new QueryParameter("Id", null))
					.Set("CreatedOn", now)
					.Set("CreatedById", currentUserId)
					.Set("ModifiedOn", now)
					.Set("ModifiedById", currentUserId)
					.Set("SubjectSchemaUId", Column.Parameter(GetEntitySchemaUId(schemaName)))
					.Set("AuthorSysAdminUnitId", Column.Parameter(authorId))
					.Set("GranteeSysAdminUnitId", Column.Parameter(granteeId))
					.Set("Position", Column.Parameter(0))
					.Set("Operation", new QueryParameter("Operation", null))
					.Set("RightLevel", new QueryParameter("RightLevel", null));
			// The template's parameters are initialized before it is handed to the helper together
			// with the single operation and level.
			insert.InitializeParameters();
			rightId = ExecuteInsertRecordDefRights(operation, rightLevel, insert, useDenyRecordRights);
			OperationLogger.Instance.LogEntitySchemaRecordDefRightEdit(UserConnection, rightId);
			return rightId;
		}

		/// <summary>
		/// Per-operation variant keyed directly by schema UId. Otherwise it follows the same
		/// lookup, update-or-insert and logging steps as the name-based overload.
		/// </summary>
		public Guid SetEntitySchemaRecordDefRightLevel(Guid authorId, Guid granteeId, Guid schemaUId,
			EntitySchemaRecordRightOperation operation, EntitySchemaRecordRightLevel rightLevel, bool useDenyRecordRights = true) {
			CheckCanExecuteOperation("CanChangeEntitySchemaRecordDefRight");
			Select readQuery = (Select)new Select(UserConnection)
					.Column("Id")
				.From("SysEntitySchemaRecordDefRight")
				.Where("SubjectSchemaUId").IsEqual(Column.Parameter(schemaUId))
				.And("AuthorSysAdminUnitId").IsEqual(Column.Parameter(authorId))
				.And("GranteeSysAdminUnitId").IsEqual(Column.Parameter(granteeId))
				.And("Operation").IsEqual(Column.Parameter(operation));
			Guid rightId = Guid.Empty;
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader dr = readQuery.ExecuteReader(dbExecutor)) {
					if (dr.Read()) {
						rightId = UserConnection.DBTypeConverter.DBValueToGuid(dr[0]);
					}
				}
			}
			if (!rightId.Equals(Guid.Empty)) {
				ExecuteUpdateRecordDefRights(rightId, operation, rightLevel);
				OperationLogger.Instance.LogEntitySchemaRecordDefRightEdit(UserConnection, rightId);
				return rightId;
			}
			var now = new QueryParameter("now", DateTime.Now, "DateTime");
			var currentUserId = new QueryParameter("currentUserId", _currentUserId);
			var insert = new Insert(UserConnection)
				.Into("SysEntitySchemaRecordDefRight")
					.Set("Id", new QueryParameter("Id", null))
					.Set("CreatedOn", now)
					.Set("CreatedById", currentUserId)
					.Set("ModifiedOn", now)
					.Set("ModifiedById", currentUserId)
					.Set("SubjectSchemaUId", Column.Parameter(schemaUId))
					.Set("AuthorSysAdminUnitId", Column.Parameter(authorId))
					.Set("GranteeSysAdminUnitId", Column.Parameter(granteeId))
					.Set("Position", Column.Parameter(0))
					.Set("Operation", new QueryParameter("Operation", null))
					.Set("RightLevel", new QueryParameter("RightLevel", null));
			insert.InitializeParameters();
			rightId = ExecuteInsertRecordDefRights(operation, rightLevel, insert, useDenyRecordRights);
			OperationLogger.Instance.LogEntitySchemaRecordDefRightEdit(UserConnection, rightId);
			return rightId;
		}
		/// <summary>
		/// Flag-set variant keyed by schema UId. As in the name-based flag overload, the lookup
		/// ignores Operation, and on insert the returned Id comes from the Delete row.
		/// </summary>
		public Guid SetEntitySchemaRecordDefRightLevel(Guid authorId, Guid granteeId, Guid schemaUId,
	SchemaRecordRightLevels rightLevel, bool useDenyRecordRights = true) {
			CheckCanExecuteOperation("CanChangeEntitySchemaRecordDefRight");
			Select readQuery = (Select)new Select(UserConnection)
					.Column("Id")
				.From("SysEntitySchemaRecordDefRight")
				.Where("SubjectSchemaUId").IsEqual(Column.Parameter(schemaUId))
				.And("AuthorSysAdminUnitId").IsEqual(Column.Parameter(authorId))
				.And("GranteeSysAdminUnitId").IsEqual(Column.Parameter(granteeId));
			var rightId = Guid.Empty;
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader dr = readQuery.ExecuteReader(dbExecutor)) {
					if (dr.Read()) {
						rightId = UserConnection.DBTypeConverter.DBValueToGuid(dr[0]);
					}
				}
			}
			// Flag-to-level mapping: a CanChange flag yields AllowAndGrant whether or not its base
			// flag is set.
			EntitySchemaRecordRightLevel read = EntitySchemaRecordRightLevel.Deny;
			if ((rightLevel & SchemaRecordRightLevels.CanRead).Equals(SchemaRecordRightLevels.CanRead)) {
				read = EntitySchemaRecordRightLevel.Allow;
			}
			if ((rightLevel & SchemaRecordRightLevels.CanChangeReadRight).Equals(SchemaRecordRightLevels.CanChangeReadRight)) {
				read = EntitySchemaRecordRightLevel.AllowAndGrant;
			}
			EntitySchemaRecordRightLevel edit = EntitySchemaRecordRightLevel.Deny;
			if ((rightLevel & SchemaRecordRightLevels.CanEdit).Equals(SchemaRecordRightLevels.CanEdit)) {
				edit = EntitySchemaRecordRightLevel.Allow;
			}
			if ((rightLevel & SchemaRecordRightLevels.CanChangeEditRight).Equals(SchemaRecordRightLevels.CanChangeEditRight)) {
				edit = EntitySchemaRecordRightLevel.AllowAndGrant;
			}
			EntitySchemaRecordRightLevel delete = EntitySchemaRecordRightLevel.Deny;
			if ((rightLevel & SchemaRecordRightLevels.CanDelete).Equals(SchemaRecordRightLevels.CanDelete)) {
				delete = EntitySchemaRecordRightLevel.Allow;
			}
			if ((rightLevel & SchemaRecordRightLevels.CanChangeDeleteRight).Equals(SchemaRecordRightLevels.CanChangeDeleteRight)) {
				delete = EntitySchemaRecordRightLevel.AllowAndGrant;
			}
			if (!rightId.Equals(Guid.Empty)) {
				ExecuteUpdateRecordDefRights(rightId, EntitySchemaRecordRightOperation.Read, read);
				ExecuteUpdateRecordDefRights(rightId, EntitySchemaRecordRightOperation.Edit, edit);
				ExecuteUpdateRecordDefRights(rightId, EntitySchemaRecordRightOperation.Delete, delete);
				OperationLogger.Instance.LogEntitySchemaRecordDefRightEdit(UserConnection, rightId);
				return rightId;
			}
			var now = new QueryParameter("now", DateTime.Now, "DateTime");
			var currentUserId = new QueryParameter("currentUserId", _currentUserId);
			var insert = new Insert(UserConnection)
				.Into("SysEntitySchemaRecordDefRight")
					.Set("Id", new QueryParameter("Id", null))
					.Set("CreatedOn", now)
					.Set("CreatedById", currentUserId)
					.Set("ModifiedOn", now)
					.Set("ModifiedById", currentUserId)
					.Set("SubjectSchemaUId", Column.Parameter(schemaUId))
					.Set("AuthorSysAdminUnitId", Column.Parameter(authorId))
					.Set("GranteeSysAdminUnitId", Column.Parameter(granteeId))
					.Set("Position", Column.Parameter(0))
					.Set("Operation", new QueryParameter("Operation", null))
					.Set("RightLevel", new QueryParameter("RightLevel", null));
			ExecuteInsertRecordDefRights(EntitySchemaRecordRightOperation.Read, read, insert, useDenyRecordRights);
			ExecuteInsertRecordDefRights(EntitySchemaRecordRightOperation.Edit, edit, insert, useDenyRecordRights);
			rightId = ExecuteInsertRecordDefRights(EntitySchemaRecordRightOperation.Delete, delete, insert, useDenyRecordRights);
			OperationLogger.Instance.LogEntitySchemaRecordDefRightEdit(UserConnection, rightId);
			return rightId;
		}

		/// <summary>
		/// Takes UseDenyRecordRights from the schema object instead of the default true that the
		/// other overloads use.
		/// </summary>
		public Guid SetEntitySchemaRecordDefRightLevel(Guid authorId, Guid granteeId, EntitySchema schema,
			SchemaRecordRightLevels rightlevel) {
			return SetEntitySchemaRecordDefRightLevel(authorId, granteeId, schema.UId, rightlevel, schema.UseDenyRecordRights);
		}

		/// <summary>
		/// Computes the record rights of an arbitrary user. The current user is routed to the
		/// current-user overload, which also honours the schema's UseDenyRecordRights setting. For
		/// other users, the steps below apply.
		/// </summary>
		public virtual SchemaRecordRightLevels GetEntitySchemaRecordRightLevel(Guid userId,
			string schemaName, Guid recordId) {
			if (userId == _currentUserId) {
				return GetEntitySchemaRecordRightLevel(schemaName, recordId);
			}
			// The name is replaced by the schema that actually carries record administration. If
			// record rights are off for it, the result is read, edit and delete without any grant
			// flags.
			schemaName = GetEntitySchemaNameAdministratedByRecords(schemaName);
			bool recordRightsEnabled = GetIsEntitySchemaAdministratedByRecordsInternal(schemaName);
			if (!recordRightsEnabled) {
				return SchemaRecordRightLevels.CanRead | SchemaRecordRightLevels.CanEdit |
					SchemaRecordRightLevels.CanDelete;
			}
			// A user allowed to change record rights gets All without any record lookup.
			bool canManageRecordRights = GetCanExecuteOperation("CanChangeEntitySchemaRecordRight", userId);
			if (canManageRecordRights) {
				return SchemaRecordRightLevels.All;
			}
			// Rights are read from the master schema's rights table, for the master record that
			// corresponds to recordId.
			string masterRecordSchemaName = GetMasterRecordSchemaName(schemaName);
			Guid masterRecordId = GetMasterRecordId(schemaName, recordId, masterRecordSchemaName);
			string recordRightsSchemaName = GetRecordRightsSchemaName(masterRecordSchemaName);
			// Selects Operation and RightLevel rows for the master record whose SysAdminUnitId is
			// a unit the user is in according to SysAdminUnitInRole. Only rows at the lowest
			// Position among such rows for the same Operation are kept. For example, Read rows at
			// Position 0 (Deny) and 1 (Allow) leave only the Position 0 row.
			var rightQuery = (Select)new Select(UserConnection)
					.Column("Operation")
					.Column("RightLevel")
				.From(recordRightsSchemaName)
				.Where().Exists(new Select(UserConnection)
						.Column(Column.Const(1))
					.From("SysAdminUnitInRole")
					.Where("SysAdminUnitInRole", "SysAdminUnitId").IsEqual(Column.Parameter(userId))
					.And("SysAdminUnitInRole", "SysAdminUnitRoleId").IsEqual(recordRightsSchemaName, "SysAdminUnitId"))
				.And("RecordId").IsEqual(Column.Parameter(masterRecordId))
				.And("Position").IsEqual(new Select(UserConnection)
						.Column(Func.Min("MinRightPosition", "Position"))
					.From(recordRightsSchemaName).As("MinRightPosition")
					.Where().Exists(new Select(UserConnection)
							.Column(Column.Const(1))
						.From("SysAdminUnitInRole")
						.Where("SysAdminUnitInRole", "SysAdminUnitId").IsEqual(Column.Parameter(userId))
						.And("SysAdminUnitInRole", "SysAdminUnitRoleId").IsEqual("MinRightPosition", "SysAdminUnitId"))
					.And("MinRightPosition", "RecordId").IsEqual(Column.Parameter(masterRecordId))
					.And(recordRightsSchemaName, "Operation").IsEqual("MinRightPosition", "Operation"));
			// The result starts from the user's global select, update and delete operations.
			// Because the rows below are only ORed in, a stored record right can add flags but
			// never remove these.
			var entitySchemaRecordRightLevels = SchemaRecordRightLevels.None;
			if (GetCanExecuteOperation("CanSelectEverything", userId)) {
				entitySchemaRecordRightLevels |= SchemaRecordRightLevels.CanRead;
			}
			if (GetCanExecuteOperation("CanUpdateEverything", userId)) {
				entitySchemaRecordRightLevels |= SchemaRecordRightLevels.CanEdit;
			}
			if (GetCanExecuteOperation("CanDeleteEverything", userId)) {
				entitySchemaRecordRightLevels |= SchemaRecordRightLevels.CanDelete;
			}
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader dr = rightQuery.ExecuteReader(dbExecutor)) {
					// Each returned operation and level pair is turned into flags by
					// GetSchemaRecordRightLevel and merged with a bitwise OR.
					while (dr.Read()) {
						int rightLevelValue = dr.GetColumnValue<int>("RightLevel");
						int operationValue = dr.GetColumnValue<int>("Operation");
						entitySchemaRecordRightLevels |=
							GetSchemaRecordRightLevel(operationValue, rightLevelValue);
					}
				}
			}
			// The merged flags are adjusted for schemaName as a final step before returning.
			entitySchemaRecordRightLevels = ActualizeChildRecordRights(entitySchemaRecordRightLevels, schemaName);
			return entitySchemaRecordRightLevels;
		}

		/// <summary>
		/// Convenience overload that passes the schema's name.
		/// </summary>
		public SchemaRecordRightLevels GetEntitySchemaRecordRightLevel(Guid userId, EntitySchema schema,
			Guid recordId) {
			return GetEntitySchemaRecordRightLevel(userId, schema.Name, recordId);
		}

		/// <summary>
		/// Current-user record rights. It applies the same two shortcuts as the user-specific
		/// overload, then picks a reader based on whether the schema uses deny record rights.
		/// </summary>
		public virtual SchemaRecordRightLevels GetEntitySchemaRecordRightLevel(string schemaName, Guid recordId) {
			schemaName = GetEntitySchemaNameAdministratedByRecords(schemaName);
			bool recordRightsEnabled = GetIsEntitySchemaAdministratedByRecordsInternal(schemaName);
			if (!recordRightsEnabled) {
				return SchemaRecordRightLevels.CanRead | SchemaRecordRightLevels.CanEdit |
					SchemaRecordRightLevels.CanDelete;
			}
			bool canManageRecordRights = GetCanExecuteOperation("CanChangeEntitySchemaRecordRight");
			if (canManageRecordRights) {
				return SchemaRecordRightLevels.All;
			}
			// The schema instance is loaded by name to read UseDenyRecordRights. This value
			// decides which of the two record-right readers is used.
			var useDenyRecordRights = UserConnection.EntitySchemaManager
				.GetItemByName(schemaName).ForceGetInstance().UseDenyRecordRights;
			var recordRightLevels = useDenyRecordRights
				? GetEntitySchemaRecordRightLevelUseDenyRecordRights(schemaName, recordId)
				: GetEntitySchemaRecordRightLevelWithoutDenyRecordRights(schemaName, recordId);
			// The reader's result is passed through AddRightForIgnoreSelectRightsSchema before it
			// is returned.
			return AddRightForIgnoreSelectRightsSchema(schemaName, recordRightLevels);
		}

		/// <summary>
		/// Convenience overload that passes the schema's name.
		/// </summary>
		public SchemaRecordRightLevels GetEntitySchemaRecordRightLevel(EntitySchema schema,
			Guid recordId) {
			return GetEntitySchemaRecordRightLevel(schema.Name, recordId);
		}

		/// <summary>
		/// Sets one admin unit's rights on a single record from a flag set. If the schema, checked
		/// under the name as passed, does not use its own record rights, nothing is written and
		/// Guid.Empty is returned.
		/// </summary>
		public Guid SetEntitySchemaRecordRightLevel(Guid adminUnitId, string schemaName, Guid administratedRecordId,
			SchemaRecordRightLevels rightLevel, bool useDenyRecordRights = true) {
			if (!GetSchemaUseOwnRecordRights(schemaName)) {
				return Guid.Empty;
			}
			schemaName = GetEntitySchemaNameAdministratedByRecords(schemaName);
			// Without the manage operation, the caller must hold at least one grant flag on this
			// record. Any one of the three is enough, whichever operations rightLevel sets.
			if (!GetCanExecuteOperation("CanChangeEntitySchemaRecordRight")) {
				var selfRights = GetEntitySchemaRecordRightLevel(schemaName, administratedRecordId);
				if (!(selfRights & SchemaRecordRightLevels.CanChangeReadRight).Equals(SchemaRecordRightLevels.CanChangeReadRight) &&
					!(selfRights & SchemaRecordRightLevels.CanChangeEditRight).Equals(SchemaRecordRightLevels.CanChangeEditRight) &&
					!(selfRights & SchemaRecordRightLevels.CanChangeDeleteRight).Equals(SchemaRecordRightLevels.CanChangeDeleteRight)) {
					throw new System.Security.SecurityException(string.Format(
						new LocalizableString("DorraVex.Core", "DBSecurityEngine.Exception.NoDistributingMoreRightsFor.RecordThanYouHave"),
						schemaName));
				}
			}
			// Same flag-to-level mapping as the default-rights setters, with CanChange flags
			// producing AllowAndGrant.
			var readRightLevel = EntitySchemaRecordRightLevel.Deny;
			if ((rightLevel & SchemaRecordRightLevels.CanRead).Equals(SchemaRecordRightLevels.CanRead)) {
				readRightLevel = EntitySchemaRecordRightLevel.Allow;
			}
			if ((rightLevel & SchemaRecordRightLevels.CanChangeReadRight).Equals(SchemaRecordRightLevels.CanChangeReadRight)) {
				readRightLevel = EntitySchemaRecordRightLevel.AllowAndGrant;
			}
			var editRightLevel = EntitySchemaRecordRightLevel.Deny;
			if ((rightLevel & SchemaRecordRightLevels.CanEdit).Equals(SchemaRecordRightLevels.CanEdit)) {
				editRightLevel = EntitySchemaRecordRightLevel.Allow;
			}
			if ((rightLevel & SchemaRecordRightLevels.CanChangeEditRight).Equals(SchemaRecordRightLevels.CanChangeEditRight)) {
				editRightLevel = EntitySchemaRecordRightLevel.AllowAndGrant;
			}
			var deleteRightLevel = EntitySchemaRecordRightLevel.Deny;
			if ((rightLevel & SchemaRecordRightLevels.CanDelete).Equals(SchemaRecordRightLevels.CanDelete)) {
				deleteRightLevel = EntitySchemaRecordRightLevel.Allow;
			}
			if ((rightLevel & SchemaRecordRightLevels.CanChangeDeleteRight).Equals(SchemaRecordRightLevels.CanChangeDeleteRight)) {
				deleteRightLevel = EntitySchemaRecordRightLevel.AllowAndGrant;
			}
			// Writes the three operations one at a time through the per-operation overload. The
			// returned Id is the one produced for the Read operation.
			var rightId = SetEntitySchemaRecordRightLevel(adminUnitId, schemaName, administratedRecordId,
				EntitySchemaRecordRightOperation.Read, readRightLevel, useDenyRecordRights: useDenyRecordRights);
			SetEntitySchemaRecordRightLevel(adminUnitId, schemaName, administratedRecordId,
				EntitySchemaRecordRightOperation.Edit, editRightLevel, useDenyRecordRights: useDenyRecordRights);
			SetEntitySchemaRecordRightLevel(adminUnitId, schemaName, administratedRecordId,
				EntitySchemaRecordRightOperation.Delete, deleteRightLevel, useDenyRecordRights: useDenyRecordRights);
			return rightId;
		}

		#endregion
	}

	#endregion
}
