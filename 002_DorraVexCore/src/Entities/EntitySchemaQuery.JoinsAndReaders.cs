/*
 * Builds the SQL select behind an entity schema query and runs it. The root select comes first.
 * Dotted join paths are then turned into inner, outer and localization joins, and each
 * expression's source name and alias are resolved. Columns, GROUP BY items, ORDER BY items, filter
 * conditions, EXISTS subqueries and rights conditions are then appended to the select. The methods
 * share the current select, the current root schema and the alias dictionaries. Readers run either
 * directly or through hierarchical paging; each sync entry point runs the async core with a flag
 * and blocks on its result.
 */
namespace DorraVex.Core.Entities {
	#region Using directives

	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using System.Text.RegularExpressions;
	using System.Threading.Tasks;

	#endregion

	/// <summary>
	/// Represents query by the entity schema.
	/// </summary>
	public partial class EntitySchemaQuery : IManagerItemInstance, ICloneable
	{
		/// <summary>
		/// Names given to the parent filters that hierarchical paging adds to Filters. Later calls
		/// look them up by these names and toggle or update the same items instead of adding new
		/// ones each time.
		/// </summary>
		private const string ParentIsNullFilter = "ParentIsNullFilter";
		private const string ParentIsEqualFilter = "ParentIsEqualFilter";

		#region Methods: Private

		/// <summary>
		/// Left outer joins the localization table to the left source, matching on the left
		/// schema's primary column and on SysCultureId equal to the LocalizationCultureId
		/// parameter. Because the join is outer, rows without a translation are kept. The new alias
		/// is also registered as a source.
		/// </summary>
		private void AddLocalizationJoin(EntitySchema leftSchema, string leftSourceAlias, string rightSchemaName,
				string rightSourceAlias, string rightSchemaColumnName) {
			var leftSchemaColumnName = leftSchema.GetPrimaryColumnName();
			// If the current user may not read the left primary column, neither the join nor the
			// alias is added.
			if (!_dbSecurityEngine.GetIsEntitySchemaColumnReadingAllowed(leftSchema.Name, leftSchemaColumnName)) {
				return;
			}
			_currentSelectQuery.LeftOuterJoin(rightSchemaName).As(rightSourceAlias)
				.On(rightSourceAlias, rightSchemaColumnName).IsEqual(leftSourceAlias, leftSchemaColumnName)
				.And(rightSourceAlias, "SysCultureId").IsEqual(Column.Parameter(LocalizationCultureId));
			AddAliasSource(rightSourceAlias, rightSchemaName);
		}

		/// <summary>
		/// Resolves an expression's join path into joins and sets its SourceName and SourceAlias.
		/// The path is split on '|' into segments, and each segment on '.' into steps. Every
		/// segment starts again from the current root schema, so the source set at the end comes
		/// from the last segment. Joins are keyed by the alias of the chain walked so far, so two
		/// paths sharing a prefix reuse one join. For "A.B", the steps get aliases for the chains
		/// "A" and "A.B", and the second join hangs off the first join's alias.
		/// </summary>
		private void AddLinkedJoinsAndSpecifySource(EntitySchemaQueryExpression queryExpression, string joinPath) {
			// An empty or null path means the column belongs to the root schema itself, so no join
			// is needed.
			if (joinPath.IsNullOrEmpty()) {
				queryExpression.SourceName = CurrentRootSchemaName;
				queryExpression.SourceAlias = GetUniqueSourceAlias(CurrentRootSchemaName);
				return;
			}
			var idStrings = joinPath.Split('|');
			EntitySchema schema = null;
			// Localization applies only when the query allows it and the expression is
			// localizable. Even then, only the last step of a segment becomes a localization join.
			bool useLocalization = CanUseLocalization && queryExpression.IsLocalizable;
			var joinAlias = String.Empty;
			foreach (string idString in idStrings) {
				schema = _currentRootSchema;
				EntitySchema nextSchema;
				var joinType = JoinType.Inner;
				JoinType idJoinType;
				EntitySchemaColumn nextSchemaColumn = null;
				JoinCollection joins = _currentSelectQuery.Joins;
				string leftSourceAlias = GetUniqueSourceAlias(_currentRootSchema.Name);
				joinAlias = string.Empty;
				var columnNamesChain = string.Empty;
				string[] ids = idString.Split('.');
				int joinPathLength = ids.Length;
				for (var i = 0; i < joinPathLength; i++) {
					// Holds the join type reached at the previous step (Inner at the first one).
					// GetJoinType receives it, so a step's join type can depend on the step before
					// it.
					idJoinType = joinType;
					// The column name has its join marker symbols stripped. The raw id, markers
					// included, goes into the chain and into GetJoinType, so the same column
					// reached with different markers gets a different alias and join.
					string entitySchemaColumnName = RegexJoinSymbols.Replace(ids[i], String.Empty);
					string realSchemaColumnName = ids[i];
					if (!String.IsNullOrEmpty(columnNamesChain)) {
						columnNamesChain += ".";
					}
					columnNamesChain += realSchemaColumnName;
					joinAlias = GetUniqueJoinAlias(columnNamesChain);
					bool useAdditionalColumns = GetIsUseJoinAdditionalColumns(columnNamesChain);
					// When a join with this alias already exists, it is reused and no new join is
					// added. Its type then becomes the previous-step type for the next step.
					Join idJoin = joins.FindByAlias(joinAlias);
					bool joinExists = (idJoin != null);
					if (joinExists) {
						joinType = idJoin.JoinType;
					}
					bool isLocalizationJoin = useLocalization && (i == (joinPathLength - 1));
					Match entitySchemaColumnNameParserMatch = EntitySchema.RegexColumnNameParser.Match(entitySchemaColumnName);
					// A match means a "Table:Column" step. The named table is joined back through
					// its own Column to the current schema. A non-match means a plain lookup
					// column of the current schema.
					if (entitySchemaColumnNameParserMatch.Success) {
						string tableName = entitySchemaColumnNameParserMatch.Groups["TableName"].Value;
						string columnName = entitySchemaColumnNameParserMatch.Groups["ColumnName"].Value;
						if (isLocalizationJoin) {
							// Stores the untranslated left source alias on the expression as its
							// replacement source.
							if (UseDefLocalizationOnNulls) {
								queryExpression.ReplacementSourceAlias = leftSourceAlias;
							}
							// The localization branch does not advance the schema. The source name
							// therefore stays the left schema while the alias becomes the
							// localization join's alias.
							if (!joinExists) {
								AddLocalizationJoin(schema, leftSourceAlias, tableName, joinAlias, columnName);
							}
						} else {
							nextSchema = EntitySchemaManager.GetInstanceByName(tableName);
							nextSchemaColumn = nextSchema.Columns.GetByName(columnName);
							if (!joinExists) {
								Group primaryNameGroup = entitySchemaColumnNameParserMatch.Groups["PrimaryColumnName"];
								EntitySchemaColumn referenceSchemaColumn;
								// If the step names a column on the left side, the current schema
								// joins through that column; otherwise it joins through its DB
								// primary column.
								if (primaryNameGroup.Success && !string.IsNullOrEmpty(primaryNameGroup.Value)) {
									referenceSchemaColumn = schema.Columns.GetByName(primaryNameGroup.Value);
								} else {
									referenceSchemaColumn = schema.GetDBPrimaryColumn();
								}
								joinType = GetJoinType(realSchemaColumnName, referenceSchemaColumn, nextSchemaColumn,
									idJoinType);
								AddJoin(schema, leftSourceAlias, referenceSchemaColumn.ColumnValueName, nextSchema, joinAlias,
									nextSchemaColumn.ColumnValueName, joinType, useAdditionalColumns);
							}
							schema = nextSchema;
						}
					} else {
						// Plain step: the column is a lookup on the current schema. Its referenced
						// schema is joined on that schema's DB primary column.
						nextSchemaColumn = schema.Columns.GetByName(entitySchemaColumnName);
						nextSchema = GetReferenceSchema(nextSchemaColumn);
						if (!joinExists) {
							EntitySchemaColumn referenceSchemaColumn = nextSchema.GetDBPrimaryColumn();
							joinType = GetJoinType(realSchemaColumnName, nextSchemaColumn, referenceSchemaColumn,
								idJoinType);
							AddJoin(schema, leftSourceAlias, nextSchemaColumn.ColumnValueName, nextSchema, joinAlias,
								referenceSchemaColumn.ColumnValueName, joinType, useAdditionalColumns);
						}
						schema = nextSchema;
					}
					// The next step joins from this step's alias rather than from the root.
					leftSourceAlias = joinAlias;
				}
			}
			queryExpression.SourceName = schema.Name;
			queryExpression.SourceAlias = joinAlias;
		}

		/// <summary>
		/// Chooses the localization join path over the plain join path under the same condition
		/// that enables the localization join.
		/// </summary>
		private void AddLinkedJoinsAndSpecifySource(EntitySchemaQueryExpression queryExpression) {
			string joinPath = CanUseLocalization && queryExpression.IsLocalizable
				? queryExpression.LocalizationJoinPath
				: queryExpression.JoinPath;
			AddLinkedJoinsAndSpecifySource(queryExpression, joinPath);
		}

		/// <summary>
		/// Creates the root select. With UseAdminRights on and root reading denied, the select
		/// reads from SysEmpty under the root alias, so the query keeps its shape. The empty join
		/// path is mapped to the root alias, and the root alias is mapped to the root schema name.
		/// </summary>
		private DorraVex.Core.DB.Select CreateSelect() {
			string rootSchemaName = _rootSchema.Name;
			string rootSourceAlias = GetRootSchemaAlias(rootSchemaName);
			bool rootSchemaReadingAllowed = !UseAdminRights ||
				_dbSecurityEngine.GetIsEntitySchemaReadingAllowed(rootSchemaName);
			DorraVex.Core.DB.Select selectQuery = new DorraVex.Core.DB.Select(_userConnection, _cancellationToken)
				.From(rootSchemaReadingAllowed ? rootSchemaName : "SysEmpty").As(rootSourceAlias);
			selectQuery.IsDistinct = IsDistinct;
			_sourceAliases.Add(String.Empty, rootSourceAlias);
			AddAliasSource(rootSourceAlias, rootSchemaName);
			selectQuery.CanReadUncommitedData = CanReadUncommitedData;
			return selectQuery;
		}

		/// <summary>
		/// Appends the record-rights condition with AND. This happens only when UseAdminRights is
		/// on, the root schema is readable, and GetRightCondition returns a condition. Under the
		/// feature flag, a single usable IsNull condition from the existing WHERE is cloned and
		/// ANDed into the subselect of the rights condition's first right expression.
		/// </summary>
		private void AddRightCondition(DorraVex.Core.DB.Select selectQuery) {
			if (!UseAdminRights) {
				return;
			}
			var rootSchemaName = _rootSchema.Name;
			string rootSourceAlias = GetRootSchemaAlias(rootSchemaName);
			if (_dbSecurityEngine.GetIsEntitySchemaReadingAllowed(rootSchemaName)) {
				EntitySchema rootSchema = _rootSchema;
				QueryCondition rightCondition = GetRightCondition(rootSchema, rootSourceAlias, _rootSchema.GetDBPrimaryColumnName(), AdminUnitRoleSources);
				if (rightCondition != null) {
					if (GlobalAppSettings.FeatureDuplicateIsNullConditionInRightsSubquery) {
						QueryCondition isNullQueryCondition = GetConditionWithIsNullFunction(selectQuery.Condition);
						if (isNullQueryCondition != null) {
							rightCondition.RightExpressions[0].SubSelect.And(isNullQueryCondition.Clone() as QueryCondition);
						}
					}
					selectQuery.AddCondition(rightCondition, LogicalOperation.And);
				}
			}
		}

		/// <summary>
		/// Finds the one IsNull-function condition that can be copied from a condition tree. A
		/// single-child condition is unwrapped recursively, and a leaf is checked directly. A group
		/// qualifies only if exactly one direct child has an IsNull left function and no child uses
		/// OR. For example, A AND ISNULL(x) AND B returns the ISNULL child. A OR ISNULL(x), or two
		/// ISNULL children, returns null.
		/// </summary>
		private QueryCondition GetConditionWithIsNullFunction(QueryCondition queryCondition) {

			bool isConditionIsNull(QueryCondition condition) {
				return condition?.LeftExpression?.Function is IsNullQueryFunction;
			}

			if (queryCondition.Count == 1) {
				return GetConditionWithIsNullFunction(queryCondition[0]);
			}
			if (queryCondition.Count == 0) {
				return isConditionIsNull(queryCondition) ? queryCondition : null;
			}
			var isNullConditions = queryCondition.Where(isConditionIsNull);
			if (isNullConditions.Count() == 1) {
				bool containsNotImplemented = queryCondition.Any(condition => condition.LogicalOperation == LogicalOperation.Or);
				if (!containsNotImplemented) {
					return isNullConditions.First();
				}
			}
			return null;
		}

		/// <summary>
		/// Resolves joins and sources only for expressions that read schema columns.
		/// </summary>
		private void AddJoins(EntitySchemaQueryExpressionCollection queryExpressions) {
			foreach (EntitySchemaQueryExpression queryExpression in queryExpressions.GetUsingSchemaColumnExpressions()) {
				AddLinkedJoinsAndSpecifySource(queryExpression);
			}
		}

		/// <summary>
		/// Adds every expression as a select column. A constant NULL has no type of its own, so it
		/// is wrapped in an explicit cast to the expression's result type whenever the engine
		/// requires it.
		/// </summary>
		private void AddQueryColumns(EntitySchemaQueryExpressionCollection queryExpressions, DBEngine dbEngine) {
			foreach (EntitySchemaQueryExpression queryExpression in queryExpressions) {
				var columnExpression = queryExpression.CreateQueryColumnExpression(_dbSecurityEngine);
				if (IsConstNullExpression(columnExpression)) {
					DataValueType valueType = queryExpression.GetResultDataValueType(DataValueTypeManager);
					if (dbEngine.NeedWrapConstNullColumnInCast(valueType)) {
						columnExpression = dbEngine.CreateExplicitCastExpression(columnExpression, valueType as DBDataValueType);
					}
				}
				_currentSelectQuery.Column(columnExpression);
			}
		}

		/// <summary>
		/// Groups by every selected, non-aggregated column, and for lookups also by their display
		/// expression. Column expressions get their joins and source first, so the grouping
		/// expression created afterwards uses the resolved source alias.
		/// </summary>
		private void AddGroupByItemsAndAddLinkedJoins(EntitySchemaQueryColumnCollection columns) {
			EntitySchemaQueryExpression queryExpression;
			foreach (EntitySchemaQueryColumn column in columns) {
				if (column.IsSelecting && !column.IsAggregated) {
					queryExpression = column.ValueExpression;
					if (queryExpression.ExpressionType == EntitySchemaQueryExpressionType.Column) {
						AddLinkedJoinsAndSpecifySource(queryExpression);
					}
					_currentSelectQuery.GroupBy(queryExpression.CreateQueryColumnExpression(_dbSecurityEngine));
					if (column.IsLookup) {
						queryExpression = column.DisplayExpression;
						if (queryExpression.ExpressionType == EntitySchemaQueryExpressionType.Column) {
							AddLinkedJoinsAndSpecifySource(queryExpression);
						}
						_currentSelectQuery.GroupBy(queryExpression.CreateQueryColumnExpression(_dbSecurityEngine));
					}
				}
			}
		}

		private bool IsConstNullExpression(QueryColumnExpression expression) {
			return expression.ExpressionType == QueryColumnExpressionType.Const && expression.ConstValue == null;
		}

		/// <summary>
		/// Adds GROUP BY items for expressions that are neither aggregates nor subqueries. Constant
		/// NULL expressions are left out.
		/// </summary>
		private void AddGroupByItems(EntitySchemaQueryExpressionCollection queryExpressions) {
			foreach (EntitySchemaQueryExpression queryExpression in queryExpressions) {
				if (!queryExpression.IsAggregationFunction && !queryExpression.IsSubQuery) {
					var expression = queryExpression.CreateQueryColumnExpression(_dbSecurityEngine);
					if (!IsConstNullExpression(expression)) {
						_currentSelectQuery.GroupBy(expression);
					}
				}
			}
		}

		/// <summary>
		/// True only for a text result type flagged as max size; any other type gives false.
		/// </summary>
		private bool IsMaxSizeTextDataValueType(EntitySchemaQueryColumn column) {
			var resultDataValueType = column.GetResultDataValueType(DataValueTypeManager) as TextDataValueType;
			return resultDataValueType != null && resultDataValueType.IsMaxSize;
		}

		/// <summary>
		/// Wraps the expression in a cast to the ShortText type and keeps its original alias.
		/// </summary>
		private QueryColumnExpression CreateCastToShortTextExpression(QueryColumnExpression expression) {
			return new QueryColumnExpression(
				Func.Cast(expression, (DBDataValueType)DataValueTypeManager.GetInstanceByName("ShortText"))) {
				Alias = expression.Alias
			};
		}

		/// <summary>
		/// Adds one ORDER BY item. With the feature setting on, the full ordered expression is
		/// built by CreateOrderedColumnExpression. Otherwise, lookups order by their display alias,
		/// and other columns by their value alias. That alias may be cast to short text and wrapped
		/// in UPPER.
		/// </summary>
		private void AddOrderItem(EntitySchemaQueryColumn orderedColumn, DBEngine dbEngine) {
			var orderDirectionStrict = orderedColumn.OrderDirection.ToStrict();
			if (GlobalAppSettings.EnableFormingOrderedLookupColumnWithOtherColumnsInEsq) {
				var expression = CreateOrderedColumnExpression(orderedColumn, dbEngine);
				_currentSelectQuery.OrderBy(orderDirectionStrict, expression);
				return;
			}
			if (orderedColumn.IsLookup) {
				// Order by lookup is calculated on SQL side by init expressions.
				// So we must use uniform expression in query (order and select).
				_currentSelectQuery.OrderBy(orderDirectionStrict, orderedColumn.DisplayExpression.QueryColumnAlias);
				return;
			}
			var columnAlias = orderedColumn.ValueExpression.QueryColumnAlias;
			var expressionColumn = new QueryColumnExpression(columnAlias);
			var valueType = orderedColumn.GetResultDataValueType(DataValueTypeManager);
			// В MSSQL и PostgreSQL нет UPPER(nvarchar MAX). Ошибка:
			// - MSSQL: Argument data type mismatch for function UPPER
			// - PostgreSQL: Function upper(text) does not exist
			bool needConvertTextToShortText = dbEngine.NeedCastOrderedTextColumn(valueType);
			if (needConvertTextToShortText) {
				expressionColumn = dbEngine.CreateCastToShortTextExpression(columnAlias);
			}
			if (NeedWrapOrderedColumnInUpper(dbEngine, valueType, orderedColumn.ValueExpression)) {
				var queryExpressionColumn = orderedColumn.ValueExpression.CreateQueryColumnExpression(_dbSecurityEngine);
				// A constant NULL value expression is ordered by its alias or cast alone, without
				// UPPER.
				if (IsConstNullExpression(queryExpressionColumn)) {
					_currentSelectQuery.OrderBy(orderDirectionStrict, expressionColumn);
					return;
				}
				// If the cast produced SQL text, UPPER wraps the cast; otherwise UPPER wraps the
				// full column expression. In both cases the source alias is kept on the result.
				var expressionToUpper = needConvertTextToShortText && expressionColumn.ExpressionType == QueryColumnExpressionType.SqlText
					? expressionColumn
					: queryExpressionColumn;
				expressionColumn = dbEngine.CreateUpperTextExpression(expressionToUpper);
				expressionColumn.SourceColumnAlias = columnAlias;
			}
			_currentSelectQuery.OrderBy(orderDirectionStrict, expressionColumn);
		}

		/// <summary>
		/// Only selected columns with a set direction are ordered, after sorting them by
		/// OrderPositionComparer.
		/// </summary>
		private void AddOrderItems(EntitySchemaQueryColumnCollection columns, DBEngine dbEngine) {
			// Ordering with OrderDirectionPosition depends on a condition, so we cannot use direct SQL
			// and must use special engine function that wraps a column.
			// While we should order by expression or alias if function like CreateUpperTextExpression is not required.
			// To process that we use the next logic:
			// - handle all columns with OrderDirectionPosition in special way (with direct expression without alias)
			// - handle others with alias as default.
			// Alternative approach: handle all columns with OrderDi0rectionPosition in special way
			// 	and handle others with direct expression also (especialy in join by local version
			// 	where expressions is most expensive) with check query capability for using expression with alias.

			var columnsWithOrderedSetting = new List<EntitySchemaQueryColumn>();
			foreach (EntitySchemaQueryColumn column in columns) {
				if (column.IsSelecting && column.OrderDirection != OrderDirection.NotSet) {
					columnsWithOrderedSetting.Add(column);
				}
			}

			columnsWithOrderedSetting.Sort(OrderPositionComparer);
			foreach (var columnWithOrder in columnsWithOrderedSetting) {
				AddOrderItem(columnWithOrder, dbEngine);
			}
		}

		/// <summary>
		/// Builds the ordered expression used under the feature setting. Lookups are ordered by
		/// their display expression and are never cast. Other columns get the short-text cast when
		/// the engine asks for it. UPPER is applied with the same rules as in AddOrderItem, and a
		/// constant NULL stays unwrapped.
		/// </summary>
		private QueryColumnExpression CreateOrderedColumnExpression(EntitySchemaQueryColumn orderedColumn, DBEngine dbEngine) {
			EntitySchemaQueryExpression expression = GetExpressionByColumn(orderedColumn);
			string columnAlias = expression.QueryColumnAlias;
			DataValueType valueType = expression.GetResultDataValueType(DataValueTypeManager);
			var sourceColumn = new QueryColumnExpression(columnAlias);
			// В MSSQL и PostgreSQL нет UPPER(nvarchar MAX). Ошибка:
			// - MSSQL: Argument data type mismatch for function UPPER
			// - PostgreSQL: Function upper(text) does not exist
			bool needConvertTextToShortText = NeedWrapOrderedColumnInCast(dbEngine, valueType, orderedColumn);
			if (needConvertTextToShortText) {
				sourceColumn = dbEngine.CreateCastToShortTextExpression(columnAlias);
			}
			if (NeedWrapOrderedColumnInUpper(dbEngine, valueType, expression)) {
				QueryColumnExpression queryColumn = expression.CreateQueryColumnExpression(_dbSecurityEngine);
				if (!IsConstNullExpression(queryColumn)) {
					var expressionColumn = needConvertTextToShortText && sourceColumn.ExpressionType == QueryColumnExpressionType.SqlText
						? sourceColumn
						: queryColumn;
					sourceColumn = dbEngine.CreateUpperTextExpression(expressionColumn);
					sourceColumn.SourceColumnAlias = columnAlias;
				}
			}
			return sourceColumn;
		}

		private EntitySchemaQueryExpression GetExpressionByColumn(EntitySchemaQueryColumn column) {
			return column.IsLookup ? column.DisplayExpression : column.ValueExpression;
		}

		private bool NeedWrapOrderedColumnInCast(DBEngine dbEngine, DataValueType valueType, EntitySchemaQueryColumn orderedColumn) {
			return !orderedColumn.IsLookup && dbEngine.NeedCastOrderedTextColumn(valueType);
		}

		/// <summary>
		/// UPPER is used only when the query is not DISTINCT, the expression is a plain column, and
		/// the engine requires it for this value type.
		/// </summary>
		private bool NeedWrapOrderedColumnInUpper(DBEngine dbEngine, DataValueType valueType, EntitySchemaQueryExpression columnQueryExpression) {
			return !IsDistinct
				&& columnQueryExpression.ExpressionType == EntitySchemaQueryExpressionType.Column
				&& dbEngine.NeedWrapOrderedColumnInUpper(valueType);
		}

		/// <summary>
		/// Restricts the select to one record: the primary value expression must equal
		/// PrimaryColumnFilterParameter. The condition is ANDed to the rest.
		/// </summary>
		private void AddPrimaryColumnCondition(DorraVex.Core.DB.Select selectQuery) {
			var primaryExpression = PrimaryQueryColumn.ValueExpression;
			QueryCondition primaryColumnFilterCondition = new QueryCondition(selectQuery) {
				LeftExpression = primaryExpression.CreateQueryColumnExpression(_dbSecurityEngine),
				ConditionType = QueryConditionType.Equal
			};
			primaryColumnFilterCondition.RightExpressions.Add(PrimaryColumnFilterParameter);
			selectQuery.AddCondition(primaryColumnFilterCondition, LogicalOperation.And);
		}

		/// <summary>
		/// Returns null when the root schema has no inactive column. Otherwise it returns a
		/// condition requiring that column to equal a false parameter.
		/// </summary>
		private QueryCondition GetInactiveRecordQueryCondition()
		{
			EntitySchemaColumn column = RootSchema.GetInactiveColumn();
			if (column == null)
			{
				return null;
			}
			EntitySchemaQueryExpression queryExpression = CreateSchemaColumnExpression(column.Name, true);
			QueryCondition queryCondition = new QueryCondition {
				LeftExpression = queryExpression.CreateQueryColumnExpression(_dbSecurityEngine),
				ConditionType = QueryConditionType.Equal,
				RightExpressions = { Column.Parameter(false) }
			};
			return queryCondition;
		}

		/// <summary>
		/// The inactive-record condition comes first, then the enabled filters, and the rights
		/// condition always last. The rights step inspects the WHERE already built for an IsNull
		/// condition, so it must run after the filters are added.
		/// </summary>
		private void AddConditions(DorraVex.Core.DB.Select selectQuery) {
			AddInactiveRecordCondition(selectQuery);
			if (_filters == null) {
				AddRightCondition(selectQuery);
				return;
			}
			if (!_filters.IsEnabled) {
				AddRightCondition(selectQuery);
				return;
			}
			QueryCondition queryCondition = CreateQueryCondition(_filters);
			if (queryCondition != null) {
				// When nothing precedes it in the WHERE, the filter condition is marked Blank.
				if (selectQuery.Condition.Count == 0) {
					queryCondition.ConditionType = QueryConditionType.Blank;
				}
				selectQuery.AddCondition(queryCondition, LogicalOperation.And);
			}
			AddRightCondition(selectQuery);
		}

		/// <summary>
		/// Walks enabled filters recursively and collects the left expressions of IsNull filters
		/// into conditions. Items that are not plain filters are treated as nested collections. An
		/// expression with an empty UId first gets a new Guid, which AddIfNotExists can then tell
		/// apart.
		/// </summary>
		private void AddConditionQueryExpressions(
			EntitySchemaQueryExpressionCollection conditions, EntitySchemaQueryFilterCollection filters) {
			if (filters == null) {
				return;
			}
			if (!filters.IsEnabled) {
				return;
			}
			foreach (IEntitySchemaQueryFilterItem filterItem in filters.Where(filter => filter.IsEnabled)) {
				var queryFilter = filterItem as EntitySchemaQueryFilter;
				if (queryFilter == null) {
					AddConditionQueryExpressions(conditions, (EntitySchemaQueryFilterCollection)filterItem);
				} else if (queryFilter.ComparisonType == FilterComparisonType.IsNull) {
					EntitySchemaQueryExpression queryExpression = queryFilter.LeftExpression;
					if (queryExpression != null) {
						if (queryExpression.UId.IsEmpty()) {
							queryExpression.UId = Guid.NewGuid();
						}
						conditions.AddIfNotExists(queryExpression);
					}
				}
			}
		}

		/// <summary>
		/// Null conditions are ignored. The first child is added as is. Each later child gets the
		/// given logical operation, and the parent is turned into a Block so its children are
		/// grouped.
		/// </summary>
		private void AddQueryCondition(QueryCondition parentCondition, QueryCondition queryCondition,
				LogicalOperation logicalOperation) {
			if (queryCondition == null) {
				return;
			}
			if (parentCondition.Count > 0) {
				queryCondition.LogicalOperation = logicalOperation;
				if (parentCondition.ConditionType != QueryConditionType.Block) {
					parentCondition.ConditionType = QueryConditionType.Block;
				}
			}
			parentCondition.Add(queryCondition);
		}

		/// <summary>
		/// The first mapping of an alias wins, and later calls with the same alias are ignored.
		/// </summary>
		private void AddAliasSource(string sourceAlias, string schemaName) {
			if (!_aliasSources.ContainsKey(sourceAlias)) {
				_aliasSources.Add(sourceAlias, schemaName);
			}
		}

		/// <summary>
		/// Adds a correlated EXISTS subquery to parentBlock and returns its FilterInfo. The
		/// FilterInfo holds an empty Blank subFilters condition for the caller to fill. A
		/// "Table:Column" path runs the subquery over that table, with Table.Column matching the
		/// outer source's named or primary column. A plain path follows the column from the root
		/// schema and runs over its referenced schema, matched on that schema's primary column.
		/// </summary>
		private FilterInfo AddExistsFilter(string leftJoinPath, QueryCondition parentBlock, string baseSourceAlias,
			string rootSourceAlias, LogicalOperation logicalOperation) {
			string rootSchemaName;
			string entitySchemaColumnName;
			string schemaColumnName;
			string primaryColumnName;
			EntitySchema rootSchema;
			Match entitySchemaColumnNameParserMatch = EntitySchema.RegexColumnNameParser.Match(leftJoinPath);
			if (entitySchemaColumnNameParserMatch.Success) {
				rootSchemaName = entitySchemaColumnNameParserMatch.Groups["TableName"].Value;
				rootSchema = EntitySchemaManager.GetInstanceByName(rootSchemaName);
				primaryColumnName = rootSchema.GetDBPrimaryColumnName();
				string subSchemaName = GetSourceName(rootSourceAlias);
				Group primaryNameGroup = entitySchemaColumnNameParserMatch.Groups["PrimaryColumnName"];
				EntitySchema subSchema = EntitySchemaManager.GetInstanceByName(subSchemaName);
				if (primaryNameGroup.Success && !string.IsNullOrEmpty(primaryNameGroup.Value)) {
					// A named column missing from the outer source's schema is used as a raw
					// column name.
					EntitySchemaColumn primarySchemaColumn = subSchema.Columns.FindByName(primaryNameGroup.Value);
					schemaColumnName = primarySchemaColumn != null ? primarySchemaColumn.ColumnValueName : primaryNameGroup.Value;
				} else {
					schemaColumnName = subSchema.GetDBPrimaryColumnName();
				}
				string columnName = entitySchemaColumnNameParserMatch.Groups["ColumnName"].Value;
				entitySchemaColumnName = rootSchema.Columns.GetByName(columnName).ColumnValueName;
				// In this form the subquery alias is built from the table name instead of the
				// given base alias.
				baseSourceAlias = rootSchemaName;
			} else {
				EntitySchemaColumn schemaColumn = _rootSchema.GetSchemaColumnByPath(leftJoinPath);
				EntitySchema referenceSchema = GetReferenceSchema(schemaColumn);
				rootSchemaName = referenceSchema.Name;
				rootSchema = referenceSchema;
				primaryColumnName = referenceSchema.GetDBPrimaryColumnName();
				schemaColumnName = schemaColumn.ColumnValueName;
				entitySchemaColumnName = primaryColumnName;
			}
			var subSelect = new DorraVex.Core.DB.Select(_userConnection);
			var subFilters = new QueryCondition(subSelect) {
				ConditionType = QueryConditionType.Blank,
				LogicalOperation = LogicalOperation.And
			};
			var filterInfo = new FilterInfo {
				RootSchema = rootSchema,
				SubSelect = subSelect,
				SubFilters = subFilters
			};
			var subQueryAliases = new Dictionary<string, string>();
			filterInfo.Aliases = subQueryAliases;
			// The FilterInfo, with its new alias dictionary, is passed to
			// InitializeCurrentVariables before the subquery alias is generated.
			InitializeCurrentVariables(filterInfo);
			string subSourceAlias = GetUniqueSourceAlias(baseSourceAlias);
			AddAliasSource(subSourceAlias, rootSchemaName);
			bool schemaReadingAllowed = !UseAdminRights ||
					_dbSecurityEngine.GetIsEntitySchemaReadingAllowed(rootSchemaName);

			subSelect.Column(GetQueryColumnExpressionByRight(subSourceAlias, primaryColumnName, rootSchemaName))
				.As(primaryColumnName)
				.From(schemaReadingAllowed ? rootSchemaName : "SysEmpty").As(subSourceAlias)
				.AddCondition(GetQueryColumnExpressionByRight(rootSourceAlias, schemaColumnName), LogicalOperation.And)
				.IsEqual(GetQueryColumnExpressionByRight(subSourceAlias, entitySchemaColumnName, rootSchemaName));

			// Record-level rights are added only when the schema is readable and administered by
			// records, and join rights are not disabled. An unreadable schema is already replaced
			// by SysEmpty in the FROM.
			if (schemaReadingAllowed && _dbSecurityEngine.GetIsEntitySchemaAdministratedByRecords(rootSchemaName)) {
				string adminRightsEntitySchemaName = rootSchemaName;
				if (rootSchema != null) {
					adminRightsEntitySchemaName = rootSchema.Name;
				}

				if (JoinRightState != QueryJoinRightLevel.Disabled) {
					QueryCondition subRightCondition = GetRightCondition(adminRightsEntitySchemaName, subSourceAlias, primaryColumnName);
					if (subRightCondition != null) {
						subSelect.AddCondition(subRightCondition, LogicalOperation.And);
					}
				}
			}            
			// The caller's subFilters are ANDed last, after the correlation and rights conditions.
			subSelect.AddCondition(subFilters, LogicalOperation.And);
			QueryCondition existCondition = new QueryCondition(_selectQuery) {
				ConditionType = QueryConditionType.Exist
			};
			existCondition.RightExpressions.Add(subSelect);
			if (parentBlock.Count > 0) {
				existCondition.LogicalOperation = logicalOperation;
			}
			AddQueryCondition(parentBlock, existCondition, logicalOperation);
			return filterInfo;
		}

		/// <summary>
		/// Localization EXISTS filter. The subquery reads the outer source's schema, outer joins it
		/// to the localization table for the current culture, and correlates on the primary column.
		/// The subFilters are returned for the caller to fill against the localization alias.
		/// </summary>
		private FilterInfo AddExistsFilterForLocalization(string leftJoinPath, QueryCondition parentBlock,
			string rootSourceAlias, LogicalOperation logicalOperation) {
			Match entitySchemaColumnNameParserMatch = EntitySchema.RegexColumnNameParser.Match(leftJoinPath);
			string rootSchemaName = entitySchemaColumnNameParserMatch.Groups["TableName"].Value;
			string subSchemaName = GetSourceName(rootSourceAlias);
			var rootSchema = EntitySchemaManager.GetInstanceByName(subSchemaName);
			string primaryColumnName = rootSchema.GetDBPrimaryColumnName();
			string entitySchemaColumnName = entitySchemaColumnNameParserMatch.Groups["ColumnName"].Value;
			var subSelect = new DorraVex.Core.DB.Select(_userConnection);
			var subFilters = new QueryCondition(subSelect) {
				ConditionType = QueryConditionType.Blank,
				LogicalOperation = LogicalOperation.And
			};
			var filterInfo = new FilterInfo {
				RootSchemaName = rootSchemaName,
				SubSelect = subSelect,
				SubFilters = subFilters
			};
			filterInfo.Aliases = new Dictionary<string, string>();
			InitializeCurrentVariables(filterInfo);
			string subSourceAlias = GetUniqueSourceAlias(rootSchemaName);
			AddAliasSource(subSourceAlias, rootSchemaName);
			string joinSourceAlias = GetUniqueJoinAlias(subSchemaName);
			subSelect.Column(joinSourceAlias, primaryColumnName).From(subSchemaName).As(joinSourceAlias);
			AddLocalizationJoin(rootSchema, joinSourceAlias, rootSchemaName, subSourceAlias, entitySchemaColumnName);
			subSelect.Where(joinSourceAlias, primaryColumnName).IsEqual(rootSourceAlias, primaryColumnName);
			subSelect.AddCondition(subFilters, LogicalOperation.And);
			QueryCondition existCondition = new QueryCondition(_selectQuery) {
				ConditionType = QueryConditionType.Exist
			};
			existCondition.RightExpressions.Add(subSelect);
			if (parentBlock.Count > 0) {
				existCondition.LogicalOperation = logicalOperation;
			}
			AddQueryCondition(parentBlock, existCondition, logicalOperation);
			return filterInfo;
		}

		/// <summary>
		/// Refreshes the stored pageable parameters from conditionValues. A name missing from the
		/// dictionary sets the value to null. A non-null value is converted to the parameter's
		/// value type's CLR type before it is assigned.
		/// </summary>
		private void UpdatePageableSelectConditionParameterValues(Dictionary<string, object> conditionValues) {
			foreach (KeyValuePair<string, QueryParameter> parameterEntry in _lastPageableSelectConditionParameters) {
				object parameterValue = null;
				string parameterName = parameterEntry.Key;
				conditionValues.TryGetValue(parameterName, out parameterValue);
				DataValueType valueType = parameterEntry.Value.ValueType;
				if (parameterValue != null && valueType != null) {
					Type propertyType = valueType.ValueType;
					parameterValue = DataTypeUtilities.ValueAsType(parameterValue, propertyType);
				}
				parameterEntry.Value.Value = parameterValue;
			}
		}

		/// <summary>
		/// Runs the async core with sync set to true. In that mode the core calls only synchronous
		/// methods and awaits nothing, so GetResult reads an already completed task.
		/// </summary>
		private IDataReader ExecuteReader(UserConnection userConnection, EntitySchemaQueryOptions options) {
			return ExecuteReaderAsync(userConnection, options, true).GetAwaiter().GetResult();
		}

		private Task<IDataReader> ExecuteReaderAsync(UserConnection userConnection, EntitySchemaQueryOptions options) {
			return ExecuteReaderAsync(userConnection, options, false);
		}

		/// <summary>
		/// With a hierarchical column name, the column is first ensured in the query: it is added
		/// and marked always-select if missing. It is then set as the root schema's hierarchy
		/// column. Without pageable condition values the first-page hierarchy reader runs; with
		/// them the pageable hierarchical reader runs. Without a hierarchical column name, the
		/// plain select runs.
		/// </summary>
		private async Task<IDataReader> ExecuteReaderAsync(UserConnection userConnection, EntitySchemaQueryOptions options, bool sync) {
			if (!string.IsNullOrEmpty(options.HierarchicalColumnName)) {
				EntitySchemaColumn hierarchicalColumn = Columns.FindSchemaColumnByName(options.HierarchicalColumnName);
				if (hierarchicalColumn == null) {
					EntitySchemaQueryColumn column = AddColumn(options.HierarchicalColumnName);
					column.IsAlwaysSelect = true;
					hierarchicalColumn = column.ValueExpression.SchemaColumn;
				}
				RootSchema.HierarchyColumn = hierarchicalColumn;
				if (options.PageableConditionValues.IsNullOrEmpty()) {
					return sync
						? ExecuteFirstPageWithHierarchyReader(userConnection, options)
						: await ExecuteFirstPageWithHierarchyReaderAsync(userConnection, options).ConfigureAwait(false);
				}
				return sync
					? ExecutePageableHierarchicalReader(userConnection, options)
					: await ExecutePageableHierarchicalReaderAsync(userConnection, options).ConfigureAwait(false);
			}
			DorraVex.Core.DB.Select selectQuery = GetSelectQuery(userConnection, options);
			return sync
				? GetDataReader(userConnection, selectQuery)
				: await GetDataReaderAsync(userConnection, selectQuery).ConfigureAwait(false);
		}

		private IDataReader ExecutePageableHierarchicalReader(UserConnection userConnection, EntitySchemaQueryOptions options) {
			return ExecutePageableHierarchicalReaderAsync(userConnection, options, true).GetAwaiter().GetResult();
		}

		private Task<IDataReader> ExecutePageableHierarchicalReaderAsync(UserConnection userConnection, EntitySchemaQueryOptions options) {
			return ExecutePageableHierarchicalReaderAsync(userConnection, options, false);
		}

		/// <summary>
		/// Chooses the parent filter for one level of the hierarchy. Guid.Empty selects the "parent
		/// is null" filter and turns off the "parent equals" filter. Any other value does the
		/// reverse: the equals filter is created, or its first right parameter is updated to the
		/// new value. Named lookup keeps repeated calls from stacking filters.
		/// </summary>
		private async Task<IDataReader> ExecutePageableHierarchicalReaderAsync(UserConnection userConnection, EntitySchemaQueryOptions options, bool sync) {
			Guid emptyId = Guid.Empty;
			IEntitySchemaQueryFilterItem filterItem;
			// Equals takes the value as an object, so only a boxed Guid.Empty counts as the root
			// level.
			if (emptyId.Equals(options.HierarchicalColumnValue)) {
				filterItem = Filters.FindByName(ParentIsNullFilter);
				if (filterItem == null) {
					filterItem = CreateIsNullFilter(options.HierarchicalColumnName);
					filterItem.Name = ParentIsNullFilter;
					filterItem.IsEnabled = true;
					Filters.Add(filterItem);
				}
				filterItem.IsEnabled = true;
				IEntitySchemaQueryFilterItem otherFilterItem = Filters.FindByName(ParentIsEqualFilter);
				if (otherFilterItem != null) {
					otherFilterItem.IsEnabled = false;
				}
			}
			else {
				IEntitySchemaQueryFilterItem otherFilterItem = Filters.FindByName(ParentIsNullFilter);
				if (otherFilterItem != null) {
					otherFilterItem.IsEnabled = false;
				}
				filterItem = Filters.FindByName(ParentIsEqualFilter);
				if (filterItem == null) {
					filterItem = CreateFilterWithParameters(FilterComparisonType.Equal, options.HierarchicalColumnName,
						options.HierarchicalColumnValue);
					filterItem.Name = ParentIsEqualFilter;
					Filters.Add(filterItem);
				} else {
					((EntitySchemaQueryFilter)filterItem).RightExpressions[0].ParameterValue = options.HierarchicalColumnValue;
				}
				filterItem.IsEnabled = true;
			}
			// The parent filters change between calls, so the select query is built anew with them.
			ResetSelectQuery();
			DorraVex.Core.DB.Select selectQuery = GetSelectQuery(userConnection, options);
			return sync
				? GetDataReader(userConnection, selectQuery)
				: await GetDataReaderAsync(userConnection, selectQuery).ConfigureAwait(false);
		}

		/// <summary>
		/// Blocking entry point that runs the first-page hierarchy core with sync set to true.
		/// </summary>
		private IDataReader ExecuteFirstPageWithHierarchyReader(UserConnection userConnection, EntitySchemaQueryOptions options) {
			return ExecuteFirstPageWithHierarchyReaderAsync(userConnection, options, true).GetAwaiter().GetResult();
		}

		private Task<IDataReader> ExecuteFirstPageWithHierarchyReaderAsync(UserConnection userConnection, EntitySchemaQueryOptions options) {
			return ExecuteFirstPageWithHierarchyReaderAsync(userConnection, options, false);
		}

		#endregion
	}

}
