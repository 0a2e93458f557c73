using System;
using System.Data;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using DorraVex.Core.DB;
using DorraVex.Core.Packages;
using TimeZoneConverter;

namespace DorraVex.Core.Entities
{
	#region Class EntitySchemaQuery

	public partial class EntitySchemaQuery : IManagerItemInstance, ICloneable
	{

		#region Class: FilterInfo

		private class FilterInfo
		{
			public EntitySchema RootSchema;
			public string RootSchemaName;
			public Select SubSelect;
			public Dictionary<string, string> Aliases;
			public QueryCondition SubFilters;
		}

		#endregion

		#region Fields: Private

		/// <summary>
		/// Matches the last path segment, capturing up to two leading join symbols and the suffix
		/// name, optionally inside brackets with a colon-separated tail.
		/// </summary>
		private static readonly Regex _regexPathSufix = new Regex(@"(?<SpecSymbol>[\<\>\=\*]{0,2})\[?(?<Sufix>[^\[\]\:\.]+)(?:\:\w+\:?\w*\])?$");
		/// <summary>
		/// Splits a path at the first dot into the head segment and the rest.
		/// </summary>
		private static readonly Regex _regexPathHeadAndTail = new Regex(@"^(?<Head>[^\.]+)\.?(?<Tail>.*)$");
		private static readonly QueryColumnExpression _nullConstValue = Column.Const(null);
		private static readonly object _daysOfWeekSyncObject = new object();
		internal static readonly Regex RegexJoinSymbols = new Regex(@"[\<\>\=\*]+");

		#endregion

		#region Methods: Public

		/// <summary>
		/// Get data scheme query.
		/// </summary>
		/// <returns>Circuit</returns>
		public EntitySchema GetSchema() {
			// Columns is read before the cache check, so its getter runs even when the cached
			// schema is returned.
			var includeColumns = Columns;
			// The built schema is cached until ResetSchema is called; changing columns afterwards
			// has no effect on the returned schema until then.
			if (_schema != null) {
				return _schema;
			}
			_schema = _rootSchema.CloneShallow();
			// Automatic column initialization is turned off so the shallow clone holds only the
			// selected query columns added below, not every root column.
			_schema.AutoInitializeColumns = false;
			var columns = _schema.Columns;
			foreach (var queryColumn in includeColumns) {
				if (queryColumn.IsSelecting) {
					EntitySchemaColumn column = CreateSchemaColumn(queryColumn);
					// Only table-column expressions get a fresh UId on collision; columns of other
					// expression types keep their UId even if it repeats.
					if (queryColumn.ValueExpression.ExpressionType == EntitySchemaQueryExpressionType.SchemaColumn
						&& columns.FindByUId(column.UId) != null) {
						// reset uId to avoid duplicates when there are several same column is present
						//  (but only for table columns)
						column.UId = Guid.NewGuid();
					}
					columns.Add(column);
				}
			}
			// Each special column of the root schema is mapped by name onto the query schema; it
			// stays null when that column was not selected, since FindByName then finds nothing.
			if (_schema.PrimaryColumn == null && _rootSchema.PrimaryColumn != null) {
				_schema.PrimaryColumn = _schema.Columns.FindByName(_rootSchema.PrimaryColumn.Name);
			}
			if (_schema.PrimaryDisplayColumn == null && _rootSchema.PrimaryDisplayColumn != null) {
				_schema.PrimaryDisplayColumn = _schema.Columns.FindByName(_rootSchema.PrimaryDisplayColumn.Name);
			}
			if (_schema.PrimaryImageColumn == null && _rootSchema.PrimaryImageColumn != null) {
				_schema.PrimaryImageColumn = _schema.Columns.FindByName(_rootSchema.PrimaryImageColumn.Name);
			}
			if (_schema.OwnerColumn == null && _rootSchema.OwnerColumn != null) {
				_schema.OwnerColumn = _schema.Columns.FindByName(_rootSchema.OwnerColumn.Name);
			}
			if (_schema.OwnerAdminUnitColumn == null && _rootSchema.OwnerAdminUnitColumn != null) {
				_schema.OwnerAdminUnitColumn = _schema.Columns.FindByName(_rootSchema.OwnerAdminUnitColumn.Name);
			}
			if (_schema.CreatedByColumn == null && _rootSchema.CreatedByColumn != null) {
				_schema.CreatedByColumn = _schema.Columns.FindByName(_rootSchema.CreatedByColumn.Name);
			}
			if (_schema.CreatedOnColumn == null && _rootSchema.CreatedOnColumn != null) {
				_schema.CreatedOnColumn = _schema.Columns.FindByName(_rootSchema.CreatedOnColumn.Name);
			}
			if (_schema.ModifiedByColumn == null && _rootSchema.ModifiedByColumn != null) {
				_schema.ModifiedByColumn = _schema.Columns.FindByName(_rootSchema.ModifiedByColumn.Name);
			}
			if (_schema.ModifiedOnColumn == null && _rootSchema.ModifiedOnColumn != null) {
				_schema.ModifiedOnColumn = _schema.Columns.FindByName(_rootSchema.ModifiedOnColumn.Name);
			}
			if (_schema.HierarchyColumn == null && _rootSchema.HierarchyColumn != null) {
				_schema.HierarchyColumn = _schema.Columns.FindByName(_rootSchema.HierarchyColumn.Name);
			}
			return _schema;
		}

		/// <summary>
		/// Resets the diagram query.
		/// </summary>
		/// <remarks>Sets the private query variable _schema to zero value.</remarks>
		public void ResetSchema() {
			_schema = null;
		}

		/// <summary>
		/// Performs the query and returns the entity corresponding to the result.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <param name="primaryColumnValue">Primary key value.</param>
		/// <returns>Entity corresponding to the query result.</returns>
		public Entity GetEntity(UserConnection userConnection, object primaryColumnValue) {
			// The primary key filter is applied to the query itself before the select is built, so
			// it remains on this query after the call.
			SpecifyPrimaryColumnFilter(primaryColumnValue);
			// The select is passed through OnLoading before execution, so handlers may replace it.
			Select selectQuery = GetSelectQuery(userConnection, true);
			selectQuery = OnLoading(selectQuery);
			using (DBExecutor executor = userConnection.EnsureDBConnection()) {
				using (IDataReader reader = GetDataReader(userConnection, selectQuery)) {
					EntityCollection collection = GetEntitySchemaEntityCollection(userConnection, reader);
					// Only the first row is used; any further rows returned by the filter are
					// ignored, and an empty result gives null.
					if (collection.Count > 0) {
						return collection[0];
					}
				}
			}
			return null;
		}

		public EntityCollection GetEntityCollection(UserConnection userConnection, EntitySchemaQueryOptions options) {
			// These overloads block on the async version until it completes.
			return GetEntityCollectionAsync(userConnection, options, true).GetAwaiter().GetResult();
		}

		public EntityCollection GetEntityCollection(UserConnection userConnection) {
			return GetEntityCollectionAsync(userConnection, true).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Gets an entity corresponding to the result of a query of summary tabular information.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <param name="summaryColumns">Columns of a summary query.</param>
		/// <returns>An entity corresponding to the result of a query of summary tabular information.</returns>
		public Entity GetSummaryEntity(UserConnection userConnection, EntitySchemaQueryColumnCollection summaryColumns) {
			Select selectQuery = GetSummarySelectQuery(userConnection, summaryColumns);
			selectQuery = OnLoading(selectQuery);
			using (DBExecutor executor = userConnection.EnsureDBConnection()) {
				using (IDataReader reader = selectQuery.ExecuteReader(executor)) {
					// The result is a virtual schema created per call, holding one column for each
					// summary column with the summary result type.
					var entitySchema = new EntitySchema(userConnection.EntitySchemaManager) {IsVirtual = true};
					Entity entity = entitySchema.CreateEntity(userConnection);
					EntitySchemaColumnCollection includeSchemaColumns = entitySchema.Columns;

					EntitySchemaColumnMap columnValueMapping = new EntitySchemaColumnMap();

					foreach (EntitySchemaQueryColumn queryColumn in summaryColumns) {
						string columnName = queryColumn.Name;
						EntitySchemaQueryExpression expression = queryColumn.ValueExpression;
						// Each summary column name is mapped to its query alias so LoadShallow can
						// find the value in the reader by alias.
						columnValueMapping.Add(columnName, expression.QueryColumnAlias);

						includeSchemaColumns.Add(new EntitySchemaColumn(entitySchema,
							queryColumn.GetResultSummaryDataValueType(entitySchema.DataValueTypeManager)) {
								UId = Guid.NewGuid(),
								Name = columnName,
								IsVirtual = true
							});
					}
					// With no row the entity is returned with its columns unloaded rather than
					// null.
					if (reader.Read()) {
						entity.LoadShallow(reader, (Dictionary<string, string>)columnValueMapping);
					}
					return entity;
				}
			}
		}

		/// <summary>
		/// Gets an entity corresponding to the result of requesting summary summary information.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <returns>Entity corresponding to the summary query result.</returns>
		public Entity GetSummaryEntity(UserConnection userConnection) {
			return GetSummaryEntity(userConnection, GetSummaryColumns());
		}

		/// <summary>
		/// Gets an entity corresponding to the result of a query of summary tabular information.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <param name="columnNames">Column names of a summary query.</param>
		/// <returns>Entity corresponding to<paramref name="columnNames"/> query result.</returns>
		public Entity GetSummaryEntity(UserConnection userConnection, IEnumerable<string> columnNames) {
			return GetSummaryEntity(userConnection, GetSummaryColumns(columnNames));
		}

		/// <summary>
		/// Gets an entity corresponding to the result of a query of summary tabular information.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <param name="columnNames">Column names of a summary query.</param>
		/// <returns>Entity corresponding to<paramref name="columnNames"/> query result.</returns>
		public Entity GetSummaryEntity(UserConnection userConnection, params string[] columnNames) {
			return GetSummaryEntity(userConnection, GetSummaryColumns((IEnumerable<string>)columnNames));
		}

		/// <summary>
		/// Gets a data table corresponding to the result of a query of tabular information about the diagram.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <returns>A data table corresponding to the result of a query of tabular information regarding the diagram.</returns>
		public DataTable GetDataTable(UserConnection userConnection) {
			// Only the table structure is built here; no rows are loaded, and each column is named
			// by its query path.
			DataTable targetDataTable = new DataTable(_rootSchema.Name);
			foreach (EntitySchemaQueryColumn queryColumn in Columns) {
				if (queryColumn.IsSelecting) {
					targetDataTable.Columns.Add(queryColumn.Path,
						queryColumn.GetResultDataValueType(userConnection.DataValueTypeManager).ValueType);
				}
			}
			return targetDataTable;
		}

		/// <summary>
		/// Boots the data structure with the result of querying tabular information about the scheme.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <param name="dataTable">The data structure that can be loaded with the result of querying the data structure query.</param>
		public void LoadDataTableData(UserConnection userConnection, DataTable dataTable) {
			LoadDataTableData(userConnection, dataTable, GetSelectQuery(userConnection));
		}

		/// <summary>
		/// Boots the data structure with the result of querying tabular information about the scheme.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <param name="dataTable">The data structure that can be loaded with the result of querying the data structure query.</param>
		/// <param name="options">Query parameters</param>
		public void LoadDataTableData(UserConnection userConnection, DataTable dataTable, EntitySchemaQueryOptions options) {
			LoadDataTableData(userConnection, dataTable, GetSelectQuery(userConnection, options));
		}

		/// <summary>
		/// Gets a typed cell value.
		/// </summary>
		/// <param name="entity">Entity</param>
		/// <param name="columnName">Column name</param>
		/// <typeparam name="T">Type</typeparam>
		/// <returns>Cell value.</returns>
		/// <exception cref="System.ArgumentNullException">entity</exception>
		/// <exception cref="System.ArgumentNullException">columnName</exception>
		/// <exception cref="System.InvalidCastException">T</exception>
		public T GetTypedColumnValue<T>(Entity entity, string columnName) {
			if (entity == null) {
				throw new ArgumentNullException("entity");
			}
			if (string.IsNullOrEmpty(columnName)) {
				throw new ArgumentNullException("columnName");
			}
			// GetByName on the built query schema is used, so the column name must be one of the
			// selected query columns.
			var column = GetSchema().Columns.GetByName(columnName);
			return entity.GetTypedColumnValue<T>(column);
		}

		/// <summary>
		///  Creates the <paramref name="parameterValue"/> column, inserts it into the <see cref="Columns"/> collection and
		/// returns it.
		/// </summary>
		/// <param name="parameterValue">Parameter value for column to create.</param>
		/// <param name="parameterDataValueType">The type of column to create.</param>
		/// <returns>Created and added column.</returns>
		public EntitySchemaQueryColumn AddColumn(object parameterValue, DataValueType parameterDataValueType) {
			var column = new EntitySchemaQueryColumn {
				ValueExpression = CreateParameterExpression(parameterValue, parameterDataValueType)
			};
			AddColumn(column);
			return column;
		}

		/// <summary>
		/// Creates a column with SQL query type <paramref name="subQuery"/> and inserts it into the <see cref="Columns"/>.
		/// </summary>
		/// <param name="subQuery">Subquery to Insert</param>
		/// <returns>Created and added column.</returns>
		public EntitySchemaQueryColumn AddColumn(EntitySchemaQuery subQuery) {
			var column = new EntitySchemaQueryColumn() {
				ValueExpression = new EntitySchemaQueryExpression(subQuery)
			};
			AddColumn(column);
			return column;
		}

		/// <summary>
		/// Installs the parameter of the request language.
		/// </summary>
		/// <param name="cultureId">The language id.</param>
		public void SetLocalizationCultureId(Guid cultureId) {
			// Changing the culture invalidates the cached select query so localized values are
			// queried again.
			LocalizationCultureId = cultureId;
			ResetSelectQuery();
		}

		/// <summary>
		/// Returns an enumerator that gets entity data from the database in batches of the specified size.
		/// Useful for reading large amounts of data from the database
		/// without causing out of memory issues when the entire result set is loaded into memory.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <returns>An <see cref="EntityCollection"/> within 
		/// <see cref="EntitySchemaQuery.ChunkSize"/> limits.</returns>
		/// <remarks>
		/// <para>
		/// If the <see cref="EntitySchemaQuery.ChunkSize"/> is not set (it is equal to zero), 
		/// the value <see cref="DefaultChunkSize"/> is assigned.
		/// If the <see cref="EntitySchemaQuery.RowCount"/> property is not set, 
		/// then all the rows in the database are retrieved.
		/// </para>
		/// </remarks>
		public IEnumerable<EntityCollection> GetEntityCollectionIterator(UserConnection userConnection) {
			// Zero is allowed here and means "use the default", only negative sizes are rejected.
			if (ChunkSize < 0) {
				throw new ArgumentOutOfRangeException("ChunkSize", "Chunk size should be > 0");
			}
			// ChunkSize is written back to the query itself, so after this call the query keeps
			// the default or shrunk page size rather than zero.
			ChunkSize = ChunkSize > 0 ? ChunkSize : DefaultChunkSize;
			var options = new EntitySchemaQueryOptions() {
				RowsOffset = 0,
				PageableRowCount = ChunkSize,
				PageableDirection = PageableSelectDirection.First,
				PageableConditionValues = new Dictionary<string, object>()
			};
			// When RowCount is negative there is no limit, so MaxYear serves only as an upper
			// bound on rows left to read; a positive RowCount such as 250 with ChunkSize 100 reads
			// pages of 100, 100 and then 50.
			int leftToReadCount = RowCount >= 0 ? RowCount : MaxYear;

			EntityCollection readEntities;
			do {
				if (leftToReadCount <= 0) {
					yield break;
				}
				// The last page is shrunk to the rows still allowed, and ChunkSize is overwritten
				// too so the loop condition compares against the shrunken size; with 50 rows left
				// a full page of 50 keeps the loop going, and the next pass stops on
				// leftToReadCount reaching zero.
				if (ChunkSize > leftToReadCount) {
					ChunkSize = options.PageableRowCount = leftToReadCount;
				}

				readEntities = GetEntityCollection(userConnection, options);

				leftToReadCount -= readEntities.Count;
				// The offset advances by the rows actually read, not by ChunkSize, so a short page
				// never skips rows on the next request.
				options.RowsOffset += readEntities.Count;
				options.PageableDirection = PageableSelectDirection.Next;
				// The cached select query must be dropped so the next page is built from the
				// updated offset and direction instead of reusing the first page's query.
				ResetSelectQuery();

				yield return readEntities;
			} while (readEntities.Count == ChunkSize);
		}

		#endregion
	}

	#endregion

	#region Class EntitySchemaQueryCollection

	public class EntitySchemaQueryCollection : System.Collections.ObjectModel.Collection<EntitySchemaQuery>
	{

		#region Constructors: Public

		public EntitySchemaQueryCollection() {
		}

		/// <summary>
		/// Creates a copy of the current query collection.
		/// </summary>
		/// <param name="source">Request collection source.</param>
		public EntitySchemaQueryCollection(EntitySchemaQueryCollection source) {
			// Each query is copied through its copy constructor, so the new collection does not
			// share query instances with the source.
			foreach (EntitySchemaQuery schemaQuery in source) {
				Add(new EntitySchemaQuery(schemaQuery));
			}
			ParentEntitySchema = source.ParentEntitySchema;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// The schema of the object to which the collection belongs to.
		/// </summary>
		public EntitySchema ParentEntitySchema {
			get;
			set;
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Adding a query to the collection makes the collection its parent; removal below clears
		/// that link after the item leaves the list.
		/// </summary>
		protected override void InsertItem(int index, EntitySchemaQuery item) {
			base.InsertItem(index, item);
			item.ParentCollection = this;
		}

		protected override void RemoveItem(int index) {
			// The item is taken before removal because the index no longer points to it
			// afterwards.
			EntitySchemaQuery item = this[index];
			base.RemoveItem(index);
			item.ParentCollection = null;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Creates a copy of the request collection.
		/// </summary>
		/// <returns>Request collection copy.</returns>
		public object Clone() {
			return new EntitySchemaQueryCollection(this);
		}

		#endregion

	}

	#endregion

	#region Class EntitySchemaQueryExpressionTypeChangedEventArgs

	public class EntitySchemaQueryExpressionTypeChangedEventArgs : EventArgs {

		public EntitySchemaQueryExpressionType OldValue {
			get;
			set;
		}

		public EntitySchemaQueryExpressionType Value {
			get;
			set;
		}

		public EntitySchemaQueryExpressionTypeChangedEventArgs(EntitySchemaQueryExpressionType oldValue,
				EntitySchemaQueryExpressionType value) {
			OldValue = oldValue;
			Value = value;
		}

	}

	#endregion

	#region Class EntitySchemaQueryPropertyChangedEventArgs<PropertyType>

	public class EntitySchemaQueryPropertyChangedEventArgs<T> : EventArgs where T : class {

		public T OldValue {
			get;
			set;
		}

		public T Value {
			get;
			set;
		}

		public EntitySchemaQueryPropertyChangedEventArgs(T oldValue, T value) {
			OldValue = oldValue;
			Value = value;
		}

	}

	#endregion

	#region Class EntitySchemaQueryPropertyBeforeChangedEventArgs<PropertyType>

	/// <summary>
	/// Setting Cancel lets a handler ask for the change to be skipped before it is applied.
	/// </summary>
	public class EntitySchemaQueryPropertyBeforeChangedEventArgs<T> : EntitySchemaQueryPropertyChangedEventArgs<T> where T : class
	{
		public bool Cancel {
			get;
			set;
		}

		public EntitySchemaQueryPropertyBeforeChangedEventArgs(T oldValue, T value) :
				base(oldValue, value) {
		}

	}

	#endregion

	#region Class EntitySchemaQueryExpressionCollectionEventArgs

	public class EntitySchemaQueryExpressionCollectionEventArgs : EventArgs
	{

		public int Index {
			get;
			set;
		}

		public EntitySchemaQueryExpression Expression {
			get;
			set;
		}

		public EntitySchemaQueryExpressionCollectionEventArgs(int index, EntitySchemaQueryExpression expression) {
			Index = index;
			Expression = expression;
		}

	}

	#endregion

	#region Class EntitySchemaQueryExpressionCollectionItemChangedEventArgs

	public class EntitySchemaQueryExpressionCollectionItemChangedEventArgs : EntitySchemaQueryExpressionCollectionEventArgs
	{

		public EntitySchemaQueryExpression OldExpression {
			get;
			set;
		}

		public EntitySchemaQueryExpressionCollectionItemChangedEventArgs(int index, EntitySchemaQueryExpression expression,
				EntitySchemaQueryExpression oldExpression)
				: base(index, expression) {
			OldExpression = oldExpression;
		}

	}

	#endregion

	#region Class EntitySchemaQueryExpressionCollectionBeforeItemChangedEventArgs

	public class EntitySchemaQueryExpressionCollectionBeforeItemChangedEventArgs :
			EntitySchemaQueryExpressionCollectionItemChangedEventArgs
	{
		/// <summary>
		/// Setting Cancel lets a handler ask for the item replacement to be skipped before it is
		/// applied.
		/// </summary>
		public bool Cancel {
			get;
			set;
		}

		public EntitySchemaQueryExpressionCollectionBeforeItemChangedEventArgs(int index, EntitySchemaQueryExpression expression,
				EntitySchemaQueryExpression oldExpression) : base(index, expression, oldExpression) {
		}

	}

	#endregion

}
