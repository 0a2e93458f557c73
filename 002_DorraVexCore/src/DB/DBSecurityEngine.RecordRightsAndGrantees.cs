/*
 * Grants, changes and removes access rights held by users or roles: per-record rights kept in a
 * separate rights schema, grantee rows for administration operations, and grantor-to-grantee
 * delegation rows. It also answers whether the current user or a given unit may execute an
 * administration operation. Most record-right setters first confirm the schema keeps its own
 * record rights and resolve the schema that carries them. They then check the caller's grant
 * permission and either update the rights row found for the unit, record and operation or insert a
 * new one. Operation checks read a per-current-user cache or query another unit's grant directly,
 * throwing SecurityException on refusal, and the SSP user group lookups are cached in the session
 * cache.
 */
using System;
using System.Security;
using System.Data;
using DorraVex.Common;
using DorraVex.Core.Configuration;
using DorraVex.Core.DB;
using DorraVex.Core;
using DorraVex.Core.Entities;
using DorraVex.Core.Store;
using DorraVex.Core.OperationLog;

namespace DorraVex.Core.DB
{
	public abstract partial class DBSecurityEngine : IOperationRightsChecker
	{
		#region Methods : Public

		#region Methods: Public SetEntitySchemaRecordRightLevel

		/// <summary>
		/// Passes RecordRightSource.Manual as the source id, so a right set through this overload
		/// is stored with that source rather than with an empty one.
		/// </summary>
		public Guid SetEntitySchemaRecordRightLevel(Guid adminUnitId, string schemaName, Guid administratedRecordId,
									EntitySchemaRecordRightOperation operation,
									EntitySchemaRecordRightLevel rightLevel, bool useDenyRecordRights = true) {
			return SetEntitySchemaRecordRightLevel(adminUnitId, schemaName, administratedRecordId, operation, rightLevel,
				RecordRightSource.Manual, useDenyRecordRights);
		}

		public Guid SetEntitySchemaRecordRightLevel(Guid adminUnitId, string schemaName, Guid administratedRecordId,
									EntitySchemaRecordRightOperation operation,
									EntitySchemaRecordRightLevel rightLevel, Guid sourceId, bool useDenyRecordRights = true) {
			// When the schema does not keep its own record rights, Guid.Empty is returned and no
			// rights table is read or written.
			if (!GetSchemaUseOwnRecordRights(schemaName)) {
				return Guid.Empty;
			}
			// From here on schemaName is the schema whose record rights actually apply, so the
			// caller's level lookup, the grant check, the rights table name and the log entries
			// all use this resolved name.
			schemaName = GetEntitySchemaNameAdministratedByRecords(schemaName);
			SchemaRecordRightLevels granteeRightLevel = GetEntitySchemaRecordRightLevel(schemaName,
				administratedRecordId);
			// The caller's own level on the record is read first and checked against the requested
			// operation, before the rights table is looked up or written.
			CheckCanGrantRecordRight(operation, granteeRightLevel, schemaName);
			string recordRightsSchemaName = GetRecordRightsSchemaName(schemaName);
			// Searches for an existing row for this unit, record and operation; a non-empty id
			// means the level is changed in place instead of a second row being added.
			Guid recordRightLevelId =
				GetEntitySchemaRecordRightLevelRecordIdWithOwnerIgnoring(adminUnitId, recordRightsSchemaName, administratedRecordId, operation);
			if (!recordRightLevelId.Equals(Guid.Empty)) {
				// On the update path the row keeps its id, so the returned id equals the one
				// found, and the change is logged as an edit rather than an add.
				ExecuteUpdateEntitySchemaRecordRightLevel(recordRightsSchemaName, operation, rightLevel, recordRightLevelId, sourceId);
				OperationLogger.Instance.LogEntitySchemaRecordRightEdit(UserConnection,
					schemaName, recordRightsSchemaName, recordRightLevelId);
				return recordRightLevelId;
			}
			// On the insert path the id is generated here and bound to the Id parameter, while
			// RightLevel and Operation are left for the insert helper to fill.
			recordRightLevelId = Guid.NewGuid();
			Insert recordRightInsert = GetRecordRightInsert(recordRightsSchemaName);
			recordRightInsert.Parameters.GetByName("Id").Value = recordRightLevelId;
			recordRightInsert.Parameters.GetByName("RecordId").Value = administratedRecordId;
			recordRightInsert.Parameters.GetByName("SysAdminUnitId").Value = adminUnitId;
			// Creator and modifier are both the current user's contact, not the admin unit that
			// receives the right.
			var currentContactId = UserConnection.CurrentUser.ContactId;
			recordRightInsert.Parameters.GetByName("CreatedById").Value = currentContactId;
			recordRightInsert.Parameters.GetByName("ModifiedById").Value = currentContactId;
			// An empty sourceId is written as a database null, so rows without a known source
			// carry no SourceId value.
			if (!GuidUtilities.IsEmpty(sourceId)) {
				recordRightInsert.Parameters.GetByName("SourceId").Value = sourceId;
			} else {
				recordRightInsert.Parameters.GetByName("SourceId").Value = null;
			}
			// The helper also receives useDenyRecordRights, and the id it returns, not the locally
			// generated one, is the one logged and returned.
			recordRightLevelId =
				ExecuteInsertEntitySchemaRecordRightLevel(operation, rightLevel, recordRightInsert, recordRightsSchemaName, useDenyRecordRights);
			OperationLogger.Instance.LogEntitySchemaRecordRightAdd(UserConnection,
				schemaName, recordRightsSchemaName, recordRightLevelId);
			return recordRightLevelId;
		}

		/// <summary>
		/// Forwards the schema's name and a combined SchemaRecordRightLevels value with
		/// useDenyRecordRights fixed to true; the schema's own UseDenyRecordRights setting is not
		/// read here.
		/// </summary>
		public Guid SetEntitySchemaRecordRightLevel(Guid adminUnitId, EntitySchema schema, Guid administratedRecordId,
									SchemaRecordRightLevels rightLevel) {
			return SetEntitySchemaRecordRightLevel(adminUnitId, schema.Name, administratedRecordId,
				rightLevel, true);
		}

		#endregion

		#region Methods: Public SetEntitySchemaRecordOperationRightLevel

		/// <summary>
		/// Устанавливает или изменяет уровень доступа пользователя, или роли.
		/// </summary>
		/// <param name="adminUnitId">Идентификатор пользователя, или роли,
		/// для которого устанавливается уровень доступа.</param>
		/// <param name="schemaName">Имя схемы записи БД.</param>
		/// <param name="administratedRecordId">Идентификатор записи.</param>
		/// <param name="operation">Операция.</param>
		/// <param name="rightLevel">Уровень доступа.</param>
		/// <param name="useDenyRecordRights">
		///     Определяет необходимость использования настроек
		///     запрета доступа к записи для схемы БД (<see cref="EntitySchema.UseDenyRecordRights" />) при задании точки отчета
		///     c типом "Запись".
		/// </param>
		/// <param name="ignoreGrantRecordRight">Управляет проверкой наличия права "Разрешить доступ другим пользователям".</param>
		/// <returns>Идентификатор записи устанавливаемого уровня доступа</returns>
		public Guid SetEntitySchemaRecordOperationRightLevel(Guid adminUnitId, string schemaName, Guid administratedRecordId,
										EntitySchemaRecordRightOperation operation,
										EntitySchemaRecordRightLevel rightLevel, bool useDenyRecordRights = true,
										bool ignoreGrantRecordRight = false) {
			// Same early exit as the other setter: Guid.Empty and no writes when the schema does
			// not keep its own record rights.
			if (!GetSchemaUseOwnRecordRights(schemaName)) {
				return Guid.Empty;
			}
			schemaName = GetEntitySchemaNameAdministratedByRecords(schemaName);
			// With ignoreGrantRecordRight set, the caller's level is not read and
			// CheckCanGrantRecordRight is not called, so only checks made before this method
			// apply.
			if (!ignoreGrantRecordRight) {
				var granteeRightLevel = GetEntitySchemaRecordRightLevel(schemaName,
					administratedRecordId);
				CheckCanGrantRecordRight(operation, granteeRightLevel, schemaName);
			}
			string recordRightsSchemaName = GetRecordRightsSchemaName(schemaName);
			Guid recordRightLevelId =
				GetEntitySchemaRecordRightLevelRecordIdWithOwnerIgnoring(adminUnitId, recordRightsSchemaName, administratedRecordId, operation);
			// When a row for the requested operation exists, only its RightLevel is changed under
			// a row-lock hint; no log entry is written on this path, and rows for other operations
			// stay as they are.
			if (!GuidUtilities.IsEmpty(recordRightLevelId)) {
				var update = HintsHelper.WithHints(new Update(UserConnection, recordRightsSchemaName), Hints.RowLock).Set("RightLevel", Column.Parameter(rightLevel))
					.Where("Id").IsEqual(Column.Parameter(recordRightLevelId)) as Update;
				update.Execute();
				return recordRightLevelId;
			}
			// One insert statement is prepared and reused for every operation in the loop below;
			// Id, Operation and RightLevel are rebound on each pass, while RecordId, unit and
			// author columns stay fixed.
			Insert recordRightInsert = GetRecordRightInsert(recordRightsSchemaName);
			recordRightInsert.Parameters.GetByName("RecordId").Value = administratedRecordId;
			recordRightInsert.Parameters.GetByName("SysAdminUnitId").Value = adminUnitId;
			var currentContactId = UserConnection.CurrentUser.ContactId;
			recordRightInsert.Parameters.GetByName("CreatedById").Value = currentContactId;
			recordRightInsert.Parameters.GetByName("ModifiedById").Value = currentContactId;
			// With useDenyRecordRights set, every new row is also passed to tsp_SetRecordPosition,
			// which gets position 0 within its RecordId and Operation group.
			StoredProcedure setRecordPosition = null;
			var primaryColumnValue = new QueryParameter() {
				Name = "PrimaryColumnValue"
			};
			// primaryColumnValue is a single parameter object shared with the procedure, so
			// rebinding its Value per row lets one procedure instance serve every inserted row.
			if (useDenyRecordRights) {
				setRecordPosition = new StoredProcedure(UserConnection, "tsp_SetRecordPosition")
					.WithParameter("TableName", recordRightsSchemaName)
					.WithParameter("PrimaryColumnName", "Id")
					.WithParameter(primaryColumnValue)
					.WithParameter("GrouppingColumnNames", "RecordId, Operation")
					.WithParameter("Position", 0) as StoredProcedure;
				// The procedure is called with the DB engine's system package name.
				setRecordPosition.PackageName = UserConnection.DBEngine.SystemPackageName;
			}
			Guid setRightLevelId = Guid.Empty;
			var rightLevelParameter = recordRightInsert.Parameters.GetByName("RightLevel");
			// Walks every value of the operation enum, not only the requested one, and adds a row
			// for each operation the unit has no row for yet. Example: requesting Edit for a unit
			// with no rows on the record inserts a Read row with Deny, an Edit row with rightLevel
			// and a Delete row with Deny.
			foreach (EntitySchemaRecordRightOperation innerOperation in Enum.GetValues(typeof(EntitySchemaRecordRightOperation))) {
				recordRightLevelId =
					GetEntitySchemaRecordRightLevelRecordIdWithOwnerIgnoring(adminUnitId,
						recordRightsSchemaName, administratedRecordId, innerOperation);
				// Operations that already have a row for this unit are skipped, so their existing
				// levels are not overwritten by Deny.
				if (GuidUtilities.IsEmpty(recordRightLevelId)) {
					recordRightLevelId = Guid.NewGuid();
					recordRightInsert.Parameters.GetByName("Id").Value = recordRightLevelId;
					recordRightInsert.Parameters.GetByName("Operation").Value = innerOperation;
					// Only the requested operation receives rightLevel, and only its new row id is
					// carried out of the loop as the return value.
					if (innerOperation == operation) {
						rightLevelParameter.Value = rightLevel;
						setRightLevelId = recordRightLevelId;
					} else {
						rightLevelParameter.Value = EntitySchemaRecordRightLevel.Deny;
					}
					// Without deny rights the procedure is null and primaryColumnValue stays
					// unbound; the helper receives the null procedure as is.
					if (useDenyRecordRights) {
						primaryColumnValue.Value = recordRightLevelId;
					}
					ExecuteSetEntitySchemaRecordOperationRightLevel(recordRightInsert, setRecordPosition);
				}
			}
			// Returns Guid.Empty if no row for the requested operation was inserted in the loop.
			return setRightLevelId;
		}

		/// <summary>
		/// Takes useDenyRecordRights from the schema's UseDenyRecordRights flag instead of the
		/// default true.
		/// </summary>
		public Guid SetEntitySchemaRecordOperationRightLevel(Guid adminUnitId, EntitySchema schema, Guid administratedRecordId,
									EntitySchemaRecordRightOperation operation,
									EntitySchemaRecordRightLevel rightLevel) {
			return SetEntitySchemaRecordOperationRightLevel(adminUnitId, schema.Name, administratedRecordId,
				operation, rightLevel, schema.UseDenyRecordRights);
		}

		/// <summary>
		/// The Read, Edit and Delete shortcuts only fix the operation; string overloads default
		/// useDenyRecordRights to true, while EntitySchema overloads take it from the schema.
		/// </summary>
		public Guid SetEntitySchemaRecordReadingRightLevel(Guid adminUnitId, string schemaName, Guid administratedRecordId,
									EntitySchemaRecordRightLevel rightLevel, bool useDenyRecordRights = true) {
			return SetEntitySchemaRecordOperationRightLevel(adminUnitId, schemaName, administratedRecordId,
				EntitySchemaRecordRightOperation.Read, rightLevel, useDenyRecordRights);
		}

		public Guid SetEntitySchemaRecordReadingRightLevel(Guid adminUnitId, EntitySchema schema, Guid administratedRecordId,
									EntitySchemaRecordRightLevel rightLevel) {
			return SetEntitySchemaRecordOperationRightLevel(adminUnitId, schema.Name, administratedRecordId,
				EntitySchemaRecordRightOperation.Read, rightLevel, schema.UseDenyRecordRights);
		}

		public Guid SetEntitySchemaRecordEditingRightLevel(Guid adminUnitId, string schemaName, Guid administratedRecordId,
									EntitySchemaRecordRightLevel rightLevel, bool useDenyRecordRights = true) {
			return SetEntitySchemaRecordOperationRightLevel(adminUnitId, schemaName, administratedRecordId,
				EntitySchemaRecordRightOperation.Edit, rightLevel, useDenyRecordRights);
		}

		public Guid SetEntitySchemaRecordEditingRightLevel(Guid adminUnitId, EntitySchema schema, Guid administratedRecordId,
									EntitySchemaRecordRightLevel rightLevel) {
			return SetEntitySchemaRecordOperationRightLevel(adminUnitId, schema.Name, administratedRecordId,
				EntitySchemaRecordRightOperation.Edit, rightLevel,
				schema.UseDenyRecordRights);
		}

		public Guid SetEntitySchemaRecordDeletingRightLevel(Guid adminUnitId, string schemaName, Guid administratedRecordId,
									EntitySchemaRecordRightLevel rightLevel, bool useDenyRecordRights = true) {
			return SetEntitySchemaRecordOperationRightLevel(adminUnitId, schemaName, administratedRecordId,
				EntitySchemaRecordRightOperation.Delete, rightLevel, useDenyRecordRights);
		}

		public Guid SetEntitySchemaRecordDeletingRightLevel(Guid adminUnitId, EntitySchema schema, Guid administratedRecordId,
									EntitySchemaRecordRightLevel rightLevel) {
			return SetEntitySchemaRecordOperationRightLevel(adminUnitId, schema.Name, administratedRecordId,
				EntitySchemaRecordRightOperation.Delete, rightLevel, schema.UseDenyRecordRights);
		}

		#endregion

		/// <summary>
		/// Requires CanChangeEntitySchemaOperationRightLevel for the current user; the log entry is
		/// written before the delete runs, while the row with this id still exists.
		/// </summary>
		public void DeleteEntitySchemaOperationRightLevel(Guid recordId) {
			CheckCanExecuteOperation("CanChangeEntitySchemaOperationRightLevel");
			var delete = new Delete(UserConnection).From(EntitySchemaOperationsRightSchemaName)
				.Where("Id").IsEqual(Column.Parameter(recordId)) as Delete;
			OperationLogger.Instance.LogEntitySchemaOperationRightDelete(UserConnection, recordId);
			delete.Execute();
		}

		/// <summary>
		/// Resolves the schema name to its UId for the internal delete, and logs by schema name and
		/// unit after the delete.
		/// </summary>
		public void DeleteEntitySchemaOperationRightLevel(Guid adminUnitId, string schemaName) {
			var entitySchemaUId = GetEntitySchemaUId(schemaName);
			InternalDeleteEntitySchemaOperationRightLevel(adminUnitId, entitySchemaUId);
			OperationLogger.Instance.LogEntitySchemaOperationRightDelete(UserConnection, schemaName, adminUnitId);
		}

		/// <summary>
		/// Requires CanChangeEntitySchemaColumnRightLevel; as with the operation rights, logging by
		/// id precedes the delete.
		/// </summary>
		public void DeleteEntitySchemaColumnRightLevel(Guid recordId) {
			CheckCanExecuteOperation("CanChangeEntitySchemaColumnRightLevel");
			var delete = new Delete(UserConnection).From("SysEntitySchemaColumnRight")
				.Where("Id").IsEqual(Column.Parameter(recordId)) as Delete;
			OperationLogger.Instance.LogEntitySchemaColumnRightDelete(UserConnection, recordId);
			delete.Execute();
		}

		/// <summary>
		/// Both schema and column names are resolved to UIds before the internal delete; the log
		/// entry afterwards uses the names.
		/// </summary>
		public void DeleteEntitySchemaColumnRightLevel(Guid adminUnitId, string schemaName, string columnName) {
			CheckCanExecuteOperation("CanChangeEntitySchemaColumnRightLevel");
			var entitySchemaUId = GetEntitySchemaUId(schemaName);
			var entitySchemaColumnUId = GetEntitySchemaColumnUId(schemaName, columnName);
			InternalDeleteEntitySchemaColumnRightLevel(adminUnitId, entitySchemaUId, entitySchemaColumnUId);
			OperationLogger.Instance.LogEntitySchemaColumnRightDelete(UserConnection, adminUnitId,
				schemaName, columnName);
		}

		/// <summary>
		/// Requires CanChangeEntitySchemaRecordDefRight and logs by id before the default-right row
		/// is removed.
		/// </summary>
		public void DeleteEntitySchemaRecordDefRightLevel(Guid recordId) {
			CheckCanExecuteOperation("CanChangeEntitySchemaRecordDefRight");
			var delete = new Delete(UserConnection).From("SysEntitySchemaRecordDefRight")
				.Where("Id").IsEqual(Column.Parameter(recordId)) as Delete;
			OperationLogger.Instance.LogEntitySchemaRecordDefRightDelete(UserConnection, recordId);
			delete.Execute();
		}

		/// <summary>
		/// Removes default record rights for the given author and grantee on the schema, then logs
		/// by grantee and schema name.
		/// </summary>
		public void DeleteEntitySchemaRecordDefRightLevel(Guid authorId, Guid granteeId, string schemaName) {
			InternalDeleteEntitySchemaRecordDefRightLevel(authorId, granteeId,
				GetEntitySchemaUId(schemaName), null);
			OperationLogger.Instance.LogEntitySchemaRecordDefRightDelete(UserConnection, granteeId, schemaName);
		}

		/// <summary>
		///		Удаляет уровень доступа из схемы, которая хранит права записей.
		/// </summary>
		/// <param name="operation">Операция записи</param>
		/// <param name="recordRightsSchemaName">Имя схемы прав записи в формате Sys{Имя схемы записи}Right</param>
		/// <param name="recordRightsRecordId">Идентификатор записи</param>
		public void DeleteEntitySchemaRecordRightLevel(EntitySchemaRecordRightOperation operation, string recordRightsSchemaName,
						   Guid recordRightsRecordId) {
			// Works back from a row of the rights table: the administrated record id is read from
			// that row, and the administrated schema name is cut out of the rights schema name;
			// for SysContactRight, RightOf Sys gives ContactRight and LeftOf Right gives Contact.
			var administratedRecordId = GetRecordIdFromRecordRights(recordRightsRecordId, recordRightsSchemaName);
			var administratedSchemaName = StringUtilities.LeftOf(StringUtilities.RightOf(recordRightsSchemaName, "Sys"), "Right");
			SchemaRecordRightLevels administratedSchemaRightLevel = GetEntitySchemaRecordRightLevel(administratedSchemaName,
				administratedRecordId);
			// The grant check uses the caller's level on the administrated record, so removing a
			// right needs the same grant permission as setting it.
			CheckCanGrantRecordRight(operation, administratedSchemaRightLevel, administratedSchemaName);
			var delete = new Delete(UserConnection).From(recordRightsSchemaName)
				.Where("Id").IsEqual(Column.Parameter(recordRightsRecordId)) as Delete;
			OperationLogger.Instance.LogEntitySchemaRecordRightDelete(UserConnection,
				administratedSchemaName, recordRightsSchemaName, recordRightsRecordId);
			delete.Execute();
		}

		/// <summary>
		/// Deletes by unit, record and operation instead of by row id, with no
		/// CheckCanGrantRecordRight call in this method; the operation is compared as its int
		/// value.
		/// </summary>
		public void ForceDeleteEntitySchemaRecordRightLevel(Guid adminUnitId,
															EntitySchemaRecordRightOperation operation,
															string schemaName, Guid recordId) {
			var recordRightsSchemaName = GetRecordRightsSchemaName(schemaName);
			var delete = HintsHelper.WithHints(new Delete(UserConnection).From(recordRightsSchemaName), Hints.RowLock)
				.Where("SysAdminUnitId").IsEqual(Column.Parameter(adminUnitId))
				.And("RecordId").IsEqual(Column.Parameter(recordId))
				.And("Operation").IsEqual(Column.Parameter((int)operation));
			OperationLogger.Instance.LogEntitySchemaRecordRightDelete(UserConnection,
				schemaName, recordRightsSchemaName, adminUnitId, operation, recordId);
			delete.Execute();
		}

		/// <summary>
		/// Removes the rows of every unit for the record and operation in one row-locked statement,
		/// with no OperationLogger entry.
		/// </summary>
		public void ForceDeleteAllEntitySchemaRecordRightLevel(EntitySchemaRecordRightOperation operation,
															string schemaName, Guid recordId) {
			var recordRightsSchemaName = GetRecordRightsSchemaName(schemaName);
			HintsHelper.WithHints(new Delete(UserConnection).From(recordRightsSchemaName), Hints.RowLock)
				.Where("RecordId").IsEqual(Column.Parameter(recordId))
				.And("Operation").IsEqual(Column.Parameter((int)operation)).Execute();
		}

		/// <summary>
		///     Возвращает идентификатор записи в реестре SysAdminOperation без учета прав администратора, полученный из кода
		///     операции
		///     администрирования.
		/// </summary>
		/// <param name="code">Код операции администрирования.</param>
		/// <returns>Идентификатор операции администрирования.</returns>
		public Guid GetAdminOperationId(string code) {
			// The lookup reads Id by code directly, without any administrator rights check of its
			// own.
			var query = new Select(UserConnection)
				.Column("Id")
				.From("SysAdminOperation")
				.Where("Code").IsEqual(Column.Parameter(code)) as Select;

			// Exactly one row must match: none throws OperationNotFound and a second throws
			// DuplicateOperation, both as SecurityException with the code in the message; executor
			// and reader are disposed on every path.
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader reader = query.ExecuteReader(dbExecutor)) {
					if (!reader.Read()) {
						throw new SecurityException(string.Format(
							new LocalizableString("DorraVex.Core", "DBSecurityEngine.Exception.Admin.OperationNotFound"), code));
					}
					Guid adminOperationId = TypeConverter.DBValueToGuid(reader[0]);
					if (reader.Read()) {
						throw new SecurityException(string.Format(
							new LocalizableString("DorraVex.Core", "DBSecurityEngine.Exception.Admin.DuplicateOperation"), code));
					}
					return adminOperationId;
				}
			}
		}

		public void CheckCanChangeAdminOperationGrantee() {
			CheckCanExecuteOperation("CanChangeAdminOperationGrantee");
		}

		/// <summary>
		/// Inserts or updates the grantee row for one operation and unit after the current user
		/// passes CanChangeAdminOperationGrantee.
		/// </summary>
		public virtual Guid SetAdminOperationGrantee(Guid adminOperationId, Guid adminUnitId, bool canExecute) {
			CheckCanChangeAdminOperationGrantee();
			// The existing row id is read, and the reader and executor are closed, before any
			// write starts.
			var select = new Select(UserConnection).Column("Id").From("SysAdminOperationGrantee")
				.Where("SysAdminOperationId").IsEqual(Column.Parameter(adminOperationId))
				.And("SysAdminUnitId").IsEqual(Column.Parameter(adminUnitId)) as Select;
			var granteeRecordId = Guid.Empty;
			using (var dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
					// Only the first matching row is used; any further rows for the same operation
					// and unit pair are left untouched.
					if (reader.Read()) {
						granteeRecordId = UserConnection.DBTypeConverter.DBValueToGuid(reader[0]);
					}
				}
			}
			var currentUserIdQueryParameter = new QueryParameter("currentUserId", UserConnection.CurrentUser.ContactId);
			// Existing row: only CanExecute, ModifiedOn and ModifiedById change and Position is
			// kept; the change is logged and the same id returned.
			if (!granteeRecordId.Equals(Guid.Empty)) {
				var update = new Update(UserConnection, "SysAdminOperationGrantee")
					.Set("ModifiedOn", Column.Parameter(DateTime.Now, "DateTime"))
					.Set("ModifiedById", currentUserIdQueryParameter)
					.Set("CanExecute", Column.Parameter(canExecute))
					.Where("Id").IsEqual(Column.Parameter(granteeRecordId)) as Update;
				update.Execute();
				OperationLogger.Instance.LogAdminOperationRightChange(UserConnection, granteeRecordId, false);
				return granteeRecordId;
			}
			// New row: inserted with Position 0, then the position procedure built for this id
			// runs inside the same transaction, so the row and its repositioning commit together.
			granteeRecordId = Guid.NewGuid();
			// One now parameter feeds both CreatedOn and ModifiedOn, so a new row gets the same
			// value in both columns.
			var nowQueryParameter = new QueryParameter("now", DateTime.Now, "DateTime");
			Insert insert = new Insert(UserConnection)
				.Into("SysAdminOperationGrantee")
				.Set("Id", Column.Parameter(granteeRecordId))
				.Set("CreatedOn", nowQueryParameter)
				.Set("CreatedById", currentUserIdQueryParameter)
				.Set("ModifiedOn", nowQueryParameter)
				.Set("ModifiedById", currentUserIdQueryParameter)
				.Set("SysAdminOperationId", Column.Parameter(adminOperationId))
				.Set("SysAdminUnitId", Column.Parameter(adminUnitId))
				.Set("CanExecute", Column.Parameter(canExecute))
				.Set("Position", Column.Parameter(0));
			StoredProcedure setAdminOperationGrantePositionProcedure = CreateAdminOperationGranteePositionProcedure(granteeRecordId);
			using (var dbExecutor = UserConnection.EnsureDBConnection()) {
				dbExecutor.StartTransaction();
				insert.Execute(dbExecutor);
				setAdminOperationGrantePositionProcedure.Execute(dbExecutor);
				dbExecutor.CommitTransaction();
				// Logging happens only after the commit, so a failed insert or procedure call
				// leaves no log entry.
				OperationLogger.Instance.LogAdminOperationRightChange(UserConnection, granteeRecordId, false);
			}
			return granteeRecordId;
		}

		/// <summary>
		/// Removes the grantee row by operation and unit pair; the log entry is written before the
		/// delete executes.
		/// </summary>
		public void DeleteAdminOperationGrantee(Guid adminOperationId, Guid adminUnitId) {
			CheckCanChangeAdminOperationGrantee();
			var delete = new Delete(UserConnection).From("SysAdminOperationGrantee")
				.Where("SysAdminOperationId").IsEqual(Column.Parameter(adminOperationId))
				.And("SysAdminUnitId").IsEqual(Column.Parameter(adminUnitId)) as Delete;
			OperationLogger.Instance.LogAdminOperationRightDelete(UserConnection, adminUnitId, adminOperationId);
			delete.Execute();
		}

		public void DeleteAdminOperationGrantee(Guid recordId) {
			CheckCanChangeAdminOperationGrantee();
			var delete = new Delete(UserConnection).From("SysAdminOperationGrantee")
				.Where("Id").IsEqual(Column.Parameter(recordId)) as Delete;
			OperationLogger.Instance.LogAdminOperationRightDelete(UserConnection, recordId);
			delete.Execute();
		}

		/// <summary>
		/// An existing grantor-to-grantee row is returned as is, with nothing updated; a call for a
		/// pair already present therefore changes nothing.
		/// </summary>
		public Guid SetAdminUnitGrantedRight(Guid grantorAdminUnitId, Guid granteeAdminUnitId) {
			CheckCanExecuteOperation("CanChangeAdminUnitGrantedRight");
			var select = new Select(UserConnection).Column("Id").From("SysAdminUnitGrantedRight")
				.Where("GrantorSysAdminUnitId").IsEqual(Column.Parameter(grantorAdminUnitId))
				.And("GranteeSysAdminUnitId").IsEqual(Column.Parameter(granteeAdminUnitId)) as Select;
			var granteeRecordId = Guid.Empty;
			using (var dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
					if (reader.Read()) {
						granteeRecordId = UserConnection.DBTypeConverter.DBValueToGuid(reader[0]);
					}
				}
			}
			if (!granteeRecordId.Equals(Guid.Empty)) {
				return granteeRecordId;
			}
			granteeRecordId = Guid.NewGuid();
			var nowQueryParameter = new QueryParameter("now", DateTime.Now, "DateTime");
			// Creator and modifier come from _currentUserId here, whereas SetAdminOperationGrantee
			// uses the current user's contact id.
			var currentUserIdQueryParameter = new QueryParameter("currentUserId", _currentUserId);
			new Insert(UserConnection).Into("SysAdminUnitGrantedRight")
				.Set("Id", Column.Parameter(granteeRecordId))
				.Set("CreatedOn", nowQueryParameter)
				.Set("CreatedById", currentUserIdQueryParameter)
				.Set("ModifiedOn", nowQueryParameter)
				.Set("ModifiedById", currentUserIdQueryParameter)
				.Set("GrantorSysAdminUnitId", Column.Parameter(grantorAdminUnitId))
				.Set("GranteeSysAdminUnitId", Column.Parameter(granteeAdminUnitId))
				.Execute();
			return granteeRecordId;
		}

		/// <summary>
		/// Both delete overloads require CanChangeAdminUnitGrantedRight and write no
		/// OperationLogger entry.
		/// </summary>
		public void DeleteAdminUnitGrantedRight(Guid grantorAdminUnitId, Guid granteeAdminUnitId) {
			CheckCanExecuteOperation("CanChangeAdminUnitGrantedRight");
			var delete = new Delete(UserConnection).From("SysAdminUnitGrantedRight")
				.Where("GrantorSysAdminUnitId").IsEqual(Column.Parameter(grantorAdminUnitId))
				.And("GranteeSysAdminUnitId").IsEqual(Column.Parameter(granteeAdminUnitId)) as Delete;
			delete.Execute();
		}

		public void DeleteAdminUnitGrantedRight(Guid recordId) {
			CheckCanExecuteOperation("CanChangeAdminUnitGrantedRight");
			var delete = new Delete(UserConnection).From("SysAdminUnitGrantedRight")
				.Where("Id").IsEqual(Column.Parameter(recordId)) as Delete;
			delete.Execute();
		}

		/// <summary>
		/// Checks CanManageLicUsers for the given unit through the same internal check as
		/// GetCanExecuteOperation with a unit id.
		/// </summary>
		public bool GetCanManageLicUsers(Guid adminUnitId) {
			return GetCanExecuteOperationInternal(adminUnitId, "CanManageLicUsers");
		}

		/// <summary>
		///     Возвращает признак того, имеет ли пользователь привелегии на выполнение указанной операции без учета ограничений
		///     типа связи.
		/// </summary>
		/// <param name="code">Код запрашиваемой операции администрирования.</param>
		/// <param name="adminUnitId">Идентификатор проверяемого пользователя или роли.</param>
		/// <returns>True, если пользователь имеет привелегии на выполнение указанной операции.</returns>
		public virtual bool GetCanExecuteOperation(string code, Guid adminUnitId) {
			return GetCanExecuteOperationInternal(adminUnitId, code);
		}

		/// <summary>
		/// Возвращает признак того, имеет ли пользователь права на выполнение указанных операций.
		/// </summary>
		/// <param name="adminUnitId">Идентификатор проверяемого пользователя или роли.</param>
		/// <param name="codes">Коды запрашиваемых операций администрирования.</param>
		/// <returns>True, если пользователь имеет права на выполнение указанных операций.</returns>
		public virtual bool GetCanExecuteOperations(Guid adminUnitId, params string[] codes) {
			return GetCanExecuteOperationInternal(adminUnitId, codes);
		}

		/// <summary>
		///     Возвращает признак того, имеет ли текущий пользователь привелегии на выполнение указанной операции без учета
		///     ограничений типа связи.
		/// </summary>
		/// <param name="code">Код запрашиваемой операции администрирования.</param>
		/// <returns>True, если пользователь имеет привелегии на выполнение указанной операции.</returns>
		public virtual bool GetCanExecuteOperation(string code) {
			// Fills CurrentUserAdministratedOperations for this code when needed, then returns the
			// cached flag, so repeated checks of one code for the current user reuse the first
			// answer.
			InitializeCurrentUserAdministratedOperations(code);
			return CurrentUserAdministratedOperations[code];
		}

		/// <summary>
		///     Проверяет наличия у пользователя с идентификатором <paramref name="adminUnitId" />
		///     прав для выполнения операции администрирования с кодом <paramref name="code" />.
		/// </summary>
		/// <param name="code">Код операции администрирования.</param>
		/// <param name="adminUnitId">Идентификатор проверяемого пользователя или роли.</param>
		/// <exception cref="SecurityException">Пользователь не имеет прав на указанную операцию.</exception>
		public virtual void CheckCanExecuteOperation(string code, Guid adminUnitId) {
			// An empty unit id or the current user's own id goes to the cached current-user check;
			// any other unit is queried directly each time.
			if (GuidUtilities.IsEmpty(adminUnitId) || adminUnitId == _currentUserId) {
				CheckCanExecuteOperation(code);
				return;
			}

			Select query = GetAdministratedOperationSelect(adminUnitId, code);
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader reader = query.ExecuteReader(dbExecutor)) {
					// Only the first row is read. Refusal happens when CanExecute is false, or
					// when the operation uses system operation restrictions while the connection
					// has them enabled; for example CanExecute true,
					// UseSystemOperationRestrictions true and IsSystemOperationsRestricted true
					// give canExecuteSystemOperation false and a SecurityException.
					if (reader.Read()) {
						bool canExecute = reader.GetColumnValue<bool>("CanExecute");
						bool useSystemOperationRestrictions = reader.GetColumnValue<bool>("UseSystemOperationRestrictions");
						bool canExecuteSystemOperation = !useSystemOperationRestrictions || !UserConnection.IsSystemOperationsRestricted;

						if (!canExecute || !canExecuteSystemOperation) {
							throw new SecurityException(string.Format(
								new LocalizableString("DorraVex.Core", "DBSecurityEngine.Exception.Admin.UnitCannotExecuteAdminOperation"), code));
						}
					} else {
						// A unit with no row for the code is refused as OperationNotFound, also
						// raised as a SecurityException.
						throw new SecurityException(string.Format(
							new LocalizableString("DorraVex.Core", "DBSecurityEngine.Exception.Admin.OperationNotFound"), code));
					}
				}
			}
		}

		/// <summary>
		///     Проверяет наличия у текущего пользователя прав для выполнения операции администрирования с кодом
		///     <paramref name="code" />.
		/// </summary>
		/// <param name="code">Код операции администрирования.</param>
		/// <exception cref="SecurityException">Пользователь не имеет прав на указанную операцию.</exception>
		public virtual void CheckCanExecuteOperation(string code) {
			// Throws with the code in the message whenever the cached current-user check returns
			// false.
			if (!GetCanExecuteOperation(code)) {
				throw new SecurityException(string.Format(
					new LocalizableString("DorraVex.Core", "DBSecurityEngine.Exception.CurrentUserCannotExecuteAdminOperation"), code));
			}
		}

		/// <summary>
		/// Проверяет наличия у текущего пользователя прав хотя бы для выполнения одной из операций администрирования с
		/// кодами <paramref name="codes"/>.
		/// </summary>
		/// <param name="codes">Коды операций администрирования.</param>
		public virtual void CheckCanExecuteAnyOperation(params string[] codes) {
			bool canExecute = false;
			// Because the || short-circuits, GetCanExecuteOperation is no longer called once one
			// code passes; with an empty codes array canExecute stays false and the exception
			// lists no codes.
			codes.ForEach(code => canExecute = canExecute || GetCanExecuteOperation(code));
			if (!canExecute) {
				throw new SecurityException(string.Format(
					new LocalizableString("DorraVex.Core", "DBSecurityEngine.Exception.CurrentUserCannotExecuteAdminOperation"), string.Join(" ", codes)));
			}
		}

		/// <summary>
		/// Returns at most three rights rows on the record held by roles that sysAdminUnitId
		/// belongs to, ordered by Position ascending, as shallow-loaded entities of the rights
		/// schema.
		/// </summary>
		public EntityCollection GetContactRecordRightSource(Guid recordId, Guid sysAdminUnitId, string schemaName)
		{
			EntitySchema schema = UserConnection.EntitySchemaManager.GetInstanceByName(schemaName);
			EntitySchema schemaRight = GetRecordRightsSchema(schema);
			string schemaRightName = GetRecordRightsSchemaName(schemaName);
			var entities = new EntityCollection(UserConnection, schemaRight);
			// The EXISTS subquery ties SysAdminUnitInRole.SysAdminUnitRoleId to the rights table's
			// SysAdminUnitId; only Operation, RightLevel and SysAdminUnitId are selected, so the
			// entities hold just those columns.
			var query = new Select(UserConnection).Top(3)
				.Column("Operation").Column("RightLevel").Column("SysAdminUnitId")
				.From(schemaRightName).Where().Exists(new Select(UserConnection).Column(Column.Const(1)).From("SysAdminUnitInRole")
					.Where("SysAdminUnitInRole", "SysAdminUnitId").IsEqual(Column.Parameter(sysAdminUnitId))
					.And("SysAdminUnitInRole", "SysAdminUnitRoleId").IsEqual(schemaRightName, "SysAdminUnitId") as Select)
				.And("RecordId").IsEqual(Column.Parameter(recordId)).OrderBy(OrderDirectionStrict.Ascending, "Position") as Select;
			using (var dbExecutor = UserConnection.EnsureDBConnection())
			{
				using (IDataReader reader = query.ExecuteReader(dbExecutor))
				{
					while (reader.Read())
					{
						Entity entity = schemaRight.CreateEntity(UserConnection);
						entity.LoadShallow(reader);
						entities.Add(entity);
					}
				}
			}
			return entities;
		}

		public Guid GetSysSSPUserGroupId() {
			// On the first call in a session the id is read and stored, Guid.Empty when no group
			// row exists, so later calls skip the query even when nothing was found.
			var value = UserConnection.SessionCache["SysSSPUserGroupId"];
			if (value == null) {
				value = Guid.Empty;
				using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
					using (IDataReader reader = BaseSSPUserGroupSelect.ExecuteReader(dbExecutor)) {
						if (reader.Read()) {
							value = reader.GetColumnValue<Guid>("Id");
						}
					}
				}
				UserConnection.SessionCache["SysSSPUserGroupId"] = value;
			}
			return (Guid)value;
		}

		public string GetSysSSPUserGroupName() {
			// The name is wrapped in a CacheItem so that a missing group, a null name, is still
			// cached; a bare null would look like an empty cache slot and run the query on every
			// call.
			var item = UserConnection.SessionCache["SysSSPUserGroupName"] as CacheItem;
			if (item == null) {
				item = new CacheItem();
				item.Value = null;
				using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
					using (IDataReader reader = BaseSSPUserGroupSelect.ExecuteReader(dbExecutor)) {
						if (reader.Read()) {
							item.Value = reader.GetColumnValue<string>("Name");
						}
					}
				}
				UserConnection.SessionCache["SysSSPUserGroupName"] = item;
			}
			return item.Value as string;
		}

		/// <summary>
		/// True in demo mode, or when the typed SSP license is not enabled; only otherwise is
		/// GetIsSspUsedEntity asked about the schema.
		/// </summary>
		public virtual bool GetIsAvailableOnSsp(string schemaName) {
			return UserConnection.AppConnection.IsDemoMode ||
				!UserConnection.LicHelper.IsEnabledTypedSspLicense ||
				GetIsSspUsedEntity(schemaName);
		}

#pragma warning disable S101
		/// <summary>
		/// Each of these four checks forwards the schema UId to
		/// GetCanSetEntitySchemaPropertyToFalse with its own property name.
		/// </summary>
		[Obsolete("7.14.1 | Method is not in use and will be removed in upcoming releases")]
		public bool GetCanSetEntitySchemaNotAdministratedByColumns(Guid schemaUId) {
			return GetCanSetEntitySchemaPropertyToFalse(schemaUId,
				"AdministratedByColumns");
		}

		[Obsolete("7.14.1 | Method is not in use and will be removed in upcoming releases")]
		public bool GetCanSetEntitySchemaNotAdministratedByOperations(Guid schemaUId) {
			return GetCanSetEntitySchemaPropertyToFalse(schemaUId,
				"AdministratedByOperations");
		}

		[Obsolete("7.14.1 | Method is not in use and will be removed in upcoming releases")]
		public bool GetCanSetEntitySchemaNotAdministratedByRecords(Guid schemaUId) {
			return GetCanSetEntitySchemaPropertyToFalse(schemaUId, "AdministratedByRecords");
		}

		[Obsolete("7.14.1 | Method is not in use and will be removed in upcoming releases")]
		public bool GetCanSetEntitySchemaNotTrackChangesInDB(Guid schemaUId) {
			return GetCanSetEntitySchemaPropertyToFalse(schemaUId, "IsTrackChangesInDB");
		}
#pragma warning restore S101

		/// <summary>
		/// Connections other than General get false before any operation check; modifying requires
		/// CanManageSolution.
		/// </summary>
		public bool GetCanModifyPackageElement() {
			if (UserConnection.CurrentUser.ConnectionType != UserType.General) {
				return false;
			}
			return GetCanExecuteOperation("CanManageSolution");
		}

		/// <summary>
		/// Viewing accepts either CanViewConfiguration or CanManageSolution, checked in that order,
		/// for General connections only.
		/// </summary>
		public bool GetCanViewPackageElement() {
			if (UserConnection.CurrentUser.ConnectionType != UserType.General) {
				return false;
			}
			return GetCanExecuteOperation("CanViewConfiguration") || GetCanExecuteOperation("CanManageSolution");
		}

		/// <summary>
		///		Возвращает признак того, что схема используется как мастер записи.
		/// </summary>
		/// <param name="schemaName">Имя схемы записи.</param>
		public bool GetSchemaUsedAsMasterRecord(string schemaName) {
			// Tests the name as given against the workspace's set of schema names used as master
			// records.
			return Workspace.UsedAsMasterRecordsSchemaNames.Contains(schemaName);
		}

		#endregion
	}
}
