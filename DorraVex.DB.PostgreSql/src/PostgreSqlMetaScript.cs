namespace DorraVex.DB.PostgreSql
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Data;
	using System.Linq;
	using System.Text;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.DB.DBStructureCache;
	using DorraVex.Core.DB.DbStructureReader;
	using DorraVex.Core.Entities;

	#region Class: PostgreSqlMetaScript

	/// <summary>
	/// Builds the actions that bring the PostgreSQL structure in line with the entity schemas.
	/// </summary>
	public class PostgreSqlMetaScript : DBMetaScript
	{

		#region Constants: Private

		private const string IndexUIdMetaPropertyName = "TS.EntitySchemaIndex.UId";

		private const string EntitySchemaNameMetaPropertyName = "TS.EntitySchemaName";

		private const string ColumnNameMetaPropertyName = "TS.ColumnName";

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets the trigger type of the integrity check before insert or update.
		/// </summary>
		public override TriggerType TriggerBeforeInsertUpdateActionTriggerType => TriggerType.BeforeInsertUpdate;

		#endregion

		#region Methods: Private

		private static bool GetIntegerFlag(IDataReader dataReader, string columnName) {
			object value = dataReader[columnName];
			return value != null && !(value is DBNull) && Convert.ToInt32(value) == 1;
		}

		private static DataTable ReadToTable(IDataReader dataReader) {
			var table = new DataTable();
			table.Load(dataReader);
			return table;
		}

		private static string GetSchemaName(DBMetaAction action) {
			return string.IsNullOrEmpty(action.OldEntitySchemaName) ? action.EntitySchemaName : action.OldEntitySchemaName;
		}

		private static string GetColumnName(ColumnAction action) {
			return string.IsNullOrEmpty(action.OldColumnName) ? action.ColumnName : action.OldColumnName;
		}

		private IDataReader ExecuteCatalogReader(DBExecutor dbExecutor, string sqlText,
				params (string Name, object Value)[] parameters) {
			var query = new CustomQuery(UserConnection, sqlText);
			foreach ((string name, object value) in parameters) {
				query.Parameters.Add(name, value);
			}
			return query.InternalExecuteReader(dbExecutor);
		}

		private DataTable ReadCatalogTable(string sqlText, params (string Name, object Value)[] parameters) {
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader dataReader = ExecuteCatalogReader(dbExecutor, sqlText, parameters)) {
					return ReadToTable(dataReader);
				}
			}
		}

		// A column without direction is built ascending (DBEngine.BuildOrderDirectionSqlText).
		private static bool GetIsIndexStructureEqual(EntitySchemaIndex dbIndex, EntitySchemaIndex schemaIndex) {
			if (dbIndex.IsUnique != schemaIndex.IsUnique || dbIndex.Columns.Count != schemaIndex.Columns.Count) {
				return false;
			}
			for (int i = 0; i < dbIndex.Columns.Count; i++) {
				EntitySchemaIndexColumn dbColumn = dbIndex.Columns[i];
				EntitySchemaIndexColumn schemaColumn = schemaIndex.Columns[i];
				if (!string.Equals(dbColumn.Column?.ColumnValueName, schemaColumn.Column?.ColumnValueName,
						StringComparison.Ordinal)
						|| (dbColumn.OrderDirection == OrderDirectionStrict.Desc) != (schemaColumn.OrderDirection == OrderDirectionStrict.Desc)) {
					return false;
				}
			}
			return true;
		}

		private Guid ReadIndexUId(EntitySchema entitySchema, string entitySchemaName, EntitySchemaIndex index) {
			if (entitySchema == null) {
				return Guid.Empty;
			}
			IndexAction indexAction = CreateIndexAction(entitySchema, index);
			indexAction.EntitySchemaName = entitySchemaName;
			indexAction.IndexName = index.Name;
			indexAction.IsColumnIndex = false;
			DBMetaPropertyCollection properties = DBMetaEngine.ReadMetaPropertiesByName(indexAction);
			if (properties.Count == 0 && index.Columns.Count == 1 && index.Columns[0].Column != null) {
				indexAction.IsColumnIndex = true;
				indexAction.ColumnName = index.Columns[0].Column.ColumnValueName;
				properties = DBMetaEngine.ReadMetaPropertiesByName(indexAction);
			}
			DBMetaProperty uIdProperty = properties.FindByName(IndexUIdMetaPropertyName);
			return uIdProperty != null && Guid.TryParse(uIdProperty.Value, out Guid uId) ? uId : Guid.Empty;
		}

		private EntitySchemaIndex FindDbIndex(string entitySchemaName, EntitySchema entitySchema, string indexName) {
			return CreateEntitySchemaIndexes(entitySchemaName, entitySchema)
				.FirstOrDefault(index => string.Equals(index.Name, indexName, StringComparison.Ordinal));
		}

		private void AddIndexRecreatingActions(DBMetaActionCollection actions, EntitySchema entitySchema,
				string entitySchemaName, EntitySchemaIndex dbIndex, EntitySchemaIndex schemaIndex, bool isColumnIndex) {
			IndexAction deleteAction = CreateIndexAction(ActionModifyType.Delete, entitySchema, dbIndex);
			if (string.CompareOrdinal(entitySchema.Name, entitySchemaName) != 0) {
				deleteAction.OldEntitySchemaName = entitySchemaName;
			}
			deleteAction.IndexName = dbIndex.Name;
			deleteAction.IsColumnIndex = isColumnIndex;
			InitializeIndexQuery(deleteAction);
			actions.Add(deleteAction);
			IndexAction createAction = CreateIndexAction(entitySchema, schemaIndex);
			createAction.IsColumnIndex = isColumnIndex;
			InitializeIndexQuery(createAction);
			actions.Add(createAction);
		}

		// The column keeps its type, which a view reading the column would not let change, and its default, which
		// AddDefValueEditingActions sets when it differs: only the nullability changes.
		private void InitializeNotNullEditingQuery(ColumnAction columnAction) {
			var sb = new StringBuilder("ALTER TABLE ");
			DBEngine.BuildQualifySchemaNameSqlText(sb, columnAction.EntitySchema.Name);
			sb.Append(" ALTER COLUMN ");
			DBEngine.BuildQualifyNameSqlText(sb, columnAction.ColumnName);
			sb.Append(GetIsNotNullColumn(columnAction.EntitySchema, columnAction.EntitySchemaColumn)
				? " SET NOT NULL"
				: " DROP NOT NULL");
			columnAction.Query = new CustomQuery(UserConnection, sb.ToString());
		}

		private void AddAdditionalSchemaSavingActions(DBMetaActionCollection actions, EntitySchema additionalSchema) {
			if (additionalSchema != null) {
				AddEntitySchemaSavingActions(actions, additionalSchema, false);
			}
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Adds the saving of the table meta properties when they differ from the stored ones.
		/// </summary>
		protected override void AddMetaPropertyGroupSavingActions(DBMetaActionCollection actions,
				EntitySchemaAction action, DBMetaPropertyCollection existingProperties) {
			DBMetaPropertyCollection properties = action.GetMetaProperties();
			if (existingProperties == null || existingProperties.Count == 0 || !properties.Equals(existingProperties)) {
				AddMetaPropertyGroupCreatingActions(actions, action);
			}
		}

		/// <summary>
		/// Adds the saving actions of every stored column of the schema.
		/// </summary>
		protected override void AddColumnsCreatingActions(DBMetaActionCollection actions, EntitySchemaAction action) {
			foreach (EntitySchemaColumn column in GetEntitySchemaColumns(action.EntitySchema)) {
				if (!column.IsVirtual) {
					AddColumnSavingActions(actions, action, column);
				}
			}
		}

		/// <summary>
		/// Adds the actions that create, rename or edit the column to match its definition.
		/// </summary>
		protected override void AddColumnSavingActions(DBMetaActionCollection actions,
				EntitySchemaAction entitySchemaAction, EntitySchemaColumn entitySchemaColumn) {
			if (entitySchemaColumn.IsVirtual) {
				return;
			}
			EntitySchema entitySchema = entitySchemaAction.EntitySchema;
			ColumnAction columnAction = CreateColumnAction(entitySchema, entitySchemaColumn);
			columnAction.OldEntitySchemaName = entitySchemaAction.OldEntitySchemaName;
			string schemaName = GetSchemaName(columnAction);
			string columnName = entitySchemaColumn.ColumnValueName;
			DBMetaPropertyCollection existingProperties = DBMetaEngine.ReadMetaProperties(columnAction);
			string storedColumnName = existingProperties.FindByName(ColumnNameMetaPropertyName)?.Value;
			if (!string.IsNullOrEmpty(storedColumnName) && string.CompareOrdinal(storedColumnName, columnName) != 0
					&& !GetIsColumnExist(schemaName, columnName) && GetIsColumnExist(schemaName, storedColumnName)) {
				columnAction.OldColumnName = storedColumnName;
				AddColumnRenamingActions(actions, columnAction);
			}
			DataTable columnTable;
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader dataReader = GetColumnDataReader(dbExecutor, schemaName, GetColumnName(columnAction))) {
					columnTable = ReadToTable(dataReader);
				}
			}
			if (columnTable.Rows.Count == 0) {
				AddColumnCreatingActions(actions, entitySchemaAction, columnAction);
				return;
			}
			using (DataTableReader columnReader = columnTable.CreateDataReader()) {
				columnReader.Read();
				AddColumnEditingActions(actions, columnReader, columnAction, existingProperties);
			}
		}

		/// <summary>
		/// Adds the creation of the column; a required column of a table with rows is created
		/// nullable and made required after its values are set.
		/// </summary>
		protected override void AddColumnCreatingActions(DBMetaActionCollection actions,
				EntitySchemaAction entitySchemaAction, ColumnAction columnAction) {
			EntitySchema entitySchema = columnAction.EntitySchema;
			EntitySchemaColumn column = columnAction.EntitySchemaColumn;
			columnAction.ActionModifyType = ActionModifyType.Create;
			string schemaName = GetSchemaName(entitySchemaAction) ?? entitySchema.Name;
			if (GetIsNotNullColumn(entitySchema, column) && !GetIsDefValueTypeColumn(entitySchema, column)
					&& GetIsEntitySchemaExist(schemaName) && GetIsDBDataExist(schemaName)) {
				InitializeNullableColumnQuery(columnAction);
				actions.Add(columnAction);
				AddNotNullValidateChain(actions, entitySchema, column);
			} else {
				InitializeColumnQuery(columnAction);
				actions.Add(columnAction);
			}
			if (!GetIsPrimaryColumn(entitySchema, column) && column.IsIndexed) {
				AddIndexCreatingActions(actions, entitySchema, column.Index, true);
			}
			AddForeignKeyCreatingActions(actions, entitySchema, column);
			AddImageLookupTriggersCreatingActions(actions, entitySchema, column);
			AddMetaPropertyGroupCreatingActions(actions, columnAction);
		}

		/// <summary>
		/// Adds the primary key when the table has none, or moves it to the primary column.
		/// </summary>
		protected override void AddPrimaryKeyEditingActions(DBMetaActionCollection actions, IDataReader dataReader,
				ColumnAction columnAction) {
			EntitySchema entitySchema = columnAction.EntitySchema;
			EntitySchemaColumn column = columnAction.EntitySchemaColumn;
			if (!GetIsPrimaryColumn(entitySchema, column)) {
				return;
			}
			string schemaName = GetSchemaName(columnAction);
			string primaryColumnName = GetPrimaryColumnName(schemaName);
			if (string.CompareOrdinal(primaryColumnName, GetColumnName(columnAction)) == 0) {
				return;
			}
			if (!string.IsNullOrEmpty(primaryColumnName)) {
				AddPrimaryKeyDeletingActions(actions, entitySchema, schemaName);
			}
			AddPrimaryKeyCreatingActions(actions, entitySchema, column);
		}

		/// <summary>
		/// Adds the setting of the default value when the stored default differs from the definition.
		/// </summary>
		protected override void AddDefValueEditingActions(DBMetaActionCollection actions, IDataReader dataReader,
				ColumnAction columnAction) {
			EntitySchemaColumn column = columnAction.EntitySchemaColumn;
			object dbDefValueObject = dataReader[DBEngine.DataDefaultValueAlias];
			string dbDefValue = dbDefValueObject == null || dbDefValueObject is DBNull
				? string.Empty
				: dbDefValueObject.ToString();
			string defValue = GetIsDefValueTypeColumn(columnAction.EntitySchema, column)
				? DBEngine.GetColumnDefValue(column)
				: string.Empty;
			if (string.IsNullOrEmpty(defValue) && string.IsNullOrEmpty(dbDefValue)) {
				return;
			}
			if (!string.IsNullOrEmpty(defValue)
					&& string.Equals(DBEngine.GetColumnDefValue(column, dbDefValue), dbDefValue, StringComparison.Ordinal)) {
				return;
			}
			DefValueAction action = CreateDefValueAction(ActionModifyType.Create, columnAction.EntitySchema, column);
			InitializeDefValueQuery(action);
			actions.Add(action);
		}

		/// <summary>
		/// Adds the check that a required column holds no nulls, with the setting of its default,
		/// followed by making the column required.
		/// </summary>
		protected override void AddNotNullValidateChain(DBMetaActionCollection actions, EntitySchema entitySchema,
				EntitySchemaColumn entitySchemaColumn) {
			ValidateAction validateAction = CreateNotNullColumnValidateAction(entitySchema, entitySchemaColumn);
			actions.Add(validateAction);
			ColumnAction editAction = CreateColumnAction(ActionModifyType.Edit, entitySchema, entitySchemaColumn);
			InitializeColumnQuery(editAction);
			actions.Add(editAction);
		}

		/// <summary>
		/// Adds the creation of the column's own index, or its re-creation when it differs.
		/// </summary>
		protected override void AddColumnIndexSavingActions(DBMetaActionCollection actions, ColumnAction columnAction) {
			EntitySchema entitySchema = columnAction.EntitySchema;
			EntitySchemaColumn column = columnAction.EntitySchemaColumn;
			if (!column.IsIndexed || GetIsPrimaryColumn(entitySchema, column)) {
				return;
			}
			EntitySchemaIndex schemaIndex = column.Index;
			string schemaName = GetSchemaName(columnAction);
			EntitySchemaIndex dbIndex = FindDbIndex(schemaName, entitySchema,
				CreateIndexAction(entitySchema, schemaIndex).IndexName);
			if (dbIndex == null) {
				AddIndexCreatingActions(actions, entitySchema, schemaIndex, true);
				AddUniqueDataValidateSavingActions(actions, columnAction);
				return;
			}
			if (!GetIsIndexStructureEqual(dbIndex, schemaIndex)) {
				AddIndexRecreatingActions(actions, entitySchema, schemaName, dbIndex, schemaIndex, true);
				AddUniqueDataValidateSavingActions(actions, columnAction);
			}
		}

		/// <summary>
		/// Adds the creation of the schema index, or its re-creation when it differs.
		/// </summary>
		protected override void AddEntitySchemaIndexSavingActions(DBMetaActionCollection actions,
				EntitySchemaAction entitySchemaAction, EntitySchemaIndex entitySchemaIndex) {
			EntitySchema entitySchema = entitySchemaAction.EntitySchema;
			string schemaName = GetSchemaName(entitySchemaAction) ?? entitySchema.Name;
			EntitySchemaIndex dbIndex = FindDbIndex(schemaName, entitySchema,
				CreateIndexAction(entitySchema, entitySchemaIndex).IndexName);
			if (dbIndex != null && GetIsIndexStructureEqual(dbIndex, entitySchemaIndex)) {
				return;
			}
			IndexAction indexAction = CreateIndexAction(entitySchema, entitySchemaIndex);
			indexAction.OldEntitySchemaName = entitySchemaAction.OldEntitySchemaName;
			AddUniqueDataValidateSavingActions(actions, indexAction);
			if (dbIndex == null) {
				AddIndexCreatingActions(actions, entitySchema, entitySchemaIndex, false);
			} else {
				AddIndexRecreatingActions(actions, entitySchema, schemaName, dbIndex, entitySchemaIndex, false);
			}
			AddMetaPropertyGroupCreatingActions(actions, indexAction);
		}

		/// <summary>
		/// Adds the setting of the column default value.
		/// </summary>
		protected override void AddDefValueSavingActions(DBMetaActionCollection actions, ColumnAction columnAction) {
			if (!GetIsDefValueTypeColumn(columnAction.EntitySchema, columnAction.EntitySchemaColumn)) {
				return;
			}
			DefValueAction action = CreateDefValueAction(ActionModifyType.Create, columnAction.EntitySchema,
				columnAction.EntitySchemaColumn);
			InitializeDefValueQuery(action);
			actions.Add(action);
		}

		/// <summary>
		/// Re-creates the schema indexes on the column that no longer match their definition.
		/// </summary>
		protected override void AddColumnIndexesEditingActions(DBMetaActionCollection actions, ColumnAction columnAction) {
			EntitySchema entitySchema = columnAction.EntitySchema;
			string schemaName = GetSchemaName(columnAction);
			foreach (EntitySchemaIndex dbIndex in CreateColumnIndexes(columnAction)) {
				EntitySchemaIndex schemaIndex = entitySchema.Indexes.FindByName(dbIndex.Name);
				if (schemaIndex != null && !GetIsIndexStructureEqual(dbIndex, schemaIndex)) {
					AddIndexRecreatingActions(actions, entitySchema, schemaName, dbIndex, schemaIndex, false);
				}
			}
		}

		/// <summary>
		/// Changes the column type in place: PostgreSQL converts the stored values with ALTER COLUMN TYPE.
		/// </summary>
		protected override void AddColumnModificationActions(DBMetaActionCollection actions, IDataReader dataReader,
				EntitySchemaColumn sourceColumn, ColumnAction columnAction) {
			ColumnAction editAction = new ColumnAction(columnAction) {
				ActionModifyType = ActionModifyType.Edit
			};
			InitializeColumnQuery(editAction);
			actions.Add(editAction);
		}

		/// <summary>
		/// Converts a lookup column to text or back through a temporary column filled by the
		/// conversion procedure, which then replaces the source column.
		/// </summary>
		protected override void AddLookupColumnModificationActions(DBMetaActionCollection actions,
				IDataReader dataReader, ModifyLookupColumnDirectionType directionType, EntitySchemaColumn sourceColumn,
				ColumnAction columnAction, bool isAddNewRecords) {
			EntitySchema entitySchema = columnAction.EntitySchema;
			string schemaName = GetSchemaName(columnAction);
			EntitySchemaColumn destinationColumn = columnAction.EntitySchemaColumn;
			EntitySchemaColumn temporaryColumn = CreateTemporaryColumn(entitySchema, destinationColumn);
			ColumnAction createAction = CreateColumnAction(ActionModifyType.Create, entitySchema, temporaryColumn);
			InitializeNullableColumnQuery(createAction);
			actions.Add(createAction);
			var convertAction = new DBMetaAction(UserConnection, entitySchema) {
				ActionTypeOrder = ActionTypeOrder.ModifyColumnData,
				Query = GetModifyLookupColumnTypeQuery(directionType, schemaName, sourceColumn, temporaryColumn,
					isAddNewRecords)
			};
			actions.Add(convertAction);
			ColumnAction deleteAction = CreateColumnAction(ActionModifyType.Delete, entitySchema, sourceColumn);
			InitializeColumnQuery(deleteAction);
			actions.Add(deleteAction);
			ColumnAction renameAction = CreateColumnAction(ActionModifyType.Rename, entitySchema, destinationColumn,
				temporaryColumn.ColumnValueName);
			renameAction.ActionTypeOrder = ActionTypeOrder.CreateDefValue;
			InitializeColumnQuery(renameAction);
			actions.Add(renameAction);
		}

		/// <summary>
		/// Drops the indexes that hold the column.
		/// </summary>
		protected override void AddColumnIndexesDeletingActions(DBMetaActionCollection actions, ColumnAction columnAction) {
			foreach (EntitySchemaIndex dbIndex in CreateColumnIndexes(columnAction)) {
				AddIndexDeletingActions(actions, columnAction, dbIndex);
			}
		}

		/// <summary>
		/// Reads the indexes of the table, but the primary key, from the catalog.
		/// </summary>
		protected override ICollection<EntitySchemaIndex> CreateEntitySchemaIndexes(string entitySchemaName,
				EntitySchema entitySchema = null) {
			DataTable indexesTable;
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader dataReader = GetIndexesDataReader(dbExecutor, entitySchemaName)) {
					indexesTable = ReadToTable(dataReader);
				}
			}
			var result = new List<EntitySchemaIndex>();
			EntitySchemaIndex currentIndex = null;
			foreach (DataRow row in indexesTable.Rows) {
				string indexName = row[DBEngine.IndexNameAlias].ToString();
				if (currentIndex == null || string.CompareOrdinal(currentIndex.Name, indexName) != 0) {
					currentIndex = new EntitySchemaIndex {
						Name = indexName,
						IsUnique = Convert.ToInt32(row[DBEngine.IsUniqueIndexAlias]) == 1
					};
					result.Add(currentIndex);
				}
				string columnName = row[DBEngine.ColumnNameAlias].ToString();
				EntitySchemaColumn column = entitySchema?.Columns.FindByColumnValueName(columnName)
					?? CreateColumn(entitySchemaName, columnName, entitySchema);
				currentIndex.Columns.Add(new EntitySchemaIndexColumn {
					UId = Guid.NewGuid(),
					Column = column,
					OrderDirection = Convert.ToInt32(row[DBEngine.IsDescendingIndexAlias]) == 1
						? OrderDirectionStrict.Desc
						: OrderDirectionStrict.Asc
				});
			}
			foreach (EntitySchemaIndex index in result) {
				Guid uId = ReadIndexUId(entitySchema, entitySchemaName, index);
				if (uId != Guid.Empty) {
					index.UId = uId;
				}
			}
			return result;
		}

		/// <summary>
		/// Compares the column parameters in the database with the definition and adds the actions
		/// that change the type, nullability, default, foreign key, indexes and meta properties.
		/// </summary>
		protected override void AddColumnParametersToActions(DBMetaActionCollection actions, IDataReader dataReader,
				ColumnAction columnAction, DBMetaPropertyCollection existingProperties, DataValueType dbDataValueType,
				DataValueType dataValueType, string entitySchemaName) {
			EntitySchema entitySchema = columnAction.EntitySchema;
			EntitySchemaColumn column = columnAction.EntitySchemaColumn;
			bool isDataValueTypeEqual = GetIsDataValueTypeEquals(dbDataValueType, dataValueType);
			if (!isDataValueTypeEqual) {
				EntitySchemaColumn sourceColumn = CreateColumn(dbDataValueType, existingProperties, columnAction);
				bool isSourceLookup = dbDataValueType is GuidDataValueType || dbDataValueType.IsLookup;
				if (isSourceLookup && dataValueType is TextDataValueType && sourceColumn.IsLookupType) {
					AddLookupToTextColumnModificationBranch(actions, dataReader, sourceColumn, columnAction);
				} else if (dbDataValueType is TextDataValueType && column.IsLookupType) {
					AddTextToLookupColumnModificationBranch(actions, dataReader, sourceColumn, columnAction);
				} else {
					AddColumnModificationActions(actions, dataReader, sourceColumn, columnAction);
				}
			}
			AddNotNullConstraintEditingActions(actions, dataReader, columnAction);
			if (isDataValueTypeEqual && columnAction.ActionModifyType == ActionModifyType.Edit) {
				InitializeNotNullEditingQuery(columnAction);
			}
			AddDefValueEditingActions(actions, dataReader, columnAction);
			AddForeignKeyEditingActions(actions, dataReader, columnAction);
			AddColumnIndexEditingActions(actions, columnAction);
			AddPrimaryKeyEditingActions(actions, dataReader, columnAction);
			AddMetaPropertyGroupCreatingActions(actions, columnAction, existingProperties);
			DBMetaPropertyCollection properties = columnAction.GetMetaProperties();
			if (IsAlwaysRegenerateColumnMetaPropertyData || existingProperties == null || existingProperties.Count == 0
					|| !properties.Equals(existingProperties)) {
				AddMetaPropertyGroupCreatingActions(actions, columnAction);
			}
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Creates the resolver of the column data value types.
		/// </summary>
		internal override IDbDataValueTypeResolver CreateDbDataValueTypeResolver() {
			return new PostgreSqlDbDataValueTypeResolver(DBEngine) {
				DataValueTypeManager = DataValueTypeManager
			};
		}

		/// <summary>
		/// Creates the cache of the catalog rows of the table columns.
		/// </summary>
		internal override BaseDBStructureElementCache CreateDBStructureElementCache(string schemaName) {
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader dataReader = GetColumnsDataReader(dbExecutor, schemaName)) {
					return new PostgreSqlDBStructureElementCache(ReadToTable(dataReader));
				}
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Replaces the trigger drop with the PostgreSQL form, which names the table and drops the
		/// trigger function too.
		/// </summary>
		public override void InitializeTriggerQuery(TriggerAction action) {
			if (action == null || action.ActionModifyType != ActionModifyType.Delete) {
				base.InitializeTriggerQuery(action);
				return;
			}
			if (string.IsNullOrEmpty(action.TriggerName)) {
				action.TriggerName = DBEngine.GetTriggerName(action.EntitySchema, action.TriggerType);
			}
			var sb = new StringBuilder();
			sb.Append("DROP TRIGGER IF EXISTS ");
			DBEngine.BuildQualifyNameSqlText(sb, action.TriggerName);
			sb.Append(" ON ");
			DBEngine.BuildQualifySchemaNameSqlText(sb, GetSchemaName(action) ?? action.EntitySchema.Name);
			sb.Append(";\nDROP FUNCTION IF EXISTS ");
			DBEngine.BuildQualifySchemaNameSqlText(sb, action.TriggerName + "_Function");
			sb.Append("()");
			action.Query = new CustomQuery(UserConnection, sb.ToString());
		}

		/// <summary>
		/// Gets the index of the column itself as it stands in the database, or null.
		/// </summary>
		public override EntitySchemaIndex CreateColumnIndex(ColumnAction columnAction) {
			EntitySchema entitySchema = columnAction.EntitySchema;
			EntitySchemaColumn column = columnAction.EntitySchemaColumn;
			List<EntitySchemaIndex> candidates = CreateColumnIndexes(columnAction)
				.Where(index => index.Columns.Count == 1
					&& (entitySchema == null || entitySchema.Indexes.FindByName(index.Name) == null))
				.ToList();
			string indexName = column != null && column.IsIndexed ? column.Index.Name : null;
			return candidates.FirstOrDefault(index => string.CompareOrdinal(index.Name, indexName) == 0)
				?? candidates.FirstOrDefault();
		}

		/// <summary>
		/// Gets the index of the action as it stands in the database, or null.
		/// </summary>
		public override EntitySchemaIndex CreateEntitySchemaIndex(IndexAction indexAction) {
			string schemaName = GetSchemaName(indexAction);
			string indexName = string.IsNullOrEmpty(indexAction.OldIndexName) ? indexAction.IndexName : indexAction.OldIndexName;
			return FindDbIndex(schemaName, indexAction.EntitySchema, indexName);
		}

		/// <summary>
		/// Reads the type of the column from its catalog row.
		/// </summary>
		public override DataValueType CreateDBDataValueType(IDataReader dataReader) {
			object numericPrecision = dataReader[DBEngine.NumericPrecisionAlias];
			object numericScale = dataReader[DBEngine.NumericScaleAlias];
			object maxLength = dataReader[DBEngine.CharactersMaximumLengthAlias];
			var columnDto = new DbColumnDto {
				ColumnName = dataReader[DBEngine.ColumnNameAlias]?.ToString(),
				DataTypeName = dataReader[DBEngine.DataTypeAlias]?.ToString()?.ToUpperInvariant(),
				CharactersMaxLength = maxLength is DBNull || maxLength == null ? -1 : Convert.ToDecimal(maxLength),
				NumericPrecision = numericPrecision is DBNull || numericPrecision == null
					? (decimal?)null : Convert.ToDecimal(numericPrecision),
				NumericScale = numericScale is DBNull || numericScale == null
					? (decimal?)null : Convert.ToDecimal(numericScale),
				IsNullable = GetIntegerFlag(dataReader, DBEngine.IsNullableColumnAlias)
			};
			return DbDataValueTypeResolver.Resolve(columnDto);
		}

		/// <summary>
		/// Adds the actions that create or bring up to date the table of the schema, and of its
		/// localization, record rights and change tracking schemas.
		/// </summary>
		public override void AddEntitySchemaSavingActions(DBMetaActionCollection actions, EntitySchema entitySchema,
				bool saveAdditionalSchemas = true) {
			CheckIsArgumentNull(entitySchema, "entitySchema");
			if (entitySchema.IsVirtual || entitySchema.IsDBView) {
				return;
			}
			EntitySchemaAction entitySchemaAction = CreateEntitySchemaAction(entitySchema);
			DBMetaPropertyCollection existingProperties = DBMetaEngine.ReadMetaProperties(entitySchemaAction);
			string storedName = existingProperties.FindByName(EntitySchemaNameMetaPropertyName)?.Value;
			if (GetIsEntitySchemaExist(entitySchema.Name)) {
				AddEntitySchemaEditingActions(actions, entitySchemaAction);
				AddMetaPropertyGroupSavingActions(actions, entitySchemaAction, existingProperties);
			} else if (!string.IsNullOrEmpty(storedName) && string.CompareOrdinal(storedName, entitySchema.Name) != 0
					&& GetIsEntitySchemaExist(storedName)) {
				AddEntitySchemaRenamingActions(actions, entitySchema, storedName);
				entitySchemaAction.OldEntitySchemaName = storedName;
				AddEntitySchemaEditingActions(actions, entitySchemaAction);
				AddMetaPropertyGroupCreatingActions(actions, entitySchemaAction);
			} else {
				AddEntitySchemaCreatingActions(actions, entitySchemaAction);
				AddMetaPropertyGroupCreatingActions(actions, entitySchemaAction);
				foreach (EntitySchemaColumn column in GetEntitySchemaColumns(entitySchema)) {
					if (!column.IsVirtual) {
						AddMetaPropertyGroupCreatingActions(actions, CreateColumnAction(entitySchema, column));
					}
				}
			}
			if (!saveAdditionalSchemas) {
				return;
			}
			if (entitySchema.IsLocalizable) {
				AddAdditionalSchemaSavingActions(actions, entitySchema.GetLocalizationSchema(isBaseStructureOnly: true));
			}
			AddAdditionalSchemaSavingActions(actions, UserConnection.DBSecurityEngine.GetRecordRightsSchema(entitySchema));
			AddAdditionalSchemaSavingActions(actions, entitySchema.GetTrackChangesInDBSchema());
		}

		/// <summary>
		/// Gets whether the column is required at the database level.
		/// </summary>
		public override bool GetIsDBLevelRequirementTypeColumn(EntitySchema entitySchema,
				EntitySchemaColumn entitySchemaColumn) {
			return entitySchemaColumn.RequirementType == EntitySchemaColumnRequirementType.DBLevel;
		}

		/// <summary>
		/// Gets whether the column has a default value that the database can keep.
		/// </summary>
		public override bool GetIsDefValueTypeColumn(EntitySchema entitySchema, EntitySchemaColumn entitySchemaColumn) {
			return entitySchemaColumn.HasDefValue && !string.IsNullOrEmpty(DBEngine.GetColumnDefValue(entitySchemaColumn));
		}

		/// <summary>
		/// Gets whether the column takes no nulls: the primary column and the columns required at
		/// the database level.
		/// </summary>
		public override bool GetIsNotNullColumn(EntitySchema entitySchema, EntitySchemaColumn entitySchemaColumn) {
			return GetIsPrimaryColumn(entitySchema, entitySchemaColumn)
				|| GetIsDBLevelRequirementTypeColumn(entitySchema, entitySchemaColumn);
		}

		/// <summary>
		/// Gets whether the catalog row of the column says that it takes no nulls.
		/// </summary>
		public override bool GetNotNullDataReaderValue(IDataReader dataReader) {
			return !GetIntegerFlag(dataReader, DBEngine.IsNullableColumnAlias);
		}

		/// <summary>
		/// Reads the columns of the index of the table.
		/// </summary>
		public override IDataReader GetIndexDataReader(DBExecutor dbExecutor, string entitySchemaName, string indexName) {
			return ExecuteCatalogReader(dbExecutor, DBEngine.GetIndexQuerySqlText(),
				("EntitySchemaName", entitySchemaName), ("IndexName", indexName));
		}

		/// <summary>
		/// Reads the foreign key of the column.
		/// </summary>
		public override IDataReader GetForeignKeyDataReader(DBExecutor dbExecutor, string entitySchemaName,
				string columnName) {
			return ExecuteCatalogReader(dbExecutor, DBEngine.GetForeignKeyQuerySqlText(),
				("EntitySchemaName", entitySchemaName), ("ColumnName", columnName));
		}

		/// <summary>
		/// Reads the foreign keys of the table.
		/// </summary>
		public override IDataReader GetForeignKeysDataReader(DBExecutor dbExecutor, string entitySchemaName) {
			return ExecuteCatalogReader(dbExecutor, DBEngine.GetForeignKeysQuerySqlText(),
				("EntitySchemaName", entitySchemaName));
		}

		/// <summary>
		/// Reads the foreign key of the table by its name.
		/// </summary>
		public override IDataReader GetColumnForeignKeyDataReader(DBExecutor dbExecutor, string entitySchemaName,
				string foreignKeyName) {
			return ExecuteCatalogReader(dbExecutor, DBEngine.GetColumnForeignKeyQuerySqlText(),
				("EntitySchemaName", entitySchemaName), ("ForeignKeyName", foreignKeyName));
		}

		/// <summary>
		/// Gets whether the foreign key of the row deletes cascaded.
		/// </summary>
		public override bool GetIsForeignKeyCascade(IDataReader dataReader) {
			return GetIntegerFlag(dataReader, DBEngine.IsCascadeKeyAlias);
		}

		/// <summary>
		/// Gets whether the index of the row is unique.
		/// </summary>
		public override bool GetIsIndexUnique(IDataReader dataReader) {
			return GetIntegerFlag(dataReader, DBEngine.IsUniqueIndexAlias);
		}

		#endregion

	}

	#endregion

}
