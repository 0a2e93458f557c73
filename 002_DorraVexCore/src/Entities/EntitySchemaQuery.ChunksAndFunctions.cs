/*
 * Reads entity collections for this query, either with one data reader or in offset/fetch chunks,
 * and provides factories that build column, parameter and function expressions against the root
 * schema. Chunked reading changes this same query object through GetChunkEsq, so SaveEsqState must
 * run before it and RestoreEsqState after the chunk loop. The private GetEntityCollectionAsync
 * overloads take a sync flag, so one body serves both the blocking and the awaited path.
 * Expression factories resolve a column path on the root schema, turn lookup paths into join paths
 * and multi-lookup paths into coalesce functions; function factories check the column's data value
 * type before attaching the expression.
 */
using DorraVex.Common;
using DorraVex.Core.DB;
using DorraVex.Core.Process;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading.Tasks;

namespace DorraVex.Core.Entities
{
	#region Class: EntitySchemaQuery

	/// <summary>
	/// Represents entity schema data query.
	/// <seealso cref="EntitySchemaQueryExpression"/>
	/// </summary>
	public partial class EntitySchemaQuery : IManagerItemInstance, ICloneable
	{
		#region Methods: Private

		/// <summary>
		/// Reads rows page by page with offset paging until a page comes back empty or the
		/// requested count is reached. Example with RowCount 250 and ChunkSize 100: pages of 100,
		/// 100 and 50 are requested at offsets 0, 100 and 200, then rowsToRead reaches 0 and the
		/// loop breaks. With no limit it keeps fetching 100-row pages, so the loop ends only after
		/// one extra query returns no rows.
		/// </summary>
		private async Task<EntityCollection> GetEntityCollectionByChunksAsync(UserConnection userConnection,
			bool sync, EntitySchemaQueryOptions userOptions = null) {
			// When the caller passes options, this is the caller's own object, and its
			// PageableRowCount may be overwritten with RowCount.
			userOptions = NormalizeQueryOptionsForChunkRead(userOptions);
			// Snapshot is taken before GetChunkEsq overwrites the same four settings on this
			// instance.
			EntitySchemaQueryState esqState = SaveEsqState();
			// A PageableRowCount of 0 means no limit; rowsToRead then starts at one chunk and only
			// counts down without stopping the loop.
			int rowsToRead = userOptions.PageableRowCount > 0 ? userOptions.PageableRowCount : ChunkSize;
			// Must run before GetChunkEsq, which sets ChunkSize to 0; in the other order the first
			// page size would be Math.Min(rowsToRead, 0) = 0.
			EntitySchemaQueryOptions options = GetChunkEsqOptions(userOptions, rowsToRead);
			EntitySchemaQuery chunkEsq = GetChunkEsq();
			EntityCollection chunkCollection = sync
				? chunkEsq.GetEntityCollection(userConnection, options)
				: await chunkEsq.GetEntityCollectionAsync(userConnection, options).ConfigureAwait(false);
			// The first page's collection becomes the accumulator, and later pages are appended to
			// it.
			EntityCollection entityCollection = chunkCollection;
			// Starts from the caller's offset, so each later offset is absolute: with offset 20
			// and a first page of 100 rows, the next page starts at 120.
			int rowProcessed = options.RowsOffset;
			bool readAllRows = userOptions.PageableRowCount < 1;
			// Only the first page uses the First direction; every later page is requested as Next.
			options.PageableDirection = PageableSelectDirection.Next;
			while (chunkCollection.Count > 0) {
				rowProcessed += chunkCollection.Count;
				rowsToRead -= chunkCollection.Count;
				if (!readAllRows) {
					if (rowsToRead == 0) {
						break;
					}
					// Shrinks the last page so the total never passes the limit: with 50 rows left
					// and a page size of 100, only 50 are requested.
					options.PageableRowCount = Math.Min(rowsToRead, options.PageableRowCount);
				}
				options.RowsOffset = rowProcessed;
				// Resets the select before the next read, so the updated RowsOffset and
				// PageableRowCount are applied.
				chunkEsq.ResetSelectQuery();
				chunkCollection = sync
					? chunkEsq.GetEntityCollection(userConnection, options)
					: await chunkEsq.GetEntityCollectionAsync(userConnection, options).ConfigureAwait(false);
				// An empty final page adds nothing and then ends the loop.
				CollectionUtilities.AddRange<Entity>(entityCollection, chunkCollection);
			}
			// Puts back the paging flag, query kind, cache item name and chunk size that
			// GetChunkEsq replaced.
			RestoreEsqState(esqState);
			return entityCollection;
		}

		/// <summary>
		/// Holds exactly the four properties that GetChunkEsq overwrites; a setting added there
		/// must also be added here and in RestoreEsqState.
		/// </summary>
		private EntitySchemaQueryState SaveEsqState() {
			return new EntitySchemaQueryState {
				ChunkSize = ChunkSize,
				QueryKind = QueryKind,
				CacheItemName = CacheItemName,
				UseOffsetFetchPaging = UseOffsetFetchPaging
			};
		}

		private void RestoreEsqState(EntitySchemaQueryState sourceState) {
			ChunkSize = sourceState.ChunkSize;
			QueryKind = sourceState.QueryKind;
			CacheItemName = sourceState.CacheItemName;
			UseOffsetFetchPaging = sourceState.UseOffsetFetchPaging;
		}

		/// <summary>
		/// A null argument becomes offset 0, no page limit and an empty condition dictionary; the
		/// empty dictionary matters because later code reads its Count and passes it on. If the
		/// caller gave no page size, the query's RowCount becomes the limit: RowCount 250 with
		/// PageableRowCount 0 gives 250, while PageableRowCount 30 stays 30.
		/// </summary>
		private EntitySchemaQueryOptions NormalizeQueryOptionsForChunkRead(EntitySchemaQueryOptions sourceOptions) {
			EntitySchemaQueryOptions options = sourceOptions ?? new EntitySchemaQueryOptions {
				RowsOffset = 0, PageableRowCount = 0, PageableConditionValues = new Dictionary<string, object>()
			};
			options.PageableRowCount = RowCount > 0 && options.PageableRowCount == 0 ? RowCount : options.PageableRowCount;
			return options;
		}

		/// <summary>
		/// Returns this instance, not a copy, so every change here stays in effect until
		/// RestoreEsqState runs.
		/// </summary>
		private EntitySchemaQuery GetChunkEsq() {
			UseOffsetFetchPaging = true;
			QueryKind = QueryKind.QueryWithSearch;
			CacheItemName = null;
			ChunkSize = 0;
			return this;
		}

		/// <summary>
		/// The first page uses the caller's offset and at most one chunk of rows. It shares the
		/// caller's condition dictionary instead of copying it.
		/// </summary>
		private EntitySchemaQueryOptions GetChunkEsqOptions(EntitySchemaQueryOptions userOptions, int rowsToRead) {
			EntitySchemaQueryOptions options = new EntitySchemaQueryOptions {
				RowsOffset = userOptions.RowsOffset,
				PageableRowCount = Math.Min(rowsToRead, ChunkSize),
				PageableDirection = PageableSelectDirection.First,
				PageableConditionValues = userOptions.PageableConditionValues
			};
			return options;
		}

		/// <summary>
		/// Reads in chunks only when chunking is allowed and no pageable condition values are set;
		/// otherwise it opens one reader inside the special DB executor scope. options and its
		/// PageableConditionValues must not be null, because Count is read from them directly.
		/// </summary>
		private async Task<EntityCollection> GetEntityCollectionAsync(UserConnection userConnection,
			EntitySchemaQueryOptions options, bool sync) {
			EntityCollection resultCollection;
			if (CanUseChunk && options.PageableConditionValues.Count == 0) {
				resultCollection = sync
					? GetEntityCollectionByChunks(userConnection, options)
					: await GetEntityCollectionByChunksAsync(userConnection, options).ConfigureAwait(false);
			} else {
				using (EnsureSpecialDBExecutor(userConnection, QueryKind)) {
					using (IDataReader dataReader = sync 
						? ExecuteReader(userConnection, options) 
						: await ExecuteReaderAsync(userConnection, options).ConfigureAwait(false)) {
						resultCollection = GetEntitySchemaEntityCollection(userConnection, dataReader);
					}
				}
			}
			// A Previous page can return more rows than asked for; only the last PageableRowCount
			// rows are kept. Example: 12 rows with PageableRowCount 10 give firstIndex 2, so the
			// rows at positions 2 to 11 are returned.
			if (options.PageableDirection == PageableSelectDirection.Previous 
				&& resultCollection.Count > options.PageableRowCount) {
				EntityCollection resultEntityCollection = new EntityCollection(userConnection, _schema);
				int count = 0;
				int firstIndex = resultCollection.Count - options.PageableRowCount;
				foreach (Entity entity in resultCollection) {
					// The post-increment compares the position before counting, so the entity at
					// firstIndex is the first one added.
					if (count++ >= firstIndex) {
						resultEntityCollection.Add(entity);
					}
					if (resultEntityCollection.Count == options.PageableRowCount) {
						break;
					}
				}
				return resultEntityCollection;
			}
			return resultCollection;
		}

		/// <summary>
		/// Without options the chunk path normalizes null to defaults, so the query's RowCount is
		/// the only limit. This overload never trims Previous pages.
		/// </summary>
		private async Task<EntityCollection> GetEntityCollectionAsync(UserConnection userConnection, bool sync) {
			EntityCollection entities;
			if (CanUseChunk) {
				entities = sync 
					? GetEntityCollectionByChunks(userConnection, null) 
					: await GetEntityCollectionByChunksAsync(userConnection, null).ConfigureAwait(false);
			} else {
				Select selectQuery = GetSelectQuery(userConnection);
				using (EnsureSpecialDBExecutor(userConnection, QueryKind)) {
					using (IDataReader dataReader = sync ? GetDataReader(userConnection, selectQuery) : await GetDataReaderAsync(userConnection, selectQuery).ConfigureAwait(false)) {
						entities = GetEntitySchemaEntityCollection(userConnection, dataReader);
					}
				}
			}
			return entities;
		}

		/// <summary>
		/// Adds the schema name for a plain source, recurses into a sub-select, and ignores null
		/// and every other source type.
		/// </summary>
		private void AddSchemaNames(QuerySourceExpression expression, HashSet<string> schemaNames) {
			if (expression == null) {
				return;
			}
			switch (expression.ExpressionType) {
				case QuerySourceExpressionType.SchemaName:
					schemaNames.AddIfNotExists(expression.SchemaName);
					break;
				case QuerySourceExpressionType.SubSelect:
					AddSchemaNames(expression.SubSelect, schemaNames);
					break;
			}
		}

		/// <summary>
		/// Works together with the source overload by mutual recursion. It collects schema names
		/// from the select source, from sub-select columns and from join sources; conditions are
		/// not walked.
		/// </summary>
		private void AddSchemaNames(Select select, HashSet<string> schemaNames) {
			AddSchemaNames(select.SourceExpression, schemaNames);
			foreach (QueryColumnExpression querySelectExpression in select.Columns) {
				if (querySelectExpression.ExpressionType == QueryColumnExpressionType.SubSelect) {
					AddSchemaNames(querySelectExpression.SubSelect, schemaNames);
				}
			}
			if (select.HasJoins) {
				foreach (Join join in select.Joins) {
					AddSchemaNames(join.SourceExpression, schemaNames);
				}
			}
		}
		
		#endregion

		#region Methods: Internal

		/// <summary>
		/// The same expressions are passed to both the column list and the filter list.
		/// </summary>
		internal void AddUsingJoinedExpressions(Collection<EntitySchemaQueryExpression> expressions) {
			Columns.AddUsingJoinedExpressions(expressions);
			Filters.AddUsingJoinedExpressions(expressions);
		}

		/// <summary>
		/// Builds the select, then reads it inside an EnsureDBConnection scope; the reader is
		/// disposed before the connection scope ends.
		/// </summary>
		internal EntityCollection GetDeepLoadEntityCollection(UserConnection userConnection) {
			EntityCollection result;
			Select selectQuery = GetSelectQuery(userConnection);
			using (userConnection.EnsureDBConnection()) {
				using (IDataReader reader = GetDataReader(userConnection, selectQuery)) {
					result = GetEntitySchemaDeepLoadEntityCollection(userConnection, reader);
				}
			}
			return result;
		}

		/// <summary>
		/// Unlike the overload above, this one executes with explicit options through ExecuteReader
		/// instead of a prebuilt select.
		/// </summary>
		internal EntityCollection GetDeepLoadEntityCollection(UserConnection userConnection,
				EntitySchemaQueryOptions options) {
			using (userConnection.EnsureDBConnection()) {
				using (IDataReader dataReader = ExecuteReader(userConnection, options)) {
					return GetEntitySchemaDeepLoadEntityCollection(userConnection, dataReader);
				}
			}
		}

		/// <summary>
		/// Rebuilds the column map with every underscore in a key replaced by a dot, for example
		/// "Account_Name" becomes "Account.Name". A column name that contains its own underscore is
		/// changed too.
		/// </summary>
		internal EntitySchemaColumnMap GetDeepColumnMap() {
			EntitySchemaColumnMap schemaColumns = GetEntitySchemaColumnMap();
			EntitySchemaColumnMap deepColumns = new EntitySchemaColumnMap();
			foreach (var column in schemaColumns) {
				deepColumns.Add(column.Key.Replace('_', '.'), column.Value);
			}
			return deepColumns;
		}

		/// <summary>
		/// Adds nothing unless record deactivation is on and an inactive-record condition exists.
		/// </summary>
		internal void AddInactiveRecordCondition(Select selectQuery) {
			if (UseRecordDeactivation) {
				QueryCondition queryCondition = GetInactiveRecordQueryCondition();
				if (queryCondition != null) {
					selectQuery.AddCondition(queryCondition);
				}
			}
		}

		/// <summary>
		/// Uses RootSchemaAlias when it is set and the given schema name otherwise, then adds the
		/// prefix in front of either one.
		/// </summary>
		internal string GetRootSchemaAlias(string schemaName) {
			var rootSchemaAlias = RootSchemaAlias.IsNullOrEmpty() 
				? schemaName : RootSchemaAlias;
			return SchemaAliasPrefix + rootSchemaAlias;
		}

		/// <summary>
		/// Forwards with sync false, so the awaited reader and chunk paths are used.
		/// </summary>
		internal Task<EntityCollection> GetEntityCollectionAsync(UserConnection userConnection,
				EntitySchemaQueryOptions options) {
			return GetEntityCollectionAsync(userConnection, options, false);
		}

		internal Task<EntityCollection> GetEntityCollectionAsync(UserConnection userConnection) {
			return GetEntityCollectionAsync(userConnection, false);
		}
		
		/// <summary>
		/// The value type comes from the root schema's DB primary column, not from the value passed
		/// in.
		/// </summary>
		internal void SpecifyPrimaryColumnFilter(object primaryColumnValue) {
			PrimaryColumnFilterParameter.Value = primaryColumnValue;
			PrimaryColumnFilterParameter.ValueType = _rootSchema.GetDBPrimaryColumn().DataValueType;
		}

		/// <summary>
		/// Builds the select with admin rights switched off and reports the first restricted schema
		/// name found in it. Because the names sit in a HashSet, which name comes first among
		/// several matches is not fixed. On false, restrictedSchemaName stays empty.
		/// </summary>
		internal bool HasRestrictedSchemaName(UserConnection userConnection, HashSet<string> restrictedSchemaNames, 
				out string restrictedSchemaName) {
			bool userAdminRight = UseAdminRights;
			UseAdminRights = false;
			restrictedSchemaName = string.Empty;
			try {
				Select selectQuery = GetSelectQuery(userConnection);
				HashSet<string> schemaNames = new HashSet<string>();
				AddSchemaNames(selectQuery, schemaNames);
				foreach (string schemaName in schemaNames) {
					if (restrictedSchemaNames.Contains(schemaName)) {
						restrictedSchemaName = schemaName;
						return true;
					}
				}
			} finally {
				// The finally block restores the admin flag on every exit, including the early
				// return true, and resets the select built without admin rights, so that select is
				// not reused for later execution.
				UseAdminRights = userAdminRight;
				ResetSelectQuery();
			}
			return false;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// A non-lookup column keeps the path it was given. For a lookup with useDisplayValue, the
		/// column becomes the reference schema's primary display column and its name is appended to
		/// the path. A path without a dot then maps straight to ColumnValueName. A dotted path is
		/// rebuilt as its join path plus ColumnValueName.
		/// </summary>
		public static EntitySchemaQueryExpression CreateSchemaColumnQueryExpression(string columnPath, 
				EntitySchema rootSchema, EntitySchemaColumn schemaColumn, bool useDisplayValue = false) {
			if (!schemaColumn.IsLookupType) {
				return new EntitySchemaQueryExpression(rootSchema, schemaColumn, columnPath);
			}
			if (useDisplayValue && schemaColumn.IsLookupType) {
				schemaColumn = schemaColumn.ReferenceSchema.PrimaryDisplayColumn;
				columnPath = columnPath + "." + schemaColumn.Name;
			}
			if (!columnPath.Contains(".")) {
				return new EntitySchemaQueryExpression(rootSchema, schemaColumn, 
					 schemaColumn.ColumnValueName);
			}
			return new EntitySchemaQueryExpression(rootSchema, schemaColumn,
				EntitySchemaQueryExpression.GetJoinPath(columnPath) + "." + schemaColumn.ColumnValueName);
		}

		/// <summary>
		/// Resolves the column from the path on the root schema, then delegates to the overload
		/// above.
		/// </summary>
		public static EntitySchemaQueryExpression CreateSchemaColumnQueryExpression(string columnPath,
				EntitySchema rootSchema, bool useDisplayValue = false) {
			EntitySchemaColumn schemaColumn = rootSchema.GetSchemaColumnByPath(columnPath);
			return CreateSchemaColumnQueryExpression(columnPath, rootSchema, schemaColumn, useDisplayValue);
		}

		/// <summary>
		/// Each call gets a new UId, so two parameters with the same value still count as separate
		/// expressions.
		/// </summary>
		public static EntitySchemaQueryExpression CreateParameterExpression(object parameterValue) {
			return new EntitySchemaQueryExpression(EntitySchemaQueryExpressionType.Parameter) {
				ParameterValue = parameterValue,
				UId = Guid.NewGuid()
			};
		}

		public static EntitySchemaQueryExpression CreateParameterExpression(object parameterValue, DataValueType valueType) {
			return new EntitySchemaQueryExpression(EntitySchemaQueryExpressionType.Parameter) {
				ParameterValue = parameterValue,
				ParameterValueForcedType = valueType,
				UId = Guid.NewGuid()
			};
		}

		public static EntitySchemaQueryExpression CreateParameterExpression(object parameterValue,
				string displayValue, DataValueType valueType) {
			return new EntitySchemaQueryExpression(EntitySchemaQueryExpressionType.Parameter) {
				ParameterValue = parameterValue,
				ParameterValueForcedType = valueType,
				UId = Guid.NewGuid(),
				DisplayValue = displayValue
			};
		}

		/// <summary>
		/// The iterator is lazy: nothing is created until enumeration, and each enumeration creates
		/// new expressions with new UIds.
		/// </summary>
		public static IEnumerable<EntitySchemaQueryExpression> CreateParameterExpressions(DataValueType valueType, 
				params object[] parameterValues) {
			foreach (object parameter in parameterValues) {
				yield return CreateParameterExpression(parameter, valueType);
			}
		}

		public static IEnumerable<EntitySchemaQueryExpression> CreateParameterExpressions(DataValueType valueType,
				IEnumerable<object> parameterValues) {
			foreach (object parameter in parameterValues) {
				yield return CreateParameterExpression(parameter, valueType);
			}
		}

		/// <summary>
		/// A null array throws, while an empty array gives a coalesce with no expressions. Each
		/// argument gets a fresh UId, and an empty SourceName is filled from the column's parent
		/// meta schema name. Arguments keep the order of the paths.
		/// </summary>
		public static EntitySchemaCoalesceQueryFunction CreateCoalesceFunction(EntitySchemaQuery parentQuery, 
				EntitySchema rootSchema, params string[] columnPaths) {
			if (columnPaths == null) {
				throw new ArgumentEmptyException("columnPaths");
			}
			EntitySchemaCoalesceQueryFunction coalesce = new EntitySchemaCoalesceQueryFunction(parentQuery);
			foreach (string columnPath in columnPaths) {
				EntitySchemaColumn schemaColumn = rootSchema.GetSchemaColumnByPath(columnPath);
				EntitySchemaQueryExpression queryExpression = CreateSchemaColumnQueryExpression(
					columnPath, rootSchema, schemaColumn, false);
				queryExpression.UId = Guid.NewGuid();
				if (string.IsNullOrEmpty(queryExpression.SourceName)) {
					queryExpression.SourceName = schemaColumn.ParentMetaSchema.Name;
				}
				coalesce.Expressions.Add(queryExpression);
			}
			return coalesce;
		}

		public static EntitySchemaCoalesceQueryFunction CreateCoalesceFunction(EntitySchema rootSchema, 
				params string[] columnPaths) {
			return CreateCoalesceFunction(null, rootSchema, columnPaths);
		}

		/// <summary>
		/// A path with one part, or a multi-part path when coalesce is turned off, becomes a plain
		/// column expression. Otherwise the parts are wrapped in a coalesce function.
		/// useDisplayValue only affects the plain branch, because the coalesce path always builds
		/// its column expressions with false.
		/// </summary>
		public static EntitySchemaQueryExpression CreateSchemaColumnExpression(EntitySchemaQuery parentQuery, EntitySchema rootSchema, 
				string columnPath, bool useCoalesceFunctionForMultiLookup = true, bool useDisplayValue = false) {
			var columnPathParts = rootSchema.GetMultiLookupPathParts(columnPath);
			if (columnPathParts.Length == 1 || columnPathParts.Length > 1 
				&& !useCoalesceFunctionForMultiLookup) {
				var column = rootSchema.GetSchemaColumnByPath(columnPath);
				var result = CreateSchemaColumnQueryExpression(columnPath, rootSchema, column, useDisplayValue);
				result.ParentQuery = parentQuery;
				return result;
			}
			return new EntitySchemaQueryExpression(CreateCoalesceFunction(parentQuery, rootSchema, 
				columnPathParts)) {
				ParentQuery = parentQuery
			};
		}

		/// <summary>
		/// useDisplayValue is not forwarded here, so it keeps its default of false.
		/// </summary>
		public static EntitySchemaQueryExpression CreateSchemaColumnExpression(EntitySchema rootSchema, string columnPath, 
				bool useCoalesceFunctionForMultiLookup = true) {
			return CreateSchemaColumnExpression(null, rootSchema, columnPath, useCoalesceFunctionForMultiLookup);
		}

		/// <summary>
		/// The params array is forwarded unchanged as the collection of right-hand parameter
		/// values.
		/// </summary>
		public static IEntitySchemaQueryFilterItem CreateFilterWithParameters(EntitySchemaQuery parentQuery, EntitySchema rootSchema, FilterComparisonType comparisonType, 
				bool useDisplayValue, string leftExpressionColumnPath, params object[] rightExpressionParameterValues) {
			return CreateFilterWithCollectionParameters(parentQuery, rootSchema, comparisonType, useDisplayValue,
				leftExpressionColumnPath, rightExpressionParameterValues);
		}

		public static IEntitySchemaQueryFilterItem CreateFilterWithParameters(EntitySchema rootSchema, FilterComparisonType comparisonType, bool useDisplayValue, string leftExpressionColumnPath, 
				params object[] rightExpressionParameterValues) {
			return CreateFilterWithParameters(null, rootSchema, comparisonType, useDisplayValue, leftExpressionColumnPath, rightExpressionParameterValues);
		}

		/// <summary>
		/// Looks up the number mapped to the day in the table returned for the user's application
		/// connection.
		/// </summary>
		public static int GetDayOfWeekNumber(UserConnection userConnection, DayOfWeek dayOfWeek) {
			return GetDaysOfWeek(userConnection.AppConnection)[dayOfWeek];
		}

		[Obsolete("7.14.2 | Method is not in use and will be removed in upcoming builds")]
		public static void ClearDefCache(string cacheItemName) { }

		/// <summary>
		/// Removes the named item from the default cache store of the given connection.
		/// </summary>
		public static void ClearDefCache(UserConnection userConnection, string cacheItemName) {
			RemoveFromStore(GetDefaultCacheStore(userConnection), cacheItemName);
		}

		#endregion

		#region Methods: Public

		[Obsolete("7.14.2 | Method is not in use and will be removed in upcoming builds")]
		public void ClearCache() { }

    /// <summary>
    /// Builds a new query through the copy constructor.
    /// </summary>
    public object Clone() {
      return new EntitySchemaQuery(this);
    }

		/// <summary>
		/// Binds this query as the parent and uses its root schema.
		/// </summary>
		public EntitySchemaQueryExpression CreateSchemaColumnExpression(string columnPath,
				bool useCoalesceFunctionForMultiLookup = true) {
			return CreateSchemaColumnExpression(this, _rootSchema, columnPath, useCoalesceFunctionForMultiLookup);
		}

		/// <summary>
		/// Lazy, like the static iterators: each enumeration builds new expressions, and coalesce
		/// stays on for multi-lookup paths.
		/// </summary>
		public IEnumerable<EntitySchemaQueryExpression> CreateSchemaColumnExpressions(params string[] columnPaths) {
			foreach (var columnPath in columnPaths) {
				yield return CreateSchemaColumnExpression(columnPath);
			}
		}

		/// <summary>
		/// Same as the overload above but with coalesce off, so a multi-lookup path becomes one
		/// plain column expression.
		/// </summary>
		public IEnumerable<EntitySchemaQueryExpression> CreateSchemaColumnExpressionsWithoutCoalesce(
				params string[] columnPaths) {
			foreach (var columnPath in columnPaths) {
				yield return CreateSchemaColumnExpression(columnPath, false);
			}
		}

		public IEnumerable<EntitySchemaQueryExpression> CreateSchemaColumnExpressions(IEnumerable<string> columnPaths,
				bool useCoalesceFunctionForMultiLookup = true) {
			foreach (var columnPath in columnPaths) {
				yield return CreateSchemaColumnExpression(columnPath, useCoalesceFunctionForMultiLookup);
			}
		}

		/// <summary>
		/// Wraps a date part over an existing expression; GetFunctionalQueryExpression turns the
		/// function into an expression.
		/// </summary>
		public EntitySchemaQueryExpression CreateDatePartFunctionExpression(
				EntitySchemaDatePartQueryFunctionInterval interval,
				EntitySchemaQueryExpression expression) {
			expression.CheckArgumentNull("expression");
			var function = new EntitySchemaDatePartQueryFunction(this, interval, expression);
			return GetFunctionalQueryExpression(function);
		}

		/// <summary>
		/// The column's data value type is checked before the expression is attached, so an
		/// unsupported type fails before the function is complete.
		/// </summary>
		public EntitySchemaAggregationQueryFunction CreateAggregationFunction(
				AggregationTypeStrict aggregationType, string columnPath) {
			if (string.IsNullOrEmpty(columnPath)) {
				throw new ArgumentNullOrEmptyException(ColumnPath);
			}
			EntitySchemaColumn schemaColumn = _rootSchema.GetSchemaColumnByPath(columnPath);
			EntitySchemaAggregationQueryFunction function = new EntitySchemaAggregationQueryFunction(
				aggregationType, this);
			function.CheckIsSupportedDataValueType(schemaColumn.DataValueType);
			function.Expression = CreateSchemaColumnQueryExpression(columnPath, _rootSchema, schemaColumn);
			return function;
		}

		/// <summary>
		/// Both paths must be non-empty and both column types must pass the function's type check;
		/// neither column uses the display value.
		/// </summary>
		public EntitySchemaIsNullQueryFunction CreateIsNullFunction(string checkColumnPath, 
				string replacementColumnPath) {
			if (string.IsNullOrEmpty(checkColumnPath)) {
				throw new ArgumentNullOrEmptyException("checkColumnPath");
			}
			if (string.IsNullOrEmpty(replacementColumnPath)) {
				throw new ArgumentNullOrEmptyException("replacementColumnPath");
			}
			EntitySchemaColumn checkSchemaColumn = _rootSchema.GetSchemaColumnByPath(checkColumnPath);
			EntitySchemaColumn replacementSchemaColumn =
				_rootSchema.GetSchemaColumnByPath(replacementColumnPath);
			EntitySchemaIsNullQueryFunction function = new EntitySchemaIsNullQueryFunction(this);
			function.CheckIsSupportedDataValueType(checkSchemaColumn.DataValueType);
			function.CheckIsSupportedDataValueType(replacementSchemaColumn.DataValueType);
			function.CheckExpression = CreateSchemaColumnQueryExpression(
				checkColumnPath, _rootSchema, checkSchemaColumn, false);
			function.ReplacementExpression = CreateSchemaColumnQueryExpression(
				replacementColumnPath, _rootSchema, replacementSchemaColumn, false);
			return function;
		}

		/// <summary>
		/// Shared by the day, week, month, year, weekday, hour and hour-minute wrappers below,
		/// which differ only in the interval they pass.
		/// </summary>
		public EntitySchemaDatePartQueryFunction CreateDatePartFunction(
				EntitySchemaDatePartQueryFunctionInterval interval, string columnPath) {
			if (string.IsNullOrEmpty(columnPath)) {
				throw new ArgumentNullOrEmptyException(ColumnPath);
			}
			EntitySchemaColumn schemaColumn = _rootSchema.GetSchemaColumnByPath(columnPath);
			EntitySchemaDatePartQueryFunction function = new EntitySchemaDatePartQueryFunction(this);
			function.CheckIsSupportedDataValueType(schemaColumn.DataValueType);
			function.Interval = interval;
			function.Expression = CreateSchemaColumnQueryExpression(columnPath, _rootSchema, schemaColumn);
			return function;
		}

		public EntitySchemaDatePartQueryFunction CreateDayFunction(string columnPath) {
			return CreateDatePartFunction(EntitySchemaDatePartQueryFunctionInterval.Day, columnPath);
		}

		public EntitySchemaDatePartQueryFunction CreateWeekFunction(string columnPath) {
			return CreateDatePartFunction(EntitySchemaDatePartQueryFunctionInterval.Week, columnPath);
		}

		public EntitySchemaDatePartQueryFunction CreateMonthFunction(string columnPath) {
			return CreateDatePartFunction(EntitySchemaDatePartQueryFunctionInterval.Month, columnPath);
		}

		public EntitySchemaDatePartQueryFunction CreateYearFunction(string columnPath) {
			return CreateDatePartFunction(EntitySchemaDatePartQueryFunctionInterval.Year, columnPath);
		}

		public EntitySchemaDatePartQueryFunction CreateWeekdayFunction(string columnPath) {
			return CreateDatePartFunction(EntitySchemaDatePartQueryFunctionInterval.Weekday, columnPath);
		}

		public EntitySchemaDatePartQueryFunction CreateHourFunction(string columnPath) {
			return CreateDatePartFunction(EntitySchemaDatePartQueryFunctionInterval.Hour, columnPath);
		}

		public EntitySchemaDatePartQueryFunction CreateHourMinuteFunction(string columnPath) {
			return CreateDatePartFunction(EntitySchemaDatePartQueryFunctionInterval.HourMinute, columnPath);
		}

		/// <summary>
		/// Uses this query as the parent, so the coalesce expressions are bound to it.
		/// </summary>
		public EntitySchemaCoalesceQueryFunction CreateCoalesceFunction(params string[] columnPaths) {
			return CreateCoalesceFunction(this, _rootSchema, columnPaths);
		}

		/// <summary>
		/// The when-side uses the instance column factory, so a multi-lookup path becomes a
		/// coalesce. The then-side is a parameter expression, and the item gets its own UId.
		/// </summary>
		public EntitySchemaCaseNotNullQueryFunctionWhenItem CreateCaseNotNullQueryFunctionWhenItem(string whenColumnPath, 
				object thenParameterValue) {
			return new EntitySchemaCaseNotNullQueryFunctionWhenItem(
				CreateSchemaColumnExpression(whenColumnPath),
				CreateParameterExpression(thenParameterValue)) {
				UId = Guid.NewGuid()
			};
		}

		/// <summary>
		/// Items are added in the order given; an empty array gives a function with no when items.
		/// </summary>
		public EntitySchemaCaseNotNullQueryFunction CreateCaseNotNullFunction(
				params EntitySchemaCaseNotNullQueryFunctionWhenItem[] whenItems) {
			EntitySchemaCaseNotNullQueryFunction function = new EntitySchemaCaseNotNullQueryFunction(this);
			foreach (EntitySchemaCaseNotNullQueryFunctionWhenItem item in whenItems) {
				function.WhenItems.Add(item);
			}
			return function;
		}

		public EntitySchemaCurrentDateTimeQueryFunction CreateCurrentDateTimeFunction() {
			return new EntitySchemaCurrentDateTimeQueryFunction(this);
		}

		public EntitySchemaCurrentDateQueryFunction CreateCurrentDateFunction() {
			return new EntitySchemaCurrentDateQueryFunction(this, 0);
		}
		
		public EntitySchemaCurrentTimeQueryFunction CreateCurrentTimeFunction() {
			return new EntitySchemaCurrentTimeQueryFunction(this);
		}

		public EntitySchemaCurrentUserQueryFunction CreateCurrentUserFunction() {
			return new EntitySchemaCurrentUserQueryFunction(this);
		}

		public EntitySchemaCurrentUserContactQueryFunction CreateCurrentUserContactFunction() {
			return new EntitySchemaCurrentUserContactQueryFunction(this);
		}

		public EntitySchemaCurrentUserAccountQueryFunction CreateCurrentUserAccountFunction() {
			return new EntitySchemaCurrentUserAccountQueryFunction(this);
		}

		/// <summary>
		/// Follows the same pattern as CreateAggregationFunction: check the path, resolve the
		/// column, check its type, then attach the column expression.
		/// </summary>
		public EntitySchemaUpperQueryFunction CreateUpperFunction(string columnPath) {
			if (string.IsNullOrEmpty(columnPath)) {
				throw new ArgumentNullOrEmptyException(ColumnPath);
			}
			EntitySchemaColumn schemaColumn = _rootSchema.GetSchemaColumnByPath(columnPath);
			EntitySchemaUpperQueryFunction function = new EntitySchemaUpperQueryFunction(this);
			function.CheckIsSupportedDataValueType(schemaColumn.DataValueType);
			function.Expression = CreateSchemaColumnQueryExpression(columnPath, _rootSchema, schemaColumn);
			return function;
		}

		public EntitySchemaTrimQueryFunction CreateTrimFunction(string columnPath) {
			if (string.IsNullOrEmpty(columnPath)) {
				throw new ArgumentNullOrEmptyException(ColumnPath);
			}
			EntitySchemaColumn schemaColumn = _rootSchema.GetSchemaColumnByPath(columnPath);
			EntitySchemaTrimQueryFunction function = new EntitySchemaTrimQueryFunction(this);
			function.CheckIsSupportedDataValueType(schemaColumn.DataValueType);
			function.Expression = CreateSchemaColumnQueryExpression(columnPath, _rootSchema, schemaColumn);
			return function;
		}

		/// <summary>
		/// With several expressions they are joined by concat and trimmed without a type check. A
		/// single expression has its result type checked before it is attached.
		/// </summary>
		public EntitySchemaTrimQueryFunction CreateTrimFunction(params EntitySchemaQueryExpression[] expressions) {
			if (expressions == null || expressions.Length == 0) {
				throw new ArgumentNullOrEmptyException(QueryExpressions);
			}
			if (expressions.Length > 1) {
				EntitySchemaQueryExpression concatExpression = new EntitySchemaQueryExpression(
					new EntitySchemaConcatQueryFunction(this, expressions));
				return new EntitySchemaTrimQueryFunction(this, concatExpression);
			}
			DataValueType expressionDataValueType = expressions[0].GetResultDataValueType(DataValueTypeManager);
			EntitySchemaTrimQueryFunction function = new EntitySchemaTrimQueryFunction(this);
			function.CheckIsSupportedDataValueType(expressionDataValueType);
			function.Expression = expressions[0];
			return function;
		}

		public EntitySchemaLengthQueryFunction CreateLengthFunction(string columnPath) {
			if (string.IsNullOrEmpty(columnPath)) {
				throw new ArgumentNullOrEmptyException(ColumnPath);
			}
			EntitySchemaColumn schemaColumn = _rootSchema.GetSchemaColumnByPath(columnPath);
			EntitySchemaLengthQueryFunction function = new EntitySchemaLengthQueryFunction(this);
			function.CheckIsSupportedDataValueType(schemaColumn.DataValueType);
			function.Expression = CreateSchemaColumnQueryExpression(columnPath, _rootSchema, schemaColumn);
			return function;
		}

		/// <summary>
		/// Behaves like the expression overload of CreateTrimFunction: several expressions are
		/// joined by concat first, and only a single expression gets the type check.
		/// </summary>
		public EntitySchemaLengthQueryFunction CreateLengthFunction(params EntitySchemaQueryExpression[] expressions) {
			if (expressions == null || expressions.Length == 0) {
				throw new ArgumentNullOrEmptyException(QueryExpressions);
			}
			if (expressions.Length > 1) {
				EntitySchemaQueryExpression concatExpression = new EntitySchemaQueryExpression(
					new EntitySchemaConcatQueryFunction(this, expressions));
				return new EntitySchemaLengthQueryFunction(this, concatExpression);
			}
			DataValueType expressionDataValueType = expressions[0].GetResultDataValueType(DataValueTypeManager);
			EntitySchemaLengthQueryFunction function = new EntitySchemaLengthQueryFunction(this);
			function.CheckIsSupportedDataValueType(expressionDataValueType);
			function.Expression = expressions[0];
			return function;
		}

		/// <summary>
		/// The expressions are passed as given, with no type check; null or empty input throws.
		/// </summary>
		public EntitySchemaConcatQueryFunction CreateConcatFunction(params EntitySchemaQueryExpression[] expressions) {
			if (expressions == null || expressions.Length == 0) {
				throw new ArgumentNullOrEmptyException(QueryExpressions);
			}
			return new EntitySchemaConcatQueryFunction(this, expressions);
		}

		/// <summary>
		/// Checks the source column's type; the target type goes only to the constructor.
		/// </summary>
		public EntitySchemaCastQueryFunction CreateCastFunction(string columnPath, 
				DBDataValueType castType) {
			if (string.IsNullOrEmpty(columnPath)) {
				throw new ArgumentNullOrEmptyException(ColumnPath);
			}
			EntitySchemaColumn schemaColumn = _rootSchema.GetSchemaColumnByPath(columnPath);
			EntitySchemaCastQueryFunction function = new EntitySchemaCastQueryFunction(this, castType);
			function.CheckIsSupportedDataValueType(schemaColumn.DataValueType);
			function.Expression = CreateSchemaColumnQueryExpression(columnPath, _rootSchema, schemaColumn);
			return function;
		}

		/// <summary>
		/// Partition and order expressions are built only for non-null paths and never use the
		/// display value; the inner function is first turned into an expression.
		/// </summary>
		public EntitySchemaWindowQueryFunction CreateWindowFunction(
				EntitySchemaQueryFunction innerFunction, 
				string partitionByColumn = null, 
				string orderByColumn = null) {
			innerFunction.CheckArgumentNull("innerFunction");
			return new EntitySchemaWindowQueryFunction(this) {
				InnerFunction = GetFunctionalQueryExpression(innerFunction),
				PartitionByExpression = partitionByColumn != null
					? CreateSchemaColumnQueryExpression(partitionByColumn, _rootSchema, false) : null,
				OrderByExpression = orderByColumn != null
					? CreateSchemaColumnQueryExpression(orderByColumn, _rootSchema, false) : null
			};
		}

		#endregion
	}

	#endregion
}
