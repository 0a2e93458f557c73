/*
 * Private helpers of a database-backed rights engine that writes schema operation rights and
 * record default rights, computes the current user's effective rights on a single record, and
 * answers whether an admin unit may run an entity operation. Queries are built with the Select,
 * Insert, Update and Delete builders over UserConnection and run on a connection from
 * EnsureDBConnection. Role membership is always resolved through SysAdminUnitInRole, matched
 * against the current user id in _currentUserId or a given admin unit id. When master-record
 * rights are enabled, rights lookups for a child schema are redirected to the schema its master
 * column references. Admin operation results and user admin unit lists are kept in caches that
 * these helpers fill on a miss.
 */
namespace DorraVex.Core.DB
{
	#region Using

	using DorraVex.Core.Configuration;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Packages;
	using DorraVex.Core.Process;
	using global::Common.Logging;
	using Newtonsoft.Json;
	using System;
	using System.Collections.Concurrent;
	using System.Collections.ObjectModel;
	using System.Data;
	using System.Security;
	using DorraVex.Common;

#endregion

	/// <summary>
	/// Представляет класс проверки операций пользователя по правам на базе БД.
	/// </summary>
	public abstract partial class DBSecurityEngine : IOperationRightsChecker
	{

		#region Methods: Private

		/// <summary>
		/// Inserts one record default right row under a newly generated Id and returns that Id. The
		/// caller's Insert must declare parameters named Id, Operation and RightLevel, which are
		/// filled here after InitializeParameters. When useDenyRecordRights is true,
		/// tsp_SetRecordPosition runs in the same transaction right after the insert and places the
		/// new row at position 0 within its SubjectSchemaUId and GranteeSysAdminUnitId group. The
		/// position call needs the row to exist, so the insert must come first.
		/// </summary>
		private Guid ExecuteInsertRecordDefRights(EntitySchemaRecordRightOperation operation, EntitySchemaRecordRightLevel rightLevel,
			Insert recordRightsInsert, bool useDenyRecordRights = true) {
			var dynamicId = Guid.NewGuid();
			StoredProcedure setRecordPositionProcedure = null;
			if (useDenyRecordRights) {
				setRecordPositionProcedure = new StoredProcedure(UserConnection, "tsp_SetRecordPosition")
					.WithParameter("TableName", "SysEntitySchemaRecordDefRight")
					.WithParameter("PrimaryColumnName", "Id")
					.WithParameter("PrimaryColumnValue", dynamicId)
					.WithParameter("GrouppingColumnNames", "SubjectSchemaUId, GranteeSysAdminUnitId")
					.WithParameter("Position", 0) as StoredProcedure;
				// The stored procedure is resolved within the database engine's system package.
				setRecordPositionProcedure.PackageName = UserConnection.DBEngine.SystemPackageName;
			}
			recordRightsInsert.InitializeParameters();
			recordRightsInsert.Parameters.GetByName("Id").Value = dynamicId;
			recordRightsInsert.Parameters.GetByName("Operation").Value = operation;
			recordRightsInsert.Parameters.GetByName("RightLevel").Value = rightLevel;
			using var dbExecutor = UserConnection.EnsureDBConnection();
			dbExecutor.StartTransaction();
			recordRightsInsert.Execute(dbExecutor);
			if (setRecordPositionProcedure != null) {
				setRecordPositionProcedure.Execute(dbExecutor);
			}
			dbExecutor.CommitTransaction();
			return dynamicId;
		}

		/// <summary>
		/// Runs a prepared insert and, if one is given, a position procedure in a single
		/// transaction, in that order. Both commands are built by the caller.
		/// </summary>
		private void ExecuteSetEntitySchemaRecordOperationRightLevel(Insert recordRightsInsert, StoredProcedure setRecordPositionProcedure) {
			using var dbExecutor = UserConnection.EnsureDBConnection();
			dbExecutor.StartTransaction();
			recordRightsInsert.Execute(dbExecutor);
			if (setRecordPositionProcedure != null) {
				setRecordPositionProcedure.Execute(dbExecutor);
			}
			dbExecutor.CommitTransaction();
		}

		/// <summary>
		/// Users allowed CanChangeEntitySchemaRecordRight may grant anything. Everyone else must
		/// hold the matching change-right flag for the operation they grant: for example, granting
		/// Edit with rightLevels CanRead | CanChangeReadRight throws, because CanChangeEditRight is
		/// absent.
		/// </summary>
		private void CheckCanGrantRecordRight(EntitySchemaRecordRightOperation operation, SchemaRecordRightLevels rightLevels,
			string schemaName) {
			if (GetCanExecuteOperation("CanChangeEntitySchemaRecordRight")) {
				return;
			}
			if ((operation == EntitySchemaRecordRightOperation.Read
				&& !rightLevels.HasFlag(SchemaRecordRightLevels.CanChangeReadRight))
				|| (operation == EntitySchemaRecordRightOperation.Edit
				&& !rightLevels.HasFlag(SchemaRecordRightLevels.CanChangeEditRight))
				|| (operation == EntitySchemaRecordRightOperation.Delete
				&& !rightLevels.HasFlag(SchemaRecordRightLevels.CanChangeDeleteRight))) {
				throw new SecurityException(string.Format(
					new LocalizableString("DorraVex.Core", "DBSecurityEngine.Exception.NoDistributingMoreRightsFor.RecordThanYouHave"), schemaName));
			}
		}

		/// <summary>
		/// Reads RecordId from the rights row with the given Id. It returns Guid.Empty when no row
		/// matches; if several rows are read, the last value wins. The value is converted through
		/// the Guid data value type so that it loads the same way other Guid columns do.
		/// </summary>
		private Guid GetRecordIdFromRecordRights(Guid recordRightsRecordId, string recordRightsSchemaName) {
			Guid result = Guid.Empty;
			var select = new Select(UserConnection)
				.Column("RecordId")
				.From(recordRightsSchemaName).Where("Id").IsEqual(new QueryParameter("Id", recordRightsRecordId)) as Select;
			var guidValueType = (GuidDataValueType)UserConnection.AppConnection.AppManagerProvider.GetManager("DataValueTypeManager").GetInstanceByName("Guid");
			using var dbExecutor = UserConnection.EnsureDBConnection();
			using var reader = select.ExecuteReader(dbExecutor);
			while (reader.Read()) {
				result = (Guid)guidValueType.GetValueForLoad(UserConnection, reader.GetColumnValue("RecordId"));
			}
			return result;
		}
		/// <summary>
		/// Upserts the operation-rights row for an admin unit and schema and returns its Id. The
		/// caller needs all five admin operations, whatever flags are set in rightLevel. An
		/// existing row has all four Can flags overwritten from rightLevel; otherwise a new row is
		/// inserted. Position is written only when a value is supplied, so null leaves it unchanged
		/// on update and unset on insert.
		/// </summary>
		private Guid SetOperationsRightLevelInternal(Guid adminUnitId, Guid schemaUId, SchemaOperationRightLevels rightLevel,
			int? position, string operationsRightSchemaName) {
			CheckCanExecuteOperation("CanChangeEntitySchemaOperationRightLevel");
			CheckCanExecuteOperation("CanChangeEntitySchemaReadRightLevel");
			CheckCanExecuteOperation("CanChangeEntitySchemaAppendRightLevel");
			CheckCanExecuteOperation("CanChangeEntitySchemaEditRightLevel");
			CheckCanExecuteOperation("CanChangeEntitySchemaDeleteRightLevel");
			var canRead = rightLevel.HasFlag(SchemaOperationRightLevels.CanRead);
			var canAppend = rightLevel.HasFlag(SchemaOperationRightLevels.CanAppend);
			var canEdit = rightLevel.HasFlag(SchemaOperationRightLevels.CanEdit);
			var canDelete = rightLevel.HasFlag(SchemaOperationRightLevels.CanDelete);
			var recordId = GetOperationsRightLevelRecordId(adminUnitId, schemaUId, operationsRightSchemaName);
			if (!recordId.Equals(Guid.Empty)) {
				var update = new Update(UserConnection, operationsRightSchemaName)
					.Set("ModifiedOn", Column.Parameter(DateTime.Now, "DateTime"))
					.Set("ModifiedById", Column.Parameter(_currentUserId))
					.Set("CanRead", Column.Parameter(canRead))
					.Set("CanAppend", Column.Parameter(canAppend))
					.Set("CanEdit", Column.Parameter(canEdit))
					.Set("CanDelete", Column.Parameter(canDelete))
					.Where("Id").IsEqual(Column.Parameter(recordId)) as Update;
				if (position.HasValue) {
					update.Set("Position", Column.Parameter((int)position));
				}
				update.Execute();
				return recordId;
			}
			recordId = Guid.NewGuid();
			var now = new QueryParameter("now", DateTime.Now, "DateTime");
			var currentUserId = new QueryParameter("currentUserId", _currentUserId);
			var insert = new Insert(UserConnection)
				.Into(operationsRightSchemaName)
				.Set("Id", Column.Parameter(recordId))
				.Set("CreatedOn", now)
				.Set("CreatedById", currentUserId)
				.Set("ModifiedOn", now)
				.Set("ModifiedById", currentUserId)
				.Set("SubjectSchemaUId", Column.Parameter(schemaUId))
				.Set("SysAdminUnitId", Column.Parameter(adminUnitId))
				.Set("CanRead", Column.Parameter(canRead))
				.Set("CanAppend", Column.Parameter(canAppend))
				.Set("CanEdit", Column.Parameter(canEdit))
				.Set("CanDelete", Column.Parameter(canDelete));
			if (position.HasValue) {
				insert.Set("Position", Column.Parameter((int)position));
			}
			using var dbExecutor = UserConnection.EnsureDBConnection();
			insert.Execute(dbExecutor);
			return recordId;
		}

		/// <summary>
		/// Sets only the flags named in the operation mask to isAllowed. Each named flag also
		/// requires its own admin operation. Example: operation CanRead | CanEdit with isAllowed
		/// false clears CanRead and CanEdit on an existing row and leaves CanAppend and CanDelete
		/// untouched. A new row gets isAllowed for the named flags and false for the rest.
		/// </summary>
		private Guid SetOperationAllowedInternal(Guid adminUnitId, Guid schemaUId, SchemaOperationRightLevels operation,
			bool isAllowed, string operationsRightSchemaName) {
			CheckCanExecuteOperation("CanChangeEntitySchemaOperationRightLevel");
			var canRead = (SchemaOperationRightLevels.CanRead & operation).Equals(SchemaOperationRightLevels.CanRead);
			var canAppend = (SchemaOperationRightLevels.CanAppend & operation).Equals(SchemaOperationRightLevels.CanAppend);
			var canEdit = (SchemaOperationRightLevels.CanEdit & operation).Equals(SchemaOperationRightLevels.CanEdit);
			var canDelete = (SchemaOperationRightLevels.CanDelete & operation).Equals(SchemaOperationRightLevels.CanDelete);
			if (canRead) {
				CheckCanExecuteOperation("CanChangeEntitySchemaReadRightLevel");
			}
			if (canAppend) {
				CheckCanExecuteOperation("CanChangeEntitySchemaAppendRightLevel");
			}
			if (canEdit) {
				CheckCanExecuteOperation("CanChangeEntitySchemaEditRightLevel");
			}
			if (canDelete) {
				CheckCanExecuteOperation("CanChangeEntitySchemaDeleteRightLevel");
			}
			var recordId = GetOperationsRightLevelRecordId(adminUnitId, schemaUId, operationsRightSchemaName);
			if (!recordId.Equals(Guid.Empty)) {
				var update = new Update(UserConnection, operationsRightSchemaName)
					.Set("ModifiedOn", Column.Parameter(DateTime.Now, "DateTime"))
					.Set("ModifiedById", Column.Parameter(_currentUserId));
				if (canRead) {
					update.Set("CanRead", Column.Parameter(isAllowed));
				}
				if (canAppend) {
					update.Set("CanAppend", Column.Parameter(isAllowed));
				}
				if (canEdit) {
					update.Set("CanEdit", Column.Parameter(isAllowed));
				}
				if (canDelete) {
					update.Set("CanDelete", Column.Parameter(isAllowed));
				}
				update.Where("Id").IsEqual(Column.Parameter(recordId));
				update.Execute();
				return recordId;
			}
			recordId = Guid.NewGuid();
			var now = new QueryParameter("now", DateTime.Now, "DateTime");
			var currentUserId = new QueryParameter("currentUserId", _currentUserId);
			var insert = new Insert(UserConnection)
				.Into(operationsRightSchemaName)
				.Set("Id", Column.Parameter(recordId))
				.Set("CreatedOn", now)
				.Set("CreatedById", currentUserId)
				.Set("ModifiedOn", now)
				.Set("ModifiedById", currentUserId)
				.Set("SubjectSchemaUId", Column.Parameter(schemaUId))
				.Set("SysAdminUnitId", Column.Parameter(adminUnitId))
				.Set("CanRead", Column.Parameter(canRead ? isAllowed : false))
				.Set("CanAppend", Column.Parameter(canAppend ? isAllowed : false))
				.Set("CanEdit", Column.Parameter(canEdit ? isAllowed : false))
				.Set("CanDelete", Column.Parameter(canDelete ? isAllowed : false));
			using var dbExecutor = UserConnection.EnsureDBConnection();
			insert.Execute(dbExecutor);
			return recordId;
		}

		private bool GetCanSetEntitySchemaPropertyToFalse(Guid schemaUId, string propertyName) =>
			true;

		/// <summary>
		/// Stores in a field a query for root units (no ParentRoleId) of the Organisation type
		/// whose connection type is SSP. Only Id and Name are selected.
		/// </summary>
		private void InitializeBaseSSPUserGroupSelect() {
			_baseSSPUserGroupSelect = new Select(UserConnection)
				.Column("Id")
				.Column("Name")
				.From("SysAdminUnit")
					.Where("ParentRoleId").IsNull()
					.And("SysAdminUnitTypeValue").IsEqual(Column.Parameter(SysAdminUnitType.Organisation))
					.And("ConnectionType").IsEqual(Column.Parameter(UserType.SSP)) as Select;
		}

		/// <summary>
		/// Returns at once when the cached map already has the code. On a miss the whole map is
		/// reloaded from the database and replaces the cache. A code that is still absent after the
		/// reload is reported as a SecurityException, not as false.
		/// </summary>
		private void InitializeCurrentUserAdministratedOperations(string code) {
			if (CurrentUserAdministratedOperations != null && CurrentUserAdministratedOperations.ContainsKey(code)) {
				return;
			}
			CurrentUserAdministratedOperations = GetCurrentUserAdminOperationsFromDB();
			if (!CurrentUserAdministratedOperations.ContainsKey(code)) {
				throw new SecurityException(string.Format(new LocalizableString("DorraVex.Core", "DBSecurityEngine.Exception.Admin.OperationNotFound"), code));
			}
		}

		private void InternalDeleteEntitySchemaOperationRightLevel(Guid adminUnitId, Guid schemaUId) {
			CheckCanExecuteOperation("CanChangeEntitySchemaOperationRightLevel");
			(new Delete(UserConnection)
				.From(EntitySchemaOperationsRightSchemaName)
					.Where("SysAdminUnitId").IsEqual(Column.Parameter(adminUnitId))
					.And("SubjectSchemaUId").IsEqual(Column.Parameter(schemaUId)) as Delete).Execute();
		}

		/// <summary>
		/// Deletes default record rights granted by one author unit to one grantee on a schema.
		/// When operation is null, rows for every operation are removed; otherwise only that
		/// operation's rows are removed.
		/// </summary>
		private void InternalDeleteEntitySchemaRecordDefRightLevel(Guid authorId, Guid granteeId,
			Guid schemaUId, EntitySchemaRecordRightOperation? operation = null) {
			CheckCanExecuteOperation("CanChangeEntitySchemaRecordDefRight");
			var delete = new Delete(UserConnection)
				.From("SysEntitySchemaRecordDefRight")
					.Where("AuthorSysAdminUnitId").IsEqual(Column.Parameter(authorId))
					.And("GranteeSysAdminUnitId").IsEqual(Column.Parameter(granteeId))
					.And("SubjectSchemaUId").IsEqual(Column.Parameter(schemaUId)) as Delete;
			if (operation != null) {
				delete = delete.And("Operation").IsEqual(Column.Parameter(operation)) as Delete;
			}
			delete.Execute();
		}

		private void InternalDeleteEntitySchemaColumnRightLevel(Guid adminUnitId, Guid schemaUId, Guid columnUId) {
			(new Delete(UserConnection)
				.From("SysEntitySchemaColumnRight")
					.Where("SysAdminUnitId").IsEqual(Column.Parameter(adminUnitId))
					.And("SubjectSchemaUId").IsEqual(Column.Parameter(schemaUId))
					.And("SubjectColumnUId").IsEqual(Column.Parameter(columnUId)) as Delete).Execute();
		}

		/// <summary>
		/// Derives the rights table name from a schema name: "Contact" gives "SysContactRight",
		/// while "SysImage" keeps its prefix and gives "SysImageRight".
		/// </summary>
		private string GetRecordRightsSchemaDefName(string sourceSchema) {
			return sourceSchema.StartsWith("Sys")
				? sourceSchema + "Right"
				: "Sys" + sourceSchema + "Right";
		}

		/// <summary>
		/// An explicit RightSchemaName on the schema takes precedence; the derived name is used
		/// only when it is null or empty.
		/// </summary>
		private string GetRecordRightsSchemaName(EntitySchema instance) {
			return !instance.RightSchemaName.IsNotNullOrEmpty()
				? GetRecordRightsSchemaDefName(instance.Name)
				: instance.RightSchemaName;
		}

		/// <summary>
		/// Rewrites the options so that the rights check runs against the master schema. It returns
		/// true with the options untouched when master-record rights are off, when the schema has
		/// its own record rights, or when it does not use master rights. It returns false when the
		/// master schema does not have its own record rights. When it returns true after rewriting,
		/// ChangedToMasterRecordOptions is set and the primary column becomes the child's master
		/// column.
		/// </summary>
		private bool SetMasterRecordOptions(RecordsByRightOptions options) {
			if (!GlobalAppSettings.UseMasterRecordRights
				|| GetSchemaUseOwnRecordRights(options.EntitySchemaName)
				|| !GetSchemaUseMasterRecordRights(options.EntitySchemaName)) {
				return true;
			}
			EntitySchema entitySchema = UserConnection.EntitySchemaManager.FindInstanceByName(options.EntitySchemaName);
			EntitySchema masterRecordSchema = entitySchema.MasterRecordColumn.ReferenceSchema;
			string masterRecordSchemaName = GetEntitySchemaNameAdministratedByRecords(masterRecordSchema.Name);
			if (!GetSchemaUseOwnRecordRights(masterRecordSchemaName)) {
				return false;
			}
			options.EntitySchemaName = masterRecordSchemaName;
			options.RightEntitySchemaName = GetRecordRightsSchemaName(masterRecordSchemaName);
			options.PrimaryColumnName = entitySchema.MasterRecordColumn.ColumnValueName;
			options.ChangedToMasterRecordOptions = true;
			return true;
		}
		/// <summary>
		/// Returns the schema name itself unless master-record rights apply, in which case it
		/// returns the name of the schema that the master column references.
		/// </summary>
		private string GetMasterRecordSchemaName(string schemaName) {
			if (!GlobalAppSettings.UseMasterRecordRights || GetSchemaUseOwnRecordRights(schemaName)
				|| !GetSchemaUseMasterRecordRights(schemaName)) {
				return schemaName;
			}
			EntitySchema entitySchema = UserConnection.EntitySchemaManager.GetInstanceByName(schemaName);
			return entitySchema.MasterRecordColumn.ReferenceSchema.Name;
		}

		/// <summary>
		/// Works like the name-based overload but takes a schema UId. When master rights do not
		/// apply, the UId is converted to a name.
		/// </summary>
		private string GetMasterRecordSchemaName(Guid childSchemaUId) {
			if (!GlobalAppSettings.UseMasterRecordRights || GetSchemaUseOwnRecordRights(childSchemaUId)
				|| !GetSchemaUseMasterRecordRights(childSchemaUId)) {
				return GetEntitySchemaName(childSchemaUId);
			}
			EntitySchema entitySchema = UserConnection.EntitySchemaManager.GetInstanceByUId(childSchemaUId);
			return entitySchema.MasterRecordColumn.ReferenceSchema.Name;
		}

		/// <summary>
		/// Maps a child record to its master record by reading the master column value of the row
		/// with the given Id. The read uses TOP 1 and a NOLOCK hint. The record id is returned
		/// unchanged when the setting is off or when both schema names are the same.
		/// </summary>
		private Guid GetMasterRecordId(string schemaName, Guid recordId, string masterSchemaName) {
			if (!GlobalAppSettings.UseMasterRecordRights || schemaName == masterSchemaName) {
				return recordId;
			}
			EntitySchema entitySchema = UserConnection.EntitySchemaManager.GetInstanceByName(schemaName);
			string columnName = entitySchema.MasterRecordColumn.ColumnValueName;
			return (new Select(UserConnection)
					.Top(1)
					.Column(columnName)
					.From(schemaName).WithHints(new NoLockHint())
						.Where("Id").IsEqual(Column.Parameter(recordId)) as Select
				).ExecuteScalar<Guid>();
		}

		/// <summary>
		/// When licensing is initialized and the schema is licensed, the result is the bitwise AND
		/// of license rights and security rights, so a license can only remove rights. In every
		/// other case the security rights pass through unchanged.
		/// </summary>
		private SchemaOperationRightLevels AddlLicRights(string schemaName, SchemaOperationRightLevels securityRights) {
			LicHelper licHelper = UserConnection.LicHelper;
			if (!licHelper.IsInitialized) {
				return securityRights;
			}
			if (!licHelper.LicEntities.Contains(schemaName)) {
				return securityRights;
			}
			return licHelper.GetSchemaLicRights(schemaName) & securityRights;
		}

		/// <summary>
		/// Builds, without running it, the position procedure that moves the admin operation
		/// grantee row to position 0 within its SysAdminOperationId group.
		/// </summary>
		private StoredProcedure CreateAdminOperationGranteePositionProcedure(Guid recordId) {
			var procedure = new StoredProcedure(UserConnection, "tsp_SetRecordPosition")
				.WithParameter("TableName", "SysAdminOperationGrantee")
				.WithParameter("PrimaryColumnName", "Id")
				.WithParameter("PrimaryColumnValue", recordId)
				.WithParameter("GrouppingColumnNames", "SysAdminOperationId")
				.WithParameter("Position", 0) as StoredProcedure;
			procedure.PackageName = UserConnection.DBEngine.SystemPackageName;
			return procedure;
		}

		#region Methods: Private. Build Where Clause

		/// <summary>
		/// Builds a constant-1 subquery for EXISTS. It is true when the current user belongs to the
		/// role whose id is the SysAdminUnitId of the outer table referenced by the given name or
		/// alias.
		/// </summary>
		private Select GetSysAdminUnitInRoleSelect(string recordRightsSchemaName) {
			return new Select(UserConnection)
				.Column(Column.Const(1))
				.From("SysAdminUnitInRole")
				.Where("SysAdminUnitInRole", "SysAdminUnitId").IsEqual(Column.Parameter(_currentUserId))
					.And("SysAdminUnitInRole", "SysAdminUnitRoleId").IsEqual(recordRightsSchemaName, "SysAdminUnitId") as Select;
		}

		#endregion

		/// <summary>
		/// Translates one stored pair into a flag. Operation 0, 1 and 2 mean read, edit and delete.
		/// Right level 1 grants the action and level 2 grants the change-right flag for it. For
		/// example, (1, 2) gives CanChangeEditRight. Each call sets at most one flag, and any other
		/// pair gives None.
		/// </summary>
		private SchemaRecordRightLevels GetSchemaRecordRightLevel(int operation, int rightLevel) {
			var schemaRightLevel = SchemaRecordRightLevels.None;
			switch (operation) {
				case 0:
					switch (rightLevel) {
						case 1:
							schemaRightLevel |= SchemaRecordRightLevels.CanRead;
							break;
						case 2:
							schemaRightLevel |= SchemaRecordRightLevels.CanChangeReadRight;
							break;
					}
					break;
				case 1:
					switch (rightLevel) {
						case 1:
							schemaRightLevel |= SchemaRecordRightLevels.CanEdit;
							break;
						case 2:
							schemaRightLevel |= SchemaRecordRightLevels.CanChangeEditRight;
							break;
					}
					break;
				case 2:
					switch (rightLevel) {
						case 1:
							schemaRightLevel |= SchemaRecordRightLevels.CanDelete;
							break;
						case 2:
							schemaRightLevel |= SchemaRecordRightLevels.CanChangeDeleteRight;
							break;
					}
					break;
			}
			return schemaRightLevel;
		}

		/// <summary>
		/// For each operation, only rows whose Position equals the lowest Position among the user's
		/// visible rows for the same record and operation are read. The correlated subquery,
		/// aliased MinRightPosition, computes that minimum per operation. As a result, the entry
		/// ranked first decides the level. Global CanSelectEverything, CanUpdateEverything and
		/// CanDeleteEverything add CanRead, CanEdit and CanDelete before the rows are merged.
		/// </summary>
		private SchemaRecordRightLevels GetEntitySchemaRecordRightLevelUseDenyRecordRights(string schemaName, Guid recordId) {
			var recordRightsSchemaName = GetRecordRightsSchemaName(schemaName);
			var recordIdParam = new QueryParameter("RecordId", recordId);
			var sysAdminUnitINumberSelect = GetSysAdminUnitInRoleSelect("MinRightPosition");
			var sysAdminUnitExistsSelect = GetSysAdminUnitInRoleSelect(recordRightsSchemaName);
			var minPositionSelect = new Select(UserConnection)
				.Column(Func.Min("MinRightPosition", "Position"))
				.From(recordRightsSchemaName)
				.As("MinRightPosition")
				.Where().Exists(sysAdminUnitINumberSelect)
					.And("MinRightPosition", "RecordId").IsEqual(recordIdParam)
					.And(recordRightsSchemaName, "Operation").IsEqual("MinRightPosition", "Operation") as Select;
			var rightLevelSelect = new Select(UserConnection)
				.Column("Operation")
				.Column("RightLevel")
				.From(recordRightsSchemaName).Where()
				.Exists(sysAdminUnitExistsSelect)
				.And("RecordId").IsEqual(recordIdParam)
				.And("Position").IsEqual(minPositionSelect) as Select;
			rightLevelSelect.InitializeParameters();
			minPositionSelect.From(recordRightsSchemaName).As("MinRightPosition");
			rightLevelSelect.From(recordRightsSchemaName);

			var result = SchemaRecordRightLevels.None;
			if (GetCanExecuteOperation("CanSelectEverything")) {
				result |= SchemaRecordRightLevels.CanRead;
			}
			if (GetCanExecuteOperation("CanUpdateEverything")) {
				result |= SchemaRecordRightLevels.CanEdit;
			}
			if (GetCanExecuteOperation("CanDeleteEverything")) {
				result |= SchemaRecordRightLevels.CanDelete;
			}
			using (var dbExecutor = UserConnection.EnsureDBConnection()) {
				using var reader = rightLevelSelect.ExecuteReader(dbExecutor);
				while (reader.Read()) {
					var operation = reader.GetColumnValue<int>("Operation");
					var rightLevel = reader.GetColumnValue<int>("RightLevel");
					result |= GetSchemaRecordRightLevel(operation, rightLevel);
				}
			}
			return result;
		}

		/// <summary>
		/// Looks up rights on the master record when master rights apply. It takes the highest
		/// RightLevel per operation across all of the user's roles, so a level 2 row outranks a
		/// level 1 row for the same operation. Position plays no part here.
		/// </summary>
		private SchemaRecordRightLevels GetEntitySchemaRecordRightLevelWithoutDenyRecordRights(string schemaName, Guid recordId) {
			var masterSchemaName = GetMasterRecordSchemaName(schemaName);
			var masterRecordId = GetMasterRecordId(schemaName, recordId, masterSchemaName);
			var recordRightsSchemaName = GetRecordRightsSchemaName(masterSchemaName);
			var recordIdParam = new QueryParameter("RecordId", masterRecordId);
			var sysAdminUnitExistsSelect = GetSysAdminUnitInRoleSelect(recordRightsSchemaName);
			var rightLevelSelect = new Select(UserConnection)
				.Column("Operation")
				.Column(Func.Max("RightLevel")).As("RightLevel")
				.From(recordRightsSchemaName).Where()
				.Exists(sysAdminUnitExistsSelect)
				.And("RecordId").IsEqual(recordIdParam)
				.GroupBy("Operation") as Select;
			rightLevelSelect.InitializeParameters();
			rightLevelSelect.From(recordRightsSchemaName);

			var result = SchemaRecordRightLevels.None;
			if (GetCanExecuteOperation("CanSelectEverything")) {
				result |= SchemaRecordRightLevels.CanRead;
			}
			if (GetCanExecuteOperation("CanUpdateEverything")) {
				result |= SchemaRecordRightLevels.CanEdit;
			}
			if (GetCanExecuteOperation("CanDeleteEverything")) {
				result |= SchemaRecordRightLevels.CanDelete;
			}
			using (var dbExecutor = UserConnection.EnsureDBConnection()) {
				using var reader = rightLevelSelect.ExecuteReader(dbExecutor);
				while (reader.Read()) {
					var operation = reader.GetColumnValue<int>("Operation");
					var rightLevel = reader.GetColumnValue<int>("RightLevel");
					result |= GetSchemaRecordRightLevel(operation, rightLevel);
				}
			}
			// A child governed by its master's rights gains CanDelete whenever the master grants
			// CanEdit.
			result = ActualizeChildRecordRights(result, schemaName);
			return result;
		}

		/// <summary>
		/// Only adds rights. Example: CanRead | CanEdit becomes CanRead | CanEdit | CanDelete when
		/// the schema uses master rights and has no own rights.
		/// </summary>
		private SchemaRecordRightLevels ActualizeChildRecordRights(SchemaRecordRightLevels rightLevel, string schemaName) {
			if (GlobalAppSettings.UseMasterRecordRights && GetSchemaUseMasterRecordRights(schemaName) &&
				!GetSchemaUseOwnRecordRights(schemaName) &&
				(rightLevel & SchemaRecordRightLevels.CanEdit) == SchemaRecordRightLevels.CanEdit) {
				return rightLevel | SchemaRecordRightLevels.CanDelete;
			}
			return rightLevel;
		}

		/// <summary>
		/// When the current user id is empty, an empty collection is returned and nothing is
		/// cached. On a cache miss the caller's command is run, the Id column of each row is
		/// collected, the list is stored under the user id, and the whole dictionary is passed back
		/// through the setter. A null cache from the getter starts a new dictionary.
		/// </summary>
		private Collection<Guid> GetUserAdminUnitCollection(Func<ConcurrentDictionary<Guid, Collection<Guid>>> getUserAdminUnitCollectionFromCache,
			Action<ConcurrentDictionary<Guid, Collection<Guid>>> setUserAdminUnitCollectionToCache, Func<IDBReadableCommand> getUserAdminUnitDBReadableCommand) {
			if (GuidUtilities.IsEmpty(_currentUserId)) {
				return [];
			}
			ConcurrentDictionary<Guid, Collection<Guid>> cache = getUserAdminUnitCollectionFromCache.Invoke() ?? new ConcurrentDictionary<Guid, Collection<Guid>>();
			if (!cache.TryGetValue(_currentUserId, out Collection<Guid> userAdminUnitCollection)) {
				userAdminUnitCollection = [];
				var dbReadableCommand = getUserAdminUnitDBReadableCommand.Invoke();
				using (var dbExecutor = UserConnection.EnsureDBConnection()) {
					using IDataReader reader = dbReadableCommand.ExecuteReader(dbExecutor);
					while (reader.Read()) {
						userAdminUnitCollection.Add(reader.GetColumnValue<Guid>("Id"));
					}
				}
				cache[_currentUserId] = userAdminUnitCollection;
				setUserAdminUnitCollectionToCache.Invoke(cache);
			}
			return userAdminUnitCollection;
		}

		/// <summary>
		/// The ignore list is checked against the master schema name, so a child whose master is
		/// listed also gains CanRead.
		/// </summary>
		private SchemaRecordRightLevels AddRightForIgnoreSelectRightsSchema(string schemaName, SchemaRecordRightLevels recordRight) {
			var masterRecordSchemaName = GetMasterRecordSchemaName(schemaName);
			var ignoreSelectRightsSchemaNames = UserConnectionUtilities.GetIgnoreSelectRightsSchemaNames(this.UserConnection);
			if (ignoreSelectRightsSchemaNames != null && ignoreSelectRightsSchemaNames.ContainsKey(masterRecordSchemaName)) {
				return recordRight | SchemaRecordRightLevels.CanRead;
			}
			return recordRight;
		}

		/// <summary>
		/// Returns null when data isolation is off, which callers read as no extra condition. When
		/// isolation is on, the helper must be assigned.
		/// </summary>
		private QueryCondition GetDataIsolationCondition(string entitySchemaName, string entitySchemaSourceAlias, string primaryColumnName) {
			if (!UserConnection.IsDataIsolationEnabled) {
				return null;
			}
			ValidateUtilities.CheckDependencyNull(DataIsolationHelper, nameof(DataIsolationHelper));
			return DataIsolationHelper.CreateRootSchemaIsolationCondition(UserConnection, entitySchemaName, entitySchemaSourceAlias, primaryColumnName);
		}

		/// <summary>
		/// Plain concatenation: the cache key prefix followed by the unit id's string form.
		/// </summary>
		private string GetUserEntitySchemaOperationRightsCacheKey(Guid sysAdminUnitId) {
			return EntitySchemaOperationRightsCacheKey + sysAdminUnitId;
		}

		/// <summary>
		/// Checks the regular schema manager first and falls back to the system manager when it
		/// returns null.
		/// </summary>
		private ISchemaManagerItem<EntitySchema> FindEntitySchemaManagerItem(string schemaName) {
			return UserConnection.EntitySchemaManager.FindItemByName(schemaName)
				?? UserConnection.SystemEntitySchemaManager.FindItemByName(schemaName);
		}

		private ISchemaManagerItem<EntitySchema> FindEntitySchemaManagerItem(Guid schemaUId) {
			return UserConnection.EntitySchemaManager.FindItemByUId(schemaUId)
				?? UserConnection.SystemEntitySchemaManager.FindItemByUId(schemaUId);
		}

		/// <summary>
		/// Same lookup as above in reverse order: the system manager first, then the regular one.
		/// </summary>
		private ISchemaManagerItem<EntitySchema> FindSystemEntitySchemaManagerItem(string schemaName) {
			return UserConnection.SystemEntitySchemaManager.FindItemByName(schemaName)
				?? UserConnection.EntitySchemaManager.FindItemByName(schemaName);
		}

		private ISchemaManagerItem<EntitySchema> FindSystemEntitySchemaManagerItem(Guid schemaUId) {
			return UserConnection.SystemEntitySchemaManager.FindItemByUId(schemaUId)
				?? UserConnection.EntitySchemaManager.FindItemByUId(schemaUId);
		}

		/// <summary>
		/// Filters the operation list to one operation by Id. The error message carries that Id in
		/// case no operation row exists.
		/// </summary>
		private bool GetCanExecuteEntityOperationInternal(Guid entitySchemaUId, Guid sysEntityOperationId, Guid sysAdminUnitId) {
			Select select = GetAdministratedEntityOperationsSelect(entitySchemaUId, sysAdminUnitId).Where(
				"SysEntityOperation", "Id").IsEqual(Column.Parameter(sysEntityOperationId)) as Select;
			var exceptionMessage = string.Format(new LocalizableString("DorraVex.Core", "DBSecurityEngine.Exception.EntityOperationNotFound"), sysEntityOperationId.ToString());
			return GetCanExecuteEntityOperationFromQuery(select, exceptionMessage);
		}

		private bool GetCanExecuteEntityOperationInternal(Guid entitySchemaUId, string entityOperationCode, Guid sysAdminUnitId) {
			Select select = GetAdministratedEntityOperationsSelect(entitySchemaUId, sysAdminUnitId).Where(
				"SysEntityOperation", "Code").IsEqual(Column.Parameter(entityOperationCode)) as Select;
			var exceptionMessage = string.Format(new LocalizableString("DorraVex.Core", "DBSecurityEngine.Exception.EntityOperationNotFound"), entityOperationCode);
			return GetCanExecuteEntityOperationFromQuery(select, exceptionMessage);
		}

		/// <summary>
		/// Yields one row per SysEntityOperation, each with a correlated CanExecute count. Callers
		/// add the Where clause that narrows it to a single operation.
		/// </summary>
		private Select GetAdministratedEntityOperationsSelect(Guid entitySchemaUId, Guid sysAdminUnitId) {
			return new Select(UserConnection)
				.Column(GetCanExecuteEntityOperationSubSelect(entitySchemaUId, sysAdminUnitId)).As("CanExecute")
				.From("SysEntityOperation");
		}

		/// <summary>
		/// Counts grantee rows for this operation and schema whose grantee role contains the given
		/// admin unit. Any count above zero means the operation is allowed.
		/// </summary>
		private Select GetCanExecuteEntityOperationSubSelect(Guid entitySchemaUId, Guid sysAdminUnitId) {
			return new Select(UserConnection)
				.Column(Func.Count("Grantee", "Id")).As("CanExecute")
				.From("SysEntityOperationGrantee").As("Grantee")
					.Where("Grantee", "SysEntityOperationId").IsEqual("SysEntityOperation", "Id")
					.And("Grantee", "SysSchemaUId").IsEqual(Column.Parameter(entitySchemaUId))
					.And().Exists(new Select(UserConnection)
						.Column("AUIR", "Id")
						.From("SysAdminUnitInRole").As("AUIR")
							.Where("AUIR", "SysAdminUnitId").IsEqual(Column.Parameter(sysAdminUnitId))
							.And("AUIR", "SysAdminUnitRoleId").IsEqual("Grantee", "SysAdminUnitId")) as Select;
		}

		/// <summary>
		/// Throws when the query returns no rows, meaning the operation itself is unknown. This is
		/// distinct from an operation that exists but is not granted, which returns false. If
		/// several rows come back, the last one decides.
		/// </summary>
		private bool GetCanExecuteEntityOperationFromQuery(Select select, string exceptionMessage) {
			using var dbExecutor = UserConnection.EnsureDBConnection();
			using var dbDataReader = select.ExecuteReader(dbExecutor);
			var noData = true;
			var result = false;
			while (dbDataReader.Read()) {
				noData = false;
				result = dbDataReader.GetColumnValue<int>("CanExecute") > 0;
			}
			if (noData) {
				throw new SecurityException(exceptionMessage);
			}
			return result;
		}

		#endregion
	}
}
