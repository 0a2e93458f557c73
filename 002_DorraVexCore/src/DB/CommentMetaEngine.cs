/*
 * Stores and reads metadata properties for tables, columns, indexes and constraints as text in
 * database object comments. A comment holds one line per property group, separated by '\n', and
 * each line is a run of name=value pairs ended by ';'. DbCommentMetaPropertiesCollection and
 * DbCommentMetaPropertyCollection parse and write that text. Reads take the comment text from a
 * shared cache when cached properties are enabled and the cache is initialized, and otherwise from
 * a query built for the object kind; they then pick the line whose TS.ActionType matches and which
 * holds the object's UId string or name. Writes gather the object's properties together with those
 * of related keys, indexes and default values, serialize them and ask the comment engine for the
 * SQL that saves them.
 */
using DorraVex.Common;
using DorraVex.Core.Entities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Text;
using DorraVex.Core.DI;

namespace DorraVex.Core.DB
{
	#region Class: DbCommentMetaEngine

	/// <summary>
	/// Collaborators live in lazily filled fields: each property creates its object on first read
	/// and reuses it afterwards for the life of the engine instance.
	/// </summary>
	public class DbCommentMetaEngine : DBMetaEngine
	{
		#region Fields: Private

		private IDbMetaCommentCacheStore _dbMetaCommentsCache;

		/// <summary>
		/// Кеш комментариев мета данных базы данных.
		/// </summary>
		private IDbMetaCommentCacheStore DbMetaCommentsCache {
			get {
				// Resolved from CoreApiContainer on first access and kept in the field afterwards.
				return _dbMetaCommentsCache ?? (_dbMetaCommentsCache = CoreApiContainer.Resolve<IDbMetaCommentCacheStore>());
			}
		}

		#endregion

		#region Properties: Protected with Depend

		private IDbCommentEngine _dbCommentEngine;

		protected IDbCommentEngine DbCommentEngine {
			get {
				// DBEngine must implement IDbCommentEngine for the builders and save queries to
				// work, because the as-cast yields null otherwise; a null field is also re-cast on
				// every access, since ?? retests it each time.
				return _dbCommentEngine ?? (_dbCommentEngine = DBEngine as IDbCommentEngine);
			}
		}

		private MetaDescriptionQueryBuilder _entitySchemaMetaDescriptionQueryBuilder;

		/// <summary>
		/// Each builder receives the comment engine and UserConnection and produces the by-UId and
		/// by-name queries for one object kind; the five builders are created independently on
		/// first use.
		/// </summary>
		protected MetaDescriptionQueryBuilder EntitySchemaMetaDescriptionQueryBuilder {
			get {
				return _entitySchemaMetaDescriptionQueryBuilder ??
					   (_entitySchemaMetaDescriptionQueryBuilder =
						new EntitySchemaMetaDescriptionQueryBuilder(DbCommentEngine, UserConnection));
			}
		}

		private MetaDescriptionQueryBuilder _columnMetaDescriptionQueryBuilder;

		protected MetaDescriptionQueryBuilder ColumnMetaDescriptionQueryBuilder {
			get {
				return _columnMetaDescriptionQueryBuilder ?? (_columnMetaDescriptionQueryBuilder =
					new ColumnMetaDescriptionQueryBuilder(DbCommentEngine, UserConnection));
			}
		}

		private MetaDescriptionQueryBuilder _constraintMetaDescriptionQueryBuilder;

		protected MetaDescriptionQueryBuilder ConstraintMetaDescriptionQueryBuilder {
			get {
				return _constraintMetaDescriptionQueryBuilder ?? (_constraintMetaDescriptionQueryBuilder =
					new ConstraintMetaDescriptionQueryBuilder(DbCommentEngine, UserConnection));
			}
		}

		private MetaDescriptionQueryBuilder _indexMetaDescriptionQueryBuilder;

		protected MetaDescriptionQueryBuilder IndexMetaDescriptionQueryBuilder {
			get {
				return _indexMetaDescriptionQueryBuilder ?? (_indexMetaDescriptionQueryBuilder =
					new IndexMetaDescriptionQueryBuilder(DbCommentEngine, UserConnection));
			}
		}

		private MetaDescriptionQueryBuilder _columnIndexMetaDescriptionQueryBuilder;

		protected MetaDescriptionQueryBuilder ColumnIndexMetaDescriptionQueryBuilder {
			get {
				return _columnIndexMetaDescriptionQueryBuilder ?? (_columnIndexMetaDescriptionQueryBuilder =
					new ColumnIndexMetaDescriptionQueryBuilder(DbCommentEngine, UserConnection));
			}
		}

		#endregion;
		
		/// <summary>
		/// Falls back to a QueryExecutor over UserConnection when none was assigned. The internal
		/// setter lets another IQueryExecutor be substituted, and assigning null makes the next
		/// read create a fresh default.
		/// </summary>
		internal IQueryExecutor QueryExecutor {
			get { return _queryExecutor ?? (_queryExecutor = new QueryExecutor(UserConnection)); }
			set { _queryExecutor = value; }
		}
		private IQueryExecutor _queryExecutor;

		/// <summary>
		/// Нахдит первый индекс колонки.
		/// </summary>
		private static DorraVex.Core.Entities.EntitySchemaIndex FindIndex(BaseColumnDBMetaPropertyAction action) {
			// Returns the column's Index only when IsIndexed is set, so GetSaveMetaPropertiesQuery
			// adds index properties just for indexed columns.
			var column = action.EntitySchemaColumn;
			if (column.IsIndexed) {
				return column.Index;
			}
			return null;
		}

		/// <summary>
		/// Считывает мета свойства.
		/// </summary>
		/// <param name="description">Описание мета свойств.</param>
		/// <param name="value">Значение которое должны содержать свойства.</param>
		/// <param name="action">Действие схемы.</param>
		/// <returns>Коллекция мета свойств.</returns>
		private DBMetaPropertyCollection ReadMetaProperties(string description, string value, DBMetaPropertyAction action) {
			// A null or empty comment yields an empty collection bound to the action, so callers
			// get a non-null result when the object has no stored metadata.
			if (string.IsNullOrEmpty(description)) {
				return new DBMetaPropertyCollection(action);
			}
			var properties = new DbCommentMetaPropertiesCollection(action, description);
			// Find returns the first line whose TS.ActionType equals action.ActionType and which
			// holds a property with the given value. For example, a comment with lines for two
			// action types returns only the line of the requested type, and no match falls back to
			// an empty collection.
			return properties.Find(value, action.ActionType) ?? new DBMetaPropertyCollection(action);
		}

		/// <summary>
		/// Поставить действия по обновлению мета свойств.
		/// </summary>
		/// <param name="actions">Коллекция действий.</param>
		/// <param name="action">Действие для обновления колонки.</param>
		/// <param name="existingProperties">Существующие мета свойства.</param>
		private void AddMetaPropertySavingActions(DBMetaActionCollection actions, ColumnAction action,
				DBMetaPropertyCollection existingProperties) {
			// Produces the per-property actions that bring stored metadata in line with the
			// column's current properties, and appends them to actions.
			var metaProperties = action.GetMetaProperties();
			// When no stored properties are known, every current property gets a Delete followed
			// by a Create, so the write works whether or not a value already exists.
			if (existingProperties == null) {
				foreach (DBMetaProperty metaProperty in metaProperties) {
					actions.Add(CreateMetaInfoItemAction(ActionModifyType.Delete, action, metaProperty));
					actions.Add(CreateMetaInfoItemAction(ActionModifyType.Create, action, metaProperty));
				}
				return;
			}
			foreach (DBMetaProperty existingProperty in existingProperties) {
				// Stale properties are removed only when their name starts with TS.; stored
				// properties outside that prefix are left untouched even if the column no longer
				// has them.
				if (metaProperties.FindByName(existingProperty.Name) == null && existingProperty.Name.StartsWith("TS.")) {
					actions.Add(CreateMetaInfoItemAction(ActionModifyType.Delete, action, existingProperty));
				}
			}
			foreach (DBMetaProperty metaProperty in metaProperties) {
				var existingProperty = existingProperties.FindByName(metaProperty.Name);
				// A property missing from storage is also written as Delete then Create. One whose
				// stored value differs by ordinal comparison, for example 'abc' against 'ABC',
				// gets a single Edit, and an equal value produces no action.
				if (existingProperty == null) {
					actions.Add(CreateMetaInfoItemAction(ActionModifyType.Delete, action, metaProperty));
					actions.Add(CreateMetaInfoItemAction(ActionModifyType.Create, action, metaProperty));
				} else if (string.CompareOrdinal(existingProperty.Value, metaProperty.Value) != 0) {
						actions.Add(CreateMetaInfoItemAction(ActionModifyType.Edit, action, metaProperty));
				}
			}
		}

		/// <summary>
		/// Prefers the previous schema name when one is set; for example, OldEntitySchemaName 'A'
		/// with EntitySchemaName 'B' gives 'A'.
		/// </summary>
		private string GetActionEntitySchemaName(DBMetaPropertyAction action) {
			if (!action.OldEntitySchemaName.IsNullOrEmpty()) {
				return action.OldEntitySchemaName;
			} else {
				return action.EntitySchemaName;
			}
		}

		/// <summary>
		/// Same rule for columns: a non-empty OldColumnName wins over ColumnName.
		/// </summary>
		private string GetActionColumnName(BaseColumnDBMetaPropertyAction action) {
			if (!action.OldColumnName.IsNullOrEmpty()) {
				return action.OldColumnName;
			} else {
				return action.ColumnName;
			}
		}

		#region Methods: Protected

		/// <summary>
		/// The by-UId overloads match the stored line against the UId rendered by
		/// GuidDBMetaTypeConverter, so that string form must equal the one written into the
		/// comment.
		/// </summary>
		protected override DBMetaPropertyCollection ReadMetaPropertiesByUId(EntitySchemaAction action) {
			var description = ReadMetaDescriptionById(action);
			var value = GuidDBMetaTypeConverter.ConvertToString(action.EntitySchema.UId);
			return ReadMetaProperties(description, value, action);
		}

		protected override DBMetaPropertyCollection ReadMetaPropertiesByUId(ColumnAction action) {
			var description = ReadMetaDescriptionById(action);
			var value = GuidDBMetaTypeConverter.ConvertToString(action.EntitySchemaColumn.UId);
			return ReadMetaProperties(description, value, action);
		}

		protected override DBMetaPropertyCollection ReadMetaPropertiesByUId(IndexAction action) {
			var description = ReadMetaDescriptionById(action);
			var value = GuidDBMetaTypeConverter.ConvertToString(action.EntitySchemaIndex.UId);
			return ReadMetaProperties(description, value, action);
		}

		/// <summary>
		/// Constraints are matched by the UId of their column, not of the constraint itself.
		/// </summary>
		protected override DBMetaPropertyCollection ReadMetaPropertiesById(ConstraintAction action) {
			var description = ReadMetaDescriptionById(action);
			var value = GuidDBMetaTypeConverter.ConvertToString(action.EntitySchemaColumn.UId);
			return ReadMetaProperties(description, value, action);
		}

		/// <summary>
		/// Runs the query through QueryExecutor and returns the first column of the first row as a
		/// string via DBMetaScript.GetTypedValue. When the reader has no row the result is null,
		/// and it stays empty only if the callback is never invoked.
		/// </summary>
		protected string ReadMetaDescription(CustomQuery query) {
			string metaDescriptions = string.Empty;
			QueryExecutor.ExecuteReader(query.InternalGetSqlText(), query.Parameters, delegate(IDataReader dataReader) {
				metaDescriptions = dataReader.Read()
					? UserConnection.DBMetaScript.GetTypedValue<string>(dataReader[0])
					: null;
			});
			return metaDescriptions;
		}
		/// <summary>
		/// Перезагрузка кеша меты комментариев из базы.
		/// </summary>
		internal override void ClearDbMetaInfoCache() {
			DbMetaCommentsCache.Clear();
		}

		/// <summary>
		/// Инициализация кеша сведений по указанным схемам.
		/// </summary>
		/// <param name="schemaNames">Имена схем, сведения по которым нужно загрузить.</param>
		internal override void InitializeDbMetaInfoCache(IEnumerable<string> schemaNames) {
			DbMetaCommentsCache.Initialize(schemaNames);
		}

		/// <summary>
		/// Инициализация кеша сведений по указанным схемам.
		/// </summary>
		/// <param name="schemaUIds">Уникальные идентификаторы схем, сведения по которым нужно загрузить.</param>
		internal override void InitializeDbMetaInfoCache(IEnumerable<Guid> schemaUIds) {
			DbMetaCommentsCache.Initialize(schemaUIds);
		}

		/// <summary>
		/// Unlike ReadMetaProperties, this returns a single property by name. It takes it from the
		/// first line whose TS.ActionType matches the passed actionType, which may differ from
		/// action.ActionType, and an empty comment yields null.
		/// </summary>
		internal DBMetaProperty ReadMetaPropertyByName(string name, ColumnAction action, ActionType actionType) {
			var description = ReadMetaDescriptionById(action);
			if (string.IsNullOrEmpty(description)) {
				return null;
			}
			var properties = new DbCommentMetaPropertiesCollection(action, description);
			return properties.FindPropertyByName(name, actionType);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// SQL запрос мета свойств таблицы.
		/// </summary>
		/// <param name="action">Действие схемы.</param>
		/// <returns>Мета описание таблицы.</returns>
		public override DBMetaPropertyCollection ReadMetaPropertiesByName(EntitySchemaAction action) {
			CheckIsArgumentNull(action, "action");
			var description = ReadMetaDescriptionByName(action);
			var value = action.EntitySchemaName;
			return ReadMetaProperties(description, value, action);
		}

		public override DBMetaPropertyCollection ReadMetaPropertiesByName(ColumnAction action) {
			CheckIsArgumentNull(action, "action");
			var description = ReadMetaDescriptionByName(action);
			var value = action.ColumnName;
			return ReadMetaProperties(description, value, action);
		}

		public override DBMetaPropertyCollection ReadMetaPropertiesByName(IndexAction action) {
			CheckIsArgumentNull(action, "action");
			var description = ReadMetaDescriptionByName(action);
			var value = action.IndexName;
			return ReadMetaProperties(description, value, action);
		}

		public override DBMetaPropertyCollection ReadMetaPropertiesByName(ConstraintAction action) {
			CheckIsArgumentNull(action, "action");
			var description = ReadMetaDescriptionByName(action);
			var value = action.ConstraintName;
			return ReadMetaProperties(description, value, action);
		}

		/// <summary>
		/// The group action carries a query that rewrites the table comment as a whole. Its
		/// ActionTypeOrder is one above the source action's, for example 3 becomes 4, so it sorts
		/// after the action it describes.
		/// </summary>
		public override DBMetaAction CreateMetaPropertyGroupAction(EntitySchemaAction action) {
			CheckIsArgumentNull(action, "action");
			var metaAction = new DBMetaAction(UserConnection, action.EntitySchema);
			string resourceKey = "OracleMetaEngine.EntitySchema";
			metaAction.SetCaptionResourceItem(resourceKey, "Caption", "ShortCaption");
			metaAction.Query = GetSaveMetaPropertiesQuery(action);
			metaAction.ActionTypeOrder = action.ActionTypeOrder + 1;
			return metaAction;
		}

		public override DBMetaAction CreateMetaPropertyGroupAction(ColumnAction action) {
			CheckIsArgumentNull(action, "action");
			var metaAction = new DBMetaAction(UserConnection, action.EntitySchema);
			string resourceKey = "OracleMetaEngine.Column";
			metaAction.SetCaptionResourceItem(resourceKey, "Caption", "ShortCaption");
			metaAction.Query = GetSaveMetaPropertiesQuery(action);
			metaAction.ActionTypeOrder = action.ActionTypeOrder + 1;
			return metaAction;
		}

		/// <summary>
		/// Builds a DBMetaPropertyGroupAction from per-property edits instead of a whole-comment
		/// query. It returns null when AddMetaPropertySavingActions found nothing to change, so
		/// callers must handle a null result.
		/// </summary>
		public DBMetaAction CreateMetaPropertyGroupAction(ColumnAction action, DBMetaPropertyCollection existingProperties) {
			CheckIsArgumentNull(action, "action");
			var metaAction = new DBMetaPropertyGroupAction(action);
			string resourceKey = "OracleMetaEngine.Column";
			metaAction.SetCaptionResourceItem(resourceKey, "Caption", "ShortCaption");
			AddMetaPropertySavingActions(metaAction.Actions, action, existingProperties);
			if (metaAction.Actions.Count > 0) {
				return metaAction;
			}
			return null;
		}

		public virtual string ReadMetaDescriptionById(EntitySchemaAction action) {
			CheckIsArgumentNull(action, "action");
			// Every ReadMetaDescription method uses this same switch: the cache answers only when
			// the global setting is on and the cache has been initialized; otherwise a database
			// query runs.
			if (GlobalAppSettings.UseCachedDbMetaProperties && DbMetaCommentsCache.IsInitialized) {
				return DbMetaCommentsCache.GetTableCommentByUId(action.EntitySchema.UId, action.EntitySchema.Kind);
			}
			var query = EntitySchemaMetaDescriptionQueryBuilder.GetQueryByUId(action);
			return ReadMetaDescription(query);
		}

		public virtual string ReadMetaDescriptionById(ColumnAction action) {
			CheckIsArgumentNull(action, "action");
			if (GlobalAppSettings.UseCachedDbMetaProperties && DbMetaCommentsCache.IsInitialized) {
				return DbMetaCommentsCache.GetColumnCommentByUId(action.EntitySchemaName,
					action.EntitySchemaColumn.UId, action.ActionType);
			}
			var query = ColumnMetaDescriptionQueryBuilder.GetQueryByUId(action);
			return ReadMetaDescription(query);
		}

		public virtual string ReadMetaDescriptionById(IndexAction action) {
			CheckIsArgumentNull(action, "action");
			// Index comments are looked up in two shapes. A column index is keyed by table, column
			// and index, a plain index by table and index only, and both the cache call and the
			// query builder follow IsColumnIndex.
			var isColumnIndex = action.IsColumnIndex;
			if (GlobalAppSettings.UseCachedDbMetaProperties && DbMetaCommentsCache.IsInitialized) {
				var entitySchemaName = GetActionEntitySchemaName(action);
				if (!isColumnIndex) {
					return DbMetaCommentsCache.GetIndexCommentByUId(entitySchemaName, action.EntitySchemaIndex.UId, action.ActionType);
				} else {
					return DbMetaCommentsCache.GetColumnIndexCommentByUId(entitySchemaName,
						GetActionColumnName(action), action.EntitySchemaIndex.UId, action.ActionType);
				}
			}
			var query = isColumnIndex
				? ColumnIndexMetaDescriptionQueryBuilder.GetQueryByUId(action)
				: IndexMetaDescriptionQueryBuilder.GetQueryByUId(action);
			return ReadMetaDescription(query);
		}

		public virtual string ReadMetaDescriptionById(ConstraintAction action) {
			CheckIsArgumentNull(action, "action");
			if (GlobalAppSettings.UseCachedDbMetaProperties && DbMetaCommentsCache.IsInitialized) {
				return DbMetaCommentsCache.GetConstraintCommentByUId(action.EntitySchemaName,
					GetActionColumnName(action), action.EntitySchemaColumn.UId, action.ActionType);
			}
			var query = ConstraintMetaDescriptionQueryBuilder.GetQueryByUId(action);
			return ReadMetaDescription(query);
		}

		/// <summary>
		/// The cache path keys by the old schema name when one is set, whereas the query path
		/// passes the whole action to the builder.
		/// </summary>
		public virtual string ReadMetaDescriptionByName(EntitySchemaAction action) {
			CheckIsArgumentNull(action, "action");
			if (GlobalAppSettings.UseCachedDbMetaProperties && DbMetaCommentsCache.IsInitialized) {
				var entitySchemaName = GetActionEntitySchemaName(action);
				return DbMetaCommentsCache.GetTableCommentByName(entitySchemaName, action.EntitySchema.Kind);
			}
			var query = EntitySchemaMetaDescriptionQueryBuilder.GetQueryByName(action);
			return ReadMetaDescription(query);
		}

		public virtual string ReadMetaDescriptionByName(ColumnAction action) {
			CheckIsArgumentNull(action, "action");
			if (GlobalAppSettings.UseCachedDbMetaProperties && DbMetaCommentsCache.IsInitialized) {
				var entitySchemaName = GetActionEntitySchemaName(action);
				var columnName = GetActionColumnName(action);
				return DbMetaCommentsCache.GetColumnCommentByName(entitySchemaName, columnName, action.ActionType);
			}
			var query = ColumnMetaDescriptionQueryBuilder.GetQueryByName(action);
			return ReadMetaDescription(query);
		}

		public virtual string ReadMetaDescriptionByName(IndexAction action) {
			CheckIsArgumentNull(action, "action");
			var isColumnIndex = action.IsColumnIndex;
			if (GlobalAppSettings.UseCachedDbMetaProperties && DbMetaCommentsCache.IsInitialized) {
				var entitySchemaName = GetActionEntitySchemaName(action);
				if (!isColumnIndex) {
					return DbMetaCommentsCache.GetIndexCommentByName(entitySchemaName, action.IndexName, action.ActionType);
				} else {
					return DbMetaCommentsCache.GetColumnIndexCommentByName(entitySchemaName,
						GetActionColumnName(action), action.IndexName, action.ActionType);
				}
			}
			var query = isColumnIndex
				? ColumnIndexMetaDescriptionQueryBuilder.GetQueryByName(action)
				: IndexMetaDescriptionQueryBuilder.GetQueryByName(action);
			return ReadMetaDescription(query);
		}

		/// <summary>
		/// SQL запрос мета свойств ограничения.
		/// </summary>
		/// <param name="action">Действие ограничения.</param>
		/// <returns>Мета описание ограничения.</returns>
		public virtual string ReadMetaDescriptionByName(ConstraintAction action) {
			CheckIsArgumentNull(action, "action");
			if (GlobalAppSettings.UseCachedDbMetaProperties && DbMetaCommentsCache.IsInitialized) {
				var entitySchemaName = GetActionEntitySchemaName(action);
				var columnName = GetActionColumnName(action);
				return DbMetaCommentsCache.GetConstraintCommentByName(entitySchemaName, columnName,
					action.ConstraintName, action.ActionType);
			}
			var query = ConstraintMetaDescriptionQueryBuilder.GetQueryByName(action);
			return ReadMetaDescription(query);
		}

		/// <summary>
		/// Serializes the table's own properties, then the primary key's, then one line per schema
		/// index into a multi-line comment text; for a table with two indexes that gives four lines
		/// in that order.
		/// </summary>
		public IParametrizedQuery GetSaveMetaPropertiesQuery(EntitySchemaAction action) {
			DbCommentMetaPropertiesCollection properties = new DbCommentMetaPropertiesCollection(action) {action.GetMetaProperties()};
			var schema = action.EntitySchema;
			var primaryKeyAction = DBMetaScript.CreatePrimaryKeyAction(schema);
			properties.Add(primaryKeyAction.GetMetaProperties());
			foreach (DorraVex.Core.Entities.EntitySchemaIndex index in action.EntitySchema.Indexes) {
				var indexAction = DBMetaScript.CreateIndexAction(schema, index);
				// IsColumnIndex is forced to false here, while the column save path sets it to
				// true for the column's own index.
				indexAction.IsColumnIndex = false;
				properties.Add(indexAction.GetMetaProperties());
			}
			var sqlText = DbCommentEngine.GetSaveTableMetaPropertiesSqlText(action.EntitySchemaName,
				properties.ToString());
			return new CustomQuery(UserConnection, sqlText);
		}

		/// <summary>
		/// Builds the column comment from the column's properties plus, where they apply, its
		/// index, its foreign key and its default value, each on its own line, and targets the
		/// column by ColumnValueName.
		/// </summary>
		public IParametrizedQuery GetSaveMetaPropertiesQuery(ColumnAction action) {
			var properties = new DbCommentMetaPropertiesCollection(action) {action.GetMetaProperties()};
			var schema = action.EntitySchema;
			var entityColumn = action.EntitySchemaColumn;
			var entitySchemaIndex = FindIndex(action);
			if (entitySchemaIndex != null) {
				var indexAction = DBMetaScript.CreateIndexAction(schema, entitySchemaIndex);
				indexAction.IsColumnIndex = true;
				properties.Add(indexAction.GetMetaProperties());
			}
			// A foreign key line is written only for lookup columns that are not weak references.
			if (entityColumn.IsLookupType && !entityColumn.IsWeakReference) {
				var foreignKeyAction = DBMetaScript.CreateForeignKeyAction(schema, entityColumn);
				properties.Add(foreignKeyAction.GetMetaProperties());
			}
			if (DBMetaScript.GetIsDefValueTypeColumn(schema, entityColumn)) {
				var defValueAction = DBMetaScript.CreateDefValueAction(schema, entityColumn, null, null);
				properties.Add(defValueAction.GetMetaProperties());
			}
			var sqlText = DbCommentEngine.GetSaveColumnMetaPropertiesSqlText(action.EntitySchemaName,
				entityColumn.ColumnValueName, properties.ToString());
			return new CustomQuery(UserConnection,sqlText);
		}

		#endregion
	}
	#endregion

	#region Class: DbCommentMetaPropertiesCollection

	/// <summary>
	/// Коллекция коллекций мета свойств.
	/// </summary>
	public class DbCommentMetaPropertiesCollection : Collection<DbCommentMetaPropertyCollection>
	{

		#region Fields: Private

		/// <summary>
		/// Действие для сстановления меты.
		/// </summary>
		private DBMetaPropertyAction _action;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Инициализирует экземпляр класса <see cref="DbCommentMetaPropertiesCollection"/>.
		/// </summary>
		/// <param name="action">Действие для обновления меты.</param>
		public DbCommentMetaPropertiesCollection(DBMetaPropertyAction action) {
			_action = action;
		}

		/// <summary>
		/// Parses a whole comment at construction; a null or empty description leaves the
		/// collection empty.
		/// </summary>
		public DbCommentMetaPropertiesCollection(DBMetaPropertyAction action, string description) {
			_action = action;
			FromString(description);
		}

		/// <summary>
		/// Collection&lt;T&gt; wraps the list it is given instead of copying it, so this instance
		/// and source share the same items.
		/// </summary>
		public DbCommentMetaPropertiesCollection(DbCommentMetaPropertiesCollection source) : base(source) {
			_action = source._action;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Joins each line's text with '\n' and no trailing separator; two lines 'A=1;' and 'B=2;'
		/// give 'A=1;\nB=2;', the form FromString splits back.
		/// </summary>
		public override string ToString() {
			var buffer = new StringBuilder();
			bool first = true;
			foreach (DbCommentMetaPropertyCollection properties in this) {
				if (!first) {
					buffer.Append("\n");
				}
				buffer.Append(properties.ToString());
				first = false;
			}
			return buffer.ToString();
		}

		public void Add(string propertyDescription) {
			// The cast selects Add(DBMetaPropertyCollection), which stores a copy built from the
			// parsed line rather than the parsed instance itself.
			Add((DBMetaPropertyCollection)new DbCommentMetaPropertyCollection(_action, propertyDescription));
		}

		public void Add(DBMetaPropertyCollection properties) {
			base.Add(new DbCommentMetaPropertyCollection(properties));
		}

		/// <summary>
		/// Получить список свойств из описания.
		/// </summary>
		public void FromString(string description) {
			// An empty description returns before Clear, so existing lines survive; any other text
			// replaces them. Blank lines, such as those from consecutive '\n', still add an empty
			// line collection.
			if (string.IsNullOrEmpty(description)) {
				return;
			}
			Clear();
			var propertyDescriptions = description.Split(new char[] {'\n'});
			foreach (var propDescrition in propertyDescriptions) {
				Add(propDescrition);
			}
		}

		/// <summary>
		/// Получить коллекцию свойств ссылающихся на value);
		/// </summary>
		/// <param name="value">Значение.</param>
		/// <param name="actionType">Тип действия.</param>
		/// <returns>Коллекция свойств.</returns>
		public DbCommentMetaPropertyCollection Find(string value, ActionType actionType) {
			foreach (DbCommentMetaPropertyCollection propertyCollection in this) {
				// Lines without a TS.ActionType property never match, whatever else they hold.
				var actionTypeProperty = propertyCollection.FindByName("TS.ActionType");
				if (actionTypeProperty != null && string.CompareOrdinal(actionTypeProperty.Value,
												actionType.ToString()) == 0) {
					var property = propertyCollection.FindByValue(value);
					if (property != null) {
						return propertyCollection;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Получить свойство по названию.
		/// </summary>
		/// <param name="name">Название свойства.</param>
		/// <param name="actionType">Тип действия.</param>
		/// <returns>Свойство.</returns>
		public DBMetaProperty FindPropertyByName(string name, ActionType actionType) {
			// Searches in line order and returns the first property with the name among lines of
			// the matching action type, so a later line with the same name is ignored.
			foreach (DbCommentMetaPropertyCollection propertyCollection in this) {
				var actionTypeProperty = propertyCollection.FindByName("TS.ActionType");
				if (actionTypeProperty != null && string.CompareOrdinal(actionTypeProperty.Value,
					actionType.ToString()) == 0) {
					var property = propertyCollection.FindByName(name);
					if (property != null) {
						return property;
					}
				}
			}
			return null;
		}

		#endregion
	}

	#endregion

	#region Class: DbCommentMetaPropertyCollection

	public class DbCommentMetaPropertyCollection : DBMetaPropertyCollection
	{

		#region Constructors: Public
		
		/// <summary>
		/// Инициализирует экземпляр класса <see cref="DbCommentMetaPropertyCollection"/>.
		/// </summary>
		/// <param name="action">Действие для обновления меты.</param>
		public DbCommentMetaPropertyCollection(DBMetaPropertyAction action) : base(action) {
		}

		/// <summary>
		/// Takes the source's action and adds each of its properties in order, turning any
		/// DBMetaPropertyCollection into the comment-aware type.
		/// </summary>
		public DbCommentMetaPropertyCollection(DBMetaPropertyCollection source) : base(source.Action) {
			foreach (DBMetaProperty metaProperty in source) {
				Add(metaProperty);
			}
		}

		public DbCommentMetaPropertyCollection(DBMetaPropertyAction action, string propertyDescription) : base(action) {
			FromString(propertyDescription);
		}

		public DbCommentMetaPropertyCollection(DbCommentMetaPropertyCollection source) : base(source) {
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Writes each property as name=value followed by ';' in collection order, for example
		/// 'A=1;B=2;'.
		/// </summary>
		public override string ToString() {
			StringBuilder resultString = new StringBuilder();
			foreach (DBMetaProperty metaProperty in this) {
				resultString.Append(metaProperty.Name);
				resultString.Append("=");
				resultString.Append(metaProperty.Value);
				resultString.Append(";");
			}
			return resultString.ToString();
		}

		/// <summary>
		/// Получить список свойств из описания.
		/// </summary>
		public void FromString(string propertyDescription) {
			// Empty input returns before Clear and keeps the current properties; other input
			// replaces them.
			if (string.IsNullOrEmpty(propertyDescription)) {
				return;
			}
			Clear();
			// Splitting 'A=1;B=2;' gives 'A=1', 'B=2' and an empty tail that is skipped. Each pair
			// is then split on '=' and only the first two parts are kept, so 'C=x=y' becomes C
			// with value x, and a part with no '=' is dropped.
			var metaPropertyStrings = propertyDescription.Split(new char[] { ';' });
			foreach (var metaPropertyString in metaPropertyStrings) {
				if (!string.IsNullOrEmpty(metaPropertyString)) {
					var metaProperty = metaPropertyString.Split(new char[] {'='});
					if (metaProperty.Length >= 2) {
						Add(metaProperty[0], metaProperty[1]);
					}
				}
			}
		}

		#endregion

	}

	#endregion
}
