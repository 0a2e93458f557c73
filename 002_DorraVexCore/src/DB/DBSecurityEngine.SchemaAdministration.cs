/*
 * Part of the database security engine that manages how entity schemas are administered. It keeps
 * the per-schema flags for administration by operations, records, master records and columns, and
 * reads them from the workspace lists, which can be overridden by global settings. It also builds
 * and caches a companion record-rights schema for each schema administered by records, and
 * produces the query condition that limits rows to those the user may access. Per-user sets of
 * admin units are cached in a dictionary keyed by admin unit id. `Initialize` sets the connection
 * and the cache proxies; the other members reach the database, cache and schema managers through
 * that connection.
 */
namespace DorraVex.Core.DB
{
	using global::Common.Logging;
	using System;
	using System.Collections;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Linq;
	using System.Collections.ObjectModel;
	using DorraVex.Common;
	using System.Data;

	using DorraVex.Core.Configuration;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Store;

	public abstract partial class DBSecurityEngine : IOperationRightsChecker
	{

		#region Methods: Private

		/// <summary>
		/// Reads every grantee row stored for the schema UId in SysEntityOperationGrantee and pairs
		/// each operation id with an admin unit id. A schema with no rows yields an empty list,
		/// never null.
		/// </summary>
		internal virtual List<EntityOperationGrantee> GetEntityOperationGrantees(Guid schemaUId) {
			var select = new Select(UserConnection)
				.Column("SysEntityOperationId")
					.Column("SysAdminUnitId")
				.From("SysEntityOperationGrantee")
				.Where("SysSchemaUId").IsEqual(Column.Parameter(schemaUId))
				as Select;
			var entityOperationRights = new List<EntityOperationGrantee>();
			// The reader callback runs once per row, so the list keeps the order in which the
			// database returns the rows.
			select.ExecuteReader(dr => {
				entityOperationRights.Add(new EntityOperationGrantee()
				{
					OperationId = DBUtilities.GetColumnValue<Guid>(dr, "SysEntityOperationId"),
					SysAdminUnitId = DBUtilities.GetColumnValue<Guid>(dr, "SysAdminUnitId")
				});
			});
			return entityOperationRights;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Builds the row filter by passing through several exits. Each early exit returns only the
		/// data isolation condition, which can be null. That happens when the schema is not
		/// administered by records, when the user holds the schema-wide record-right operation, or
		/// when the master-record setup or the ignore rule tells the caller to skip record rights.
		/// </summary>
		public virtual QueryCondition GetRecordsByRightCondition(RecordsByRightOptions options) {
			QueryCondition dataIsolationCondition = GetDataIsolationCondition(options.EntitySchemaName,
				options.EntitySchemaSourceAlias, options.PrimaryColumnName);
			if (!GetIsEntitySchemaAdministratedByRecords(options.EntitySchemaName)) {
				return dataIsolationCondition;
			}
			// Maps the requested record operation, such as read or edit, to the name of the admin
			// operation that grants it for every record of any schema.
			string thisSchemaRecordRightOperation = AdminOperations.FromEntitySchemaRecordRightOperation(options.Operation);
			// An empty `UserId` means the check runs for the current user. Otherwise the same
			// operation is checked for the given user.
			if ((options.UserId.IsEmpty() && GetCanExecuteOperation(thisSchemaRecordRightOperation))
				|| (!options.UserId.IsEmpty() && GetCanExecuteOperation(thisSchemaRecordRightOperation, options.UserId))) {
				return dataIsolationCondition;
			}
			// `SetMasterRecordOptions` can rewrite the options so that rights come from a master
			// record. A false result ends the search for record rights. The ignore test only runs
			// when that call succeeds.
			if (!SetMasterRecordOptions(options) 
				|| IsIgnoreSelectAdministratedByRecordsRights(options)) {
				return dataIsolationCondition;
			}
			// A caller-supplied rights schema name is kept; only an empty one is derived from the
			// entity schema name.
			if (string.IsNullOrEmpty(options.RightEntitySchemaName)) {
				options.RightEntitySchemaName = GetRecordRightsSchemaName(options.EntitySchemaName);
			}
			QueryCondition recordsByRightCondition = options.UseDenyRecordRights
				? GetRecordsByRightConditionUseDenyRecordRights(options)
				: GetRecordsByRightConditionWithoutDenyRecordRights(options);
			// When both parts exist, they are wrapped in one block: rights condition first,
			// isolation condition joined with AND, so a row must pass both. If only one part
			// exists, the rights condition is returned, and it may itself be null.
			if (dataIsolationCondition != null && recordsByRightCondition != null) {
				QueryCondition condition = new QueryCondition(QueryConditionType.Block);
				dataIsolationCondition.LogicalOperation = LogicalOperation.And;
				condition.Add(recordsByRightCondition);
				condition.Add(dataIsolationCondition);
				return condition;
			}
			return recordsByRightCondition;
		}

		/// <summary>
		/// Grants the default record rights on one record to the given user and contact. An empty
		/// user id adds nothing.
		/// </summary>
		public void AddDefRights(Guid primaryColumnValue, Guid userId, Guid contactId, EntitySchema schema) {
			if (Guid.Empty.Equals(userId)) {
				return;
			}
			// The insert template is built for the schema with empty extra ids and `false`. A null
			// result means there are no default rights to write, so nothing runs.
			var insert = GetRecordDefRightsInsert(userId, contactId, schema.UId, Guid.Empty, Guid.Empty, false);
			if (insert != null) {
				// The template leaves the record as a named parameter; it is filled here just
				// before execution.
				insert.Parameters.GetByName("RecordId").Value = primaryColumnValue;
				insert.Execute();
			}
		}

		/// <summary>
		/// Shortcut that grants default rights on behalf of the current user and that user's
		/// contact.
		/// </summary>
		public void AddDefRights(Guid primaryColumnValue, EntitySchema schema) {
			this.AddDefRights(primaryColumnValue, UserConnection.CurrentUser.Id, UserConnection.CurrentUser.ContactId, schema);
		}

		/// <summary>
		/// Must run before the engine is used. It stores the connection and creates two views over
		/// the shared application cache that add key prefixes, so that column and operation right
		/// levels do not clash with other cache keys.
		/// </summary>
		public void Initialize(UserConnection userConnection) {
			_userConnection = userConnection;
			_loadedColumnRightLevels = new PrefixKeyTransformerProxy("LoadedColumnRightLevels", UserConnection.ApplicationCache);			
			_loadedOperationRightLevels = new PrefixKeyTransformerProxy("LoadedOperationRightLevels", UserConnection.ApplicationCache);
			// The data isolation helper is resolved from the container only when isolation is
			// enabled. Otherwise it keeps whatever value it had.
			if (userConnection.IsDataIsolationEnabled) {
				DataIsolationHelper = DI.CoreApiContainer.Resolve<IDataIsolationHelper>();
			}
		}

		[DorraVexObsolete("7.15.4")]
		public Collection<Guid> GetUserAdminUnitCollection(Guid userId) {
			if (userId == _currentUserId) {
				return GetUserAdminUnitCollection();
			}
			// The cache is one dictionary shared by all users and keyed by admin unit id. A hit
			// returns the stored collection itself, so callers see the same instance.
			ConcurrentDictionary<Guid, Collection<Guid>> cachedCollection = CurrentUserAdminUnitCollection;
			if (cachedCollection != null && cachedCollection.TryGetValue(userId, out var collection)) {
				return collection;
			}

			var adminUnitCollection = new Collection<Guid>();
			IDBReadableCommand adminUnitListQuery = UserConnection.DBEngine.GetAdminUnitListQuery(userId);
			// The connection is opened for the read and disposed with the reader afterwards. Each
			// row contributes its Id column.
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader reader = adminUnitListQuery.ExecuteReader(dbExecutor)) {
					while (reader.Read()) {
						adminUnitCollection.Add(DBUtilities.GetColumnValue<Guid>(reader, "Id"));
					}
				}
			}

			// The dictionary is created lazily on the first miss and then stored back into the
			// property, so later calls find the new entry.
			cachedCollection = cachedCollection != null
				? cachedCollection
				: new ConcurrentDictionary<Guid, Collection<Guid>>();
			cachedCollection[userId] = adminUnitCollection;

			CurrentUserAdminUnitCollection = cachedCollection;

			return adminUnitCollection;
		}

		[Obsolete("7.15.4")]
		public Collection<Guid> GetUserAdminUnitCollection(string userName) {
			if (userName == _currentUserName) {
				return GetUserAdminUnitCollection();
			}
			var adminUnitCollection = new Collection<Guid>();
			var sysAdminUnit = new SysAdminUnit(UserConnection);
			// If no admin unit has this name, the method returns every top-level unit of type
			// value 0, meaning units with no parent role. This result is not cached, so each such
			// call queries again.
			if (!sysAdminUnit.FetchFromDB("Name", userName, true)) {
				Select select = new Select(UserConnection)
					.Column("Id")
						.From("SysAdminUnit")
						.Where("ParentRoleId").IsNull()
							.And("SysAdminUnitTypeValue").IsEqual(Column.Parameter(0)) as Select;
				using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
					using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
						while (reader.Read()) {
							adminUnitCollection.Add(TypeConverter.DBValueToGuid(reader[0]));
						}
					}
				}
				return adminUnitCollection;
			}

			// For a found unit, the cache is keyed by its Id. This is the same dictionary and key
			// as the Guid overload, so either overload can fill the entry the other reads.
			ConcurrentDictionary<Guid, Collection<Guid>> cachedCollection = CurrentUserAdminUnitCollection;
			Guid sysAdminUnitId = sysAdminUnit.Id;
			if (cachedCollection != null && cachedCollection.TryGetValue(sysAdminUnitId, out var collection)) {
				return collection;
			}

			IDBReadableCommand adminUnitListQuery = UserConnection.DBEngine.GetAdminUnitListQuery(sysAdminUnitId);
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader reader = adminUnitListQuery.ExecuteReader(dbExecutor)) {
					while (reader.Read()) {
						adminUnitCollection.Add(DBUtilities.GetColumnValue<Guid>(reader, "Id"));
					}
				}
			}

			cachedCollection = cachedCollection != null
				? cachedCollection
				: new ConcurrentDictionary<Guid, Collection<Guid>>();
			cachedCollection[sysAdminUnitId] = adminUnitCollection;

			CurrentUserAdminUnitCollection = cachedCollection;

			return adminUnitCollection;
		}

		[DorraVexObsolete("7.15.4")]
		public virtual Collection<Guid> GetUserAdminUnitCollection() {
			return GetUserAdminUnitCollection(
				() => CurrentUserAdminUnitCollection,
				x => CurrentUserAdminUnitCollection = x,
				() => UserConnection.DBEngine.GetAdminUnitListQuery(_currentUserId));
		}

		[Obsolete("7.15.4")]
		public virtual Collection<Guid> GetUserAdminUnitWithoutUserTypesCollection() {
			return GetUserAdminUnitCollection(
				() => CurrentUserAdminUnitWithoutUserTypesCollection,
				x => CurrentUserAdminUnitWithoutUserTypesCollection = x,
				() => UserConnection.DBEngine.GetAdminUnitListWithoutUserTypesQuery(_currentUserId));
		}

		/// <summary>
		/// Returns the generated record-rights schema for a schema. It returns null unless the
		/// schema uses its own record rights and is administered by records. Results are cached by
		/// schema name for the life of the dictionary.
		/// </summary>
		public EntitySchema GetRecordRightsSchema(EntitySchema schema) {
			if (!GetSchemaUseOwnRecordRights(schema.Name)) {
				return null;
			}
			if (!GetIsEntitySchemaAdministratedByRecordsInternal(schema.Name)) {
				return null;
			}
			string schemaName = schema.Name;
			bool schemaIsDeserializedFromMetaData = schema.IsDeserializedFromMetaData;
			// Locking the dictionary's sync root makes the check, build and add one step. Two
			// threads therefore cannot build and add the same name twice, and the second caller
			// gets the first one's instance.
			lock (((ICollection)RecordRightsEntitySchemas).SyncRoot) {
				if (RecordRightsEntitySchemas.ContainsKey(schemaName)) {
					return RecordRightsEntitySchemas[schemaName];
				}
				// The new schema takes the UId of the schema it protects, or of its parent for an
				// extension. Its kind marks it as a record-rights table, and its name comes from
				// `GetRecordRightsSchemaName`.
				var recordRightsSchema = new EntitySchema(schema.EntitySchemaManager) {
					// Тут используем Parent, т.к. метод вызывается как раз до того,
					// как будет помечена Родительская схема
					UId = (schema.ExtendParent
							? schema.ParentSchemaUId
							: schema.UId),
					Kind = EntitySchemaKind.RecordRight,
					Name = GetRecordRightsSchemaName(schema),
					IsVirtual = false,
					IsDeserializedFromMetaData = schemaIsDeserializedFromMetaData
				};
				DataValueTypeManager dataValueTypeManager = schema.DataValueTypeManager;
				var recordRightsColumns = recordRightsSchema.Columns;

				// The primary key Id is a Guid filled from the SequentialGuid system value. It is
				// set as the primary column before the audit columns are added.
				var recordRightsEntitySchemaId = new EntitySchemaColumn(schema, dataValueTypeManager.GetInstanceByName("Guid") as GuidDataValueType) {
					UId = new Guid("{A930FC7A-B177-4A46-B93B-0E7503FACE0B}"),
					Name = "Id",
					IsDeserializedFromMetaData = schemaIsDeserializedFromMetaData
				};
				recordRightsEntitySchemaId.DefValue.Source = EntitySchemaColumnDefSource.SystemValue;
				recordRightsEntitySchemaId.DefValue.ValueSource =
					UserConnection.SystemValueManager.GetInstanceByName("SequentialGuid");
				recordRightsSchema.PrimaryColumn = recordRightsEntitySchemaId;
				recordRightsColumns.Add(recordRightsEntitySchemaId);

				// The next four columns are the standard audit fields. The date columns default to
				// the current date and time, and the author columns default to the current user's
				// contact.
				recordRightsColumns.Add(new EntitySchemaColumn(schema, dataValueTypeManager.GetInstanceByName("DateTime")) {
					UId = new Guid("{CD317842-540C-47B4-BFC7-79057C2E3C05}"),
					Name = "CreatedOn",
					EntitySchemaManagerName = schema.EntitySchemaManager.Name,
					Caption = new LocalizableString("DorraVex.Core", "SysBaseEntitySchema.Columns.CreatedOn.Caption"),
					DefValue = new EntitySchemaColumnDef {
						Source = EntitySchemaColumnDefSource.SystemValue,
						ValueSource = UserConnection.SystemValueManager.GetInstanceByName("CurrentDateTime")
					},
					IsDeserializedFromMetaData = schemaIsDeserializedFromMetaData
				});

				// Core schemas take Contact from the system schema manager; all others take it
				// from the workspace manager. This way the CreatedBy and ModifiedBy lookups point
				// to a Contact that the same manager can resolve.
				Guid contactSchemaUId = Guid.Empty;
				if (schema.IsCoreSchema) {
					contactSchemaUId = UserConnection.SystemEntitySchemaManager.GetItemByName("Contact").UId;
				} else {
					contactSchemaUId = UserConnection.EntitySchemaManager.GetItemByName("Contact").UId;
				}

				recordRightsColumns.Add(new EntitySchemaColumn(schema, dataValueTypeManager.GetInstanceByName("Lookup")) {
					UId = new Guid("{1818F7BD-111D-4B3B-AE93-C366514C4297}"),
					ReferenceSchemaUId = contactSchemaUId,
					Name = "CreatedBy",
					EntitySchemaManagerName = schema.EntitySchemaManager.Name,
					Caption = new LocalizableString("DorraVex.Core", "SysBaseEntitySchema.Columns.CreatedBy.Caption"),
					DefValue = new EntitySchemaColumnDef {
						Source = EntitySchemaColumnDefSource.SystemValue,
						ValueSource = UserConnection.SystemValueManager.GetInstanceByName("CurrentUserContact")
					},
					IsWeakReference = true,
					IsDeserializedFromMetaData = schemaIsDeserializedFromMetaData
				});

				recordRightsColumns.Add(new EntitySchemaColumn(schema, dataValueTypeManager.GetInstanceByName("DateTime")) {
					UId = new Guid("{E191C6E8-1609-48A1-B9A2-99F71FC1CCD4}"),
					Name = "ModifiedOn",
					EntitySchemaManagerName = schema.EntitySchemaManager.Name,
					Caption = new LocalizableString("DorraVex.Core", "SysBaseEntitySchema.Columns.ModifiedOn.Caption"),
					DefValue = new EntitySchemaColumnDef {
						Source = EntitySchemaColumnDefSource.SystemValue,
						ValueSource = UserConnection.SystemValueManager.GetInstanceByName("CurrentDateTime")
					},
					IsDeserializedFromMetaData = schemaIsDeserializedFromMetaData
				});
				recordRightsColumns.Add(new EntitySchemaColumn(schema, dataValueTypeManager.GetInstanceByName("Lookup")) {
					ReferenceSchemaUId = contactSchemaUId,
					UId = new Guid("{9C7BDD99-75BF-420B-9551-A6E3C3451283}"),
					Name = "ModifiedBy",
					EntitySchemaManagerName = schema.EntitySchemaManager.Name,
					Caption = new LocalizableString("DorraVex.Core", "SysBaseEntitySchema.Columns.ModifiedBy.Caption"),
					DefValue = new EntitySchemaColumnDef {
						Source = EntitySchemaColumnDefSource.SystemValue,
						ValueSource = UserConnection.SystemValueManager.GetInstanceByName("CurrentUserContact")
					},
					IsWeakReference = true,
					IsDeserializedFromMetaData = schemaIsDeserializedFromMetaData
				});
				// Тут используем Parent, т.к. метод вызывается как раз до того,
				// как будет помечена Родительская схема
				Guid parentSchemaUId = schema.ExtendParent
					? schema.ParentSchemaUId
					: schema.UId;
				// Record links each rights row to the protected record. It is cascading and
				// indexed, and it points to the same UId chosen for the schema itself.
				var recordColumn =
					new EntitySchemaColumn(schema, dataValueTypeManager.GetInstanceByName("Lookup")) {
						ReferenceSchemaUId = parentSchemaUId,
						UId = new Guid("{A06BC887-64C9-4B68-A3E2-66D590C4BD80}"),
						IsCascade = true,
						IsIndexed = true,
						Name = "Record",
						EntitySchemaManagerName = schema.EntitySchemaManager.Name,
						IsDeserializedFromMetaData = schemaIsDeserializedFromMetaData
					};
				recordRightsColumns.Add(recordColumn);
				// An index column is kept for Record, SysAdminUnit, Operation, RightLevel and
				// Source so that they can be combined into the composite indexes below.
				EntitySchemaIndexColumn recordIndexColumn =
					EntitySchemaIndexUtilities.CreateEntitySchemaIndexColumn(recordColumn);
				// SysAdminUnit names who holds the right. It is a cascading, indexed lookup into
				// the system SysAdminUnit schema, so the rows go away when the unit is deleted.
				var sysAdminUnitColumn = new EntitySchemaColumn(schema, dataValueTypeManager.GetInstanceByName("Lookup")) {
					ReferenceSchema = SystemEntitySchemaManager.GetInstanceByName("SysAdminUnit"),
					UId = new Guid("{AEB380EF-EAD0-4CD7-AB29-E0193EF04278}"),
					IsCascade = true,
					IsIndexed = true,
					Name = "SysAdminUnit",
					EntitySchemaManagerName = "SystemEntitySchemaManager",
					Caption = new LocalizableString("DorraVex.Core", "DBSecurityEngine.RecordRightsSchema.SysAdminUnit")
				};
				recordRightsColumns.Add(sysAdminUnitColumn);
				EntitySchemaIndexColumn sysAdminUnitIndexColumn =
					EntitySchemaIndexUtilities.CreateEntitySchemaIndexColumn(sysAdminUnitColumn);
				// Operation and RightLevel are value lists bound to the record-right operation and
				// level enums, so their stored values follow those enum types.
				var operationColumn = new EntitySchemaColumn(schema, dataValueTypeManager.GetInstanceByName("ValueList")) {
					UId = new Guid("{759A2B92-0E7C-4B89-8CDB-686B008364ED}"),
					Name = "Operation",
					ReferenceValueListSchemaUId = new Guid("{E73BF101-8840-4D5A-BCC0-9C7A93C36DA5}"),
					ReferenceEnumType = typeof(EntitySchemaRecordRightOperation),
					Caption = new LocalizableString("DorraVex.Core", "DBSecurityEngine.RecordRightsSchema.RightType"),
					ValueListSchemaManagerName = "SystemValueListSchemaManager",
					IsDeserializedFromMetaData = schemaIsDeserializedFromMetaData
				};
				recordRightsColumns.Add(operationColumn);
				EntitySchemaIndexColumn operationIndexColumn =
					EntitySchemaIndexUtilities.CreateEntitySchemaIndexColumn(operationColumn);
				var operationRightLevelColumn = new EntitySchemaColumn(schema, dataValueTypeManager.GetInstanceByName("ValueList")) {
					UId = new Guid("{B5A95B71-6E6E-4143-A36A-B67154DD25A4}"),
					Name = "RightLevel",
					ReferenceValueListSchemaUId = new Guid("{CBBD239E-452B-430C-957C-B07C7AD73BD0}"),
					ReferenceEnumType = typeof(EntitySchemaRecordRightLevel),
					Caption = new LocalizableString("DorraVex.Core", "EntitySchemaRecordOperationRightLevel.Caption"),
					ValueListSchemaManagerName = "SystemValueListSchemaManager",
					IsDeserializedFromMetaData = schemaIsDeserializedFromMetaData
				};
				recordRightsColumns.Add(operationRightLevelColumn);
				EntitySchemaIndexColumn rightLevelIndexColumn =
					EntitySchemaIndexUtilities.CreateEntitySchemaIndexColumn(operationRightLevelColumn);
				// Position is an indexed integer. Its use is not set here.
				recordRightsColumns.Add(new EntitySchemaColumn(schema, dataValueTypeManager.GetInstanceByName("Integer")) {
					UId = new Guid("{70147D66-C285-4EB3-BDD6-1991EEACD876}"),
					Name = "Position",
					Caption = new LocalizableString("DorraVex.Core", "DBSecurityEngine.RecordRightsSchema.Position"),
					IsIndexed = true,
					IsDeserializedFromMetaData = schemaIsDeserializedFromMetaData
				});

				// Source is an indexed lookup that tells where a rights row came from, using the
				// system SysEntitySchemaRecRightSource schema.
				var sourceColumn = new EntitySchemaColumn(schema, dataValueTypeManager.GetInstanceByName("Lookup")) {
					ReferenceSchema = SystemEntitySchemaManager.GetInstanceByName("SysEntitySchemaRecRightSource"),
					UId = new Guid("{87ADEF70-EFD4-4251-9B1F-BE01EDE17A81}"),
					IsIndexed = true,
					Name = "Source",
					Caption = new LocalizableString("DorraVex.Core", "DBSecurityEngine.RecordRightsSchema.Source"),
					EntitySchemaManagerName = "SystemEntitySchemaManager",
					IsDeserializedFromMetaData = schemaIsDeserializedFromMetaData
				};
				recordRightsColumns.Add(sourceColumn);
				EntitySchemaIndexColumn sourceIndexColumn =
					EntitySchemaIndexUtilities.CreateEntitySchemaIndexColumn(sourceColumn);

				// Two composite indexes are built: Record with Source, and Record with
				// SysAdminUnit, Operation and RightLevel. Both lead with Record, so lookups by
				// record can use either one.
				EntitySchemaIndexColumnCollection recordsRightSourceColumnCollections = new EntitySchemaIndexColumnCollection {
					recordIndexColumn,
					sourceIndexColumn
				};
				EntitySchemaIndexColumnCollection recordsRightAdminUnitOperationLevelColumnCollections = new EntitySchemaIndexColumnCollection {
					recordIndexColumn,
					sysAdminUnitIndexColumn,
					operationIndexColumn,
					rightLevelIndexColumn
				};
				// Both indexes are created with the two flags false and receive the names held in
				// the class constants.
				EntitySchemaIndex recordsRightSourceIndex = EntitySchemaIndexUtilities.CreateEntitySchemaIndex(
					recordsRightSourceColumnCollections, false, false, RecordSourceIndexName);
				EntitySchemaIndex recordsRightAdminUnitOperationLevelIndex =
					EntitySchemaIndexUtilities.CreateEntitySchemaIndex(recordsRightAdminUnitOperationLevelColumnCollections,
						false, false, RecordSysAdminUnitOperationRightLevelIndexName);

				recordRightsSchema.Indexes.Add(recordsRightSourceIndex);
				recordRightsSchema.Indexes.Add(recordsRightAdminUnitOperationLevelIndex);

				// The schema is cached only after it is fully built, while still under the lock,
				// so no other caller sees a half-built schema.
				RecordRightsEntitySchemas.Add(schemaName, recordRightsSchema);
				return recordRightsSchema;
			}
		}

		/// <summary>
		/// The force list in global settings wins: a name in it counts as administered even if the
		/// workspace list lacks it.
		/// </summary>
		public virtual bool GetIsEntitySchemaAdministratedByOperations(string schemaName) {
			if (GlobalAppSettings.ForceAdministratedByOperationsSchemaNames.Contains(schemaName)) {
				return true;
			}
			return Workspace.AdministratedByOperationsSchemaNames.Contains(schemaName);
		}

		public bool GetIsEntitySchemaAdministratedByOperations(EntitySchema schema) {
			return GetIsEntitySchemaAdministratedByOperations(schema.Name);
		}

		/// <summary>
		/// The UId overload checks only the workspace UId list, not the force list, so a forced
		/// schema can report false when checked by UId.
		/// </summary>
		public virtual bool GetIsEntitySchemaAdministratedByOperations(Guid schemaUId) {
			return Workspace.AdministratedByOperationsSchemaUIds.Contains(schemaUId);
		}

		/// <summary>
		/// Requires the right to change this flag before anything else. The UId and name lists are
		/// changed together, but only the name list decides whether a change is due, so a repeated
		/// call with the same value does nothing.
		/// </summary>
		public virtual void SetEntitySchemaAdministratedByOperations(EntitySchema schema, bool isAdministrated) {
			CheckCanExecuteOperation("CanChangeEntitySchemaAdministraitedByOperations");
			var schemaUIds = Workspace.AdministratedByOperationsSchemaUIds;
			var schemaNames = Workspace.AdministratedByOperationsSchemaNames;
			Guid schemaUId = schema.UId;
			string schemaName = schema.Name;
			if (isAdministrated && !schemaNames.Contains(schemaName)) {
				schemaUIds.Add(schemaUId);
				schemaNames.Add(schemaName);
				if (GlobalAppSettings.LogAdministratedSchemasCacheChanges) {
					// With the logging setting on, each change is written as a warning with the
					// current stack trace so the caller can be traced.
					_log.WarnFormat("{0} added to AdministratedByOperationsSchemaNames\nTrace:{1}", schemaName, new System.Diagnostics.StackTrace().ToString());
				}
			} else if (!isAdministrated && schemaNames.Contains(schemaName)) {
				schemaUIds.Remove(schemaUId);
				schemaNames.Remove(schemaName);
				if (GlobalAppSettings.LogAdministratedSchemasCacheChanges) {
					_log.WarnFormat("{0} removed from AdministratedByOperationsSchemaNames\nTrace:{1}", schemaName, new System.Diagnostics.StackTrace().ToString());
				}
			}
		}

		/// <summary>
		/// The name and UId overloads pass `true` to a three-argument overload, which carries out
		/// the change.
		/// </summary>
		public void SetEntitySchemaAdministratedByOperations(string schemaName, bool isAdministrated) {
			SetEntitySchemaAdministratedByOperations(schemaName, isAdministrated, true);
		}

		public void SetEntitySchemaAdministratedByOperations(Guid schemaUId, bool isAdministrated) {
			SetEntitySchemaAdministratedByOperations(schemaUId, isAdministrated, true);
		}

		public virtual bool GetIsEntitySchemaAdministratedByRecords(EntitySchema schema) {
			return GetIsEntitySchemaAdministratedByRecordsInternal(schema.Name);
		}

		public virtual bool GetIsEntitySchemaAdministratedByRecords(string schemaName) {
			return GetIsEntitySchemaAdministratedByRecordsInternal(schemaName);
		}

		/// <summary>
		/// Resolves the UId through the workspace schema manager and checks by name. If the manager
		/// does not know the UId, the check runs on the UId directly.
		/// </summary>
		public virtual bool GetIsEntitySchemaAdministratedByRecords(Guid schemaUId) {
			var schema = UserConnection.EntitySchemaManager.FindItemByUId(schemaUId);
			if (schema != null) {
				return GetIsEntitySchemaAdministratedByRecordsInternal(schema.Name);
			}
			return GetIsEntitySchemaAdministratedByRecordsInternal(schemaUId);
		}

		/// <summary>
		/// A non-null master column means the schema takes rights from a master record; null clears
		/// that. Unless double checking is on, the method returns early when the stored state
		/// already matches.
		/// </summary>
		public virtual void SetEntitySchemaAdministratedByMasterRecords(EntitySchema schema, EntitySchemaColumn masterColumn)	{
			bool isAdministrated = masterColumn != null;
			if (!GlobalAppSettings.UseDoubleCheckForSchemaUseMasterRecordRights) {
				bool isSchemaAdministrated = GetSchemaUseMasterRecordRights(schema.UId);
				if (isAdministrated == isSchemaAdministrated) {
					return;
				}
			}
			// `AddIfNotExists` keeps both lists free of duplicates, and `Remove` on an absent item
			// leaves them unchanged.
			if (isAdministrated) {
				Workspace.AdministratedByMasterRecordsSchemaUIds.AddIfNotExists(schema.UId);
				Workspace.AdministratedByMasterRecordsSchemaNames.AddIfNotExists(schema.Name);
			} else {
				Workspace.AdministratedByMasterRecordsSchemaUIds.Remove(schema.UId);
				Workspace.AdministratedByMasterRecordsSchemaNames.Remove(schema.Name);
			}
		}

		/// <summary>
		/// Same add-or-remove rules as the operations flag, applied to the record lists, after the
		/// record-administration right check.
		/// </summary>
		public virtual void SetEntitySchemaAdministratedByRecords(EntitySchema schema, bool isAdministrated) {
			CheckCanExecuteOperation("CanChangeEntitySchemaAdministraitedByRecords");
			var schemaUIds = Workspace.AdministratedByRecordsSchemaUIds;
			var schemaNames = Workspace.AdministratedByRecordsSchemaNames;
			Guid schemaUId = schema.UId;
			string schemaName = schema.Name;
			if (isAdministrated && !schemaNames.Contains(schemaName)) {
				schemaUIds.Add(schemaUId);
				schemaNames.Add(schemaName);
				if (GlobalAppSettings.LogAdministratedSchemasCacheChanges) {
					_log.WarnFormat("{0} added to AdministratedByRecordsSchemaNames\nTrace:{1}", schemaName, new System.Diagnostics.StackTrace().ToString());
				}
			} else if (!isAdministrated && schemaNames.Contains(schemaName)) {
				schemaUIds.Remove(schemaUId);
				schemaNames.Remove(schemaName);
				if (GlobalAppSettings.LogAdministratedSchemasCacheChanges) {
					_log.WarnFormat("{0} removed from AdministratedByRecordsSchemaNames\nTrace:{1}", schemaName, new System.Diagnostics.StackTrace().ToString());
				}
			}
		}

		public void SetEntitySchemaAdministratedByRecords(string schemaName, bool isAdministrated) {
			SetEntitySchemaAdministratedByRecords(schemaName, isAdministrated, true);
		}

		public void SetEntitySchemaAdministratedByRecords(Guid schemaUId, bool isAdministrated) {
			SetEntitySchemaAdministratedByRecords(schemaUId, isAdministrated, true);
		}

		/// <summary>
		/// Columns follow the operations pattern: the force list counts by name, but the UId
		/// overload checks only the workspace UId list.
		/// </summary>
		public bool GetIsEntitySchemaAdministratedByColumns(EntitySchema schema) {
			return GetIsEntitySchemaAdministratedByColumns(schema.Name);
		}

		public virtual bool GetIsEntitySchemaAdministratedByColumns(string schemaName) {
			if (GlobalAppSettings.ForceAdministratedByColumnsSchemaNames.Contains(schemaName)) {
				return true;
			}
			return Workspace.AdministratedByColumnsSchemaNames.Contains(schemaName);
		}

		public virtual bool GetIsEntitySchemaAdministratedByColumns(Guid schemaUId) {
			return Workspace.AdministratedByColumnsSchemaUIds.Contains(schemaUId);
		}

		/// <summary>
		/// Same add-or-remove rules as the other flags, applied to the column lists, after the
		/// column-administration right check.
		/// </summary>
		public virtual void SetEntitySchemaAdministratedByColumns(EntitySchema schema, bool isAdministrated) {
			CheckCanExecuteOperation("CanChangeEntitySchemaAdministraitedByColumns");
			var schemaUIds = Workspace.AdministratedByColumnsSchemaUIds;
			var schemaNames = Workspace.AdministratedByColumnsSchemaNames;
			Guid schemaUId = schema.UId;
			string schemaName = schema.Name;
			if (isAdministrated && !schemaNames.Contains(schemaName)) {
				schemaUIds.Add(schemaUId);
				schemaNames.Add(schemaName);
				if (GlobalAppSettings.LogAdministratedSchemasCacheChanges) {
					_log.WarnFormat("{0} added to AdministratedByColumnsSchemaNames\nTrace:{1}", schemaName, new System.Diagnostics.StackTrace().ToString());
				}
			} else if (!isAdministrated && schemaNames.Contains(schemaName)) {
				schemaUIds.Remove(schemaUId);
				schemaNames.Remove(schemaName);
				if (GlobalAppSettings.LogAdministratedSchemasCacheChanges) {
					_log.WarnFormat("{0} removed from AdministratedByColumnsSchemaNames\nTrace:{1}", schemaName, new System.Diagnostics.StackTrace().ToString());
				}
			}
		}

		public void SetEntitySchemaAdministratedByColumns(string schemaName, bool isAdministrated) {
			SetEntitySchemaAdministratedByColumns(schemaName, isAdministrated, true);
		}

		public void SetEntitySchemaAdministratedByColumns(Guid schemaUId, bool isAdministrated) {
			SetEntitySchemaAdministratedByColumns(schemaUId, isAdministrated, true);
		}

		public bool GetIsEntitySchemaColumnAdministrated(EntitySchema schema, EntitySchemaColumn column)	{
			return GetIsEntitySchemaColumnAdministrated(schema.Name, column.Name);
		}

		/// <summary>
		/// Column flags are stored as one string "Schema.Column", for example "Account.Name", in a
		/// single workspace list.
		/// </summary>
		public virtual bool GetIsEntitySchemaColumnAdministrated(string schemaName, string columnName)	{
			return Workspace.AdministratedColumnNames.Contains(schemaName + "." + columnName);
		}

		/// <summary>
		/// Adds or removes the "Schema.Column" key after the right check, and does nothing when the
		/// list already matches the requested state.
		/// </summary>
		public void SetEntitySchemaColumnAdministrated(EntitySchema schema, EntitySchemaColumn column, bool isAdministrated) {
			CheckCanExecuteOperation("CanChangeEntitySchemaColumnAdministraited");
			var columnName = schema.Name + "." + column.Name;
			if (isAdministrated && !Workspace.AdministratedColumnNames.Contains(columnName)) {
				Workspace.AdministratedColumnNames.Add(columnName);
			} else if (!isAdministrated && Workspace.AdministratedColumnNames.Contains(columnName)) {
				Workspace.AdministratedColumnNames.Remove(columnName);
			}
		}

		/// <summary>
		/// Same as the schema-object overload but takes plain names and builds the same
		/// "Schema.Column" key.
		/// </summary>
		public void SetEntitySchemaColumnAdministrated(string schemaName, string columnName, bool isAdministrated) {
			CheckCanExecuteOperation("CanChangeEntitySchemaColumnAdministraited");
			var column = schemaName + "." + columnName;
			if (isAdministrated && !Workspace.AdministratedColumnNames.Contains(column)) {
				Workspace.AdministratedColumnNames.Add(column);
			} else if (!isAdministrated && Workspace.AdministratedColumnNames.Contains(column)) {
				Workspace.AdministratedColumnNames.Remove(column);
			}
		}

		/// <summary>
		/// Only acts when the id is the current user's. It drops the cached admin unit expressions
		/// and the whole admin unit dictionary, including entries cached for other users, so all of
		/// them are reloaded on next use.
		/// </summary>
		public void ClearAdminUnitExpressionsCache(Guid adminUnitId) {
			if (adminUnitId.Equals(_currentUserId)) {
				if (_currentUserAdminUnitExpressions != null) {
					_currentUserAdminUnitExpressions = null;
				}
				if (CurrentUserAdminUnitCollection != null) {
					CurrentUserAdminUnitCollection = null;
				}
			}
		}

		#endregion

	}

}
