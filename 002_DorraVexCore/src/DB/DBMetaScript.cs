/*
 * Turns entity schema definitions into a plan of database changes and runs it. Public and
 * protected Add...Actions methods compare a schema with the live catalog and the meta properties
 * kept by DBMetaEngine, then fill a DBMetaActionCollection with create, edit, rename and delete
 * actions for tables, columns, indexes, keys, defaults and triggers, plus ValidateAction items
 * that test existing data first. Engine-specific SQL comes from DBEngine builders and from the
 * abstract members that each database subclass implements. CheckActions runs the selected
 * validations, and ExecuteActions removes duplicates, sorts and executes the selected actions.
 * Catalog queries are cached per instance and rebound on each call, and ValidationMessages gathers
 * errors and warnings until CheckActions resets it.
 */
namespace DorraVex.Core.DB
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Data;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using System.Text;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB.DbStructureReader;
	using DorraVex.Core.DB.DBStructureCache;
	using DorraVex.Core.Entities;
	using DorraVex.Common;
	using DorraVex.Core.DI;

	/// <summary>
	/// Shared base for the engine-specific scripts. It holds the decision logic that is the same
	/// for every database. Subclasses supply catalog readers, data type mapping and the
	/// column-level action builders through the abstract members.
	/// </summary>
	public abstract class DBMetaScript
	{

	#region Fields: Private constant

		/// <summary>
		/// Named placeholder in the cached parent-schema SQL text. GetIsSchemaParentForSchema binds
		/// a value under this same name, so the two must stay equal.
		/// </summary>
		private static readonly string _childSchemaUIdParameterName = "ChildSchemaUId";
		/// <summary>
		/// Named placeholder for the workspace filter in the parent-schema SQL text. It is bound to
		/// the current workspace Id when the text is executed.
		/// </summary>
		private static readonly string _workspaceIdParameterName = "WorkspaceId";
		/// <summary>
		/// Resource manager name used for every localizable message, caption and exception text
		/// built in this class.
		/// </summary>
		private static readonly string _resourceManagerName = "DorraVex.Core";
		/// <summary>
		/// Fallback primary column name. The hierarchy select uses it, and so does lookup naming
		/// when a reference schema's primary column cannot be resolved. With it, a lookup column
		/// stored as "AccountId" is named "Account".
		/// </summary>
		private static readonly string _defaultPrimaryColumnName = "Id";

	#endregion

	#region Fields: Protected

		protected static readonly int _CascadeDeleteAction = 1;

	#endregion

	#region Fields: Private

		/// <summary>
		/// Each catalog query field below is created on first use with that call's parameter
		/// values. Later calls only reassign the parameter values found by name, so one instance
		/// reuses the same CustomQuery object for every table it inspects.
		/// </summary>
		private CustomQuery _entitySchemaExistQuery;

		private CustomQuery _columnQuery;

		private CustomQuery _columnsQuery;

		private CustomQuery _indexesQuery;

		private CustomQuery _columnIndexesQuery;

		private CustomQuery _constraintQuery;

		private CustomQuery _primaryKeyQuery;

		[SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields",
			Justification = "Соответствует спецификации")]
		protected CustomQuery _indexQuery;

		[SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields",
			Justification = "Соответствует спецификации")]
		protected CustomQuery _foreignKeyQuery;

		[SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields",
			Justification="Matches Specifications")]
		protected CustomQuery _foreignKeysQuery;

		/// <summary>
		/// Cached by GetTriggerDataReader and rebound with the table and trigger names on each
		/// call.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields",
			Justification = "Matches Specifications")]
		protected CustomQuery _triggerQuery;

		[SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields",
			Justification = "Соответствует спецификации")]
		protected CustomQuery _columnForeignKeyQuery;

		/// <summary>
		/// Created lazily through the overridable GetEntitySchemaComparer. InstallSchemaDBStructure
		/// uses it to skip schemas whose DB structure already matches.
		/// </summary>
		private IEntitySchemaComparer _entitySchemaComparer;

		/// <summary>
		/// SQL text rendered once by InitializeParentSchemasSelectText. Parameter values are
		/// supplied only at execution time, so one text serves every child schema.
		/// </summary>
		private string _parentSchemasSelectText;

		private IDbStructureReader _dbStructureReader;

		private DBEngine _dbEngine;

		private DBMetaEngine _dbMetaEngine;

		private DBSecurityEngine _dbSecurityEngine;

		private GuidDBMetaTypeConverter _guidDBMetaTypeConverter;

		private ReferenceSchemaCollectionDBMetaTypeConverter _referenceSchemaCollectionDBMetaTypeConverter;

		private LocalizableStringDBMetaTypeConverter _localizableStringDBMetaTypeConverter;
		
		private DataValueTypeDBMetaTypeConverter _dataValueTypeDBMetaTypeConverter;

		private DataValueTypeManager _dataValueTypeManager;

		/// <summary>
		/// Per-schema catalog caches. Each exists only while ExecuteWithDBElementCache runs for
		/// that schema name. GetColumnDataReader reads from it before querying the database.
		/// </summary>
		private readonly IDictionary<string, BaseDBStructureElementCache> _schemaDBElementCache =
			new Dictionary<string, BaseDBStructureElementCache>();

		private IDbDataValueTypeResolver _dbDataValueTypeResolver;

		/// <summary>
		/// Filled lazily by the ValidationMessages property. CheckActions sets it to null so the
		/// next access starts a new collection.
		/// </summary>
		private DBMetaScriptValidationMessageCollection _validationMessages;

	#endregion

	#region Constructors: Protected

		protected DBMetaScript() {
		}

		/// <summary>
		/// Every lazily cached engine and manager property reads from this connection on first
		/// access, so it must be set before any of them is touched.
		/// </summary>
		protected DBMetaScript(UserConnection userConnection) {
			UserConnection = userConnection;
		}

	#endregion

	#region Properties: Private

		/// <summary>
		/// Built once per instance. The overridable factory decides the comparer type.
		/// </summary>
		private IEntitySchemaComparer EntitySchemaComparer => _entitySchemaComparer ??
			(_entitySchemaComparer = GetEntitySchemaComparer());

		/// <summary>
		/// Rebuilds the text whenever the field is null or empty. In practice this happens once, on
		/// the first parent lookup.
		/// </summary>
		private string ParentSchemasSelectText {
			get {
				if (string.IsNullOrEmpty(_parentSchemasSelectText)) {
					InitializeParentSchemasSelectText();
				}
				return _parentSchemasSelectText;
			}
		}

		protected IDbStructureReader DbStructureReader {
			// Resolved from CoreApiContainer on first read unless a reader was assigned earlier
			// through the setter.
			get => _dbStructureReader ?? (_dbStructureReader = CoreApiContainer.Resolve<IDbStructureReader>());
			set => _dbStructureReader = value;
		}

	#endregion

	#region Properties: Protected

		protected UserConnection UserConnection { get; set; }

		/// <summary>
		/// Cached on first access. Assigning a new UserConnection later, for example through
		/// Initialize, does not refresh the engines already cached here or in the properties below.
		/// </summary>
		protected DBEngine DBEngine => _dbEngine ?? (_dbEngine = UserConnection.DBEngine);

		protected DBMetaEngine DBMetaEngine => _dbMetaEngine ?? (_dbMetaEngine = UserConnection.DBMetaEngine);

		protected DBSecurityEngine DBSecurityEngine =>
			_dbSecurityEngine ?? (_dbSecurityEngine = UserConnection.DBSecurityEngine);

		protected GuidDBMetaTypeConverter GuidDBMetaTypeConverter => _guidDBMetaTypeConverter ??
			(_guidDBMetaTypeConverter = new GuidDBMetaTypeConverter());

		protected ReferenceSchemaCollectionDBMetaTypeConverter ReferenceSchemaCollectionDBMetaTypeConverter =>
			_referenceSchemaCollectionDBMetaTypeConverter ??
			(_referenceSchemaCollectionDBMetaTypeConverter = new ReferenceSchemaCollectionDBMetaTypeConverter());

		protected LocalizableStringDBMetaTypeConverter LocalizableStringDBMetaTypeConverter =>
			_localizableStringDBMetaTypeConverter ??
			(_localizableStringDBMetaTypeConverter = new LocalizableStringDBMetaTypeConverter());

		protected DataValueTypeDBMetaTypeConverter DataValueTypeDBMetaTypeConverter =>
			_dataValueTypeDBMetaTypeConverter ??
			(_dataValueTypeDBMetaTypeConverter = new DataValueTypeDBMetaTypeConverter(UserConnection));

		protected DataValueTypeManager DataValueTypeManager =>
			_dataValueTypeManager ?? (_dataValueTypeManager = UserConnection.EntitySchemaManager.DataValueTypeManager);

		protected bool IsForceIndexRebuild { get; set; }

		internal virtual IDbDataValueTypeResolver DbDataValueTypeResolver {
			// Created by the abstract CreateDbDataValueTypeResolver on first read. The setter
			// allows a replacement resolver.
			get => _dbDataValueTypeResolver ?? (_dbDataValueTypeResolver = CreateDbDataValueTypeResolver());
			set => _dbDataValueTypeResolver = value;
		}

		#endregion

	#region Properties: Public

		public DBMetaScriptValidationMessageCollection ValidationMessages => _validationMessages ??
			(_validationMessages = new DBMetaScriptValidationMessageCollection());

		public bool IsAlwaysRegenerateColumnMetaPropertyData { get; set; }

		/// <summary>
		/// Engine-specific trigger type used for the integrity trigger on SysSettingsValue. The
		/// SysSettings trigger methods use it to build names and to create and drop actions.
		/// </summary>
		public abstract TriggerType TriggerBeforeInsertUpdateActionTriggerType { get; }

	#endregion

	#region Events

		public event EventHandler<SchemaDBActionMessageEventArgs> SchemaDBActionMessage;

		/// <summary>
		/// Does nothing when no handler is subscribed. Otherwise it raises the event with this
		/// instance as sender.
		/// </summary>
		protected void OnSchemaDBActionMessage(string schemaName, string message) {
			if (SchemaDBActionMessage == null) {
				return;
			}
			var args = new SchemaDBActionMessageEventArgs(schemaName, message);
			SchemaDBActionMessage(this, args);
		}

	#endregion

	#region Methods: Abstract

		/// <summary>
		/// The abstract members below are the engine-specific half. They either add actions built
		/// from catalog rows, whose column layout differs per database, or read engine-specific
		/// flags from such rows.
		/// </summary>
		protected abstract void AddMetaPropertyGroupSavingActions(DBMetaActionCollection actions,
			EntitySchemaAction action, DBMetaPropertyCollection existingProperties);

		protected abstract void AddColumnsCreatingActions(DBMetaActionCollection actions, EntitySchemaAction action);

		protected abstract void AddColumnSavingActions(DBMetaActionCollection actions,
			EntitySchemaAction entitySchemaAction, EntitySchemaColumn entitySchemaColumn);

		protected abstract void AddColumnCreatingActions(DBMetaActionCollection actions,
			EntitySchemaAction entitySchemaAction, ColumnAction columnAction);

		protected abstract void AddPrimaryKeyEditingActions(DBMetaActionCollection actions, IDataReader dataReader,
			ColumnAction columnAction);

		protected abstract void AddDefValueEditingActions(DBMetaActionCollection actions, IDataReader dataReader,
			ColumnAction columnAction);

		protected abstract void AddNotNullValidateChain(DBMetaActionCollection actions, EntitySchema entitySchema,
			EntitySchemaColumn entitySchemaColumn);

		protected abstract void AddColumnIndexSavingActions(DBMetaActionCollection actions, ColumnAction columnAction);

		protected abstract void AddEntitySchemaIndexSavingActions(DBMetaActionCollection actions,
			EntitySchemaAction entitySchemaAction, EntitySchemaIndex entitySchemaIndex);

		protected abstract void AddDefValueSavingActions(DBMetaActionCollection actions, ColumnAction columnAction);

		protected abstract void AddColumnIndexesEditingActions(DBMetaActionCollection actions,
			ColumnAction columnAction);

		protected abstract void AddColumnModificationActions(DBMetaActionCollection actions, IDataReader dataReader,
			EntitySchemaColumn sourceColumn, ColumnAction columnAction);

		protected abstract void AddLookupColumnModificationActions(DBMetaActionCollection actions,
			IDataReader dataReader, ModifyLookupColumnDirectionType directionType, EntitySchemaColumn sourceColumn,
			ColumnAction columnAction, bool isAddNewRecords);

		protected abstract void AddColumnIndexesDeletingActions(DBMetaActionCollection actions,
			ColumnAction columnAction);

		/// <summary>
		/// Reads the indexes that exist in the database for a table. CreateColumnIndexes and
		/// AddIndexesDeletingActions compare the schema against this list.
		/// </summary>
		protected abstract ICollection<EntitySchemaIndex> CreateEntitySchemaIndexes(string entitySchemaName,
			EntitySchema entitySchema = null);

		protected abstract void AddColumnParametersToActions(DBMetaActionCollection actions, IDataReader dataReader,
			ColumnAction columnAction, DBMetaPropertyCollection existingProperties, DataValueType dbDataValueType,
			DataValueType dataValueType, string entitySchemaName);

		internal abstract IDbDataValueTypeResolver CreateDbDataValueTypeResolver();

		/// <summary>
		/// Produces the per-schema catalog cache that ExecuteWithDBElementCache installs for the
		/// duration of its callback.
		/// </summary>
		internal abstract BaseDBStructureElementCache CreateDBStructureElementCache(string schemaName);

		public abstract EntitySchemaIndex CreateColumnIndex(ColumnAction columnAction);

		public abstract EntitySchemaIndex CreateEntitySchemaIndex(IndexAction indexAction);

		/// <summary>
		/// Maps the current row of a column catalog reader to a DataValueType. Callers must have
		/// called Read on the reader first.
		/// </summary>
		public abstract DataValueType CreateDBDataValueType(IDataReader dataReader);

		/// <summary>
		/// Called by InstallSchemaDBStructure with saveAdditionalSchemas set to false, because that
		/// caller handles the additional schemas itself.
		/// </summary>
		public abstract void AddEntitySchemaSavingActions(DBMetaActionCollection actions, EntitySchema entitySchema,
			bool saveAdditionalSchemas = true);

		public abstract bool GetIsDBLevelRequirementTypeColumn(EntitySchema entitySchema,
			EntitySchemaColumn entitySchemaColumn);

		public abstract bool GetIsDefValueTypeColumn(EntitySchema entitySchema, EntitySchemaColumn entitySchemaColumn);

		public abstract bool GetIsNotNullColumn(EntitySchema entitySchema, EntitySchemaColumn entitySchemaColumn);

		public abstract bool GetNotNullDataReaderValue(IDataReader dataReader);

		public abstract IDataReader GetIndexDataReader(DBExecutor dbExecutor, string entitySchemaName,
			string indexName);

		public abstract IDataReader GetForeignKeyDataReader(DBExecutor dbExecutor, string entitySchemaName,
			string columnName);

		public abstract IDataReader GetForeignKeysDataReader(DBExecutor dbExecutor, string entitySchemaName);

		public abstract IDataReader GetColumnForeignKeyDataReader(DBExecutor dbExecutor, string entitySchemaName,
			string foreignKeyName);

		public abstract bool GetIsForeignKeyCascade(IDataReader dataReader);

		public abstract bool GetIsIndexUnique(IDataReader dataReader);

	#endregion

	#region Methods: Private

		/// <summary>
		/// Looks up the resource "DBMetaScript." + name + "ValidationMessage". For example,
		/// "UnspecifiedSchemaName" becomes "DBMetaScript.UnspecifiedSchemaNameValidationMessage".
		/// The resolved text is used as both the short and the full message of one error entry.
		/// </summary>
		private void AddErrorValidationMessage(string resourceName) {
			var resManager = new LocalizableString(_resourceManagerName, "DBMetaScript." + resourceName +
				"ValidationMessage");
			string locValue = resManager;
			var message = new DBMetaScriptValidationMessage(locValue, locValue) {
				MessageType = MessageType.Error
			};
			ValidationMessages.Add(message);
		}

		/// <summary>
		/// Same key scheme as the overload above. The resolved text is filled with string.Format,
		/// so the resource placeholders {0}, {1} map to args in order.
		/// </summary>
		private void AddErrorValidationMessage(string resourceName, params object[] args) {
			var resManager = new LocalizableString(_resourceManagerName, "DBMetaScript." + resourceName +
				"ValidationMessage");
			string validationMessage = resManager;
			string locMessage = string.Format(validationMessage, args);
			var message = new DBMetaScriptValidationMessage(locMessage, locMessage) {
				MessageType = MessageType.Error
			};
			ValidationMessages.Add(message);
		}

		/// <summary>
		/// Reads two resources, "...ValidationMessage" and "...ShortValidationMessage". The full
		/// text is formatted with caption and DB name, and the short one only with the caption. The
		/// message is created as (short, full).
		/// </summary>
		private void AddColumnErrorValidationMessage(string resourceName, string columnCaption,
				string columnValueName) {
			var resManager = new LocalizableString(_resourceManagerName, "DBMetaScript." + resourceName +
				"ValidationMessage");
			string validationMessage = resManager;
			var shortResManager = new LocalizableString(_resourceManagerName, "DBMetaScript." + resourceName +
				"ShortValidationMessage");
			string shortValidationMessage = shortResManager;
			string locMessage = string.Format(validationMessage, columnCaption, columnValueName);
			string locShortMessage = string.Format(shortValidationMessage, columnCaption);
			var message = new DBMetaScriptValidationMessage(locShortMessage, locMessage) {
				MessageType = MessageType.Error
			};
			ValidationMessages.Add(message);
		}

		/// <summary>
		/// Builds a warning bound to the action. Resource placeholders are filled from the action's
		/// own property values rather than positional arguments.
		/// </summary>
		private void AddDBLevelExistWarningMessage(DBMetaAction action) {
			string locMessage = GetFormattedResourceString(action, "DBMetaScript.SetColumnValueAction.",
				"DBLevelExistWarningMessage");
			string locShortMessage = GetFormattedResourceString(action, "DBMetaScript.SetColumnValueAction.",
				"DBLevelExistShortWarningMessage");
			ValidationMessages.Add(MessageType.Warning, action, locMessage, locShortMessage);
		}

		/// <summary>
		/// Resolves prefix + item name, then replaces placeholders with properties read from value
		/// by StringUtilities.FormatByObjProperties.
		/// </summary>
		private string GetFormattedResourceString(object value, string resourcePrefix, string resourceItemName) {
			var resManager = new LocalizableString(_resourceManagerName, resourcePrefix + resourceItemName);
			return StringUtilities.FormatByObjProperties(resManager.Value, value);
		}

		/// <summary>
		/// Returns false when the column has no DB name, without adding a message. Otherwise every
		/// other column with a DB name is compared ordinally, so "Name" and "name" are distinct
		/// here. Each match adds one error. For three columns all named "Code", the call for one
		/// column adds two messages, and CheckObject calling it for all three adds six. The result
		/// is false if any match was found.
		/// </summary>
		private bool CheckDuplicateObjectNames(EntitySchemaColumnCollection columns, EntitySchemaColumn column) {
			bool result = false;
			string columnValueName = column.ColumnValueName;
			if (string.IsNullOrEmpty(columnValueName)) {
				return result;
			}
			foreach (EntitySchemaColumn item in  columns) {
				if (string.IsNullOrEmpty(item.ColumnValueName)) {
					continue;
				}
				// Skips the column being checked so it is not reported as a duplicate of itself.
				if (item != column) {
					string columnCaption = column.Caption.Value;
					if (string.IsNullOrEmpty(columnCaption)) {
						columnCaption = columnValueName;
					}
					if (string.CompareOrdinal(item.ColumnValueName, columnValueName) == 0) {
						var resManager = new LocalizableString(_resourceManagerName,
							"DBMetaScript.SchemaColumnNamesIsNotUniqueValidationMessage");
						string validationMessage = resManager;
						var shortResManager = new LocalizableString(_resourceManagerName,
							"DBMetaScript.SchemaColumnNamesIsNotUniqueShortValidationMessage");
						string shortValidationMessage = shortResManager;
						string locMessage = string.Format(validationMessage, columnCaption, columnValueName);
						string locShortMessage = string.Format(shortValidationMessage, columnCaption);
						var message = new DBMetaScriptValidationMessage(locMessage, locShortMessage) {
							MessageType = MessageType.Error
						};
						ValidationMessages.Add(message);
						result = true;
					}
				}
			}
			return !result;
		}
		
		/// <summary>
		/// Same rule as the column overload, applied to index names: an empty name yields false,
		/// and each ordinal match against another named index adds one IndexNamesIsNotUnique error.
		/// </summary>
		private bool CheckDuplicateObjectNames(EntitySchemaIndexCollection indexes, EntitySchemaIndex index)
		{
			var result = false;
			var indexName = index.Name;
			if (string.IsNullOrEmpty(indexName))
			{
				return result;
			}
			foreach (var item in  indexes)
			{
				if (string.IsNullOrEmpty(item.Name))
				{
					continue;
				}

				if (item != index && string.CompareOrdinal(item.Name, indexName) == 0)
				{
					AddErrorValidationMessage("IndexNamesIsNotUnique", indexName);
					result = true;
				}
			}
			return !result;
		}

		/// <summary>
		/// Not cached, unlike the other catalog queries. The DBSchemaName parameter is added
		/// through the connection's own DBMetaScript instance, which is not necessarily this
		/// object.
		/// </summary>
		private IDataReader GetDBColumnNamesDataReader(DBExecutor dbExecutor, string entitySchemaName) {
			DBEngine dbEngine = UserConnection.DBEngine;
			var sql = new CustomQuery(UserConnection, dbEngine.GetColumnListQuerySqlText())
				.InternalWithParameter("EntitySchemaName", entitySchemaName);
			UserConnection.DBMetaScript.AddDBSchemaNameParameter(sql);
			return sql.InternalExecuteReader(dbExecutor);
		}

		/// <summary>
		/// Opens its own connection and collects the COLUMN_NAME values. The List.Contains lookup
		/// that callers use is exact and case-sensitive.
		/// </summary>
		private List<string> GetDBColumnNames(string entitySchemaName) {
			var result = new List<string>();
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader dataReader = GetDBColumnNamesDataReader(dbExecutor, entitySchemaName)) {
					while (dataReader.Read()) {
						result.Add(DBUtilities.GetColumnValue<string>(dataReader, "COLUMN_NAME"));
					}
				}
			}
			return result;
		}

	#region Methods: Foreign Key

		/// <summary>
		/// The constraint type parameter is bound only when the query is first created. Later calls
		/// change only the table and column names, which FindByName always finds because they were
		/// added at creation.
		/// </summary>
		private IDataReader GetForeignKeyConstraintDataReader(DBExecutor dbExecutor, string entitySchemaName,
				string columnName) {
			if (_constraintQuery == null) {
				_constraintQuery = new CustomQuery(UserConnection, DBEngine.GetConstraintQuerySqlText())
					.InternalWithParameter("EntitySchemaName", entitySchemaName)
					.InternalWithParameter("ColumnName", columnName)
					.InternalWithParameter("ConstraintType", DBEngine.GetForeignKeyParameterValue());
				AddDBSchemaNameParameter(_constraintQuery);
			} else {
				QueryParameter entitySchemaNameParam = _constraintQuery.Parameters.FindByName("EntitySchemaName");
				QueryParameter columnNameParam = _constraintQuery.Parameters.FindByName("ColumnName");
				entitySchemaNameParam.Value = entitySchemaName;
				columnNameParam.Value = columnName;
			}
			return _constraintQuery.InternalExecuteReader(dbExecutor);
		}

	#endregion

	#region Methods: Primary Key

		/// <summary>
		/// Same caching pattern. The engine's primary key query returns at most the rows read by
		/// GetPrimaryColumnName and GetPrimaryKeyNameFromDB, which use only the first one.
		/// </summary>
		private IDataReader GetPrimaryKeyDataReader(DBExecutor dbExecutor, string entitySchemaName) {
			if (_primaryKeyQuery == null) {
				_primaryKeyQuery = new CustomQuery(UserConnection, DBEngine.GetPrimaryKeyQuerySqlText())
					.InternalWithParameter("EntitySchemaName", entitySchemaName);
				AddDBSchemaNameParameter(_primaryKeyQuery);
			} else {
				QueryParameter entitySchemaNameParam = _primaryKeyQuery.Parameters.FindByName("EntitySchemaName");
				entitySchemaNameParam.Value = entitySchemaName;
			}
			return _primaryKeyQuery.InternalExecuteReader(dbExecutor);
		}

	#endregion

		/// <summary>
		/// Builds "child.col IS NOT NULL AND NOT EXISTS (SELECT * FROM parent WHERE child.col =
		/// parent.pk)" as one block. It selects rows whose reference points at no parent row. Used
		/// as the CheckedValue of SetColumnValue actions so an update touches only those dangling
		/// rows.
		/// </summary>
		private QueryCondition GetDanglingReferenceCheckedValueCondition(string childSchemaName,
				string childColumnName, string parentSchemaName, string parentColumnName,
				bool selfSchemaReference) {
			var schemaColumn = new QueryCondition(QueryConditionType.IsNull) {
				IsNot = true,
				LeftExpression = Column.SourceColumn(childSchemaName, childColumnName)
			};
			var selectExpression = new QueryCondition(QueryConditionType.Exist) {
				LogicalOperation = LogicalOperation.And,
				IsNot = true
			};
			// When a table references itself, the inner table is aliased as ReferencedSchema.
			// Without the alias, both sides of the equality would name the same table and the
			// subquery could not tell outer rows from inner rows.
			if (selfSchemaReference) {
				selectExpression.RightExpressions.Add(
					new Select(UserConnection)
						.Column(Column.Asterisk()).From(parentSchemaName).As("ReferencedSchema")
						.Where(childSchemaName, childColumnName).IsEqual("ReferencedSchema", parentColumnName)
				);
			} else {
				selectExpression.RightExpressions.Add(
					new Select(UserConnection)
						.Column(Column.Asterisk()).From(parentSchemaName)
						.Where(childSchemaName, childColumnName).IsEqual(parentSchemaName, parentColumnName)
				);
			}
			return new QueryCondition(QueryConditionType.Block) {
				schemaColumn,
				selectExpression,
			};
		}

		/// <summary>
		/// Renders, once, a hierarchical SELECT over SysSchema joined to SysPackage and filtered by
		/// workspace. It starts at the row whose UId equals the ChildSchemaUId parameter and walks
		/// ParentId upward with a level column. The system user connection renders it, and the
		/// parameters are left unbound so the text can be reused.
		/// </summary>
		private void InitializeParentSchemasSelectText() {
			UserConnection systemUserConnection = UserConnection.AppConnection.SystemUserConnection;
			var select = new Select(systemUserConnection)
				.Column("SysSchema", "Id").As("Id")
				.Column("SysSchema", "UId").As("UId")
				.Column("SysSchema", "ParentId").As("ParentId")
				.From("SysSchema")
				.InnerJoin("SysPackage")
				.On("SysPackage", "Id").IsEqual("SysSchema", "SysPackageId")
				.Where("SysPackage", "SysWorkspaceId").IsEqual(new QueryParameter(_workspaceIdParameterName, null)) as Select;
			select.InitializeParameters();
			var selectOptions = new HierarchicalSelectOptions {
				PrimaryColumnName = _defaultPrimaryColumnName,
				ParentColumnName = "ParentId",
				SelectType = HierarchicalSelectType.Parents,
				IncludeLevelColumn = true
			};
			// The starting condition compares UId rather than the primary key, so callers pass a
			// schema UId, not a SysSchema Id.
			QueryCondition startingCondition = selectOptions.StartingPrimaryColumnCondition;
			startingCondition.LeftExpression = new QueryColumnExpression ("UId");
			startingCondition.IsEqual(new QueryParameter(_childSchemaUIdParameterName, null));
			_parentSchemasSelectText = systemUserConnection.DBEngine.GetQuerySqlText(select, selectOptions);
		}

		/// <summary>
		/// Executes the cached parent text with the child UId and the current workspace Id. Each
		/// returned UId is converted through the Guid data value type and compared with the parent.
		/// It returns true on the first match and false when no row matches, including when the
		/// query returns nothing.
		/// </summary>
		private bool GetIsSchemaParentForSchema(Guid childSchemaUId, Guid parentSchemaUId) {
			var parameters = new QueryParameterCollection {
				new QueryParameter( _childSchemaUIdParameterName, childSchemaUId),
				new QueryParameter(_workspaceIdParameterName, UserConnection.Workspace.Id)
			};
			using (DBExecutor executor = UserConnection.EnsureDBConnection()) {
				using (IDataReader reader = executor.InternalExecuteReader(ParentSchemasSelectText, parameters)) {
					var uidDataValue = (GuidDataValueType)UserConnection.DataValueTypeManager.GetInstanceByName("Guid");
					while (reader.Read()) {
						var uid = (Guid)uidDataValue.GetValueForLoad(
							UserConnection, DBUtilities.GetColumnValue(reader, "UId"));
						if (uid == parentSchemaUId) {
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Reads the CreatedInSchemaUId meta property. It returns Guid.Empty when the property is
		/// absent, and the Guid constructor throws if the stored value is not a valid GUID.
		/// </summary>
		private Guid GetColumnCreatedInSchemaUId(DBMetaPropertyCollection properties) {
			DBMetaProperty namingConflictResolutionProperty = properties.FindByName(
				"TS.EntitySchemaColumn.CreatedInSchemaUId");
			if (namingConflictResolutionProperty != null) {
				return new Guid(namingConflictResolutionProperty.Value);
			}
			return Guid.Empty;
		}

		/// <summary>
		/// An empty UId counts as created in the current schema, so columns with no recorded origin
		/// belong to the schema being saved.
		/// </summary>
		private bool GetIsColumnCreatedInCurrentSchema(Guid createdInSchemaUId, EntitySchema entitySchema) {
			return GuidUtilities.IsEmpty(createdInSchemaUId) || createdInSchemaUId == entitySchema.UId;
		}

		/// <summary>
		/// Queues the schema-level indexes first, then each indexed column's own index. The primary
		/// column is skipped because its primary key is created separately. AddIndexCreatingActions
		/// skips any name already queued, so an index listed both ways is created once.
		/// </summary>
		private void AddIndexesCreatingActions(DBMetaActionCollection actions, EntitySchema entitySchema) {
			foreach (EntitySchemaIndex entitySchemaIndex in entitySchema.Indexes) {
				AddIndexCreatingActions(actions, entitySchema, entitySchemaIndex, isColumnIndex: false);
			}
			foreach (EntitySchemaColumn column in entitySchema.Columns) {
				if (!column.IsIndexed || GetIsPrimaryColumn(entitySchema, column)) {
					continue;
				}
				AddIndexCreatingActions(actions, entitySchema, column.Index, isColumnIndex: true);
			}
		}

		/// <summary>
		/// SetDefValue warns when the column takes part in an index found by
		/// GetIsUniqueIndexContainColumn, since one default written into many rows can collide
		/// there. Other operation types warn when the column's requirement is DBLevel. The UPDATE
		/// query is always built before the action is added.
		/// </summary>
		private void AddSetColumnValueCreatingActions(DBMetaActionCollection actions, EntitySchema entitySchema,
				EntitySchemaColumn entitySchemaColumn, SetColumnValueActionType operationType, object checkedValue) {
			SetColumnValueAction action = CreateSetColumnValueAction(entitySchema, entitySchemaColumn);
			action.OperationType = operationType;
			action.CheckedValue = checkedValue;
			if (operationType == SetColumnValueActionType.SetDefValue) {
				if (GetIsUniqueIndexContainColumn(entitySchema, entitySchemaColumn)) {
					AddUniqueIndexExistWarningMessage(action);
				}
			} else if (entitySchemaColumn.RequirementType == EntitySchemaColumnRequirementType.DBLevel) {
				AddDBLevelExistWarningMessage(action);
			}
			InitializeSetColumnValueQuery(action);
			actions.Add(action);
		}

		private void AddIndexesSavingActions(DBMetaActionCollection actions, EntitySchemaAction entitySchemaAction) {
			foreach (EntitySchemaIndex entitySchemaIndex in entitySchemaAction.EntitySchema.Indexes) {
				AddEntitySchemaIndexSavingActions(actions, entitySchemaAction, entitySchemaIndex);
			}
		}
		
		/// <summary>
		/// Queues a drop only when a trigger with the engine-generated name exists. Deleting a
		/// column without ImageLookup triggers adds nothing.
		/// </summary>
		private void AddImageLookupTriggerDeletingAction(DBMetaActionCollection actions, EntitySchema entitySchema,
				EntitySchemaColumn column, TriggerType triggerType) {
			string triggerName = DBEngine.GetTriggerName(entitySchema, triggerType, column);
			if (!GetIsTriggerExist(entitySchema.Name, triggerName)) {
				return;
			}
			TriggerAction action = CreateTriggerAction(ActionModifyType.Delete, triggerType, entitySchema);
			action.TriggerName = triggerName;
			InitializeTriggerQuery(action);
			actions.Add(action);
		}

		/// <summary>
		/// Does nothing if the trigger already exists. Only AfterInsertUpdate and AfterDelete get a
		/// body. Any other trigger type is queued with an empty body.
		/// </summary>
		private void AddImageLookupTriggerCreatingActions(DBMetaActionCollection actions, EntitySchema entitySchema,
				EntitySchemaColumn column, TriggerType triggerType) {
			string triggerName = DBEngine.GetTriggerName(entitySchema, triggerType, column);
			if (GetIsTriggerExist(entitySchema.Name, triggerName)) {
				return;
			}
			string triggerBody = string.Empty;
			switch (triggerType) {
				case TriggerType.AfterInsertUpdate:
					triggerBody = DBEngine.GetImageLookupAfterInsertUpdateTriggerBody(column.ColumnValueName);
					break;
				case TriggerType.AfterDelete:
					triggerBody = DBEngine.GetImageLookupAfterDeleteTriggerBody(column.ColumnValueName);
					break;
			}
			TriggerAction action = CreateTriggerAction(ActionModifyType.Create, triggerType, entitySchema);
			action.TriggerBody = triggerBody.ToString();
			action.TriggerName = triggerName;
			InitializeTriggerQuery(action);
			actions.Add(action);
		}

		/// <summary>
		/// With an empty current body (no trigger, or GetTriggerBody returned null), a whole
		/// trigger is built from header, this setting's check block and footer. Otherwise the
		/// creation keywords are stripped from the existing body and this setting's block is merged
		/// in, and a drop of the existing trigger is queued. Either way a create action with the
		/// final body is queued, so an existing trigger is replaced by drop then create.
		/// </summary>
		private void AddTriggerActionsForCreateEditSysSettingsModifyTrigger(DBMetaActionCollection actions,
				SysSettings sysSettings, EntitySchema sysSettingsValueSchema, string modifyTriggerName,
				StringBuilder modifyTriggerBody,
				SysSettingsReferenceSchemaCollection referenceSchemaList)
		{
			if (modifyTriggerBody.Length == 0) {
				DBEngine.BuildSysSettingsIntegrityCheckModifyTriggerHeaderBody(modifyTriggerBody);
				DBEngine.BuildSysSettingsIntegrityCheckModifyTriggerBody(modifyTriggerBody, sysSettings.Id,
					referenceSchemaList);
				DBEngine.BuildIntegrityCheckModifyTriggerFooterBody(modifyTriggerBody,
					sysSettingsValueSchema.Name);
			} else {
				DBEngine.DeleteTriggerCreationKeywords(modifyTriggerBody, modifyTriggerName,
					sysSettingsValueSchema.Name);
				DBEngine.BuildEditSysSettingsIntegrityCheckModifyTriggerBody(modifyTriggerBody,
					modifyTriggerName, sysSettings.Id, referenceSchemaList);
				// The existence check recomputes the name with a null column and the
				// engine-specific trigger type, matching the name used by the create action below.
				string beforeInsertUpdateTriggerName = DBEngine.GetTriggerName(sysSettingsValueSchema,
					TriggerBeforeInsertUpdateActionTriggerType, null);
				if (GetIsTriggerExist(sysSettingsValueSchema.Name, beforeInsertUpdateTriggerName)) {
					TriggerAction deleteBeforeInsertUpdateTriggerAction = CreateTriggerAction(
						ActionModifyType.Delete, TriggerBeforeInsertUpdateActionTriggerType, sysSettingsValueSchema);
					InitializeTriggerQuery(deleteBeforeInsertUpdateTriggerAction);
					actions.Add(deleteBeforeInsertUpdateTriggerAction);
				}
			}
			TriggerAction createBeforeInsertUpdateTriggerAction = CreateTriggerAction(ActionModifyType.Create,
				TriggerBeforeInsertUpdateActionTriggerType, sysSettingsValueSchema);
			createBeforeInsertUpdateTriggerAction.TriggerBody = modifyTriggerBody.ToString();
			InitializeTriggerQuery(createBeforeInsertUpdateTriggerAction);
			actions.Add(createBeforeInsertUpdateTriggerAction);
		}

	#endregion

	#region Methods: Internal

		/// <summary>
		/// The three methods below delegate to DBMetaEngine, which owns the meta-info cache. This
		/// class keeps none of that state.
		/// </summary>
		internal void ClearDbMetaInfoCache() {
			DBMetaEngine.ClearDbMetaInfoCache();
		}

		internal void InitializeDbMetaInfoCache(IEnumerable<string> schemaNames) {
			DBMetaEngine.InitializeDbMetaInfoCache(schemaNames);	
		}

		internal void InitializeDbMetaInfoCache(IEnumerable<Guid> schemaUIds) {
			DBMetaEngine.InitializeDbMetaInfoCache(schemaUIds);
		}

		/// <summary>
		/// Overridable factory read once by the EntitySchemaComparer property.
		/// </summary>
		internal virtual IEntitySchemaComparer GetEntitySchemaComparer() {
			return new EntitySchemaComparer();
		}
		
		/// <summary>
		/// Renders roughly as SELECT TOP 1 1 AS Cnt FROM t GROUP BY cols HAVING COUNT(1) &gt; 1,
		/// with 1 passed as a parameter. For rows (A,1),(A,1),(B,2) grouped by both columns, group
		/// (A,1) has two rows, so a row comes back and the result is true.
		/// </summary>
		internal bool GetIsDBDuplicateDataExist(string entitySchemaName, params string[] columnNames)
		{
			var select = new Select(UserConnection)
				.Top(1)
				.Column(Column.Const(1)).As("Cnt")
				.From(entitySchemaName)
				.Having(Func.Count(Column.Parameter(1)))
				.IsGreater(Column.Parameter(1)) as Select;
			foreach (string item in columnNames) {
				select.GroupByItems.Add(item);
			}
			int count = select.ExecuteScalar<int>();
			return count > 0;
		}

		/// <summary>
		/// Each schema goes through InstallSchemaDBStructure, which skips it when the comparer
		/// finds the DB already matching, unless forceUpdateStructure is true. The localization
		/// schema is installed only when the schema is localizable and has one. The record-rights
		/// and change-tracking schemas are installed whenever they exist.
		/// </summary>
		internal virtual void AddEntitySchemaWithAdditionalSchemasSavingActions(DBMetaActionCollection actions,
				EntitySchema entitySchema, bool forceUpdateStructure) {
			//Execute before creating localize schemas due it requires record rights schema updated.
			InstallSchemaDBStructure(entitySchema, actions, forceUpdateStructure);
			EntitySchema localizableSchema = entitySchema.GetLocalizationSchema(isBaseStructureOnly: true);
			if (entitySchema.IsLocalizable && localizableSchema != null) {
				InstallSchemaDBStructure(localizableSchema, actions, forceUpdateStructure);
			}
			EntitySchema recordRightsSchema = UserConnection.DBSecurityEngine.GetRecordRightsSchema(entitySchema);
			if (recordRightsSchema != null) {
				InstallSchemaDBStructure(recordRightsSchema, actions, forceUpdateStructure);
			}
			EntitySchema recordChangesInDbSchema = entitySchema.GetTrackChangesInDBSchema();
			if (recordChangesInDbSchema != null) {
				InstallSchemaDBStructure(recordChangesInDbSchema, actions, forceUpdateStructure);
			}
		}

		/// <summary>
		/// Returns null when no ExecuteWithDBElementCache call is active for this schema name.
		/// Callers then fall back to a live query.
		/// </summary>
		internal BaseDBStructureElementCache GetDBElementCacheForSchema(string schemaName) {
			if (_schemaDBElementCache.TryGetValue(schemaName, out BaseDBStructureElementCache cacheForSchema)) {
				return cacheForSchema;
			}
			return null;
		}
		
		/// <summary>
		/// If the schema declares an inactive column and no column named RecordInactive is in
		/// Columns, a new collection with that column appended is returned, leaving
		/// entitySchema.Columns unchanged. Otherwise the schema's own collection is returned.
		/// </summary>
		internal virtual EntitySchemaColumnCollection GetEntitySchemaColumns(EntitySchema entitySchema)
		{
			EntitySchemaColumn inactiveColumn = entitySchema.GetInactiveColumn();
			if (inactiveColumn != null && entitySchema.Columns.FindByName("RecordInactive") == null)
			{
				var result = new EntitySchemaColumnCollection(entitySchema);
				result.AddRange(entitySchema.Columns);
				result.Add(inactiveColumn);
				return result;
			}
			return entitySchema.Columns;
		}
		
		internal virtual DBMetaActionCollection CreateDbMetaActionCollection() {
			return new DBMetaActionCollection(UserConnection);
		}

	#endregion

	#region Methods: Public Static

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "MSTest")]
		public static void RaiseUnsupportedActionModifyTypeException(ActionModifyType actionModifyType) {
			throw new UnsupportedTypeException(new LocalizableString(_resourceManagerName,
				"DBMetaScript.UnsupportedActionModifyTypeMessage"), actionModifyType.ToString());
		}

	#endregion

	#region Methods: Public

		/// <summary>
		/// Both names must be non-empty, otherwise ArgumentNullOrEmptyException is thrown. The
		/// reader is produced by the cached trigger query rebound to these names, and the caller
		/// owns and disposes it.
		/// </summary>
		public virtual IDataReader GetTriggerDataReader(DBExecutor dbExecutor, string entitySchemaName,
				string triggerName) {
			CheckIsArgumentNullOrEmpty(entitySchemaName, "entitySchemaName");
			CheckIsArgumentNullOrEmpty(triggerName, "triggerName");
			if (_triggerQuery == null) {
				_triggerQuery = new CustomQuery(UserConnection, DBEngine.GetTriggerQuerySqlText())
					.InternalWithParameter("EntitySchemaName", entitySchemaName)
					.InternalWithParameter("TriggerName", triggerName);
				AddDBSchemaNameParameter(_triggerQuery);
			} else {
				QueryParameter entitySchemaNameParam = _triggerQuery.Parameters.FindByName("EntitySchemaName");
				QueryParameter triggerNameParam = _triggerQuery.Parameters.FindByName("TriggerName");
				entitySchemaNameParam.Value = entitySchemaName;
				triggerNameParam.Value = triggerName;
			}
			return _triggerQuery.InternalExecuteReader(dbExecutor);
		}

		/// <summary>
		/// Views and virtual schemas have no table and are skipped. A missing table is created with
		/// foreign key actions suppressed (third argument true). An existing table only gains its
		/// missing columns. The localization schema is then processed the same way by recursion.
		/// </summary>
		public virtual void AddEntitySchemaBaseStructureSavingActions(DBMetaActionCollection actions,
				EntitySchema entitySchema) {
			CheckIsArgumentNull(entitySchema, "entitySchema");
			if (entitySchema.IsVirtual || entitySchema.IsDBView) {
				return;
			}
			EntitySchemaAction entitySchemaAction = CreateEntitySchemaAction(entitySchema);
			if (!GetIsEntitySchemaExist(entitySchema.Name)) {
				AddEntitySchemaCreatingActions(actions, entitySchemaAction, true);
			} else {
				AddCreateNotExistColumnActions(actions, entitySchemaAction);
			}
			EntitySchema localizationSchema = entitySchema.GetLocalizationSchema(isBaseStructureOnly: true);
			if (localizationSchema != null) {
				AddEntitySchemaBaseStructureSavingActions(actions, localizationSchema);
			}
		}

		/// <summary>
		/// Every cached catalog query gets this parameter once, at creation, with the engine's
		/// current schema name.
		/// </summary>
		public virtual void AddDBSchemaNameParameter(IParametrizedQuery query) {
			query.Parameters.Add("DBSchemaName", DBEngine.CurrentSchemaName);
		}

		/// <summary>
		/// Only replaces the connection. Engines and managers already cached by the lazy properties
		/// keep pointing at the previous connection's instances.
		/// </summary>
		public virtual void Initialize(UserConnection userConnection) {
			UserConnection = userConnection;
		}

		[SuppressMessage("Microsoft.Design","CA1004:GenericMethodsShouldProvideTypeParameter",
			Justification="Соответствует спецификации")]
		public TResult GetTypedValue<TResult>(object value) {
			return DataTypeUtilities.ValueAsType<TResult>(value);
		}

		/// <summary>
		/// With the structure reader enabled, the reader answers directly. Otherwise the catalog
		/// query's first row gives COLUMN_NAME. Either way, a table without a primary key yields
		/// null.
		/// </summary>
		public virtual string GetPrimaryColumnName(string entitySchemaName) {
			if (GlobalAppSettings.UseDbStructureReader) {
				return DbStructureReader.GetTablePrimaryKey(entitySchemaName)?.ColumnName;
			}
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader dataReader = GetPrimaryKeyDataReader(dbExecutor, entitySchemaName)) {
					if (!dataReader.Read()) {
						return null;
					}
					return DBUtilities.GetColumnValue<string>(dataReader, "COLUMN_NAME");
				}
			}
		}

		/// <summary>
		/// Indexes are equal only with the same UId, the same uniqueness, the same column count,
		/// and the same column UId and sort direction at each position. Order matters: (A asc, B
		/// asc) against (B asc, A asc) is false. Index names are not compared.
		/// </summary>
		public virtual bool GetIsIndexEqual(EntitySchemaIndex indexA, EntitySchemaIndex indexB) {
			CheckIsArgumentNull(indexA, "indexA");
			CheckIsArgumentNull(indexB, "indexB");
			if (indexA.UId != indexB.UId) {
				return false;
			}
			if (indexA.IsUnique != indexB.IsUnique) {
				return false;
			}
			int count = indexB.Columns.Count;
			if (indexA.Columns.Count != count) {
				return false;
			}
			for (int i = 0; i < count; i++) {
				if (!indexA.Columns[i].Column.UId.Equals(indexB.Columns[i].Column.UId)) {
					return false;
				}
				if (indexA.Columns[i].OrderDirection != indexB.Columns[i].OrderDirection) {
					return false;
				}
			}
			return true;
		}

		public virtual bool GetIsDataValueTypeEquals(DataValueType dataValueType, DataValueType columnDataValueType) {
			return DBEngine.EqualsDataValueType(dataValueType, columnDataValueType);
		}

		/// <summary>
		/// While ExecuteWithDBElementCache is active for this schema, a cached column entry answers
		/// without a database round trip. Otherwise the cached column query is rebound and
		/// executed. The caller disposes the reader either way.
		/// </summary>
		public IDataReader GetColumnDataReader(DBExecutor dbExecutor, string entitySchemaName, string columnName) {
			CheckIsArgumentNullOrEmpty(entitySchemaName, "entitySchemaName");
			CheckIsArgumentNullOrEmpty(columnName, "columnName");
			BaseCacheItem table = GetDBElementCacheForSchema(entitySchemaName)?.GetTableColumn(columnName);
			if (table != null) {
				return table.GetDataReader();
			}
			if (_columnQuery == null) {
				_columnQuery = new CustomQuery(UserConnection, DBEngine.GetColumnQuerySqlText())
					.InternalWithParameter("EntitySchemaName", entitySchemaName)
					.InternalWithParameter("ColumnName", columnName);
				AddDBSchemaNameParameter(_columnQuery);
			} else {
				QueryParameter entitySchemaNameParam = _columnQuery.Parameters.FindByName("EntitySchemaName");
				QueryParameter columnNameParam = _columnQuery.Parameters.FindByName("ColumnName");
				entitySchemaNameParam.Value = entitySchemaName;
				columnNameParam.Value = columnName;
			}
			return _columnQuery.InternalExecuteReader(dbExecutor);
		}

		/// <summary>
		/// Returns one row per column of the table, through the cached query rebound to
		/// entitySchemaName.
		/// </summary>
		public IDataReader GetColumnsDataReader(DBExecutor dbExecutor, string entitySchemaName) {
			CheckIsArgumentNullOrEmpty(entitySchemaName, "entitySchemaName");
			if (_columnsQuery == null) {
				_columnsQuery = new CustomQuery(UserConnection, DBEngine.GetColumnsQuerySqlText())
					.InternalWithParameter("EntitySchemaName", entitySchemaName);
				AddDBSchemaNameParameter(_columnsQuery);
			} else {
				QueryParameter entitySchemaNameParam = _columnsQuery.Parameters.FindByName("EntitySchemaName");
				entitySchemaNameParam.Value = entitySchemaName;
			}
			return _columnsQuery.InternalExecuteReader(dbExecutor);
		}

		/// <summary>
		/// Returns the number of rows in the table.
		/// </summary>
		public virtual int GetDBRowsCount(string entitySchemaName) {
			CheckIsArgumentNullOrEmpty(entitySchemaName, "entitySchemaName");
			var select = new Select(UserConnection)
				.Column(Func.Count(Column.Asterisk())).As("RowsCount")
				.From(entitySchemaName);
			return select.ExecuteScalar<int>();
		}

		/// <summary>
		/// Base implementation reports zero and does nothing. Engine subclasses may override it.
		/// </summary>
		public virtual int ApplyTypesCastOptions() {
			return 0;
		}

		/// <summary>
		/// SELECT TOP 1 1 FROM table, so the result is true as soon as one row exists, without
		/// counting the rest.
		/// </summary>
		public bool GetIsDBDataExist(string entitySchemaName) {
			CheckIsArgumentNullOrEmpty(entitySchemaName, "entitySchemaName");
			var select = new Select(UserConnection)
				.Top(1)
				.Column(Column.Const(1)).As("Cnt")
				.From(entitySchemaName);
			int count = select.ExecuteScalar<int>();
			return count > 0;
		}

		/// <summary>
		/// Same probe restricted to rows where the column is not NULL. A table whose rows all hold
		/// NULL in the column gives false.
		/// </summary>
		public bool GetIsDBDataExist(string entitySchemaName, string columnName) {
			CheckIsArgumentNullOrEmpty(entitySchemaName, "entitySchemaName");
			CheckIsArgumentNullOrEmpty(columnName, "columnName");
			var select = new Select(UserConnection)
				.Top(1)
				.Column(Column.Const(1)).As("Cnt")
				.From(entitySchemaName)
				.AddCondition(columnName, LogicalOperation.And)
				.Not()
				.IsNull() as Select;
			int count = select.ExecuteScalar<int>();
			return count > 0;
		}

		/// <summary>
		/// With the structure reader enabled, the reader answers directly. Otherwise the cached
		/// existence query runs on its own connection and any returned row means the table exists.
		/// </summary>
		public bool GetIsEntitySchemaExist(string entitySchemaName) {
			if (GlobalAppSettings.UseDbStructureReader) {
				return DbStructureReader.IsTableExist(entitySchemaName);
			}
			CheckIsArgumentNullOrEmpty(entitySchemaName, "entitySchemaName");
			if (_entitySchemaExistQuery == null) {
				_entitySchemaExistQuery = new CustomQuery(UserConnection, DBEngine.GetIsEntitySchemaExistSqlText())
					.InternalWithParameter("EntitySchemaName", entitySchemaName);
				AddDBSchemaNameParameter(_entitySchemaExistQuery);
			} else {
				QueryParameter entitySchemaNameParam = _entitySchemaExistQuery.Parameters.FindByName("EntitySchemaName");
				entitySchemaNameParam.Value = entitySchemaName;
			}
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader dataReader = _entitySchemaExistQuery.InternalExecuteReader(dbExecutor)) {
					return dataReader.Read();
				}
			}
		}

		/// <summary>
		/// Any row from the column catalog query counts as existing. The answer may come from the
		/// element cache described at GetColumnDataReader.
		/// </summary>
		public bool GetIsColumnExist(string entitySchemaName, string columnName) {
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader dataReader = GetColumnDataReader(dbExecutor, entitySchemaName, columnName)) {
					return dataReader.Read();
				}
			}
		}

		/// <summary>
		/// The catalog path scans every returned row and compares INDEX_NAME ordinally, reading a
		/// NULL name as empty. A match must therefore agree in case.
		/// </summary>
		public bool GetIsIndexExist(string entitySchemaName, string indexName) {
			if (GlobalAppSettings.UseDbStructureReader) {
				return DbStructureReader.IsIndexExist(entitySchemaName, indexName);
			}
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader dataReader = GetIndexDataReader(dbExecutor, entitySchemaName, indexName)) {
					while (dataReader.Read()) {
						int ordinal = dataReader.GetOrdinal("INDEX_NAME");
						string value = dataReader.IsDBNull(ordinal)
							? string.Empty
							: dataReader.GetString(ordinal);
						if (string.CompareOrdinal(indexName, value) == 0) {
							return true;
						}
					}
					return false;
				}
			}
		}

		/// <summary>
		/// True when the engine's foreign key reader returns at least one row for the table and
		/// column.
		/// </summary>
		public bool GetIsForeignKeyExist(string entitySchemaName, string columnName) {
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader dataReader = GetForeignKeyDataReader(dbExecutor, entitySchemaName, columnName)) {
					return dataReader.Read();
				}
			}
		}

		public bool GetIsTriggerExist(string entitySchemaName, string triggerName) {
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader dataReader = GetTriggerDataReader(dbExecutor, entitySchemaName, triggerName)) {
					return dataReader.Read();
				}
			}
		}
		
		/// <summary>
		/// Returns TRIGGER_DEFINITION from the first row, or null when the trigger is missing.
		/// Callers wrap the result in a StringBuilder, where null gives an empty builder, so Length
		/// == 0 means "no trigger".
		/// </summary>
		public string GetTriggerBody(string entitySchemaName, string triggerName)
		{
			using (var dbExecutor = UserConnection.EnsureDBConnection()) {
				using (var dataReader = GetTriggerDataReader(dbExecutor, entitySchemaName, triggerName)) {
					if (dataReader.Read()) {
						return dataReader.GetString(dataReader.GetOrdinal("TRIGGER_DEFINITION"));
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Returns null both when no row is found and when PARENT_COLUMN_NAME is NULL.
		/// </summary>
		public string GetForeignKeyColumnName(string entitySchemaName, string foreignKeyName) {
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader dataReader = GetColumnForeignKeyDataReader(dbExecutor, entitySchemaName,
						foreignKeyName)) {
					if (!dataReader.Read()) {
						return null;
					}
					int ordinal = dataReader.GetOrdinal("PARENT_COLUMN_NAME");
					return dataReader.IsDBNull(ordinal) ? null : dataReader.GetString(ordinal);
				}
			}
		}

		/// <summary>
		/// Builds a resource item name from the modify type and action type. Create with Index
		/// gives "GroupAction.CreateIndexCaption".
		/// </summary>
		public string GetGroupResourceItemName(GroupAction groupAction, ActionType actionType) {
			string result = "GroupAction." + groupAction.ActionModifyType.ToString() + actionType.ToString() +
				"Caption";
			return result;
		}

		/// <summary>
		/// Same scheme with the ShortCaption suffix. Create with Index gives
		/// "GroupAction.CreateIndexShortCaption".
		/// </summary>
		public string GetGroupShortResourceItemName(DBMetaAction groupAction, ActionType actionType) {
			string result = "GroupAction." + groupAction.ActionModifyType.ToString() + actionType.ToString() +
				"ShortCaption";
			return result;
		}

		/// <summary>
		/// A DBMetaInfoItem reports "Create" + inner type + "DBMetaInfoItem", where the inner type
		/// is the wrapped action's type for a property group. A group with one action reports that
		/// action's modify type and type, for example "DeleteIndex". A group whose actions all
		/// share a type reports the first action's modify type and type, and a mixed group reports
		/// "CreateQuery". Any other item reports its own modify type and type.
		/// </summary>
		public string GetGroupActionTypeText(DBMetaAction groupItem) {
			ActionType groupItemActionType = groupItem.ActionType;
			ActionModifyType groupItemActionModifyType = groupItem.ActionModifyType;
			string groupItemActionModifyTypeStr = groupItemActionModifyType.ToString();
			if (groupItemActionType == ActionType.DBMetaInfoItem) {
				DBMetaAction action = null;
				var propertyGroupAction = groupItem as DBMetaPropertyGroupAction;
				if (propertyGroupAction != null) {
					action = propertyGroupAction.Action;
				} else {
					action = groupItem;
				}
				return "Create" + action.ActionType.ToString() + groupItemActionType.ToString();
			} else if (groupItemActionType == ActionType.Group) {
				var groupAction = groupItem as GroupAction;
				// A group must hold at least one action here, because the first one is read
				// directly below.
				if (groupAction.Actions.Count == 1) {
					DBMetaAction action = groupAction.Actions[0];
					return action.ActionModifyType.ToString() + action.ActionType.ToString();
				}

				bool isEqualActionTypes = true;
				DBMetaAction firstAction = groupAction.Actions[0];
				for (int i = 1; i < groupAction.Actions.Count; i++) {
					if (groupAction.Actions[i].ActionType != firstAction.ActionType) {
						isEqualActionTypes = false;
						break;
					}
				}
				if (!isEqualActionTypes) {
					return "CreateQuery";
				}

				return firstAction.ActionModifyType.ToString() + firstAction.ActionType.ToString();
			}
			return groupItemActionModifyTypeStr + groupItemActionType.ToString();
		}

		/// <summary>
		/// Writes each column as "caption"("DBName"), separated by ", ". The caption falls back to
		/// the DB name when empty. Columns Name and Account/AccountId give "Name"("Name"),
		/// "Account"("AccountId").
		/// </summary>
		public void BuildColumnCaptions(StringBuilder sb, ICollection<EntitySchemaColumn> columns) {
			bool isFirst = true;
			foreach (EntitySchemaColumn column in columns) {
				if (!isFirst) {
					sb.Append(", ");
				}
				sb.Append("\"");
				sb.Append(string.IsNullOrEmpty(column.Caption.Value) ? column.ColumnValueName : column.Caption.Value);
				sb.Append("\"(\"");
				sb.Append(column.ColumnValueName);
				sb.Append("\")");
				isFirst = false;
			}
		}

		/// <summary>
		/// Short form with only the quoted caption (or DB name when the caption is empty). The same
		/// columns give "Name", "Account".
		/// </summary>
		public void BuildColumnShortCaptions(StringBuilder sb, ICollection<EntitySchemaColumn> columns) {
			bool isFirst = true;
			foreach (EntitySchemaColumn column in columns) {
				if (!isFirst) {
					sb.Append(", ");
				}
				sb.Append("\"");
				sb.Append(string.IsNullOrEmpty(column.Caption.Value) ? column.ColumnValueName : column.Caption.Value);
				sb.Append("\"");
				isFirst = false;
			}
		}

	#region EntitySchema Queries

		/// <summary>
		/// Picks the DBEngine builder for the action's modify type and stores the text as the
		/// action's query. An unlisted modify type is not rejected here: it leaves the builder
		/// empty and the query text empty.
		/// </summary>
		public virtual void InitializeEntitySchemaQuery(EntitySchemaAction action) {
			CheckIsArgumentNull(action, "action");
			StringBuilder sb = new StringBuilder();
			switch (action.ActionModifyType) {
				case ActionModifyType.Create:
					DBEngine.BuildCreateEntitySchemaSqlText(sb, action.EntitySchema);
					break;
				case ActionModifyType.Edit:
					DBEngine.BuildEditEntitySchemaSqlText(sb, action);
					break;
				case ActionModifyType.Rename:
					DBEngine.BuildRenameEntitySchemaSqlText(sb, action);
					break;
				case ActionModifyType.Delete:
					DBEngine.BuildDeleteEntitySchemaSqlText(sb, action.EntitySchema);
					break;
			}			
			action.Query = new CustomQuery(UserConnection, sb.ToString());
		}

	#endregion

	#region Column Queries

		/// <summary>
		/// Same mapping for column actions. As with schema actions, an unlisted modify type yields
		/// empty query text rather than an exception.
		/// </summary>
		public virtual void InitializeColumnQuery(ColumnAction action) {
			CheckIsArgumentNull(action, "action");
			StringBuilder sb = new StringBuilder();
			switch (action.ActionModifyType) {
				case ActionModifyType.Create:
					DBEngine.BuildCreateEntitySchemaColumnSqlText(sb, action);
					break;
				case ActionModifyType.Edit:
					DBEngine.BuildEditEntitySchemaColumnSqlText(sb, action);
					break;
				case ActionModifyType.Rename:
					DBEngine.BuildRenameEntitySchemaColumnSqlText(sb, action);
					break;
				case ActionModifyType.Delete:
					DBEngine.BuildDeleteEntitySchemaColumnSqlText(sb, action);
					break;
			}
			action.Query = new CustomQuery(UserConnection, sb.ToString());
		}
		
		/// <summary>
		/// Only Create and Edit have nullable-column SQL. Any other modify type throws
		/// UnsupportedTypeException before a query is assigned.
		/// </summary>
		public void InitializeNullableColumnQuery(ColumnAction action) {
			StringBuilder sb = new StringBuilder();
			switch (action.ActionModifyType) {
				case ActionModifyType.Create:
					DBEngine.BuildCreateNullableColumnSqlText(sb, action);
					break;
				case ActionModifyType.Edit:
					DBEngine.BuildEditNullableColumnSqlText(sb, action);
					break;
				default:
					RaiseUnsupportedActionModifyTypeException(action.ActionModifyType);
					break;
			}
			action.Query = new CustomQuery(UserConnection, sb.ToString());
		}

		/// <summary>
		/// Create reuses the ordinary column edit text, and Delete drops the NOT NULL constraint.
		/// Other types throw.
		/// </summary>
		[Obsolete("7.13.2 | Method is not in use and will be removed in upcoming releases")]
		public void InitializeNotNullColumnQuery(NotNullColumnAction action) {
			StringBuilder sb = new StringBuilder();
			switch (action.ActionModifyType) {
				case ActionModifyType.Create:
					DBEngine.BuildEditEntitySchemaColumnSqlText(sb, action);
					break;
				case ActionModifyType.Delete:
					DBEngine.BuildDeleteEntitySchemaNotNullConstraintSqlText(sb, action);
					break;
				default:
					RaiseUnsupportedActionModifyTypeException(action.ActionModifyType);
					break;
			}
			action.Query = new CustomQuery(UserConnection, sb.ToString());
		}

	#endregion

	#region Index Queries

		/// <summary>
		/// Index actions support Create, Rename and Delete only. Edit and any other type throw, so
		/// index changes are expressed as delete plus create.
		/// </summary>
		public virtual void InitializeIndexQuery(IndexAction action) {
			CheckIsArgumentNull(action, "action");
			StringBuilder sb = new StringBuilder();
			switch (action.ActionModifyType) {
				case ActionModifyType.Create:
					DBEngine.BuildCreateIndexSqlText(sb, action);
					break;
				case ActionModifyType.Rename:
					DBEngine.BuildRenameIndexSqlText(sb, action);
					break;
				case ActionModifyType.Delete:
					DBEngine.BuildDeleteIndexSqlText(sb, action);
					break;
				default:
					RaiseUnsupportedActionModifyTypeException(action.ActionModifyType);
					break;
			}
			action.Query = new CustomQuery(UserConnection, sb.ToString());
		}

	#endregion

	#region PrimaryKey Queries

		/// <summary>
		/// Primary key rename and delete use the generic constraint builders shared with foreign
		/// keys and defaults.
		/// </summary>
		public virtual void InitializePrimaryKeyQuery(PrimaryKeyAction action) {
			CheckIsArgumentNull(action, "action");
			StringBuilder sb = new StringBuilder();
			switch (action.ActionModifyType) {
				case ActionModifyType.Create:
					DBEngine.BuildCreatePrimaryKeySqlText(sb, action);
					break;
				case ActionModifyType.Rename:
					DBEngine.BuildRenameConstraintSqlText(sb, action);
					break;
				case ActionModifyType.Delete:
					DBEngine.BuildDeleteConstraintSqlText(sb, action);
					break;
				default:
					RaiseUnsupportedActionModifyTypeException(action.ActionModifyType);
					break;
			}
			action.Query = new CustomQuery(UserConnection, sb.ToString());
		}
	#endregion

	#region Trigger Queries

		/// <summary>
		/// Triggers support only Create and Delete. A changed trigger is queued as a drop followed
		/// by a create, as the SysSettings methods do.
		/// </summary>
		public virtual void InitializeTriggerQuery(TriggerAction action) {
			CheckIsArgumentNull(action, "action");
			StringBuilder sb = new StringBuilder();
			switch (action.ActionModifyType) {
				case ActionModifyType.Create:
					DBEngine.BuildCreateTriggerSqlText(sb, action);
					break;
				case ActionModifyType.Delete:
					DBEngine.BuildDeleteTriggerSqlText(sb, action);
					break;
				default:
					RaiseUnsupportedActionModifyTypeException(action.ActionModifyType);
					break;
			}
			action.Query = new CustomQuery(UserConnection, sb.ToString());
		}

	#endregion

	#region ForeignKey Queries

		/// <summary>
		/// Same constraint-based mapping as primary keys. Only creation has a foreign-key-specific
		/// builder.
		/// </summary>
		public virtual void InitializeForeignKeyQuery(ForeignKeyAction action) {
			CheckIsArgumentNull(action, "action");
			StringBuilder sb = new StringBuilder();
			switch (action.ActionModifyType) {
				case ActionModifyType.Create:
					DBEngine.BuildCreateForeignKeySqlText(sb, action);
					break;
				case ActionModifyType.Rename:
					DBEngine.BuildRenameConstraintSqlText(sb, action);
					break;
				case ActionModifyType.Delete:
					DBEngine.BuildDeleteConstraintSqlText(sb, action);
					break;
				default:
					RaiseUnsupportedActionModifyTypeException(action.ActionModifyType);
					break;
			}
			action.Query = new CustomQuery(UserConnection, sb.ToString());
		}

	#endregion

	#region DefValue Queries

		/// <summary>
		/// Default value rename and delete are treated as generic constraint operations. Only
		/// creation has its own builder.
		/// </summary>
		public virtual void InitializeDefValueQuery(DefValueAction action) {
			CheckIsArgumentNull(action, "action");
			StringBuilder sb = new StringBuilder();
			switch (action.ActionModifyType) {
				case ActionModifyType.Create:
					DBEngine.BuildCreateDefValueSqlText(sb, action);
					break;
				case ActionModifyType.Rename:
					DBEngine.BuildRenameConstraintSqlText(sb, action);
					break;
				case ActionModifyType.Delete:
					DBEngine.BuildDeleteConstraintSqlText(sb, action);
					break;
				default:
					RaiseUnsupportedActionModifyTypeException(action.ActionModifyType);
					break;
			}
			action.Query = new CustomQuery(UserConnection, sb.ToString());
		}

	#endregion

	#region SetColumnValue Queries

		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity",
			Justification="Соответствует спецификации")]
		public void InitializeSetColumnValueQuery(SetColumnValueAction action) {
			var query = new Update(UserConnection, action.EntitySchemaName);
			string columnName = action.ColumnName;
			QueryParameter newValueParam = query.Parameters.Add("Value", null,
				action.EntitySchemaColumn.DataValueType);
			newValueParam.Value = action.Value;
			QueryColumnExpression valueQueryColumn = new QueryColumnExpression(newValueParam);
			query.ColumnValues.Add(columnName, valueQueryColumn);
			object checkedValue = action.CheckedValue;
			var conditionValue = checkedValue as QueryCondition;
			if (conditionValue == null) {
				if (checkedValue == null) {
					query.AddCondition(columnName, LogicalOperation.And).IsNull();
				} else {
					QueryParameter checkedParam = query.Parameters.Add("CheckedValue", checkedValue);
					query.AddCondition(columnName, LogicalOperation.And).IsEqual(checkedParam);
				}
			} else {
				query.AddCondition(conditionValue, LogicalOperation.And);
			}
			action.Query = query;			
		}

	#endregion

	#region Create DBMetaAction

		/// <summary>
		/// For Rename, the name is required and stored as the old table name. For every other type
		/// it becomes the current table name and may be null.
		/// </summary>
		public EntitySchemaAction CreateEntitySchemaAction(ActionModifyType actionModifyType,
				EntitySchema entitySchema, string entitySchemaName) {
			var action = new EntitySchemaAction(UserConnection, entitySchema);
			action.ActionModifyType = actionModifyType;
			if (actionModifyType == ActionModifyType.Rename) {
				CheckIsArgumentNullOrEmpty(entitySchemaName, "entitySchemaName");
				action.OldEntitySchemaName = entitySchemaName;
			} else {
				action.EntitySchemaName = entitySchemaName;
			}
			return action;
		}

		public EntitySchemaAction CreateEntitySchemaAction(ActionModifyType actionModifyType,
				EntitySchema entitySchema) {
			return CreateEntitySchemaAction(actionModifyType, entitySchema, null);
		}

		/// <summary>
		/// Modify type is left at the action's default. Use the overloads above when a specific
		/// type is needed.
		/// </summary>
		public EntitySchemaAction CreateEntitySchemaAction(EntitySchema entitySchema, string entitySchemaName) {
			var action = new EntitySchemaAction(UserConnection, entitySchema);
			action.EntitySchemaName = entitySchemaName;
			return action;
		}

		public EntitySchemaAction CreateEntitySchemaAction(EntitySchema entitySchema) {
			return CreateEntitySchemaAction(entitySchema, null);
		}

		/// <summary>
		/// Mirrors CreateEntitySchemaAction. Rename requires the old column name, and other types
		/// store the name as the current column name.
		/// </summary>
		public ColumnAction CreateColumnAction(ActionModifyType actionModifyType, EntitySchema entitySchema,
				EntitySchemaColumn entitySchemaColumn, string columnName) {
			var action = new ColumnAction(UserConnection, entitySchema, entitySchemaColumn);
			action.ActionModifyType = actionModifyType;
			if (actionModifyType == ActionModifyType.Rename) {
				CheckIsArgumentNullOrEmpty(columnName, "columnName");
				action.OldColumnName = columnName;
			} else {
				action.ColumnName = columnName;
			}
			return action;
		}

		public ColumnAction CreateColumnAction(ActionModifyType actionModifyType, EntitySchema entitySchema,
				EntitySchemaColumn entitySchemaColumn) {
			return CreateColumnAction(actionModifyType, entitySchema, entitySchemaColumn, null);
		}

		public ColumnAction CreateColumnAction(EntitySchema entitySchema, EntitySchemaColumn entitySchemaColumn,
				string columnName) {
			var action = new ColumnAction(UserConnection, entitySchema, entitySchemaColumn);
			action.ColumnName = columnName;
			return action;
		}

		public ColumnAction CreateColumnAction(EntitySchema entitySchema, EntitySchemaColumn entitySchemaColumn) {
			return CreateColumnAction(entitySchema, entitySchemaColumn, null);
		}

		[Obsolete("7.13.2 | Method is not in use and will be removed in upcoming releases")]
		public NotNullColumnAction CreateNotNullColumnAction(ActionModifyType actionModifyType,
				EntitySchema entitySchema, EntitySchemaColumn entitySchemaColumn) {
			// Create actions sort as column creation, and every other type sorts as column
			// editing. The query is built immediately.
			var action = new NotNullColumnAction(UserConnection, entitySchema, entitySchemaColumn) {
				ActionModifyType = actionModifyType,
				ActionTypeOrder = actionModifyType == ActionModifyType.Create ?
					ActionTypeOrder.CreateColumn : ActionTypeOrder.EditColumn
			};
			InitializeNotNullColumnQuery(action);
			return action;
		}

		[Obsolete("7.13.2 | Method is not in use and will be removed in upcoming releases")]
		public NotNullColumnAction CreateNotNullColumnAction(EntitySchema entitySchema,
				EntitySchemaColumn entitySchemaColumn) {
			var action = new NotNullColumnAction(UserConnection, entitySchema, entitySchemaColumn) {
				ActionTypeOrder = ActionTypeOrder.EditColumn
			};
			InitializeNotNullColumnQuery(action);
			return action;
		}

		public SetColumnValueAction CreateSetColumnValueAction(EntitySchema entitySchema,
				EntitySchemaColumn entitySchemaColumn) {
			var action = new SetColumnValueAction(UserConnection, entitySchema, entitySchemaColumn);
			return action;
		}

		/// <summary>
		/// For Delete, the given name is stored only when schema or index is missing, since it
		/// cannot come from them then. A single-column Create is flagged as a column index when its
		/// column is the same object as the schema column with that UId and that column is marked
		/// indexed.
		/// </summary>
		public IndexAction CreateIndexAction(ActionModifyType actionModifyType, EntitySchema entitySchema,
				EntitySchemaIndex entitySchemaIndex, string indexName) {
			var action = new IndexAction(UserConnection, entitySchema, entitySchemaIndex);
			action.ActionModifyType = actionModifyType;
			if (actionModifyType == ActionModifyType.Rename) {
				CheckIsArgumentNullOrEmpty(indexName, "indexName");
				action.OldIndexName = indexName;
			} else if (actionModifyType == ActionModifyType.Delete) {
				if (entitySchema == null || entitySchemaIndex == null) {
					action.IndexName = indexName;
				}
			} else {
				action.IndexName = indexName;
			}
			// Without a schema or index object there is nothing to inspect for the column-index
			// flag, so the action is returned as configured.
			if (entitySchema == null || entitySchemaIndex == null) {
				return action;
			}
			EntitySchemaIndexColumnCollection indexColumns = entitySchemaIndex.Columns;
			if (actionModifyType == ActionModifyType.Create && indexColumns.Count == 1) {
				EntitySchemaColumn indexColumn = entitySchemaIndex.Columns[0].Column;
				EntitySchemaColumn schemaColumn = entitySchema.Columns.FindByUId(indexColumn.UId);
				if (indexColumn == schemaColumn && schemaColumn.IsIndexed) {
					action.IsColumnIndex = true;
				}
			}
			return action;
		}

		public IndexAction CreateIndexAction(ActionModifyType actionModifyType, EntitySchema entitySchema,
				EntitySchemaIndex entitySchemaIndex) {
			return CreateIndexAction(actionModifyType, entitySchema, entitySchemaIndex, null);
		}

		public IndexAction CreateIndexAction(EntitySchema entitySchema, EntitySchemaIndex entitySchemaIndex,
				string indexName) {
			return CreateIndexAction(ActionModifyType.Create, entitySchema, entitySchemaIndex, indexName);
		}

		public IndexAction CreateIndexAction(EntitySchema entitySchema, EntitySchemaIndex entitySchemaIndex) {
			return CreateIndexAction(ActionModifyType.Create, entitySchema, entitySchemaIndex, null);
		}

		/// <summary>
		/// Same naming rules as CreateIndexAction: Rename requires the old name, and Delete stores
		/// the name only without a schema or column.
		/// </summary>
		public PrimaryKeyAction CreatePrimaryKeyAction(ActionModifyType actionModifyType, EntitySchema entitySchema,
				EntitySchemaColumn entitySchemaColumn, string constraintName) {
			var action = new PrimaryKeyAction(UserConnection, entitySchema, entitySchemaColumn);
			action.ActionModifyType = actionModifyType;
			if (actionModifyType == ActionModifyType.Rename) {
				CheckIsArgumentNullOrEmpty(constraintName, "constraintName");
				action.OldConstraintName = constraintName;
			} else if (actionModifyType == ActionModifyType.Delete) {
				if (entitySchema == null || entitySchemaColumn == null) {
					action.ConstraintName = constraintName;
				}
			} else {
				action.ConstraintName = constraintName;
			}
			return action;
		}

		public PrimaryKeyAction CreatePrimaryKeyAction(ActionModifyType actionModifyType, EntitySchema entitySchema,
				 EntitySchemaColumn entitySchemaColumn) {
			return CreatePrimaryKeyAction(actionModifyType, entitySchema, entitySchemaColumn, null);
		}

		public PrimaryKeyAction CreatePrimaryKeyAction(ActionModifyType actionModifyType, EntitySchema entitySchema) {
			return CreatePrimaryKeyAction(actionModifyType, entitySchema, entitySchema.PrimaryColumn, null);
		}

		/// <summary>
		/// Without a modify type, the given name is kept as the old constraint name for later
		/// comparison or rename.
		/// </summary>
		public PrimaryKeyAction CreatePrimaryKeyAction(EntitySchema entitySchema,
				EntitySchemaColumn entitySchemaColumn, string constraintName) {
			var action = new PrimaryKeyAction(UserConnection, entitySchema, entitySchemaColumn);
			action.OldConstraintName = constraintName;
			return action;
		}

		public PrimaryKeyAction CreatePrimaryKeyAction(EntitySchema entitySchema,
				EntitySchemaColumn entitySchemaColumn) {
			return CreatePrimaryKeyAction(entitySchema, entitySchemaColumn, null);
		}

		public PrimaryKeyAction CreatePrimaryKeyAction(EntitySchema entitySchema) {
			return CreatePrimaryKeyAction(entitySchema, entitySchema.PrimaryColumn, null);
		}

		public TriggerAction CreateTriggerAction(ActionModifyType actionModifyType, TriggerType triggerType,
				EntitySchema entitySchema) {
			var action = new TriggerAction(UserConnection, entitySchema) {
				ActionModifyType = actionModifyType,
				TriggerType = triggerType
			};
			return action;
		}

		public ForeignKeyAction CreateForeignKeyAction(EntitySchema entitySchema,
				EntitySchemaColumn entitySchemaColumn, EntitySchema referenceEntitySchema) {
			var action = new ForeignKeyAction(UserConnection, entitySchema, entitySchemaColumn) {
				ReferenceSchema = referenceEntitySchema
			};
			return action;
		}

		/// <summary>
		/// Same naming rules as the primary key and index factories, with constraintName optional
		/// except for Rename.
		/// </summary>
		public ForeignKeyAction CreateForeignKeyAction(ActionModifyType actionModifyType, EntitySchema entitySchema,
				EntitySchemaColumn entitySchemaColumn, string constraintName = null) {
			var action = new ForeignKeyAction(UserConnection, entitySchema, entitySchemaColumn);
			action.ActionModifyType = actionModifyType;
			if (actionModifyType == ActionModifyType.Rename) {
				CheckIsArgumentNullOrEmpty(constraintName, "constraintName");
				action.OldConstraintName = constraintName;
			} else if (actionModifyType == ActionModifyType.Delete) {
				if (entitySchema == null || entitySchemaColumn == null) {
					action.ConstraintName = constraintName;
				}
			} else {
				action.ConstraintName = constraintName;
			}
			return action;
		}

		public ForeignKeyAction CreateForeignKeyAction(EntitySchema entitySchema,
				EntitySchemaColumn entitySchemaColumn, string constraintName = null) {
			var action = new ForeignKeyAction(UserConnection, entitySchema, entitySchemaColumn);
			action.OldConstraintName = constraintName;
			return action;
		}

		/// <summary>
		/// When no value is passed and the column has a constant default, that constant becomes the
		/// action's value. Non-constant defaults leave it null.
		/// </summary>
		public virtual DefValueAction CreateDefValueAction(ActionModifyType actionModifyType,
				EntitySchema entitySchema, EntitySchemaColumn entitySchemaColumn,
				string constraintName = null, object value = null) {
			if (value == null && entitySchemaColumn != null && entitySchemaColumn.HasDefValue
					&& entitySchemaColumn.DefValue.IsConstantValue) {
				value = entitySchemaColumn.DefValue.Value;
			}
			var action = new DefValueAction(UserConnection, entitySchema, entitySchemaColumn) {
				Value = value,
				ActionModifyType = actionModifyType
			};
			if (actionModifyType == ActionModifyType.Rename) {
				CheckIsArgumentNullOrEmpty(constraintName, "constraintName");
				action.OldConstraintName = constraintName;
			} else if (actionModifyType == ActionModifyType.Delete) {
				if (entitySchema == null || entitySchemaColumn == null) {
					action.ConstraintName = constraintName;
				}
			} else {
				action.ConstraintName = constraintName;
			}
			return action;
		}

		/// <summary>
		/// The value goes through the connection's DB type converter, and the name is kept as the
		/// old constraint name. Modify type is left at its default.
		/// </summary>
		public DefValueAction CreateDefValueAction(EntitySchema entitySchema, EntitySchemaColumn entitySchemaColumn,
				string constraintName = null, object value = null) {
			var action = new DefValueAction(UserConnection, entitySchema, entitySchemaColumn) {
				Value = UserConnection.DBTypeConverter.ValueToDBValue(value),
				OldConstraintName = constraintName
			};
			return action;
		}

	#endregion

	#region Create ValidateAction

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
			MessageId = "0#",
			Justification = "Соответствует спецификации")]
		public ValidateAction CreateUniqueDataValidateAction(
				EntitySchema entitySchema, IList<EntitySchemaColumn> entitySchemaColumns) {
			string validateActionResourceName = "DBMetaScript.UniqueDataValidateAction.";
			if (entitySchemaColumns == null || entitySchemaColumns.Count == 0) {
				throw new InvalidObjectStateException(rm: new LocalizableString(_resourceManagerName,
					validateActionResourceName + "ColumnsIsEmptyMessage"));
			}
			ValidateAction action = CreateValidateAction(entitySchema, entitySchemaColumns[0]);
			action.ActionTypeOrder = ActionTypeOrder.UniqueDataValidate;
			bool isMultyColumnsDuplicationCheck = entitySchemaColumns.Count > 1;
			validateActionResourceName += isMultyColumnsDuplicationCheck ? "Columns" : "Column";
			string locCaption = GetFormattedResourceString(action, validateActionResourceName, "Caption");
			string locShortCaption = GetFormattedResourceString(action, validateActionResourceName, "ShortCaption");
			string locValidationMessage = GetFormattedResourceString(action, validateActionResourceName,
				"ValidationMessage");
			string locShortValidationMessage = GetFormattedResourceString(action, validateActionResourceName,
				"ShortValidationMessage");
			if (isMultyColumnsDuplicationCheck) {
				var columnCaptionsBuilder = new StringBuilder();
				BuildColumnCaptions(columnCaptionsBuilder, entitySchemaColumns);
				string columnCaptions = columnCaptionsBuilder.ToString();
				locCaption = string.Format(CultureInfo.CurrentCulture, locCaption, columnCaptions);
				locValidationMessage = string.Format(CultureInfo.CurrentCulture,
					locValidationMessage, columnCaptions);
				columnCaptionsBuilder.Length = 0;
				BuildColumnShortCaptions(columnCaptionsBuilder, entitySchemaColumns);
				columnCaptions = columnCaptionsBuilder.ToString();
				locShortCaption = string.Format(CultureInfo.CurrentCulture, locShortCaption, columnCaptions);
				locShortValidationMessage = string.Format(CultureInfo.CurrentCulture, locShortValidationMessage,
					columnCaptions);
			}
			action.Caption = locCaption;
			action.ShortCaption = locShortCaption;
			action.ValidationMessage = locValidationMessage;
			action.ShortValidationMessage = locShortValidationMessage;
			int columnsCount = entitySchemaColumns.Count;
			// A string array of the columns' DB names, in list order, passed as the GROUP BY list.
			Array valueColumns = Array.CreateInstance(typeof(string), columnsCount);
			for (int index = 0; index < columnsCount; index++) {
				EntitySchemaColumn column = entitySchemaColumns[index];
				valueColumns.SetValue(column.ColumnValueName, index);
			}
			action.Query = GetUniqueDataValidateQuery(entitySchema.Name, (string[])valueColumns);
			return action;
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
			MessageId = "1#",
			Justification = "Соответствует спецификации")]
		public ValidateAction CreateUniqueDataValidateAction(EntitySchema entitySchema,
				EntitySchemaColumn entitySchemaColumn) {
			CheckIsArgumentNull(entitySchemaColumn, "entitySchemaColumn");
			var entitySchemaColumns = new List<EntitySchemaColumn>();
			entitySchemaColumns.Add(entitySchemaColumn);
			return CreateUniqueDataValidateAction(entitySchema, entitySchemaColumns);
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
			MessageId = "1#",
			Justification = "Соответствует спецификации")]
		public ValidateAction CreateDanglingReferenceValidateAction(EntitySchema entitySchema,
				EntitySchemaColumn entitySchemaColumn) {
			CheckIsArgumentNull(entitySchemaColumn, "entitySchemaColumn");
			ValidateAction action = CreateValidateAction(entitySchema, entitySchemaColumn);
			action.ActionTypeOrder = ActionTypeOrder.DanglingReferenceValidate;
			action.SetCaptionResourceItem("DBMetaScript.DanglingReferenceValidateAction.", "Caption",
				"ShortCaption");
			string childColumnName = action.ColumnName;
			DataValueType dataValueType = entitySchemaColumn.DataValueType;
			EntitySchema parentEntitySchema = entitySchemaColumn.ReferenceSchema;
			string parentPrimaryColumnName = parentEntitySchema.PrimaryColumn.ColumnValueName;
			IParametrizedQuery query = GetDanglingReferenceValidateQuery(entitySchema.Name, childColumnName,
				parentEntitySchema.Name, parentPrimaryColumnName, dataValueType);
			if (query == null) {
				throw new InvalidObjectStateException(rm: new LocalizableString(_resourceManagerName,
					"DBMetaScript.DanglingReferenceValidateAction.ErrorMessage"));
			}
			action.Query = query;
			GroupAction groupAction = CreateDanglingReferenceValidateGroupAction(entitySchema, entitySchemaColumn);
			action.Actions.Add(groupAction);
			return action;
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
			MessageId = "1#",
			Justification = "Соответствует спецификации")]
		public ValidateAction CreateNotNullColumnValidateAction(EntitySchema entitySchema,
				EntitySchemaColumn entitySchemaColumn) {
			CheckIsArgumentNull(entitySchemaColumn, "entitySchemaColumn");
			ValidateAction action = CreateValidateAction(entitySchema, entitySchemaColumn);
			action.ActionTypeOrder = ActionTypeOrder.NotNullColumnValidate;
			action.SetCaptionResourceItem("DBMetaScript.NotNullColumnValidateAction.", "Caption", "ShortCaption");
			action.Query = GetNotNullColumnValidateQuery(entitySchema.Name, action.ColumnName);
			GroupAction groupAction = CreateNotNullColumnValidateGroupAction(entitySchema, entitySchemaColumn);
			action.Actions.Add(groupAction);
			return action;
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
			MessageId = "0#1#",
			Justification = "Соответствует спецификации")]
		public ModifyColumnTypeValidateAction CreateModifyColumnTypeValidateAction(EntitySchema entitySchema,
				EntitySchemaColumn entitySchemaColumn) {
			CheckIsArgumentNull(entitySchema, "entitySchema");
			CheckIsArgumentNull(entitySchema, "entitySchemaColumn");
			var action = new ModifyColumnTypeValidateAction(UserConnection) {
				EntitySchema = entitySchema,
				EntitySchemaColumn = entitySchemaColumn
			};
			action.SetCaptionResourceItem("DBMetaScript.ModifyColumnTypeValidateAction.", "Caption", "ShortCaption");
			return action;
		}

	#endregion

	#region Create GroupAction

		/// <summary>
		/// A group with no schema or column, flagged as temporary.
		/// </summary>
		public GroupAction CreateTemporaryGroupAction() {
			var action = new GroupAction(UserConnection) {
				IsTemporary = true
			};
			return action;
		}

		public GroupAction CreateGroupAction(EntitySchema entitySchema, EntitySchemaColumn entitySchemaColumn) {
			var action = new GroupAction(UserConnection, entitySchema, entitySchemaColumn);
			return action;
		}

		public GroupAction CreateGroupAction(EntitySchema entitySchema) {
			var action = new GroupAction(UserConnection, entitySchema, null);
			return action;
		}

	#endregion

	#region Check

		/// <summary>
		/// Resets the message collection, then runs Check for every selected validation. Because
		/// Check is evaluated before the flag test, failures after the first still run and add
		/// their messages. Returns true only when no selected validation failed.
		/// </summary>
		public bool CheckActions(DBMetaActionCollection actions) {
			_validationMessages = null;
			ICollection<ValidateAction> validateActions = actions.ValidateActions;
			bool hasErrors = false;
			foreach (ValidateAction validateAction in validateActions) {
				if (validateAction.Selected && !validateAction.Check(ValidationMessages) && !hasErrors) {
					hasErrors = true;
				}
			}
			return !hasErrors;
		}

		/// <summary>
		/// Checks in order: DB name, data type, then for lookups the reference schema and its
		/// primary column. It stops at the first problem with one message. A non-lookup column with
		/// a name and a type passes.
		/// </summary>
		public bool CheckObject(EntitySchemaColumn entitySchemaColumn) {
			CheckIsArgumentNull(entitySchemaColumn, "entitySchemaColumn");
			string columnValueName = entitySchemaColumn.ColumnValueName;
			if (string.IsNullOrEmpty(columnValueName)) {
				AddErrorValidationMessage("UnspecifiedSchemaColumnName");
				return false;
			}
			string columnCaption = entitySchemaColumn.Caption.Value;
			if (string.IsNullOrEmpty(columnCaption)) {
				columnCaption = columnValueName;
			}
			if (entitySchemaColumn.DataValueType == null) {
				AddColumnErrorValidationMessage("UnspecifiedColumnDataValueType", columnCaption, columnValueName);
				return false;
			}
			if (!entitySchemaColumn.IsLookupType) {
				return true;
			}
			EntitySchema referenceSchema = entitySchemaColumn.ReferenceSchema;
			if (referenceSchema == null) {
				AddColumnErrorValidationMessage("UnspecifiedColumnReferenceSchema", columnCaption, columnValueName);
				return false;
			}
			if (referenceSchema.PrimaryColumn == null) {
				string referenceSchemaCaption = referenceSchema.Caption.Value;
				if (string.IsNullOrEmpty(referenceSchemaCaption)) {
					referenceSchemaCaption = referenceSchema.Name;
				}
				var resManager = new LocalizableString(_resourceManagerName,
					"DBMetaScript.UnspecifiedReferenceSchemaPrimaryColumnValidationMessage");
				string validationMessage = resManager;
				string locMessage = string.Format(validationMessage, columnCaption, columnValueName,
					referenceSchemaCaption, referenceSchema.Name);
				var shortResManager = new LocalizableString(_resourceManagerName,
					"DBMetaScript.UnspecifiedReferenceSchemaPrimaryColumnShortValidationMessage");
				string shortValidationMessage = shortResManager;
				string locShortMessage = string.Format(shortValidationMessage, columnCaption, referenceSchemaCaption);
				var message = new DBMetaScriptValidationMessage(locShortMessage, locMessage) {
					MessageType = MessageType.Error
				};
				ValidationMessages.Add(message);
				return false;
			}
			return true;
		}

		/// <summary>
		/// The name and at least one index column are required, and each fails with a message.
		/// </summary>
		public bool CheckObject(EntitySchemaIndex entitySchemaIndex) {
			CheckIsArgumentNull(entitySchemaIndex, "entitySchemaIndex");
			string indexName = entitySchemaIndex.Name;
			if (string.IsNullOrEmpty(indexName)) {
				AddErrorValidationMessage("UnspecifiedSchemaIndexName");
				return false;
			}
			EntitySchemaIndexColumnCollection indexColumns = entitySchemaIndex.Columns;
			if (indexColumns.Count == 0) {
				AddErrorValidationMessage("IndexColumnsIsEmpty", indexName);
				return false;
			}
			foreach (EntitySchemaIndexColumn indexColumn in indexColumns) {
				if (indexColumn.Column == null) {
					AddErrorValidationMessage("UnspecifiedIndexColumn", indexColumn.Name, indexName);
				}
			}
			return true;
		}

		/// <summary>
		/// An empty column list fails at once. Otherwise every check runs, because each CheckObject
		/// or CheckDuplicateObjectNames call is on the left of &amp;&amp;, so all problems are
		/// reported in one pass and the flag only records that one occurred.
		/// </summary>
		public bool CheckObject(EntitySchema entitySchema) {
			CheckIsArgumentNull(entitySchema, "entitySchema");
			EntitySchemaColumnCollection columns = entitySchema.Columns;
			bool hasErrors = false;
			if (columns.Count == 0) {
				AddErrorValidationMessage("SchemaColumnsIsEmpty");
				return false;
			}
			if (string.IsNullOrEmpty(entitySchema.Name)) {
				AddErrorValidationMessage("UnspecifiedSchemaName");
				hasErrors = true;
			}
			if (entitySchema.PrimaryColumn == null) {
				AddErrorValidationMessage("UnspecifiedSchemaPrimaryKey");
				hasErrors = true;
			}
			foreach (EntitySchemaColumn column in columns) {
				if (!CheckObject(column) && !hasErrors) {
					hasErrors = true;
				}
			}
			foreach (EntitySchemaColumn column in columns) {
				if (!CheckDuplicateObjectNames(columns, column) && !hasErrors) {
					hasErrors = true;
				}
			}
			EntitySchemaIndexCollection indexes = entitySchema.Indexes;
			foreach (EntitySchemaIndex index in indexes) {
				if (!CheckObject(index) && !hasErrors) {
					hasErrors = true;
				}
			}
			foreach (EntitySchemaIndex index in indexes) {
				if (!CheckDuplicateObjectNames(indexes, index) && !hasErrors) {
					hasErrors = true;
				}
			}
			return !hasErrors;
		}

		/// <summary>
		/// Duplicates are removed and the collection's own order is applied first, so the order in
		/// which actions were added does not decide execution. Only selected actions run. A
		/// DBMetaActionValidationException stops the remaining actions and its message is recorded.
		/// Other exceptions propagate.
		/// </summary>
		public void ExecuteActions(DBMetaActionCollection actions) {
			actions.RemoveDuplicates();
			actions.Sort();
			try {
				foreach (DBMetaAction action in actions) {
					if (action.Selected) {
						action.Execute(ActionsConfig.Default);
					}
				}
			} catch (DBMetaActionValidationException e) {
				ValidationMessages.Add(e.ValidationMessage);
			}
		}

	#endregion

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
			MessageId = "1#",
			Justification = "Соответствует спецификации")]
		public void AddSysSettingsAddTriggerActions(DBMetaActionCollection actions, SysSettings sysSettings) {
			CheckIsArgumentNull(sysSettings, "sysSettings");
			if (sysSettings.IsInInserted) {
				return;
			}
			EntitySchema sysSettingsValueSchema = UserConnection.SystemEntitySchemaManager
				.GetInstanceByName("SysSettingsValue");
			string modifyTriggerName = DBEngine.GetTriggerName(sysSettingsValueSchema,
				TriggerBeforeInsertUpdateActionTriggerType);
			StringBuilder modifyTriggerBody = new StringBuilder(GetTriggerBody(sysSettingsValueSchema.Name,
				modifyTriggerName));
			var referenceSchemaList = new SysSettingsReferenceSchemaCollection(sysSettings.UserConnection) {
				ParentSysSettings = sysSettings
			};
			AddTriggerActionsAfterCreateSysSetting(actions, sysSettings, sysSettingsValueSchema, modifyTriggerName,
				modifyTriggerBody, referenceSchemaList);
		}

		/// <summary>
		/// After the SysSettingsValue trigger is handled, each referenced table's after-delete
		/// trigger is built fresh, or rebuilt by merging this setting's block into the existing
		/// body and queuing a drop first. A create action with the resulting body is always queued.
		/// </summary>
		private void AddTriggerActionsAfterCreateSysSetting(DBMetaActionCollection actions, SysSettings sysSettings,
				EntitySchema sysSettingsValueSchema, string modifyTriggerName, StringBuilder modifyTriggerBody,
				SysSettingsReferenceSchemaCollection referenceSchemaList)
		{
			AddTriggerActionsForCreateEditSysSettingsModifyTrigger(actions, sysSettings, sysSettingsValueSchema, modifyTriggerName, modifyTriggerBody, referenceSchemaList);
			foreach (SysSettingsReferenceSchema referenceSchema in referenceSchemaList) {
				EntitySchema referenceEntitySchema = referenceSchema.ReferenceSchema;
				string deleteTriggerName = DBEngine.GetTriggerName(referenceEntitySchema, TriggerType.AfterDelete);
				var deleteTriggerBody = new StringBuilder(GetTriggerBody(referenceEntitySchema.Name, deleteTriggerName));
				if (deleteTriggerBody.Length == 0) {
					DBEngine.BuildIntegrityCheckDeleteTriggerHeaderBody(deleteTriggerBody);
					DBEngine.BuildSysSettingsIntegrityCheckDeleteTriggerBody(deleteTriggerBody,
						referenceEntitySchema.Name, referenceEntitySchema.GetDBPrimaryColumnName(),
						sysSettings.Id);
					DBEngine.BuildIntegrityCheckDeleteTriggerFooterBody(deleteTriggerBody);
				} else {
					DBEngine.DeleteTriggerCreationKeywords(deleteTriggerBody, deleteTriggerName,
						referenceEntitySchema.Name);
					DBEngine.BuildEditSysSettingsIntegrityCheckDeleteTriggerBody(deleteTriggerBody, deleteTriggerName,
						referenceEntitySchema.Name, referenceEntitySchema.GetDBPrimaryColumnName(),
						sysSettings.Id);
					string afterDeleteTriggerName = DBEngine.GetTriggerName(referenceEntitySchema,
						TriggerType.AfterDelete);
					if (GetIsTriggerExist(referenceEntitySchema.Name, afterDeleteTriggerName)) {
						TriggerAction dropAfterDeleteTriggerAction = CreateTriggerAction(ActionModifyType.Delete,
							TriggerType.AfterDelete, referenceEntitySchema);
						InitializeTriggerQuery(dropAfterDeleteTriggerAction);
						actions.Add(dropAfterDeleteTriggerAction);
					}
				}
				TriggerAction createAfterDeleteTriggerAction = CreateTriggerAction(ActionModifyType.Create,
					TriggerType.AfterDelete, referenceEntitySchema);
				createAfterDeleteTriggerAction.TriggerBody = deleteTriggerBody.ToString();
				InitializeTriggerQuery(createAfterDeleteTriggerAction);
				actions.Add(createAfterDeleteTriggerAction);
			}
		}

		/// <summary>
		/// Only tables that already have an after-delete trigger are touched. The existing body is
		/// edited for this setting and the old trigger is dropped. A new trigger is created only if
		/// integrity check blocks remain in the body, so a table with none left ends up without the
		/// trigger.
		/// </summary>
		private void AddActionsForRegenerateAfterDeleteTriggers(DBMetaActionCollection actions,
			SysSettings sysSettings, SysSettingsReferenceSchemaCollection referenceSchemaList)
		{
			foreach (SysSettingsReferenceSchema referenceSchema in referenceSchemaList) {
				EntitySchema referenceEntitySchema = referenceSchema.ReferenceSchema;
				string deleteTriggerName = DBEngine.GetTriggerName(referenceEntitySchema, TriggerType.AfterDelete);
				var deleteTriggerBody =
					new StringBuilder(GetTriggerBody(referenceEntitySchema.Name, deleteTriggerName));
				if (deleteTriggerBody.Length == 0) {
					continue;
				}
				DBEngine.DeleteTriggerCreationKeywords(deleteTriggerBody, deleteTriggerName,
					referenceEntitySchema.Name);
				DBEngine.BuildEditSysSettingsIntegrityCheckDeleteTriggerBody(deleteTriggerBody, deleteTriggerName,
					referenceEntitySchema.Name, referenceEntitySchema.GetDBPrimaryColumnName(),
					sysSettings.Id);
				string afterDeleteTriggerName = DBEngine.GetTriggerName(referenceEntitySchema,
					TriggerType.AfterDelete);
				if (GetIsTriggerExist(referenceEntitySchema.Name, afterDeleteTriggerName)) {
					TriggerAction dropAfterDeleteTriggerAction = CreateTriggerAction(ActionModifyType.Delete,
						TriggerType.AfterDelete, referenceEntitySchema);
					InitializeTriggerQuery(dropAfterDeleteTriggerAction);
					actions.Add(dropAfterDeleteTriggerAction);
				}
				if (DBEngine.TriggerBodyHasIntegrityCheckBlocks(deleteTriggerBody)) {
					TriggerAction createAfterDeleteTriggerAction = CreateTriggerAction(ActionModifyType.Create,
						TriggerType.AfterDelete, referenceEntitySchema);
					createAfterDeleteTriggerAction.TriggerBody = deleteTriggerBody.ToString();
					InitializeTriggerQuery(createAfterDeleteTriggerAction);
					actions.Add(createAfterDeleteTriggerAction);
				}
			}
		}

	#region Add DBMetaAction

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
			MessageId = "1#",
			Justification = "Соответствует спецификации")]
		public void AddEntitySchemaDeletingActions(DBMetaActionCollection actions,
				EntitySchema entitySchema) {
			CheckIsArgumentNull(entitySchema, "entitySchema");
			if (entitySchema.ExtendParent) {
				InternalAddExtendEntitySchemaDeletingAction(actions, entitySchema);
			} else {
				InternalAddEntitySchemaDeletingAction(actions, entitySchema);
			}
		}

		/// <summary>
		/// When the DB table name differs from the schema name, the old name is kept so the SQL
		/// targets the existing table. Alongside the column drop, it queues deletion of the
		/// column's own index, other indexes containing it, its foreign key, and ImageLookup
		/// triggers.
		/// </summary>
		public virtual void AddColumnDeletingActions(DBMetaActionCollection actions, EntitySchema entitySchema,
				string entitySchemaName, EntitySchemaColumn entitySchemaColumn) {
			ColumnAction action = CreateColumnAction(ActionModifyType.Delete, entitySchema, entitySchemaColumn);
			if (string.CompareOrdinal(entitySchema.Name, entitySchemaName) != 0) {
				action.OldEntitySchemaName = entitySchemaName;
			}
			InitializeColumnQuery(action);
			actions.Add(action);
			AddColumnIndexDeletingActions(actions, action);
			AddColumnIndexesDeletingActions(actions, action);
			AddForeignKeyDeletingAction(actions, action);
			AddImageLookupTriggersDeletingActions(actions, entitySchema, entitySchemaColumn);
		}

		/// <summary>
		/// Only lookup columns can hold a foreign key. Other columns add nothing.
		/// </summary>
		public void AddForeignKeyDeletingActions(DBMetaActionCollection actions, EntitySchema entitySchema,
				EntitySchemaColumn entitySchemaColumn) {
			CheckIsArgumentNull(entitySchema, "entitySchema");
			CheckIsArgumentNull(entitySchemaColumn, "entitySchemaColumn");
			if (entitySchemaColumn.IsLookupType) {
				AddForeignKeyDeletingAction(actions, entitySchema, entitySchema.Name, entitySchemaColumn,
					entitySchemaColumn.ColumnValueName);
			}
		}

		/// <summary>
		/// Skipped when there are no stored meta properties for the table and the table does not
		/// exist, so deleting an already absent schema queues nothing.
		/// </summary>
		private void InternalAddEntitySchemaDeletingAction(DBMetaActionCollection actions,
				EntitySchema entitySchema) {
			EntitySchemaAction action = CreateEntitySchemaAction(ActionModifyType.Delete, entitySchema);
			DBMetaPropertyCollection properties = DBMetaEngine.ReadMetaProperties(action);
			if (properties.Count == 0 && !GetIsEntitySchemaExist(entitySchema.Name)) {
				return;
			}
			InitializeEntitySchemaQuery(action);
			actions.Add(action);
		}

		/// <summary>
		/// Only columns whose CreatedInSchemaUId equals the schema's RealUId are deleted. Inherited
		/// columns stay.
		/// </summary>
		private void InternalAddExtendEntitySchemaDeletingAction(DBMetaActionCollection actions,
				EntitySchema entitySchema) {
			Guid schemaUId = entitySchema.RealUId;
			foreach (EntitySchemaColumn column in entitySchema.Columns) {
				if (column.CreatedInSchemaUId != schemaUId) {
					continue;
				}
				AddColumnDeletingActions(actions, entitySchema, entitySchema.Name, column);
			}
		}

		protected static void CheckIsArgumentNull(object value, string name) {
			if (value == null) {
				throw new ArgumentNullException(name);
			}
		}

		/// <summary>
		/// Finds a queued index Create with the same name. The string comparison is ordinal.
		/// </summary>
		private bool GetIsIndexActionCreated(DBMetaActionCollection actions, string name) {
			foreach (DBMetaAction item in actions) {
				if (item.ActionType == ActionType.Index && item.ActionModifyType == ActionModifyType.Create) {
					if (((IndexAction)item).IndexName == name) {
						return true;
					}
				}
			}
			return false;
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
			MessageId = "0#1#",
			Justification = "Соответствует спецификации")]
		private void InstallSchemaDBStructure(EntitySchema entitySchema, DBMetaActionCollection actions,
				bool forceUpdateStructure) {
			if (!forceUpdateStructure && EntitySchemaComparer.IsEqualToDbStructure(entitySchema)) {
				return;
			}
			AddEntitySchemaSavingActions(actions, entitySchema, false);
		}

		/// <summary>
		/// Uses the old table name when the table is being renamed. If a text column is shrinking
		/// and existing values are longer than the new size, it throws before any action is queued.
		/// Otherwise the engine-specific method adds the parameter changes.
		/// </summary>
		protected virtual void AddColumnEditingActions(DBMetaActionCollection actions, IDataReader dataReader,
				ColumnAction columnAction, DBMetaPropertyCollection existingProperties) {
			string entitySchemaName = columnAction.EntitySchemaName;
			if (!string.IsNullOrEmpty(columnAction.OldEntitySchemaName)) {
				entitySchemaName = columnAction.OldEntitySchemaName;
			}
			EntitySchemaColumn sourceColumn = columnAction.EntitySchemaColumn;
			string columnName = columnAction.ColumnName;
			var dbDataValueType = CreateDBDataValueType(dataReader);
			DataValueType columnDataValueType = sourceColumn.DataValueType;
			if (CheckIfDataWillBeTruncated(entitySchemaName, columnName, dbDataValueType, columnDataValueType)) {
				throw new Exception(string.Format(
					new LocalizableString(_resourceManagerName, "DBMetaScript.Exceptions.DataCanBeTruncatedMessage"),
					columnName, entitySchemaName));
			}
			AddColumnParametersToActions(actions, dataReader, columnAction, existingProperties, dbDataValueType,
				columnDataValueType, entitySchemaName);
		}

		/// <summary>
		/// Uses old table and column names when renaming. With no foreign key in the DB, it creates
		/// one and validates dangling references. If the column is no longer a strong lookup, the
		/// key is dropped. If the key points at another table or column, it drops, recreates and
		/// validates. If only its name differs, it renames.
		/// </summary>
		protected void AddForeignKeyEditingActions(DBMetaActionCollection actions, IDataReader dataReader,
				ColumnAction columnAction) {
			EntitySchema entitySchema = columnAction.EntitySchema;
			EntitySchemaColumn sourceColumn = columnAction.EntitySchemaColumn;
			string schemaName = columnAction.EntitySchemaName;
			ForeignKeyAction foreignKeyCreatingAction = CreateForeignKeyAction(entitySchema, sourceColumn);
			if (!string.IsNullOrEmpty(columnAction.OldEntitySchemaName)) {
				schemaName = foreignKeyCreatingAction.OldEntitySchemaName = columnAction.OldEntitySchemaName;
			}
			string columnName = columnAction.ColumnName;
			if (StringUtilities.IsNotNullOrEmpty(columnAction.OldColumnName)) {
				foreignKeyCreatingAction.OldColumnName = columnAction.OldColumnName;
				columnName = columnAction.OldColumnName;
			}
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader fkDataReader = GetForeignKeyDataReader(dbExecutor, schemaName, columnName)) {
					if (!fkDataReader.Read()) {
						AddForeignKeyCreatingActions(actions, entitySchema, sourceColumn);
						AddDanglingReferenceValidateSavingActions(actions, dataReader, columnAction);
						return;
					}
					if (!sourceColumn.IsLookupType || sourceColumn.IsWeakReference) {
						AddForeignKeyDeletingActions(actions, columnAction);
						return;
					}
					if (!GetIsForeignKeyEqual(fkDataReader, sourceColumn)) {
						AddForeignKeyDeletingActions(actions, columnAction);
						AddForeignKeyCreatingActions(actions, entitySchema, sourceColumn);
						AddDanglingReferenceValidateSavingActions(actions, dataReader, columnAction);
						return;
					}
					string foreignKeyNameFromMeta = DBUtilities.GetColumnValue<string>(
						fkDataReader, "FOREIGN_KEY_NAME");
					if (string.CompareOrdinal(foreignKeyNameFromMeta, foreignKeyCreatingAction.ConstraintName) != 0) {
						AddForeignKeyRenamingActions(actions, columnAction, foreignKeyNameFromMeta);
					}
				}
			}
		}

		/// <summary>
		/// Forces the action to Edit and adds every non-virtual column whose DB name is missing
		/// from the table, with an exact case-sensitive match. The action is queued only when at
		/// least one column is new.
		/// </summary>
		protected void AddCreateNotExistColumnActions(DBMetaActionCollection actions,
				EntitySchemaAction entitySchemaAction) {
			entitySchemaAction.ActionModifyType = ActionModifyType.Edit;
			EntitySchema entitySchema = entitySchemaAction.EntitySchema;
			EntitySchemaColumnCollection columns = GetEntitySchemaColumns(entitySchema);
			List<string> dbColumnNames = GetDBColumnNames(entitySchema.Name);
			foreach (EntitySchemaColumn column in columns) {
				if (!column.IsVirtual && !dbColumnNames.Contains(column.ColumnValueName)) {
					entitySchemaAction.NewColumns.Add(column);
				}
			}
			if (entitySchemaAction.NewColumns.Count > 0) {
				InitializeEntitySchemaQuery(entitySchemaAction);
				actions.Add(entitySchemaAction);
			}
		}

		/// <summary>
		/// Only text-to-text changes that reduce the size are checked. The longest stored value is
		/// read with MAX(LEN(col)). If the DB column is 250 wide, the new size is 50 and the
		/// longest value is 80, the result is true and the caller throws.
		/// </summary>
		protected bool CheckIfDataWillBeTruncated(string entitySchemaName, string columnName,
				DataValueType dbDataValueType, DataValueType dataValueType)
		{
			if (dbDataValueType is TextDataValueType textDbDataValueType && dataValueType is TextDataValueType
					textDataValueType && CheckIfColumnSizeIsReduced(textDbDataValueType, textDataValueType))
			{
				int actualMaxLength = new Select(UserConnection).Column(Func.Max(Func.Len(columnName)))
					.From(entitySchemaName).ExecuteScalar<int>();
				int newColumnLimitedSize = textDataValueType.Size;
				return actualMaxLength > newColumnLimitedSize;
			}
			return false;
		}

		/// <summary>
		/// A new unlimited size never reduces. Equal sizes are not a reduction. Otherwise it is a
		/// reduction when the new size is smaller or the DB column is unlimited. DB unlimited to
		/// new 100 gives true, and DB 100 to new 200 gives false.
		/// </summary>
		private bool CheckIfColumnSizeIsReduced(TextDataValueType textDbDataValueType,
			TextDataValueType textDataValueType)
		{
			if (textDataValueType is null || textDataValueType.IsMaxSize) {
				return false;
			}
			return textDbDataValueType is not null && textDataValueType.Size != textDbDataValueType.Size
				&& (textDataValueType.Size < textDbDataValueType.Size || textDbDataValueType.IsMaxSize);
		}

		protected void CheckIsArgumentNullOrEmpty(string value, string name) {
			if (string.IsNullOrEmpty(value)) {
				throw new ArgumentNullOrEmptyException(name);
			}
		}

		/// <summary>
		/// Warning for SetDefValue actions on a column in an index. Both texts take their
		/// placeholders from the action's properties.
		/// </summary>
		protected void AddUniqueIndexExistWarningMessage(DBMetaAction action) {
			string locMessage = StringUtilities.FormatByObjProperties(new LocalizableString(_resourceManagerName,
				"DBMetaScript.SetColumnValueAction.UniqueIndexExistWarningMessage"), action);
			string locShortMessage = StringUtilities.FormatByObjProperties(new LocalizableString(_resourceManagerName,
				"DBMetaScript.SetColumnValueAction.UniqueIndexExistShortWarningMessage"), action);
			ValidationMessages.Add(MessageType.Warning, action, locMessage, locShortMessage);
		}
		
		/// <summary>
		/// Applies only when the data value type name is exactly "ImageLookup". Both triggers are
		/// added, and each is skipped if it already exists.
		/// </summary>
		protected void AddImageLookupTriggersCreatingActions(DBMetaActionCollection actions, EntitySchema entitySchema,
				EntitySchemaColumn column) {
			if (column.DataValueType.Name != "ImageLookup") {
				return;
			}
			AddImageLookupTriggerCreatingActions(actions, entitySchema, column, TriggerType.AfterInsertUpdate);
			AddImageLookupTriggerCreatingActions(actions, entitySchema, column, TriggerType.AfterDelete);
		}

		/// <summary>
		/// A schema without a primary column never reports a match.
		/// </summary>
		protected bool GetIsPrimaryColumn(EntitySchema entitySchema, EntitySchemaColumn entitySchemaColumn) {
			EntitySchemaColumn primaryColumn = entitySchema.PrimaryColumn;
			return primaryColumn != null && primaryColumn.Equals(entitySchemaColumn);
		}

		/// <summary>
		/// Cached per instance and rebound to the table name on later calls.
		/// </summary>
		protected IDataReader GetIndexesDataReader(DBExecutor dbExecutor, string entitySchemaName) {
			if (_indexesQuery == null) {
				_indexesQuery = new CustomQuery(UserConnection, DBEngine.GetIndexesQuerySqlText())
					.InternalWithParameter("EntitySchemaName", entitySchemaName);
				AddDBSchemaNameParameter(_indexesQuery);
			} else {
				QueryParameter entitySchemaNameParam = _indexesQuery.Parameters.FindByName("EntitySchemaName");
				entitySchemaNameParam.Value = entitySchemaName;
			}
			return _indexesQuery.InternalExecuteReader(dbExecutor);
		}

		/// <summary>
		/// Cached per instance. Table and column names are rebound on later calls.
		/// </summary>
		protected IDataReader GetColumnIndexesDataReader(DBExecutor dbExecutor, string entitySchemaName,
				string columnName) {
			if (_columnIndexesQuery == null) {
				_columnIndexesQuery = new CustomQuery(UserConnection, DBEngine.GetColumnIndexesQuerySqlText())
					.InternalWithParameter("EntitySchemaName", entitySchemaName)
					.InternalWithParameter("ColumnName", columnName);
				AddDBSchemaNameParameter(_columnIndexesQuery);
			} else {
				QueryParameter entitySchemaNameParam = _columnIndexesQuery.Parameters.FindByName("EntitySchemaName");
				QueryParameter columnNameParam = _columnIndexesQuery.Parameters.FindByName("ColumnName");
				entitySchemaNameParam.Value = entitySchemaName;
				columnNameParam.Value = columnName;
			}
			return _columnIndexesQuery.InternalExecuteReader(dbExecutor);
		}

		/// <summary>
		/// True when the column's own index is unique. Otherwise it scans the schema's indexes for
		/// one that lists this column, compared by reference.
		/// </summary>
		protected bool GetIsUniqueIndexContainColumn(EntitySchema entitySchema,
				EntitySchemaColumn entitySchemaColumn) {
			if (entitySchemaColumn.IsIndexed && entitySchemaColumn.Index.IsUnique) {
				return true;
			}
			foreach (EntitySchemaIndex entitySchemaIndex in entitySchema.Indexes) {
				foreach (EntitySchemaIndexColumn indexColumn in entitySchemaIndex.Columns) {
					EntitySchemaColumn column = indexColumn.Column;
					if (column != null && column == entitySchemaColumn) {
						return true;
					}
				}
			}
			return false;
		}
		
		/// <summary>
		/// Runs engine-built SQL text directly, not a parameterized query. A missing row gives
		/// false, and otherwise the Result column is mapped to ValidateResult and true means
		/// FirstChain.
		/// </summary>
		protected bool GetIsTextColumnContainGuid(string entitySchemaName, string columnName) {
			string query = DBEngine.GetIsTextColumnContainGuidQuerySqlText(entitySchemaName, columnName);
			using (var dbExecutor = UserConnection.EnsureDBConnection()) {
				using (var dataReader = dbExecutor.InternalExecuteReader(query)) {
					if (!dataReader.Read()) {
						return false;
					}
					int ordinal = dataReader.GetOrdinal("Result");
					var value = GetTypedValue<ValidateResult>(dataReader.GetValue(ordinal));
					return value == ValidateResult.FirstChain;
				}
			}
		}

		/// <summary>
		/// Same two sources as GetPrimaryColumnName. It returns CONSTRAINT_NAME from the first row,
		/// or null when there is no key or the name is NULL.
		/// </summary>
		protected string GetPrimaryKeyNameFromDB(string entitySchemaName) {
			if (GlobalAppSettings.UseDbStructureReader) {
				return DbStructureReader.GetTablePrimaryKey(entitySchemaName)?.ConstraintName;
			}
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader dataReader = GetPrimaryKeyDataReader(dbExecutor, entitySchemaName)) {
					if (!dataReader.Read()) {
						return null;
					}
					int ordinal = dataReader.GetOrdinal("CONSTRAINT_NAME");
					return dataReader.IsDBNull(ordinal) ? null : dataReader.GetString(ordinal);
				}
			}
		}

		/// <summary>
		/// Looks for a queued index action of the given modify type whose name matches the index
		/// name ordinally.
		/// </summary>
		protected bool GetIsActionExist(DBMetaActionCollection actions, ActionModifyType actionModifyType,
				EntitySchemaIndex entitySchemaIndex) {
			foreach (DBMetaAction item in actions) {
				if (item.ActionType != ActionType.Index || item.ActionModifyType != actionModifyType) {
					continue;
				}
				if (string.CompareOrdinal((item as IndexAction).IndexName, entitySchemaIndex.Name) == 0) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The cache for schemaName lives only while action runs and is removed in finally, even
		/// when action throws. A nested call for the same name replaces the outer cache and then
		/// removes it, leaving the rest of the outer call without one.
		/// </summary>
		protected void ExecuteWithDBElementCache(string schemaName, Action action) {
			_schemaDBElementCache[schemaName] = CreateDBStructureElementCache(schemaName);
			try {
				action();
			} finally {
				_schemaDBElementCache.Remove(schemaName);
			}
		}

		/// <summary>
		/// Produces SELECT CASE WHEN COUNT(*) &gt; 0 THEN -1 ELSE 0 END AS Result FROM (SELECT cols
		/// FROM t GROUP BY cols HAVING COUNT(*) &gt; 1) SubSelect, so -1 means duplicates exist.
		/// The grouping columns are added after the outer query is built, which works because the
		/// outer query holds the same subSelect object.
		/// </summary>
		protected IParametrizedQuery GetUniqueDataValidateQuery(string entitySchemaName, params string[] columnNames) {
			var subSelect = new Select(UserConnection)
				.From(entitySchemaName)
				.Having(Func.Count(Column.Asterisk())).IsGreater(Column.Const(1)) as Select;
			// CASE WHEN COUNT(*) > 0 THEN -1 ELSE 0 END
			var caseExpression = new QueryCase();
			var innerQueryCondition = new QueryCondition(QueryConditionType.Greater) {
				LeftExpression = new QueryColumnExpression(Func.Count(Column.Asterisk()))
			};
			innerQueryCondition.RightExpressions.Add(Column.Const(0));
			caseExpression.AddWhenItem(innerQueryCondition, Column.Const(-1));
			caseExpression.ElseExpression = Column.Const(0);
			var query = new Select(UserConnection)
				.Column(caseExpression).As("Result")
				.From(subSelect).As("SubSelect");
			foreach (string columnName in columnNames) {
				subSelect.Columns.Add(columnName);
				subSelect.GroupByItems.Add(columnName);
			}
			return query;
		}

		/// <summary>
		/// Text columns are passed to the engine as non-numeric, and Guid columns as numeric. Any
		/// other type, such as integer, gets no query and null is returned, which callers treat
		/// specially.
		/// </summary>
		protected IParametrizedQuery GetDanglingReferenceValidateQuery(string childSchemaName,
				string childColumnName, string parentSchemaName,
				string parentColumnName, DataValueType dataValueType) {
			bool isNumericColumn = true;
			if (dataValueType is TextDataValueType) {
				isNumericColumn = false;
			}
			if (!isNumericColumn || dataValueType is GuidDataValueType) {
				string query = DBEngine.GetDanglingReferenceQuerySqlText(childSchemaName, childColumnName,
					parentSchemaName, parentColumnName, isNumericColumn);
				return new CustomQuery(UserConnection, query);
			}
			return null;
		}

		/// <summary>
		/// Returns 0 when any row holds NULL in the column and 1 when none do.
		/// </summary>
		protected virtual IParametrizedQuery GetNotNullColumnValidateQuery(string entitySchemaName,
				string columnName) {
			// CASE WHEN COUNT(*) > 0 THEN 0 ELSE 1 END
			var caseExpression = new QueryCase();
			var innerQueryCondition = new QueryCondition(QueryConditionType.Greater) {
				LeftExpression = new QueryColumnExpression(Func.Count(Column.Asterisk()))
			};
			innerQueryCondition.RightExpressions.Add(Column.Const(0));
			caseExpression.AddWhenItem(innerQueryCondition, Column.Const(0));
			caseExpression.ElseExpression = Column.Const(1);
			return new Select(UserConnection)
				.Column(caseExpression).As("Result")
				.From(entitySchemaName)
				.AddCondition(columnName, LogicalOperation.And).IsNull();
		}

		/// <summary>
		/// Binds the stored procedure's inputs and declares Result as an integer output parameter.
		/// Subclasses may override the names or types.
		/// </summary>
		protected virtual void InitializeModifyTypeValidateQueryParameters(QueryParameterCollection parameters,
				string entitySchemaName, string columnName, string dataValueTypeName) {
			parameters.Add("EntitySchemaName", entitySchemaName);
			parameters.Add("SourceColumnName", columnName);
			parameters.Add("NewColumnDataType", dataValueTypeName);
			parameters.AddOut("Result", "Integer");
		}

		/// <summary>
		/// The destination column's SQL type text is rendered by its DBDataValueType and passed to
		/// tsp_CanConvertData in the engine's system package. The destination's data value type
		/// must therefore be a DBDataValueType.
		/// </summary>
		protected IParametrizedQuery GetModifyColumnTypeValidateQuery(string entitySchemaName,
				EntitySchemaColumn sourceColumn, EntitySchemaColumn destinationColumn) {
			var parameters = new QueryParameterCollection();
			var destinationColumnTypeStringBuilder = new StringBuilder();
			(destinationColumn.DataValueType as DBDataValueType).BuildSqlText(destinationColumnTypeStringBuilder,
				DBEngine);
			InitializeModifyTypeValidateQueryParameters(parameters, entitySchemaName, sourceColumn.ColumnValueName,
				destinationColumnTypeStringBuilder.ToString());
			var query = new StoredProcedure(UserConnection, "tsp_CanConvertData").WithParameters(parameters) as
				StoredProcedure;
			query.PackageName = DBEngine.SystemPackageName;
			return query;
		}

		/// <summary>
		/// Calls tsp_ConvertData with source and destination column names, the destination type
		/// name and SetDefValue as operation. The three default-value parameters are passed as
		/// typed nulls.
		/// </summary>
		protected IParametrizedQuery GetModifyColumnTypeQuery(string entitySchemaName,
				EntitySchemaColumn sourceColumn, EntitySchemaColumn destinationColumn) {
			var parameters = new QueryParameterCollection();
			parameters.Add("EntitySchemaName", entitySchemaName);
			parameters.Add("SourceColumnName", sourceColumn.ColumnValueName);
			parameters.Add("DestinationColumnName", destinationColumn.ColumnValueName);
			DataValueType destinationDataValueType = destinationColumn.DataValueType;
			parameters.Add("DestinationColumnTypeName", destinationDataValueType.Name);
			parameters.Add("OperationType", SetColumnValueActionType.SetDefValue);
			parameters.Add("DefTextValue", null, "Text");
			parameters.Add("DefNumericValue", null, "Float");
			parameters.Add("DefDateTimeValue", null, "DateTime");
			var query = new StoredProcedure(UserConnection, "tsp_ConvertData").WithParameters(parameters) as
				StoredProcedure;
			query.PackageName = DBEngine.SystemPackageName;
			return query;
		}

		/// <summary>
		/// LookupToText takes the reference table from the source column and always uses
		/// SetDefValue. TextToLookup takes it from the destination column and adds new referenced
		/// records or writes an empty Guid, depending on isAddNewRecords. The reference schema must
		/// have a primary display column, whose DB name is passed to the procedure.
		/// </summary>
		protected IParametrizedQuery GetModifyLookupColumnTypeQuery(ModifyLookupColumnDirectionType directionType,
				string entitySchemaName, EntitySchemaColumn sourceColumn, EntitySchemaColumn destinationColumn,
				bool isAddNewRecords) {
			ModifyLookupColumnOperationType operationType;
			EntitySchema referencedEntitySchema;
			if (directionType == ModifyLookupColumnDirectionType.LookupToText) {
				referencedEntitySchema = sourceColumn.ReferenceSchema;
				operationType = ModifyLookupColumnOperationType.SetDefValue;
			} else {
				referencedEntitySchema = destinationColumn.ReferenceSchema;
				operationType = isAddNewRecords ? ModifyLookupColumnOperationType.AddNewRecords :
					ModifyLookupColumnOperationType.SetEmptyGuid;
			}
			var parameters = new QueryParameterCollection();
			parameters.Add("EntitySchemaName", entitySchemaName);
			parameters.Add("SourceColumnName", sourceColumn.ColumnValueName);
			parameters.Add("DestinationColumnName", destinationColumn.ColumnValueName);
			parameters.Add("ReferencedSchemaName", referencedEntitySchema.Name);
			parameters.Add("ReferencedSchemaDisplayColumnName", referencedEntitySchema.PrimaryDisplayColumn
				.ColumnValueName);
			parameters.Add("DirectionType", directionType);
			parameters.Add("OperationType", operationType);
			parameters.Add("DefValue", null, "Guid");
			var query = new StoredProcedure(UserConnection, "tsp_ConvertLookupData").WithParameters(parameters) as
				StoredProcedure;
			query.PackageName = DBEngine.SystemPackageName;
			return query;
		}

		/// <summary>
		/// Copies the column and gives it a unique generated name derived from "COL", the schema
		/// UId and the column UId, recorded as created in this schema.
		/// </summary>
		protected EntitySchemaColumn CreateTemporaryColumn(EntitySchema entitySchema,
				EntitySchemaColumn entitySchemaColumn) {
			var result = new EntitySchemaColumn(entitySchemaColumn);
			string name = DBUtilities.GetUniqueDBObjectName("COL", entitySchema.UId, entitySchemaColumn.UId);
			result.CreatedInSchemaUId = entitySchema.UId;
			result.Name = name;
			return result;
		}

		/// <summary>
		/// Resolves old table and column names first. Stored meta properties override the UId, data
		/// type and reference schema UId. A lookup with no stored reference falls back to the DB
		/// foreign key. Lookup names lose the reference primary key suffix: "AccountId" with
		/// primary "Id" gives "Account".
		/// </summary>
		protected EntitySchemaColumn CreateColumn(DataValueType dataValueType,
				DBMetaPropertyCollection existingProperties, ColumnAction columnAction) {
			EntitySchemaColumn sceCurColumn = columnAction.EntitySchemaColumn;
			string entitySchemaName = columnAction.EntitySchemaName;
			if (!string.IsNullOrEmpty(columnAction.OldEntitySchemaName)) {
				entitySchemaName = columnAction.OldEntitySchemaName;
			}
			string columnName = columnAction.ColumnName;
			if (!string.IsNullOrEmpty(columnAction.OldColumnName)) {
				columnName = columnAction.OldColumnName;
			}
			Guid uId = sceCurColumn.UId;
			Guid referenceSchemaUId = Guid.Empty;
			if (existingProperties != null) {
				DBMetaProperty uidDBMetaProperty = existingProperties.FindByName("TS.EntitySchemaColumn.UId");
				if (uidDBMetaProperty != null) {
					uId = new Guid(uidDBMetaProperty.Value);
				}
				DBMetaProperty dataValueTypeMetaProperty = existingProperties.FindByName(
					"TS.EntitySchemaColumn.DataValueType");
				if (dataValueTypeMetaProperty != null) {
					dataValueType = UserConnection.DataValueTypeManager.GetInstanceByName(
						dataValueTypeMetaProperty.Value);
				}
				// A lookup type may come from the stored DataValueType property, so the reference
				// UId is read only after that override.
				if (dataValueType.IsLookup) {
					DBMetaProperty referenceSchemaUIdMetaProperty = existingProperties.FindByName(
						"TS.EntitySchemaColumn.ReferenceSchemaUId");
					if (referenceSchemaUIdMetaProperty != null) {
						referenceSchemaUId = new Guid(referenceSchemaUIdMetaProperty.Value);
					}
				}
			}
			if (dataValueType.IsLookup) {
				Guid emptyGuid = Guid.Empty;
				if (emptyGuid.Equals(referenceSchemaUId)) {
					using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
						using (IDataReader fkDataReader = GetForeignKeyDataReader(dbExecutor, entitySchemaName,
								columnName)) {
							if (fkDataReader.Read()) {
								referenceSchemaUId = UserConnection.DBTypeConverter.DBValueToGuid(
									fkDataReader["REFERENCED_TABLE_NAME"]);
							}
						}
					}
				}
			}
			var result = new EntitySchemaColumn(columnAction.EntitySchema, dataValueType) {
				UId = uId,
				Caption = sceCurColumn.Caption
			};
			if (result.IsLookupType) {
				result.ReferenceSchemaUId = referenceSchemaUId;
				EntitySchema referenceEntitySchema = result.ReferenceSchema;
				string primaryColumnName = referenceEntitySchema?.PrimaryColumn?.ColumnValueName
					?? _defaultPrimaryColumnName;
				result.Name = columnName.EndsWith(primaryColumnName, StringComparison.Ordinal) ?
					columnName.Remove(columnName.Length - primaryColumnName.Length) :
					columnName;
			} else {
				result.Name = columnName;
			}
			return result;
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
			Justification="Соответствует спецификации")]
		protected EntitySchemaColumn CreateColumn(string entitySchemaName, string columnName,
				EntitySchema entitySchema = null) {
			DataValueType dataValueType;
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader dataReader = GetColumnDataReader(dbExecutor, entitySchemaName, columnName)) {
					if (!dataReader.Read()) {
						return null;
					}
					dataValueType = CreateDBDataValueType(dataReader);
				}
			}
			var columnAction = CreateColumnAction(null, null);
			columnAction.EntitySchemaName = entitySchemaName;
			columnAction.ColumnName = columnName;
			// The action carries no schema or column objects, so the meta properties are looked up
			// by table and column name only.
			DBMetaPropertyCollection existingProperties = DBMetaEngine.ReadMetaPropertiesByName(columnAction);
			Guid uId = Guid.NewGuid();
			LocalizableString caption = null;
			Guid referenceSchemaUId = Guid.Empty;
			if (existingProperties.Count > 0) {
				DBMetaProperty uidDBMetaProperty = existingProperties.FindByName("TS.EntitySchemaColumn.UId");
				if (uidDBMetaProperty != null) {
					uId = new Guid(uidDBMetaProperty.Value);
				}
				DBMetaProperty dataValueTypeMetaProperty = existingProperties.FindByName(
					"TS.EntitySchemaColumn.DataValueType");
				if (dataValueTypeMetaProperty != null) {
					dataValueType = UserConnection.DataValueTypeManager.GetInstanceByName(
						dataValueTypeMetaProperty.Value);
				}
				if (dataValueType.IsLookup) {
					DBMetaProperty referenceSchemaUIdMetaProperty = existingProperties.FindByName(
						"TS.EntitySchemaColumn.ReferenceSchemaUId");
					if (referenceSchemaUIdMetaProperty != null) {
						referenceSchemaUId = new Guid(referenceSchemaUIdMetaProperty.Value);
					}
				}		
				DBMetaProperty dbMetaProperty = existingProperties.FindByName("TS.EntitySchemaColumn.Caption");
				if (dbMetaProperty != null) {
					caption = (LocalizableString)LocalizableStringDBMetaTypeConverter.ConvertFromString(
						dbMetaProperty.Value);
				}
			}
			if (dataValueType.IsLookup) {
				Guid emptyGuid = Guid.Empty;
				if (emptyGuid.Equals(referenceSchemaUId)) {
					using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
						using (IDataReader fkDataReader = GetForeignKeyDataReader(dbExecutor, entitySchemaName,
								columnName)) {
							if (fkDataReader.Read()) {
								referenceSchemaUId = UserConnection.DBTypeConverter.DBValueToGuid(
									fkDataReader["REFERENCED_TABLE_NAME"]);
							}
						}
					}
				}
			}
			// A throwaway system schema is used as owner when no schema is supplied, since the
			// column constructor needs one.
			if (columnAction.EntitySchema == null) {
				columnAction.EntitySchema = entitySchema ?? new EntitySchema(UserConnection.SystemEntitySchemaManager);
			}
			var result = new EntitySchemaColumn(columnAction.EntitySchema, dataValueType) {
				UId = uId,
				Caption = caption,
				IsDeserializedFromMetaData = entitySchema?.IsDeserializedFromMetaData ?? true
			};
			// A lookup matching the schema's hierarchy column references its own schema. Other
			// lookups get the schema manager name chosen by whether the system manager knows the
			// reference UId.
			if (result.IsLookupType) {
				if (entitySchema != null && entitySchema.HierarchyColumn != null
					&& entitySchema.HierarchyColumn.UId.Equals(result.UId))
				{
					result.ReferenceSchema = entitySchema;
				} else {
					EntitySchema instanceByUId = UserConnection.SystemEntitySchemaManager.FindInstanceByUId(referenceSchemaUId);
					result.EntitySchemaManagerName = instanceByUId == null
						? nameof(UserConnection.EntitySchemaManager)
						: nameof(UserConnection.SystemEntitySchemaManager);
					result.ReferenceSchemaUId = referenceSchemaUId;
				}
				EntitySchema referenceEntitySchema;
				// The reference schema is taken from the supplied schema's column when cached
				// reference schemas are enabled, otherwise from metadata. Lookup by UId is the
				// last fallback.
				if (GlobalAppSettings.UseCachedReferenceSchemas) {
					referenceEntitySchema = entitySchema?.Columns.FindByColumnValueName(columnName)?.ReferenceSchema;
				} else {
					referenceEntitySchema = result.EntitySchemaManager.FindInstanceFromMetaData(
						result.ReferenceSchemaUId);
				}
				if (referenceEntitySchema == null) {
					referenceEntitySchema = result.EntitySchemaManager.FindInstanceByUId(result.ReferenceSchemaUId);
				}
				string primaryColumnName = _defaultPrimaryColumnName;
				if (referenceEntitySchema != null) {
					primaryColumnName = referenceEntitySchema.PrimaryColumn.ColumnValueName;
				}
				result.Name = columnName.EndsWith(primaryColumnName, StringComparison.Ordinal) ?
					columnName.Remove(columnName.Length - primaryColumnName.Length) :
					columnName;
				// В случае, если свойства лукапа не указаны, то устанавливаем колонку в реальное значение.
				if (referenceEntitySchema == null) {
					result.ColumnValueName = columnName;
				}
			} else {
				result.Name = columnName;
			}
			return result;
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
			MessageId = "1#",
			Justification = "Соответствует спецификации")]
		protected ValidateAction CreateValidateAction(EntitySchema entitySchema,
				EntitySchemaColumn entitySchemaColumn) {
			CheckIsArgumentNull(entitySchema, "entitySchema");
			return new ValidateAction(UserConnection) {
				EntitySchema = entitySchema,
				EntitySchemaColumn = entitySchemaColumn
			};
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
			MessageId = "1#",
			Justification = "Соответствует спецификации")]
		protected GroupAction CreateNotNullColumnValidateGroupAction(EntitySchema entitySchema,
				EntitySchemaColumn entitySchemaColumn) {
			GroupAction groupAction = CreateGroupAction(entitySchema, entitySchemaColumn);
			groupAction.SetCaptionResourceItem("DBMetaScript.GroupAction.NotNullColumnValidateAction.",
				"Caption", "ShortCaption");
			groupAction.SetValidationMessage("DBMetaScript.GroupAction.NotNullColumnValidateAction.",
				"ValidationMessage", "ShortValidationMessage");
			AddSetColumnValueCreatingActions(groupAction.Actions, entitySchema, entitySchemaColumn,
				SetColumnValueActionType.SetDefValue, null);
			groupAction.ItemUsageType = GroupItemUsageType.Switch;
			return groupAction;
		}

		/// <summary>
		/// Two alternatives that touch only dangling rows through the checked condition: write the
		/// default value, or set the column to NULL. The group is marked as a switch.
		/// </summary>
		protected GroupAction CreateDanglingReferenceValidateGroupAction(EntitySchema entitySchema,
				EntitySchemaColumn entitySchemaColumn) {
			GroupAction groupAction = CreateGroupAction(entitySchema, entitySchemaColumn);
			groupAction.ActionTypeOrder = ActionTypeOrder.DanglingReferenceValidate;
			groupAction.Caption = GetFormattedResourceString(groupAction,
				"DBMetaScript.GroupAction.DanglingReferenceValidateAction.", "Caption");
			groupAction.ShortCaption = GetFormattedResourceString(groupAction,
				"DBMetaScript.GroupAction.DanglingReferenceValidateAction.", "ShortCaption");
			groupAction.ValidationMessage = GetFormattedResourceString(groupAction,
				"DBMetaScript.GroupAction.DanglingReferenceValidateAction.", "ValidationMessage");
			groupAction.ShortValidationMessage = GetFormattedResourceString(groupAction,
				"DBMetaScript.GroupAction.DanglingReferenceValidateAction.", "ShortValidationMessage");
			EntitySchema parentEntitySchema = entitySchemaColumn.ReferenceSchema;
			string parentPrimaryColumnName = parentEntitySchema.PrimaryColumn.ColumnValueName;
			bool selfSchemaReference = string.CompareOrdinal(entitySchema.Name, parentEntitySchema.Name) == 0;
			object checkedCondition = GetDanglingReferenceCheckedValueCondition(entitySchema.Name,
				groupAction.ColumnName, parentEntitySchema.Name, parentPrimaryColumnName, selfSchemaReference);
			AddSetColumnValueCreatingActions(groupAction.Actions, entitySchema, entitySchemaColumn,
				SetColumnValueActionType.SetDefValue, checkedCondition);
			AddSetColumnValueCreatingActions(groupAction.Actions, entitySchema, entitySchemaColumn,
				SetColumnValueActionType.SetNull, checkedCondition);
			groupAction.ItemUsageType = GroupItemUsageType.Switch;
			return groupAction;
		}

		/// <summary>
		/// Uses old table and column names when renaming. An index from the DB is kept if any of
		/// its columns matches the source column by UId, or by DB name compared ordinally.
		/// </summary>
		protected ICollection<EntitySchemaIndex> CreateColumnIndexes(ColumnAction columnAction) {
			string schemaName = columnAction.EntitySchemaName;
			if (!string.IsNullOrEmpty(columnAction.OldEntitySchemaName)) {
				schemaName = columnAction.OldEntitySchemaName;
			}
			EntitySchemaColumn sourceColumn = columnAction.EntitySchemaColumn;
			string columnName = columnAction.ColumnName;
			if (!string.IsNullOrEmpty(columnAction.OldColumnName)) {
				columnName = columnAction.OldColumnName;
			}
			var result = new Collection<EntitySchemaIndex>();
			foreach (EntitySchemaIndex entitySchemaIndex in CreateEntitySchemaIndexes(schemaName,
					columnAction.EntitySchema)) {
				bool isIndexContainsColumn = false;
				foreach (EntitySchemaIndexColumn entitySchemaIndexColumn in entitySchemaIndex.Columns) {
					if (object.Equals(entitySchemaIndexColumn.Column.UId, sourceColumn.UId) ||
							string.CompareOrdinal(entitySchemaIndexColumn.Column.ColumnValueName, columnName) == 0) {
						isIndexContainsColumn = true;
						break;
					}
				}
				if (isIndexContainsColumn) {
					result.Add(entitySchemaIndex);
				}
			}
			return result;
		}

		/// <summary>
		/// Returns null when a Create for the same index name is already queued. Callers must allow
		/// for that.
		/// </summary>
		protected virtual IndexAction AddIndexCreatingActions(DBMetaActionCollection actions,
				EntitySchema entitySchema, EntitySchemaIndex entitySchemaIndex, bool isColumnIndex) {
			IndexAction createIndexAction = null;
			if (!GetIsIndexActionCreated(actions, entitySchemaIndex.Name)) {
				createIndexAction = CreateIndexAction(entitySchema, entitySchemaIndex);
				createIndexAction.IsColumnIndex = isColumnIndex;
				InitializeIndexQuery(createIndexAction);
				actions.Add(createIndexAction);
			}
			return createIndexAction;
		}

		/// <summary>
		/// The primary key action keeps the schema's primary column and is queued at once.
		/// </summary>
		protected virtual PrimaryKeyAction AddPrimaryKeyCreatingActions(DBMetaActionCollection actions,
				EntitySchema entitySchema, EntitySchemaColumn primaryColumn) {
			PrimaryKeyAction createPrimaryKeyAction = CreatePrimaryKeyAction(entitySchema, primaryColumn);
			InitializePrimaryKeyQuery(createPrimaryKeyAction);
			actions.Add(createPrimaryKeyAction);
			return createPrimaryKeyAction;
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
			MessageId = "1#",
			Justification = "Соответствует спецификации")]
		protected virtual ForeignKeyAction AddForeignKeyCreatingActions(DBMetaActionCollection actions,
				EntitySchema entitySchema, EntitySchemaColumn entitySchemaColumn) {
			ForeignKeyAction createForeignKeyAction = null;
			if (entitySchemaColumn.IsLookupType && !entitySchemaColumn.IsWeakReference) {
				createForeignKeyAction = CreateForeignKeyAction(entitySchema, entitySchemaColumn);
			} else {
				return null;
			}
			InitializeForeignKeyQuery(createForeignKeyAction);
			actions.Add(createForeignKeyAction);
			return createForeignKeyAction;
		}

		/// <summary>
		/// Queues the table, its indexes, its primary key, then per column the foreign key (unless
		/// suppressed) and ImageLookup triggers. Base-structure saving suppresses foreign keys so
		/// tables can exist before the keys referencing them.
		/// </summary>
		protected virtual void AddEntitySchemaCreatingActions(DBMetaActionCollection actions,
				EntitySchemaAction entitySchemaAction, bool skeepForeignKeyActions = false) {
			EntitySchema entitySchema = entitySchemaAction.EntitySchema;
			InitializeEntitySchemaQuery(entitySchemaAction);
			actions.Add(entitySchemaAction);
			AddIndexesCreatingActions(actions, entitySchema);
			AddPrimaryKeyCreatingActions(actions, entitySchema, entitySchema.PrimaryColumn);
			foreach (EntitySchemaColumn entitySchemaColumn in entitySchema.Columns) {
				if (!skeepForeignKeyActions) {
					AddForeignKeyCreatingActions(actions, entitySchema, entitySchemaColumn);
				}
				AddImageLookupTriggersCreatingActions(actions, entitySchema, entitySchemaColumn);
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
			MessageId = "1#",
			Justification = "Соответствует спецификации")]
		protected void AddNotNullConstraintEditingActions(DBMetaActionCollection actions, IDataReader dataReader,
				ColumnAction columnAction) {
			EntitySchema entitySchema = columnAction.EntitySchema;
			EntitySchemaColumn entitySchemaColumn = columnAction.EntitySchemaColumn;
			bool isNotNullColumn = GetIsNotNullColumn(entitySchema, entitySchemaColumn);
			bool dbStructContainsNotNullConstraint = GetNotNullDataReaderValue(dataReader);
			if (isNotNullColumn == dbStructContainsNotNullConstraint) {
				return;
			}
			string schemaName = columnAction.EntitySchemaName;
			if (!string.IsNullOrEmpty(columnAction.OldEntitySchemaName)) {
				schemaName = columnAction.OldEntitySchemaName;
			}
			string columnName = columnAction.ColumnName;
			if (!string.IsNullOrEmpty(columnAction.OldColumnName)) {
				columnName = columnAction.OldColumnName;
			}
			if (!dbStructContainsNotNullConstraint && GetIsDBDataExist(schemaName)) {
				ValidateAction validateAction = new ValidateAction(UserConnection);
				validateAction.Query = GetNotNullColumnValidateQuery(schemaName, columnName);
				if (validateAction.Validate() == ValidateResult.FirstChain) {
					validateAction = CreateNotNullColumnValidateAction(entitySchema, entitySchemaColumn);
					actions.Add(validateAction);
				}
			}
			columnAction.ActionModifyType = ActionModifyType.Edit;
			InitializeColumnQuery(columnAction);
			actions.Add(columnAction);
			if (!entitySchemaColumn.IsIndexed) {
				AddColumnIndexesEditingActions(actions, columnAction);
			}
		}

		/// <summary>
		/// Offers two alternatives under a switch group: an ordinary type change of the column, or
		/// a lookup-to-text conversion that writes referenced display values.
		/// </summary>
		protected void AddLookupToTextColumnModificationBranch(DBMetaActionCollection actions,
				IDataReader dataReader, EntitySchemaColumn sourceColumn, ColumnAction columnAction) {
			EntitySchema entitySchema = columnAction.EntitySchema;
			GroupAction groupAction = CreateGroupAction(entitySchema, columnAction.EntitySchemaColumn);
			string resPrefix = "DBMetaScript.GroupAction.ModifyColumnData.";
			groupAction.SetCaptionResourceItem(resPrefix, "Caption", "ShortCaption");
			resPrefix += "LookupToText.";
			GroupAction initializeGroupAction = CreateGroupAction(entitySchema, sourceColumn);
			initializeGroupAction.SetCaptionResourceItem(resPrefix, "SetCurrentCaption", "SetCurrentShortCaption");
			groupAction.Actions.Add(initializeGroupAction);
			GroupAction convertGroupAction = CreateGroupAction(entitySchema, sourceColumn);
			convertGroupAction.SetCaptionResourceItem(resPrefix, "SetValueCaption", "SetValueShortCaption");
			groupAction.Actions.Add(convertGroupAction);
			groupAction.ItemUsageType = GroupItemUsageType.Switch;
			AddColumnModificationActions(initializeGroupAction.Actions, dataReader, sourceColumn, columnAction);
			AddLookupColumnModificationActions(convertGroupAction.Actions, dataReader,
				ModifyLookupColumnDirectionType.LookupToText, sourceColumn, columnAction, isAddNewRecords: false);
			actions.Add(groupAction);
		}

		/// <summary>
		/// Offers two text-to-lookup alternatives: create referenced records for unknown text
		/// values, or write an empty Guid.
		/// </summary>
		protected void AddTextToLookupColumnModificationBranch(DBMetaActionCollection actions, IDataReader dataReader,
				EntitySchemaColumn sourceColumn, ColumnAction columnAction) {
			EntitySchema entitySchema = columnAction.EntitySchema;
			GroupAction groupAction = CreateGroupAction(entitySchema, columnAction.EntitySchemaColumn);
			string resPrefix = "DBMetaScript.GroupAction.ModifyColumnData.";
			groupAction.SetCaptionResourceItem(resPrefix, "Caption", "ShortCaption");
			resPrefix += "TextToLookup.";
			GroupAction addNewRecordsGroupAction = CreateGroupAction(entitySchema, columnAction.EntitySchemaColumn);
			addNewRecordsGroupAction.SetCaptionResourceItem(resPrefix, "SetNewValueCaption", "SetNewValueShortCaption");
			groupAction.Actions.Add(addNewRecordsGroupAction);
			GroupAction setEmptyGuidGroupAction = CreateGroupAction(entitySchema, columnAction.EntitySchemaColumn);
			setEmptyGuidGroupAction.SetCaptionResourceItem(resPrefix, "SetDefValueCaption", "SetDefValueShortCaption");
			groupAction.Actions.Add(setEmptyGuidGroupAction);
			groupAction.ItemUsageType = GroupItemUsageType.Switch;
			AddLookupColumnModificationActions(addNewRecordsGroupAction.Actions, dataReader,
				ModifyLookupColumnDirectionType.TextToLookup, sourceColumn, columnAction, isAddNewRecords: true);
			AddLookupColumnModificationActions(setEmptyGuidGroupAction.Actions, dataReader,
				ModifyLookupColumnDirectionType.TextToLookup, sourceColumn, columnAction, isAddNewRecords: false);
			actions.Add(groupAction);
		}

		/// <summary>
		/// Forces Edit, then queues new columns, index saving, removal of columns no longer in the
		/// schema, and removal of DB indexes the schema no longer has.
		/// </summary>
		protected virtual void AddEntitySchemaEditingActions(DBMetaActionCollection actions,
				EntitySchemaAction entitySchemaAction) {
			entitySchemaAction.ActionModifyType = ActionModifyType.Edit;
			AddColumnsCreatingActions(actions, entitySchemaAction);
			AddIndexesSavingActions(actions, entitySchemaAction);
			AddColumnsDeletingActions(actions, entitySchemaAction);
			AddIndexesDeletingActions(actions, entitySchemaAction);
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
			MessageId = "1#",
			Justification = "Соответствует спецификации")]
		protected void AddColumnIndexEditingActions(DBMetaActionCollection actions, ColumnAction columnAction) {
			EntitySchema entitySchema = columnAction.EntitySchema;
			EntitySchemaColumn entitySchemaColumn = columnAction.EntitySchemaColumn;
			if (GetIsPrimaryColumn(entitySchema, entitySchemaColumn)) {
				return;
			}
			if (entitySchemaColumn.IsIndexed) {
				AddColumnIndexSavingActions(actions, columnAction);
			} else {
				AddColumnIndexDeletingActions(actions, columnAction);
			}
		}

		/// <summary>
		/// The given name becomes the old table name, and CreateEntitySchemaAction requires it to
		/// be non-empty.
		/// </summary>
		protected virtual EntitySchemaAction AddEntitySchemaRenamingActions(DBMetaActionCollection actions,
				EntitySchema entitySchema, string entitySchemaName) {
			EntitySchemaAction action = CreateEntitySchemaAction(ActionModifyType.Rename, entitySchema,
				entitySchemaName);
			InitializeEntitySchemaQuery(action);
			actions.Add(action);
			return action;
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
			MessageId = "1#",
			Justification = "Соответствует спецификации")]
		protected virtual ColumnAction AddColumnRenamingActions(DBMetaActionCollection actions,
				ColumnAction columnAction) {
			ColumnAction action = new ColumnAction(columnAction) {
				ActionModifyType = ActionModifyType.Rename,
			};
			InitializeColumnQuery(action);
			actions.Add(action);
			return action;
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
			MessageId = "1#",
			Justification = "Соответствует спецификации")]
		protected virtual IndexAction AddColumnIndexRenamingActions(DBMetaActionCollection actions,
				ColumnAction columnAction, string indexName) {
			EntitySchema entitySchema = columnAction.EntitySchema;
			EntitySchemaIndex schemaIndex = columnAction.EntitySchemaColumn.Index;
			IndexAction deleteAction = CreateIndexAction(ActionModifyType.Delete, entitySchema, schemaIndex,
				indexName);
			deleteAction.IsColumnIndex = true;
			InitializeIndexQuery(deleteAction);
			actions.Add(deleteAction);
			IndexAction renameAction = CreateIndexAction(ActionModifyType.Rename, entitySchema, schemaIndex, indexName);
			renameAction.IsColumnIndex = true;
			InitializeIndexQuery(renameAction);
			actions.Add(renameAction);
			return renameAction;
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
			MessageId = "0#1#",
			Justification = "Соответствует спецификации")]
		protected virtual IndexAction AddEntitySchemaIndexRenamingActions(DBMetaActionCollection actions,
				IndexAction indexAction, string indexName) {
			EntitySchema entitySchema = indexAction.EntitySchema;
			EntitySchemaIndex entitySchemaIndex = indexAction.EntitySchemaIndex;
			IndexAction deleteAction = CreateIndexAction(ActionModifyType.Delete, entitySchema, entitySchemaIndex,
				indexName);
			deleteAction.IsColumnIndex = false;
			InitializeIndexQuery(deleteAction);
			actions.Add(deleteAction);
			IndexAction renameAction = CreateIndexAction(ActionModifyType.Rename, entitySchema, entitySchemaIndex,
				indexName);
			renameAction.IsColumnIndex = false;
			InitializeIndexQuery(renameAction);
			actions.Add(renameAction);
			return renameAction;
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
			MessageId = "1#",
			Justification = "Соответствует спецификации")]
		protected virtual PrimaryKeyAction AddPrimaryKeyRenamingActions(DBMetaActionCollection actions,
				ColumnAction columnAction, string primaryKeyName) {
			EntitySchema entitySchema = columnAction.EntitySchema;
			EntitySchemaColumn entitySchemaColumn = columnAction.EntitySchemaColumn;
			PrimaryKeyAction deleteAction = CreatePrimaryKeyAction(ActionModifyType.Delete, entitySchema,
				entitySchemaColumn, primaryKeyName);
			InitializePrimaryKeyQuery(deleteAction);
			actions.Add(deleteAction);
			PrimaryKeyAction renameAction = CreatePrimaryKeyAction(ActionModifyType.Rename, entitySchema,
				entitySchemaColumn, primaryKeyName);
			InitializePrimaryKeyQuery(renameAction);
			actions.Add(renameAction);
			return renameAction;
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
			MessageId = "1#",
			Justification = "Соответствует спецификации")]
		protected virtual ForeignKeyAction AddForeignKeyRenamingActions(DBMetaActionCollection actions,
				ColumnAction columnAction, string foreignKeyName) {
			EntitySchema entitySchema = columnAction.EntitySchema;
			EntitySchemaColumn entitySchemaColumn = columnAction.EntitySchemaColumn;
			ForeignKeyAction foreignKeyDeleteAction = CreateForeignKeyAction(ActionModifyType.Delete, entitySchema,
				entitySchemaColumn, foreignKeyName);
			InitializeForeignKeyQuery(foreignKeyDeleteAction);
			actions.Add(foreignKeyDeleteAction);
			ForeignKeyAction foreignKeyRenameAction = CreateForeignKeyAction(ActionModifyType.Rename, entitySchema,
				entitySchemaColumn, foreignKeyName);
			InitializeForeignKeyQuery(foreignKeyRenameAction);
			actions.Add(foreignKeyRenameAction);
			return foreignKeyRenameAction;
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
			MessageId = "1#",
			Justification = "Соответствует спецификации")]
		protected virtual DefValueAction AddDefValueRenamingActions(DBMetaActionCollection actions,
				ColumnAction columnAction, string defValueName) {
			EntitySchema entitySchema = columnAction.EntitySchema;
			EntitySchemaColumn entitySchemaColumn = columnAction.EntitySchemaColumn;
			DefValueAction defValueAction = CreateDefValueAction(ActionModifyType.Delete, entitySchema,
				entitySchemaColumn, defValueName);
			InitializeDefValueQuery(defValueAction);
			actions.Add(defValueAction);
			DefValueAction defValueRenameAction = CreateDefValueAction(ActionModifyType.Rename, entitySchema,
				entitySchemaColumn, defValueName);
			InitializeDefValueQuery(defValueRenameAction);
			actions.Add(defValueRenameAction);
			return defValueRenameAction;
		}

		/// <summary>
		/// Validation is needed only for a column with a unique own index on a table that has data.
		/// It is then skipped when the column holds only NULLs and is neither NOT NULL nor
		/// defaulted.
		/// </summary>
		protected void AddUniqueDataValidateSavingActions(DBMetaActionCollection actions, ColumnAction columnAction) {
			EntitySchemaColumn entitySchemaColumn = columnAction.EntitySchemaColumn;
			if (!entitySchemaColumn.IsIndexed) {
				return;
			}
			EntitySchema entitySchema = columnAction.EntitySchema;
			if (!entitySchemaColumn.Index.IsUnique) {
				return;
			}
			string schemaName = columnAction.EntitySchemaName;
			if (!string.IsNullOrEmpty(columnAction.OldEntitySchemaName)) {
				schemaName = columnAction.OldEntitySchemaName;
			}
			if (!GetIsDBDataExist(schemaName)) {
				return;
			}
			string columnName = columnAction.ColumnName;
			if (!string.IsNullOrEmpty(columnAction.OldColumnName)) {
				columnName = columnAction.OldColumnName;
			}
			if (!GetIsDBDataExist(schemaName, columnName) && !GetIsNotNullColumn(entitySchema, entitySchemaColumn)
					&& !GetIsDefValueTypeColumn(entitySchema, entitySchemaColumn)) {
				return;
			}
			ValidateAction validateAction = CreateUniqueDataValidateAction(entitySchema, entitySchemaColumn);
			actions.Add(validateAction);
		}

		/// <summary>
		/// Only unique indexes are checked. If any index column is missing from the DB, or
		/// duplicates exist across the columns, a validation is queued. After the first missing
		/// column is found, the rest are not checked.
		/// </summary>
		protected void AddUniqueDataValidateSavingActions(DBMetaActionCollection actions, IndexAction indexAction) {
			EntitySchemaIndex entitySchemaIndex = indexAction.EntitySchemaIndex;
			if (!entitySchemaIndex.IsUnique) {
				return;
			}
			string schemaName = indexAction.EntitySchemaName;
			if (!string.IsNullOrEmpty(indexAction.OldEntitySchemaName)) {
				schemaName = indexAction.OldEntitySchemaName;
			}
			var columnNames = new List<string>();
			bool schemaColumnsExists = true;
			foreach (EntitySchemaIndexColumn indexColumn in entitySchemaIndex.Columns) {
				string columnName = indexColumn.Column.ColumnValueName;
				columnNames.Add(columnName);
				if (schemaColumnsExists) {
					schemaColumnsExists = GetIsColumnExist(schemaName, columnName);
				}
			}
			if (schemaColumnsExists && !GetIsDBDuplicateDataExist(schemaName, columnNames.ToArray())) {
				return;
			}
			EntitySchema entitySchema = indexAction.EntitySchema;
			var entitySchemaColumns = new List<EntitySchemaColumn>();
			foreach (EntitySchemaIndexColumn indexColumn in entitySchemaIndex.Columns) {
				entitySchemaColumns.Add(indexColumn.Column);
			}
			ValidateAction validateAction = CreateUniqueDataValidateAction(entitySchema, entitySchemaColumns);
			actions.Add(validateAction);
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
			MessageId = "1#",
			Justification = "Соответствует спецификации")]
		protected void AddForeignKeySavingActions(DBMetaActionCollection actions, IDataReader dataReader,
				ColumnAction columnAction) {
			EntitySchemaColumn entitySchemaColumn = columnAction.EntitySchemaColumn;
			if (!entitySchemaColumn.IsLookupType || entitySchemaColumn.IsWeakReference) {
				return;
			}
			EntitySchema entitySchema = columnAction.EntitySchema;
			AddForeignKeyCreatingActions(actions, entitySchema, entitySchemaColumn);
			AddDanglingReferenceValidateSavingActions(actions, dataReader, columnAction);
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
			MessageId = "1#2#",
			Justification = "Соответствует спецификации")]
		protected void AddDanglingReferenceValidateSavingActions(DBMetaActionCollection actions,
				IDataReader dataReader, ColumnAction columnAction) {
			EntitySchemaColumn entitySchemaColumn = columnAction.EntitySchemaColumn;
			if (!entitySchemaColumn.IsLookupType || entitySchemaColumn.IsWeakReference) {
				return;
			}
			EntitySchema parentEntitySchema = entitySchemaColumn.ReferenceSchema;
			EntitySchema childEntitySchema = columnAction.EntitySchema;
			string schemaName = columnAction.EntitySchemaName;
			if (!string.IsNullOrEmpty(columnAction.OldEntitySchemaName)) {
				schemaName = columnAction.OldEntitySchemaName;
			}
			string columnName = columnAction.ColumnName;
			if (!string.IsNullOrEmpty(columnAction.OldColumnName)) {
				columnName = columnAction.OldColumnName;
			}
			DataValueType dbDataValueType = CreateDBDataValueType(dataReader);
			string parentPrimaryColumnName = parentEntitySchema.PrimaryColumn.ColumnValueName;
			IParametrizedQuery query = GetDanglingReferenceValidateQuery(schemaName, columnName,
				parentEntitySchema.Name, parentPrimaryColumnName, dbDataValueType);
			if (query == null) {
				if (!GetIsDBDataExist(schemaName)) {
					return;
				}
				if (!GetIsNotNullColumn(childEntitySchema, entitySchemaColumn)
						&& !GetIsDBDataExist(schemaName, columnName)) {
					return;
				}
			} else {
				var queryActionSelect = new ValidateAction(UserConnection);
				queryActionSelect.Query = query;
				if (GetIsEntitySchemaExist(entitySchemaColumn.ReferenceSchema.Name) &&
					queryActionSelect.Validate() != ValidateResult.FirstChain)
				{
					return;
				}
			}
			ValidateAction danglingReferenceValidateAction = CreateDanglingReferenceValidateAction(childEntitySchema,
				entitySchemaColumn);
			actions.Add(danglingReferenceValidateAction);
		}

		/// <summary>
		/// Each overload asks DBMetaEngine for a meta-property group matching the action and queues
		/// it only when one is returned.
		/// </summary>
		protected void AddMetaPropertyGroupCreatingActions(DBMetaActionCollection actions,
				EntitySchemaAction action) {
			DBMetaAction propertyGroupAction = DBMetaEngine.CreateMetaPropertyGroupAction(action);
			if (propertyGroupAction != null) {
				actions.Add(propertyGroupAction);
			}
		}

		protected void AddMetaPropertyGroupCreatingActions(DBMetaActionCollection actions, ColumnAction action) {
			DBMetaAction propertyGroupAction = DBMetaEngine.CreateMetaPropertyGroupAction(action);
			if (propertyGroupAction != null) {
				actions.Add(propertyGroupAction);
			}
		}

		protected void AddMetaPropertyGroupCreatingActions(DBMetaActionCollection actions, IndexAction action) {
			DBMetaAction propertyGroupAction = DBMetaEngine.CreateMetaPropertyGroupAction(action);
			if (propertyGroupAction != null) {
				actions.Add(propertyGroupAction);
			}
		}

		protected void AddMetaPropertyGroupCreatingActions(DBMetaActionCollection actions,
				PrimaryKeyAction action) {
			DBMetaAction propertyGroupAction = DBMetaEngine.CreateMetaPropertyGroupAction(action);
			if (propertyGroupAction != null) {
				actions.Add(propertyGroupAction);
			}
		}

		protected void AddMetaPropertyGroupCreatingActions(DBMetaActionCollection actions,
				ForeignKeyAction action) {
			DBMetaAction propertyGroupAction = DBMetaEngine.CreateMetaPropertyGroupAction(action);
			if (propertyGroupAction != null) {
				actions.Add(propertyGroupAction);
			}
		}

		protected void AddMetaPropertyGroupCreatingActions(DBMetaActionCollection actions,
				DefValueAction action) {
			DBMetaAction propertyGroupAction = DBMetaEngine.CreateMetaPropertyGroupAction(action);
			if (propertyGroupAction != null) {
				actions.Add(propertyGroupAction);
			}
		}

		/// <summary>
		/// Overridable hooks that do nothing in the base class. They are called with properties
		/// already stored for the object.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
			MessageId = "2#",
			Justification = "Соответствует спецификации")]
		protected virtual void AddMetaPropertyGroupCreatingActions(DBMetaActionCollection actions,
				ColumnAction action, DBMetaPropertyCollection existingProperties) {
			// empty
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
			MessageId = "2#",
			Justification = "Соответствует спецификации")]
		protected virtual void AddMetaPropertyGroupCreatingActions(DBMetaActionCollection actions,
				IndexAction action, DBMetaPropertyCollection existingProperties) {
			// empty
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
			MessageId = "2#",
			Justification = "Соответствует спецификации")]
		protected virtual void AddMetaPropertyGroupCreatingActions(DBMetaActionCollection actions,
				PrimaryKeyAction action, DBMetaPropertyCollection existingProperties) {
			// empty
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
			MessageId = "2#",
			Justification = "Соответствует спецификации")]
		protected virtual void AddMetaPropertyGroupCreatingActions(DBMetaActionCollection actions,
				ForeignKeyAction action, DBMetaPropertyCollection existingProperties) {
			// empty
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
			MessageId = "2#",
			Justification = "Соответствует спецификации")]
		protected virtual void AddMetaPropertyGroupCreatingActions(DBMetaActionCollection actions,
				DefValueAction action, DBMetaPropertyCollection existingProperties) {
			// empty
		}

		/// <summary>
		/// Compares the referenced table with the reference schema name and the referenced column
		/// with its primary column DB name, both case-sensitively.
		/// </summary>
		protected virtual bool GetIsForeignKeyEqual(IDataReader dataReader, EntitySchemaColumn entitySchemaColumn) {
			EntitySchema referenceSchema = entitySchemaColumn.ReferenceSchema;
			string referenceTableName = DBUtilities.GetColumnValue<string>(dataReader, "REFERENCED_TABLE_NAME");
			if (referenceTableName != referenceSchema.Name) {
				return false;
			}
			string referenceColumnName = DBUtilities.GetColumnValue<string>(dataReader, "REFERENCED_COLUMN_NAME");
			string primaryColumnName = referenceSchema.PrimaryColumn.ColumnValueName;
			return referenceColumnName == primaryColumnName;
		}

		/// <summary>
		/// Walks the DB columns of the current or old table name. A column is a deletion candidate
		/// when it has stored UId and column-name properties and matches no schema column. It is
		/// deleted only if created in this schema, or in a schema that GetIsSchemaParentForSchema
		/// reports for it. An empty origin counts as this schema.
		/// </summary>
		protected void AddColumnsDeletingActions(DBMetaActionCollection actions,
				EntitySchemaAction entitySchemaAction) {
			EntitySchema entitySchema = entitySchemaAction.EntitySchema;
			string oldSchemaName = entitySchema.Name;
			if (!string.IsNullOrEmpty(entitySchemaAction.OldEntitySchemaName)) {
				oldSchemaName = entitySchemaAction.OldEntitySchemaName;
			}
			EntitySchemaColumnCollection columns = GetEntitySchemaColumns(entitySchema);
			// One action object is reused for every DB row, with only ColumnName changing, because
			// it serves just as the key for reading meta properties.
			ColumnAction columnAction = CreateColumnAction(entitySchema, null);
			columnAction.EntitySchemaName = oldSchemaName;
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader dataReader = GetColumnsDataReader(dbExecutor, oldSchemaName)) {
					while (dataReader.Read()) {
						int ordinal = dataReader.GetOrdinal("COLUMN_NAME");
						columnAction.ColumnName = dataReader.GetString(ordinal);
						DBMetaPropertyCollection existingProperties = DBMetaEngine.ReadMetaPropertiesByName(
							columnAction);
						if (existingProperties.Count == 0) {
							continue;
						}
						DBMetaProperty uIdMetaProperty = existingProperties.FindByName("TS.EntitySchemaColumn.UId");
						DBMetaProperty columnNameMetaProperty = existingProperties.FindByName("TS.ColumnName");
						if (uIdMetaProperty != null && columnNameMetaProperty != null &&
								!DBMetaEngine.FindByProperties(existingProperties, columns)) {
							Guid createdInSchemaUId = GetColumnCreatedInSchemaUId(existingProperties);
							if (GetIsColumnCreatedInCurrentSchema(createdInSchemaUId, entitySchema) ||
								GetIsSchemaParentForSchema(entitySchema.UId, createdInSchemaUId))
							{
								// The column is rebuilt from the DB and meta properties so the
								// deletion actions carry its real type and names. A null result
								// means the column is gone.
								EntitySchemaColumn deleteColumn = CreateColumn(oldSchemaName,
									columnNameMetaProperty.Value, entitySchema);
								if (deleteColumn == null) {
									continue;
								}
								deleteColumn.CreatedInSchemaUId = createdInSchemaUId;
								AddColumnDeletingActions(actions, entitySchema, oldSchemaName, deleteColumn);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns null when the engine reports no own index for the column. The table name comes
		/// only from the old table name, and the column name prefers the old column name.
		/// </summary>
		protected IndexAction AddColumnIndexDeletingActions(DBMetaActionCollection actions,
				ColumnAction columnAction) {
			EntitySchemaIndex entitySchemaIndex = CreateColumnIndex(columnAction);
			if (entitySchemaIndex == null) {
				return null;
			}
			string schemaName = columnAction.OldEntitySchemaName;
			string columnName = string.IsNullOrEmpty(columnAction.OldColumnName) ?
				columnAction.ColumnName : columnAction.OldColumnName;
			IndexAction action = CreateIndexAction(ActionModifyType.Delete, columnAction.EntitySchema,
				entitySchemaIndex: null);
			action.EntitySchemaColumn = columnAction.EntitySchemaColumn;
			action.OldEntitySchemaName = schemaName;
			action.ColumnName = columnName;
			action.IsColumnIndex = true;
			action.IndexName = entitySchemaIndex.Name;
			action.EntitySchemaIndex = entitySchemaIndex;
			InitializeIndexQuery(action);
			actions.Add(action);
			return action;
		}

		/// <summary>
		/// A DB index is kept when the schema has one with the same UId or name. An unmatched
		/// single-column index is also kept when a non-virtual indexed column's own index matches
		/// it by UId or name. Every other DB index is queued for deletion.
		/// </summary>
		protected void AddIndexesDeletingActions(DBMetaActionCollection actions,
				EntitySchemaAction entitySchemaAction) {
			string entitySchemaName = entitySchemaAction.EntitySchemaName;
			if (!string.IsNullOrEmpty(entitySchemaAction.OldEntitySchemaName)) {
				entitySchemaName = entitySchemaAction.OldEntitySchemaName;
			}
			EntitySchema entitySchema = entitySchemaAction.EntitySchema;
			EntitySchemaIndexCollection indexes = entitySchema.Indexes;
			foreach (EntitySchemaIndex schemaIndex in CreateEntitySchemaIndexes(entitySchemaName, entitySchema)) {
				EntitySchemaIndex entitySchemaIndex = indexes.FindByUId(schemaIndex.UId);
				if (entitySchemaIndex == null) {
					entitySchemaIndex = indexes.FindByName(schemaIndex.Name);
				}
				if (entitySchemaIndex == null) {
					if (schemaIndex.Columns.Count == 1) {
						bool columnExists = false;
						foreach (EntitySchemaColumn column in entitySchema.Columns) {
							if (!column.IsVirtual && column.IsIndexed
								&& (column.Index.UId.Equals(schemaIndex.UId)
									|| string.CompareOrdinal(column.Index.Name, schemaIndex.Name) == 0)) {
								columnExists = true;
								break;
							}
						}
						if (columnExists) {
							continue;
						}
					}
					IndexAction action = CreateIndexAction(ActionModifyType.Delete, entitySchema, schemaIndex);
					InitializeIndexQuery(action);
					actions.Add(action);
				}
			}
		}

		/// <summary>
		/// Queues drops for both ImageLookup triggers. Each is skipped if absent.
		/// </summary>
		protected void AddImageLookupTriggersDeletingActions(DBMetaActionCollection actions, EntitySchema entitySchema,
				EntitySchemaColumn column) {
			AddImageLookupTriggerDeletingAction(actions, entitySchema, column, TriggerType.AfterInsertUpdate);
			AddImageLookupTriggerDeletingAction(actions, entitySchema, column, TriggerType.AfterDelete);
		}

		/// <summary>
		/// A table with no primary key queues nothing. Otherwise the key column is rebuilt from the
		/// DB, and the real constraint name and column name are set on the delete action.
		/// </summary>
		protected void AddPrimaryKeyDeletingActions(DBMetaActionCollection actions, EntitySchema entitySchema,
				string entitySchemaName) {
			string columnName = GetPrimaryColumnName(entitySchemaName);
			if (string.IsNullOrEmpty(columnName)) {
				return;
			}
			EntitySchemaColumn entitySchemaColumn = CreateColumn(entitySchemaName, columnName);
			PrimaryKeyAction action = CreatePrimaryKeyAction(ActionModifyType.Delete, entitySchema, entitySchemaColumn);
			action.ConstraintName = GetPrimaryKeyNameFromDB(entitySchemaName); 
			action.ColumnName = columnName;
			InitializePrimaryKeyQuery(action);
			actions.Add(action);
		}
		
		/// <summary>
		/// When stored properties record a TS.ConstraintName, two deletes are queued: one built
		/// without a name, and one carrying the recorded constraint name. Otherwise a single
		/// nameless delete is queued. Old table and column names are kept only when they differ
		/// ordinally from the current ones.
		/// </summary>
		protected void AddForeignKeyDeletingActions(DBMetaActionCollection actions, EntitySchema entitySchema,
				string entitySchemaName, EntitySchemaColumn entitySchemaColumn, string columnName) {
			ForeignKeyAction fkDeleteAction = CreateForeignKeyAction(ActionModifyType.Delete, entitySchema,
				entitySchemaColumn);
			if (string.CompareOrdinal(entitySchema.Name, entitySchemaName) != 0) {
				fkDeleteAction.OldEntitySchemaName = entitySchemaName;
			}
			if (string.CompareOrdinal(entitySchemaColumn.ColumnValueName, columnName) != 0) {
				fkDeleteAction.OldColumnName = columnName;
			}
			DBMetaPropertyCollection existingProperties = DBMetaEngine.ReadMetaProperties(fkDeleteAction);
			if (existingProperties.Count > 0) {
				DBMetaProperty constraintNameMetaProperty = existingProperties.FindByName("TS.ConstraintName");
				if (constraintNameMetaProperty != null) {
					InitializeForeignKeyQuery(fkDeleteAction);
					actions.Add(fkDeleteAction);
					fkDeleteAction = CreateForeignKeyAction(ActionModifyType.Delete, entitySchema,
						entitySchemaColumn);
					if (string.CompareOrdinal(entitySchema.Name, entitySchemaName) != 0) {
						fkDeleteAction.OldEntitySchemaName = entitySchemaName;
					}
					if (string.CompareOrdinal(entitySchemaColumn.ColumnValueName, columnName) != 0) {
						fkDeleteAction.OldColumnName = columnName;
					}
					fkDeleteAction.ConstraintName = constraintNameMetaProperty.Value;
				}
			}
			InitializeForeignKeyQuery(fkDeleteAction);
			actions.Add(fkDeleteAction);
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
			MessageId = "1#2#",
			Justification = "Соответствует спецификации")]
		protected void AddForeignKeyDeletingActions(DBMetaActionCollection actions, ColumnAction columnAction) {
			EntitySchema entitySchema = columnAction.EntitySchema;
			string schemaName = columnAction.EntitySchemaName;
			if (!string.IsNullOrEmpty(columnAction.OldEntitySchemaName)) {
				schemaName = columnAction.OldEntitySchemaName;
			}
			EntitySchemaColumn entitySchemaColumn = columnAction.EntitySchemaColumn;
			string columnName = columnAction.ColumnName;
			if (!string.IsNullOrEmpty(columnAction.OldColumnName)) {
				columnName = columnAction.OldColumnName;
			}
			AddForeignKeyDeletingActions(actions, entitySchema, schemaName, entitySchemaColumn, columnName);
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
			MessageId = "1#",
			Justification = "Соответствует спецификации")]
		protected IndexAction AddIndexDeletingActions(DBMetaActionCollection actions, ColumnAction columnAction,
				EntitySchemaIndex entitySchemaIndex) {
			EntitySchema entitySchema = columnAction.EntitySchema;
			IndexAction action = CreateIndexAction(ActionModifyType.Delete, entitySchema, entitySchemaIndex);
			action.OldEntitySchemaName = columnAction.OldEntitySchemaName;
			action.ColumnName = string.IsNullOrEmpty(columnAction.OldColumnName) ?
				columnAction.ColumnName : columnAction.OldColumnName;
			InitializeIndexQuery(action);
			actions.Add(action);
			return action;
		}

		/// <summary>
		/// The delete keeps the schema action's old table name, so it targets the table under its
		/// DB name.
		/// </summary>
		protected void AddIndexDeletingActions(DBMetaActionCollection actions, EntitySchemaAction entitySchemaAction,
				EntitySchemaIndex entitySchemaIndex) {
			EntitySchema entitySchema = entitySchemaAction.EntitySchema;
			IndexAction action = CreateIndexAction(ActionModifyType.Delete, entitySchema, entitySchemaIndex);
			action.OldEntitySchemaName = entitySchemaAction.OldEntitySchemaName;
			InitializeIndexQuery(action);
			actions.Add(action);
		}

		/// <summary>
		/// Reads the DB constraint name for the column and stops if none exists or no meta
		/// properties are stored for it. For a lookup, the DB column name is cut by the length of
		/// the reference primary column name: "OwnerId" with primary "Id" gives "Owner". A lookup
		/// without a reference schema uses the column's Name.
		/// </summary>
		protected void AddForeignKeyDeletingAction(DBMetaActionCollection actions, EntitySchema entitySchema,
				string entitySchemaName, EntitySchemaColumn entitySchemaColumn, string columnName) {
			string foreignKeyName;
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader dataReader = GetForeignKeyConstraintDataReader(dbExecutor, entitySchemaName,
						columnName)) {
					if (!dataReader.Read()) {
						return;
					}
					int constraintNameOrdinal = dataReader.GetOrdinal("CONSTRAINT_NAME");
					foreignKeyName = dataReader.GetString(constraintNameOrdinal);
				}
			}
			ForeignKeyAction constraintMetaPropertyAction = CreateForeignKeyAction(entitySchema, entitySchemaColumn);
			constraintMetaPropertyAction.EntitySchemaName = entitySchemaName;
			constraintMetaPropertyAction.ColumnName = columnName;
			constraintMetaPropertyAction.ConstraintName = foreignKeyName;
			DBMetaPropertyCollection existingProperties = DBMetaEngine.ReadMetaPropertiesByName(
				constraintMetaPropertyAction);
			if (existingProperties.Count == 0) {
				return;
			}
			EntitySchemaColumn lookupColumn = new EntitySchemaColumn(entitySchemaColumn);
			if (entitySchemaColumn.IsLookupType) {
				EntitySchema referenceSchema = entitySchemaColumn.ReferenceSchema;
				if (referenceSchema != null) {
					string primaryColumnName = referenceSchema.PrimaryColumn.ColumnValueName;
					columnName = columnName.Remove(columnName.Length - primaryColumnName.Length);
				} else {
					columnName = entitySchemaColumn.Name;
				}
			}
			lookupColumn.Name = columnName;
			ForeignKeyAction deleteAction = CreateForeignKeyAction(ActionModifyType.Delete, entitySchema,
				lookupColumn);
			deleteAction.ConstraintName = foreignKeyName;
			InitializeForeignKeyQuery(deleteAction);
			actions.Add(deleteAction);
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
			MessageId = "1#",
			Justification = "Соответствует спецификации")]
		protected void AddForeignKeyDeletingAction(DBMetaActionCollection actions, ColumnAction columnAction) {
			EntitySchema entitySchema = columnAction.EntitySchema;
			string schemaName = columnAction.EntitySchemaName;
			if (!string.IsNullOrEmpty(columnAction.OldEntitySchemaName)) {
				schemaName = columnAction.OldEntitySchemaName;
			}
			EntitySchemaColumn entitySchemaColumn = columnAction.EntitySchemaColumn;
			string columnName = columnAction.ColumnName;
			if (!string.IsNullOrEmpty(columnAction.OldColumnName)) {
				columnName = columnAction.OldColumnName;
			}
			AddForeignKeyDeletingAction(actions, entitySchema, schemaName, entitySchemaColumn, columnName);
		}

	#endregion

	#endregion
	}
}
