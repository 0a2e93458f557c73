/*
 * Runs built select queries into data readers, optionally serving them from a cache keyed by
 * CacheItemName or storing them there, and builds the filter items behind period macros,
 * day-of-year, hour-minute, aggregation and sub-query conditions. Each reader method has one
 * private async implementation taking a sync flag; the sync wrappers block on it, and the async
 * ones pass false. GetDataReader calls GetNativeDataReader, which checks the cache or executes and
 * caches, then skips SkipRowCount rows; LoadDataTableData copies the remaining rows into a
 * DataTable. The filter builders turn each comparison type into CreateFilter calls against
 * CreateFunctionByMacros boundaries at chosen offsets.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using DorraVex.Common;
using DorraVex.Core.DB;
using DorraVex.Core.Store;

namespace DorraVex.Core.Entities
{
	public partial class EntitySchemaQuery : IManagerItemInstance, ICloneable
	{
		/// <summary>
		/// Builds a paged hierarchical query from two selects. The base select supplies the rows.
		/// The primary select is built from it with its conditions and ordering cleared, so that it
		/// carries only the condition added by AddRightCondition. The SQL comes from
		/// DBEngine.GetQuerySqlText together with the paging and hierarchy options.
		/// </summary>
		private async Task<IDataReader> ExecuteFirstPageWithHierarchyReaderAsync(UserConnection userConnection,
			EntitySchemaQueryOptions options, bool sync) {
			var baseSelectQuery = GetSelectQuery(userConnection);
			var primarySelectQuery = new Select(baseSelectQuery);
			primarySelectQuery.Condition.Clear();
			primarySelectQuery.OrderByItems.Clear();
			AddRightCondition(primarySelectQuery);

			// Parameters from both selects go into one collection, and GenerateUniqueNames renames
			// any that clash. The parameters added later get their names from the same collection
			// for the same reason.
			var parameters = baseSelectQuery.InitializeParameters();
			parameters.AddRange(primarySelectQuery.GetUsingParameters());
			parameters.GenerateUniqueNames();

			var queryOptions = new HierarchicalSelectOptions();
			var maxDepthParameter = new QueryParameter() {
				Value = options.HierarchicalMaxDepth,
				Name = parameters.GenerateUniqueName("maxDepth"),
				ValueTypeName = "Integer"
			};
			parameters.Add(maxDepthParameter);

			queryOptions.MaxDepthParameter = maxDepthParameter;
			// The parent link is the physical schema column behind the query column named by
			// HierarchicalColumnName, not the query alias.
			queryOptions.ParentColumnName = Columns.GetByName(options.HierarchicalColumnName).ValueExpression.SchemaColumnName;
			queryOptions.PrimaryColumnName = this.PrimaryQueryColumn.Name;


			// This condition on the parent column picks the rows where the hierarchy walk starts.
			var otherSchemaColumn = queryOptions.StartingPrimaryColumnCondition;
			otherSchemaColumn.LeftExpression = new QueryColumnExpression(queryOptions.ParentColumnName);

			// An empty Guid starts from rows whose parent is null. Any other value starts from
			// rows whose parent equals that value.
			if (Guid.Empty.Equals(options.HierarchicalColumnValue)) {
				otherSchemaColumn.IsNull();
			} else {
				var valueParameter = new QueryParameter() {
					Value = options.HierarchicalColumnValue,
					Name = parameters.GenerateUniqueName("hierarchicalColumnName"),
					ValueTypeName = "Guid"
				};
				parameters.Add(valueParameter);
				otherSchemaColumn.ConditionType = QueryConditionType.Equal;
				otherSchemaColumn.RightExpressions.Add(valueParameter);
			}
			PageableSelectOptions pageableOptions = new PageableSelectOptions {
				RowCount = options.PageableRowCount,
				Direction = options.PageableDirection
			};
			// Without a cache name, OnLoading runs and the query goes straight to the database,
			// and the live reader is returned.
			if (string.IsNullOrEmpty(CacheItemName)) {
				baseSelectQuery = OnLoading(baseSelectQuery);
				var sql = userConnection.DBEngine.GetQuerySqlText(primarySelectQuery, baseSelectQuery, pageableOptions, queryOptions);
				using (var dbExecutor = userConnection.EnsureDBConnection()) {
					return sync ? dbExecutor.InternalExecuteReader(sql, parameters) :
					await dbExecutor.InternalExecuteReaderAsync(sql, parameters).ConfigureAwait(false);
				}
			}
			IDataReader dataReader;
			// With a cache name, a usable cached table wins. On a miss the query runs and the
			// reader is fully loaded into a cached DataTable. The reader handed back reads that
			// table, which lets the database reader be disposed by its using block.
			if (TryGetCachedData(userConnection, out dataReader)) {
				return dataReader;
			}
			// OnLoading runs only when the query is really executed, never on a cache hit.
			baseSelectQuery = OnLoading(baseSelectQuery);
			var sqlText = userConnection.DBEngine.GetQuerySqlText(primarySelectQuery, baseSelectQuery, pageableOptions, queryOptions);
			using (var dbExecutor = userConnection.EnsureDBConnection()) {
				using (var reader = sync ? dbExecutor.InternalExecuteReader(sqlText, parameters) :
					await dbExecutor.InternalExecuteReaderAsync(sqlText, parameters).ConfigureAwait(false)) {
					return AddDataCacheItem(userConnection, reader);
				}
			}
		}

		/// <summary>
		/// With sync true the implementation never awaits, so the task is already complete and
		/// GetResult returns at once.
		/// </summary>
		private IDataReader GetNativeDataReader(UserConnection userConnection, Select selectQuery) {
			return GetNativeDataReaderAsync(userConnection, selectQuery, true).GetAwaiter().GetResult();
		}

		private Task<IDataReader> GetNativeDataReaderAsync(UserConnection userConnection, Select selectQuery) {
			return GetNativeDataReaderAsync(userConnection, selectQuery, false);
		}

		/// <summary>
		/// Same cache logic as the hierarchical reader. The executor comes from
		/// EnsureSpecialDBExecutor, so it may be routed by QueryKind, and the Select runs itself.
		/// </summary>
		private async Task<IDataReader> GetNativeDataReaderAsync(UserConnection userConnection, Select selectQuery, bool sync) {
			if (string.IsNullOrEmpty(CacheItemName)) {
				selectQuery = OnLoading(selectQuery);
				using (var dbExecutor = EnsureSpecialDBExecutor(userConnection, QueryKind)) {
					return sync ? selectQuery.ExecuteReader(dbExecutor) :
					await selectQuery.ExecuteReaderAsync(dbExecutor).ConfigureAwait(false);
				}
			}
			IDataReader dataReader;
			if (TryGetCachedData(userConnection, out dataReader)) {
				return dataReader;
			}
			selectQuery = OnLoading(selectQuery);
			using (var dbExecutor = EnsureSpecialDBExecutor(userConnection, QueryKind)) {
				using (var reader = sync ? selectQuery.ExecuteReader(dbExecutor) :
					await selectQuery.ExecuteReaderAsync(dbExecutor).ConfigureAwait(false)) {
					return AddDataCacheItem(userConnection, reader);
				}
			}
		}

		private IDataReader GetDataReader(UserConnection userConnection, Select selectQuery) {
			return GetDataReaderAsync(userConnection, selectQuery, true).GetAwaiter().GetResult();
		}

		private Task<IDataReader> GetDataReaderAsync(UserConnection userConnection, Select selectQuery) {
			return GetDataReaderAsync(userConnection, selectQuery, false);
		}

		/// <summary>
		/// Advances the reader past SkipRowCount rows and stops early once Read returns false. With
		/// SkipRowCount 3 over 2 rows, the third Read fails, and the caller's first Read then
		/// returns false. A zero or negative count skips nothing.
		/// </summary>
		private async Task<IDataReader> GetDataReaderAsync(UserConnection userConnection, Select selectQuery, bool sync) {
			var dataReader = sync ? GetNativeDataReader(userConnection, selectQuery) :
				await GetNativeDataReaderAsync(userConnection, selectQuery).ConfigureAwait(false);
			for (int i = 0; i < SkipRowCount; i++) {
				if (!dataReader.Read()) {
					break;
				}
			}
			return dataReader;
		}

		/// <summary>
		/// Fills one new row from the reader's current record, using only selecting columns. Each
		/// value is read by ValueQueryAlias and stored under Path, so the table must already have a
		/// column per selecting Path. GetValueForLoad converts the value, and a null result is
		/// stored as DBNull.Value, as DataRow requires.
		/// </summary>
		private void LoadDataRow(UserConnection userConnection, DataTable dataTable, IDataReader dataReader) {
			DataValueTypeManager dataValueTypeManager = userConnection.DataValueTypeManager;
			DataRow dataRow = dataTable.NewRow();
			foreach (EntitySchemaQueryColumn column in Columns) {
				if (column.IsSelecting) {
					var dataValueType = column.GetResultDataValueType(dataValueTypeManager);
					dataRow[column.Path] = dataValueType.GetValueForLoad(userConnection, dataReader[column.ValueQueryAlias]) ?? DBNull.Value;
				}
			}
			dataTable.Rows.Add(dataRow);
		}

		/// <summary>
		/// The outer EnsureDBConnection scope spans the whole read loop, so rows are loaded while
		/// it is in effect.
		/// </summary>
		private void LoadDataTableData(UserConnection userConnection, DataTable dataTable, Select selectQuery) {
			using (userConnection.EnsureDBConnection()) {
				using (IDataReader dataReader = GetDataReader(userConnection, selectQuery)) {
					while (dataReader.Read()) {
						LoadDataRow(userConnection, dataTable, dataReader);
					}
				}
			}
		}


		/// <summary>
		/// Collects into a new collection whatever AddUsingJoinedExpressions adds.
		/// </summary>
		private Collection<EntitySchemaQueryExpression> GetUsingJoinedExpressions() {
			Collection<EntitySchemaQueryExpression> expressions = new Collection<EntitySchemaQueryExpression>();
			AddUsingJoinedExpressions(expressions);
			return expressions;
		}

		/// <summary>
		/// Equal on a period is the half-open range from the macro function at offset 0 up to, but
		/// not including, the function at offset 1. Setting IsNot negates the whole range, which is
		/// how NotEqual is built.
		/// </summary>
		private EntitySchemaQueryFilterCollection CreateStandartPeriodEqualFilter(EntitySchemaQueryExpression leftExpression, EntitySchemaQueryMacrosType macrosType, bool isNot = false) {
			return new EntitySchemaQueryFilterCollection(this, new[] {
				CreateFilter(FilterComparisonType.GreaterOrEqual, leftExpression,
					CreateFunctionByMacros(macrosType, 0, leftExpression)),
				CreateFilter(FilterComparisonType.Less, leftExpression,
					CreateFunctionByMacros(macrosType, 1, leftExpression))
			}) { IsNot = isNot };
		}

		/// <summary>
		/// Every comparison is moved onto a period boundary, so a partial period never slips
		/// through. LessOrEqual becomes Less than the offset 1 boundary, so the whole current
		/// period is included. Greater becomes GreaterOrEqual that boundary, so the whole current
		/// period is excluded. Any other comparison type throws UnsupportedTypeException.
		/// </summary>
		private IEntitySchemaQueryFilterItem CreateStandartPeriodFilter(FilterComparisonType comparisonType,
			EntitySchemaQueryExpression leftExpression, EntitySchemaQueryMacrosType macrosType) {
			switch (comparisonType) {
				case FilterComparisonType.Less:
					return CreateFilter(FilterComparisonType.Less, leftExpression, CreateFunctionByMacros(macrosType, 0, leftExpression));
				case FilterComparisonType.LessOrEqual:
					return CreateFilter(FilterComparisonType.Less, leftExpression, CreateFunctionByMacros(macrosType, 1, leftExpression));
				case FilterComparisonType.Equal:
					return CreateStandartPeriodEqualFilter(leftExpression, macrosType);
				case FilterComparisonType.NotEqual:
					return CreateStandartPeriodEqualFilter(leftExpression, macrosType, true);
				case FilterComparisonType.GreaterOrEqual:
					return CreateFilter(FilterComparisonType.GreaterOrEqual, leftExpression, CreateFunctionByMacros(macrosType, 0, leftExpression));
				case FilterComparisonType.Greater:
					return CreateFilter(FilterComparisonType.GreaterOrEqual, leftExpression, CreateFunctionByMacros(macrosType, 1, leftExpression));
				default:
					throw new UnsupportedTypeException(comparisonType.ToString());
			}
		}

		/// <summary>
		/// The next N periods form the half-open range from offset 0 to offset N. For N = 3 that is
		/// at least the offset 0 boundary and less than the offset 3 boundary.
		/// </summary>
		private EntitySchemaQueryFilterCollection CreateNextNPeriodsEqualFilter(EntitySchemaQueryExpression leftExpression,
			EntitySchemaQueryMacrosType macrosType, int periodsCount, bool isNot = false) {
			EntitySchemaQueryFilterCollection filters = new EntitySchemaQueryFilterCollection(this, new[] {
				CreateFilter(FilterComparisonType.GreaterOrEqual, leftExpression, CreateFunctionByMacros(macrosType, 0, leftExpression)),
				CreateFilter(FilterComparisonType.Less, leftExpression, CreateFunctionByMacros(macrosType, periodsCount, leftExpression))
			}) { IsNot = isNot };
			return filters;
		}

		/// <summary>
		/// Less and GreaterOrEqual use the offset 0 boundary, and LessOrEqual and Greater use the
		/// offset N boundary. So "before the range" and "after the range" are the complements of
		/// the start and the end of the N-period window.
		/// </summary>
		private IEntitySchemaQueryFilterItem CreateNextNPeriodsFilter(FilterComparisonType comparisonType,
			EntitySchemaQueryExpression leftExpression, EntitySchemaQueryMacrosType macrosType, int periodsCount) {
			switch (comparisonType) {
				case FilterComparisonType.Less:
					return CreateFilter(FilterComparisonType.Less, leftExpression, CreateFunctionByMacros(macrosType, 0, leftExpression));
				case FilterComparisonType.LessOrEqual:
					return CreateFilter(FilterComparisonType.Less, leftExpression, CreateFunctionByMacros(macrosType, periodsCount, leftExpression));
				case FilterComparisonType.Equal:
					return CreateNextNPeriodsEqualFilter(leftExpression, macrosType, periodsCount);
				case FilterComparisonType.NotEqual:
					return CreateNextNPeriodsEqualFilter(leftExpression, macrosType, periodsCount, true);
				case FilterComparisonType.GreaterOrEqual:
					return CreateFilter(FilterComparisonType.GreaterOrEqual, leftExpression, CreateFunctionByMacros(macrosType, 0, leftExpression));
				case FilterComparisonType.Greater:
					return CreateFilter(FilterComparisonType.GreaterOrEqual, leftExpression, CreateFunctionByMacros(macrosType, periodsCount, leftExpression));
				default:
					throw new UnsupportedTypeException(comparisonType.ToString());
			}
		}

		/// <summary>
		/// Despite their names, the three boundaries are day bounds. The day is baseDate plus
		/// daysOffset, moved into baseDate's year, and the bounds are that day's start, the
		/// following day's start and that day's last tick. For example, December 30 with offset 5
		/// gives January 4 of the next year, which becomes January 4 of the base year. AddYears
		/// turns February 29 into February 28 when the target year has no leap day.
		/// </summary>
		private IEntitySchemaQueryFilterItem GetDayOfYearFilter(EntitySchemaQueryMacrosType macrosType, EntitySchemaQueryExpression leftExpression, DateTime baseDate, FilterComparisonType comparisonType, int daysOffset) {
			var baseYear = baseDate.Year;
			var adjustedDate = baseDate.AddDays(daysOffset);
			var nextYear = adjustedDate.Date;
			var startOfThisYear = GetDateInBaseYear(nextYear, baseYear);
			var startOfNextYear = GetDateInBaseYear(startOfThisYear.AddDays(1), baseYear);
			var endOfThisYear = GetDateInBaseYear(startOfNextYear.AddTicks(-1), baseYear);
			var functionExpression = CreateFunctionByMacros(macrosType, daysOffset, leftExpression);
			EntitySchemaQueryExpression parameterExpression;
			switch (comparisonType) {
				case FilterComparisonType.Equal:
					return GetDayOfYearEqualFilter(macrosType, leftExpression, baseDate, daysOffset);
				case FilterComparisonType.NotEqual:
					var isNotEqual = true;
					return GetDayOfYearEqualFilter(macrosType, leftExpression, baseDate, daysOffset, isNotEqual);
				// Equal, NotEqual and Between are built from two recursive calls with
				// GreaterOrEqual and LessOrEqual, which land in the single-filter branches below.
				case FilterComparisonType.Between:
					return GetDayOfYearBetweenFilter(macrosType, leftExpression, baseDate, daysOffset);
				// Each single-bound branch compares the macro function at daysOffset with a date
				// parameter. Greater uses the next day's start with GreaterOrEqual, which excludes
				// the whole target day.
				case FilterComparisonType.Less:
					parameterExpression = CreateParameterExpression(startOfThisYear);
					return CreateFilter(FilterComparisonType.Less, functionExpression, parameterExpression);
				case FilterComparisonType.LessOrEqual:
					parameterExpression = CreateParameterExpression(endOfThisYear);
					return CreateFilter(FilterComparisonType.LessOrEqual, functionExpression, parameterExpression);
				case FilterComparisonType.Greater:
					parameterExpression = CreateParameterExpression(startOfNextYear);
					return CreateFilter(FilterComparisonType.GreaterOrEqual, functionExpression, parameterExpression);
				case FilterComparisonType.GreaterOrEqual:
					parameterExpression = CreateParameterExpression(startOfThisYear);
					return CreateFilter(FilterComparisonType.GreaterOrEqual, functionExpression, parameterExpression);
				default:
					throw new UnsupportedTypeException(comparisonType.ToString());
			}
		}

		/// <summary>
		/// Builds the range between baseDate and baseDate plus daysOffset, whichever way the offset
		/// points. A positive offset gives the bounds 0 and offset, and a negative offset gives the
		/// bounds offset and 0.
		/// </summary>
		private IEntitySchemaQueryFilterItem GetDayOfYearBetweenFilter(EntitySchemaQueryMacrosType macrosType,
			EntitySchemaQueryExpression leftExpression, DateTime baseDate, int daysOffset) {
			var filterCollection = new EntitySchemaQueryFilterCollection(this);
			int leftBoundaryOffsetInDays, rightBoundaryOffsetInDays;
			var isPositiveOffset = daysOffset >= 0;
			if (isPositiveOffset) {
				leftBoundaryOffsetInDays = 0; rightBoundaryOffsetInDays = daysOffset;
			} else {
				leftBoundaryOffsetInDays = daysOffset; rightBoundaryOffsetInDays = 0;
			}
			var leftBoundaryFilter = GetDayOfYearFilter(macrosType, leftExpression, baseDate, FilterComparisonType.GreaterOrEqual, leftBoundaryOffsetInDays);
			var rightBoundaryFilter = GetDayOfYearFilter(macrosType, leftExpression, baseDate, FilterComparisonType.LessOrEqual, rightBoundaryOffsetInDays);
			filterCollection.Add(leftBoundaryFilter);
			filterCollection.Add(rightBoundaryFilter);
			// When the range crosses a year end, both bounds are re-dated into the base year and
			// the range wraps. For December 30 with offset 5, the bounds are at least December 30
			// and at most January 4, which no day meets together. Or then gives the union of the
			// two stretches, December 30 to the year's end and the year's start to January 4.
			// Otherwise the bounds are joined with And.
			var isFilterInAnotherYear = GetIsOffsetInAnotherYear(baseDate.Date, daysOffset);
			var filterLogicalOperation = isFilterInAnotherYear ? LogicalOperationStrict.Or : LogicalOperationStrict.And;
			filterCollection.LogicalOperation = filterLogicalOperation;

			return filterCollection;
		}

		/// <summary>
		/// Keeps month, day and time and replaces only the year, by adding the difference in years.
		/// </summary>
		private DateTime GetDateInBaseYear(DateTime dateTime, int baseYear) {
			return dateTime.AddYears(baseYear - dateTime.Year);
		}

		/// <summary>
		/// True only when the offset moves the date into a different calendar year. An offset of 0
		/// is always false.
		/// </summary>
		private bool GetIsOffsetInAnotherYear(DateTime baseDate, int daysOffset) {
			var adjustedDate = baseDate.AddDays(daysOffset);
			return (baseDate.Year != adjustedDate.Year);
		}

		/// <summary>
		/// Both bounds use the same offset, so together they cover exactly one re-dated day, from
		/// its start to its last tick. isNotEqual negates the pair.
		/// </summary>
		private EntitySchemaQueryFilterCollection GetDayOfYearEqualFilter(EntitySchemaQueryMacrosType macrosType,
			EntitySchemaQueryExpression leftExpression, DateTime baseDate, int daysOffset, bool isNotEqual = false) {

			var leftBoundaryFilter = GetDayOfYearFilter(macrosType, leftExpression, baseDate, FilterComparisonType.GreaterOrEqual, daysOffset);
			var rightBoundaryFilter = GetDayOfYearFilter(macrosType, leftExpression, baseDate, FilterComparisonType.LessOrEqual, daysOffset);
			var filterCollection = new EntitySchemaQueryFilterCollection(this, new[] { leftBoundaryFilter, rightBoundaryFilter }) { IsNot = isNotEqual };
			return filterCollection;
		}

		/// <summary>
		/// The previous N periods form the half-open range from offset -N up to offset 0, so the
		/// current period is excluded. NotEqual reuses this range and sets IsNot afterwards.
		/// </summary>
		private EntitySchemaQueryFilterCollection CreatePriviosNPeriodsEqualFilter(EntitySchemaQueryExpression leftExpression,
			EntitySchemaQueryMacrosType macrosType, int periodsCount) {
			var filter = new EntitySchemaQueryFilterCollection(this, new[] {
				CreateFilter(FilterComparisonType.GreaterOrEqual, leftExpression, CreateFunctionByMacros(macrosType, -periodsCount, leftExpression)),
				CreateFilter(FilterComparisonType.Less, leftExpression, CreateFunctionByMacros(macrosType, 0, leftExpression))
			});
			return filter;
		}

		/// <summary>
		/// Less and GreaterOrEqual use the offset -N boundary, and LessOrEqual and Greater use the
		/// offset 0 boundary. For example, Greater than the last 2 periods means at least the start
		/// of the current period.
		/// </summary>
		private IEntitySchemaQueryFilterItem CreatePriviosNPeriodsFilter(FilterComparisonType comparisonType,
			EntitySchemaQueryExpression leftExpression, EntitySchemaQueryMacrosType macrosType, int periodsCount) {
			switch (comparisonType) {
				case FilterComparisonType.Less:
					return CreateFilter(FilterComparisonType.Less, leftExpression, CreateFunctionByMacros(macrosType, -periodsCount, leftExpression));
				case FilterComparisonType.LessOrEqual:
					return CreateFilter(FilterComparisonType.Less, leftExpression, CreateFunctionByMacros(macrosType, 0, leftExpression));
				case FilterComparisonType.Equal:
					return CreatePriviosNPeriodsEqualFilter(leftExpression, macrosType, periodsCount);
				case FilterComparisonType.NotEqual:
					var filter = CreatePriviosNPeriodsEqualFilter(leftExpression, macrosType, periodsCount);
					filter.IsNot = true;
					return filter;
				case FilterComparisonType.GreaterOrEqual:
					return CreateFilter(FilterComparisonType.GreaterOrEqual, leftExpression, CreateFunctionByMacros(macrosType, -periodsCount, leftExpression));
				case FilterComparisonType.Greater:
					return CreateFilter(FilterComparisonType.GreaterOrEqual, leftExpression, CreateFunctionByMacros(macrosType, 0, leftExpression));
				default:
					throw new UnsupportedTypeException(comparisonType.ToString());
			}
		}

		/// <summary>
		/// Three overloads build a filter with one right expression. This one takes plain
		/// expressions on both sides, and the next two wrap a query function into an expression on
		/// the right or on the left side.
		/// </summary>
		private IEntitySchemaQueryFilterItem CreateFilter(FilterComparisonType comparisonType,
			EntitySchemaQueryExpression leftExpression, EntitySchemaQueryExpression rightExpression) {
			return new EntitySchemaQueryFilter(comparisonType) {
				LeftExpression = leftExpression,
				RightExpressions = { rightExpression }
			};
		}

		private IEntitySchemaQueryFilterItem CreateFilter(FilterComparisonType comparisonType, EntitySchemaQueryExpression leftExpression, EntitySchemaQueryFunction rightExpressionValue) {
			return new EntitySchemaQueryFilter(comparisonType) {
				LeftExpression = leftExpression,
				RightExpressions = { new EntitySchemaQueryExpression(rightExpressionValue) }
			};
		}

		private IEntitySchemaQueryFilterItem CreateFilter(FilterComparisonType comparisonType, EntitySchemaQueryFunction leftFunction, EntitySchemaQueryExpression rightExpression) {
			return new EntitySchemaQueryFilter(comparisonType) {
				LeftExpression = new EntitySchemaQueryExpression(leftFunction),
				RightExpressions = { rightExpression }
			};
		}

		/// <summary>
		/// Compares the macro function at offset 0 over the column with a plain integer parameter.
		/// The right side is a number, not a date.
		/// </summary>
		private IEntitySchemaQueryFilterItem CreateFilterByDatepartMacrosType(EntitySchemaQueryMacrosType macrosType,
			FilterComparisonType comparisonType, EntitySchemaQueryExpression leftExpression, int rightValue) {
			var filter = new EntitySchemaQueryFilter(comparisonType) {
				LeftExpression = new EntitySchemaQueryExpression(CreateFunctionByMacros(macrosType, 0, leftExpression))
			};
			var parameterValue = CreateParameterExpression(rightValue);
			filter.RightExpressions.Add(parameterValue);
			return filter;
		}

		/// <summary>
		/// The right side is the shifted value passed through GetDateTimeTillMinutes, then wrapped
		/// in an HourMinute date-part function. This way both sides are compared as hour-minute
		/// values.
		/// </summary>
		private EntitySchemaQueryExpression CreateHourMinuteParameterExpression(DateTime parameterValue, DataValueType dataValueType, int minuteOffset = 0) {
			EntitySchemaQueryExpression schemaQueryExpression = CreateParameterExpression(parameterValue.AddMinutes(minuteOffset).GetDateTimeTillMinutes(), dataValueType);
			return new EntitySchemaQueryExpression(new EntitySchemaDatePartQueryFunction(this, EntitySchemaDatePartQueryFunctionInterval.HourMinute, schemaQueryExpression));
		}

		/// <summary>
		/// Equal covers the minute from rightValue up to, but not including, the next minute. When
		/// adding a minute wraps past midnight, as 23:59 does to 00:00, the next minute's time of
		/// day is smaller. An upper bound below 00:00 would match nothing, so only the lower bound
		/// is kept. The lower bound is held in notEqFilter.
		/// </summary>
		private EntitySchemaQueryFilterCollection CreateHourMinuteEqualFilter(EntitySchemaQueryExpression expression, DateTime rightValue) {
			var dataValueType = expression.GetResultDataValueType(DataValueTypeManager);
			var nextMinute = rightValue.AddMinutes(1);
			var notEqFilter =
					CreateFilter(FilterComparisonType.GreaterOrEqual, expression, CreateHourMinuteParameterExpression(rightValue, dataValueType)); ;
			if (nextMinute.TimeOfDay >= rightValue.TimeOfDay) {
				return new EntitySchemaQueryFilterCollection(this, new IEntitySchemaQueryFilterItem[]
				{
						notEqFilter,
						CreateFilter(FilterComparisonType.Less, expression, CreateHourMinuteParameterExpression(nextMinute, dataValueType))
				});
			}
			return new EntitySchemaQueryFilterCollection(this, new IEntitySchemaQueryFilterItem[]
				{
						notEqFilter
				});
		}

		/// <summary>
		/// A minute offset that wraps past midnight makes the adjusted time smaller than
		/// rightValue, and only Less and GreaterOrEqual are rewritten then. For example, Greater
		/// than 23:59 arrives as GreaterOrEqual with offset 1, adjusts to 00:00, and becomes NOT
		/// (hour-minute &gt;= 00:00). An offset of 0 never wraps, and every other case falls
		/// through to a plain filter.
		/// </summary>
		private IEntitySchemaQueryFilterItem CreateHourMinuteConditionalFilter(
			FilterComparisonType comparisonType, EntitySchemaQueryExpression expression, DateTime rightValue, int minuteOffset) {
			var dataValueType = expression.GetResultDataValueType(DataValueTypeManager); var adjustedtimeOfDay = rightValue.AddMinutes(minuteOffset).TimeOfDay;
			if (adjustedtimeOfDay < rightValue.TimeOfDay) {
				switch (comparisonType) {
					case FilterComparisonType.Less:
						return new EntitySchemaQueryFilterCollection(this); //пустое уловие всегда дает false
					case FilterComparisonType.GreaterOrEqual:
						return new EntitySchemaQueryFilterCollection(this, new IEntitySchemaQueryFilterItem[] {
							CreateFilter(comparisonType, expression, CreateHourMinuteParameterExpression(rightValue, dataValueType, minuteOffset))
						}) { IsNot = true };
				}
			}
			return CreateFilter(comparisonType, expression, CreateHourMinuteParameterExpression(rightValue, dataValueType, minuteOffset));
		}

		/// <summary>
		/// Inclusive and exclusive bounds are turned into Less or GreaterOrEqual with a one-minute
		/// offset. For 10:15, LessOrEqual becomes less than 10:16, and Greater becomes at least
		/// 10:16. NotEqual is the Equal collection with IsNot set.
		/// </summary>
		private IEntitySchemaQueryFilterItem CreateFilterByHourMinute(FilterComparisonType comparisonType,
			EntitySchemaQueryExpression leftExpression, DateTime rightValue) {
			var expression = new EntitySchemaQueryExpression(CreateFunctionByMacros(EntitySchemaQueryMacrosType.HourMinute, 0, leftExpression));
			switch (comparisonType) {
				case FilterComparisonType.Less:
					return CreateHourMinuteConditionalFilter(FilterComparisonType.Less, expression, rightValue, 0);
				case FilterComparisonType.LessOrEqual:
					return CreateHourMinuteConditionalFilter(FilterComparisonType.Less, expression, rightValue, 1);
				case FilterComparisonType.Greater:
					return CreateHourMinuteConditionalFilter(FilterComparisonType.GreaterOrEqual, expression, rightValue, 1);
				case FilterComparisonType.GreaterOrEqual:
					return CreateHourMinuteConditionalFilter(FilterComparisonType.GreaterOrEqual, expression, rightValue, 0);
				case FilterComparisonType.NotEqual:
					EntitySchemaQueryFilterCollection notEqFilter = CreateHourMinuteEqualFilter(expression, rightValue);
					notEqFilter.IsNot = true;
					return notEqFilter;
				case FilterComparisonType.Equal:
					return CreateHourMinuteEqualFilter(expression, rightValue);
				default:
					throw new UnsupportedTypeException(comparisonType.ToString());
			}
		}

		/// <summary>
		/// Adds to the subquery an equality between its reverse column path and the outer query's
		/// first schema column on the same path. With useReverseColumnFix, the subquery column is
		/// instead the text StringUtilities.Between extracts between ":" and "]".
		/// </summary>
		private void CreateSubQueryReverseFilter(EntitySchemaQuery subQuery, string leftExprColumnPath, bool useReverseColumnFix = false) {
			var leftColumnPath = useReverseColumnFix
				? StringUtilities.Between(leftExprColumnPath, ":", "]")
				: _rootSchema.GetSchemaColumnReversePathByPath(leftExprColumnPath);
			EntitySchemaQueryExpression rightExpression = CreateSchemaColumnExpression(_rootSchema.GetFirstSchemaColumnNameByPath(leftExprColumnPath), true);
			subQuery.Filters.Add(subQuery.CreateFilter(FilterComparisonType.Equal, leftColumnPath, rightExpression));
		}

		/// <summary>
		/// The subquery gets its own root alias but sees this query's source aliases as its parent
		/// aliases. It inherits uncommitted-read and HideSecurityValue settings, and it takes the
		/// parent's UseAdminRights only when the global feature setting is on.
		/// </summary>
		private EntitySchemaQuery CreateSubQuery(EntitySchema entitySchema) {
			EntitySchemaQuery subQuery = new EntitySchemaQuery(entitySchema) {
				RootSchemaAlias = GetSubQueryRootSchemaAlias(entitySchema.Name),
				_parentSourceAliases = _sourceAliases,
				_canReadUncommitedData = CanReadUncommitedData,
				HideSecurityValue = HideSecurityValue
			};
			if (GlobalAppSettings.FeatureUseParentQueryAdminRightsInSubQuery) {
				subQuery.UseAdminRights = UseAdminRights;
			}
			return subQuery;
		}

		/// <summary>
		/// The right parameter is typed by the left expression's result data value type, resolved
		/// through the root schema's DataValueTypeManager.
		/// </summary>
		private EntitySchemaQueryFilter CreateAggregationFilter(FilterComparisonType comparisonType,
			EntitySchemaQueryExpression leftExpression, object rightExprParameterValue) {
			return new EntitySchemaQueryFilter(comparisonType) {
				LeftExpression = leftExpression,
				RightExpressions = { CreateParameterExpression(rightExprParameterValue, leftExpression.GetResultDataValueType(_rootSchema.DataValueTypeManager)) }
			};
		}

		private EntitySchemaQueryFilter CreateAggregationFilter(FilterComparisonType comparisonType,
			string leftExprColumnPath, AggregationTypeStrict leftExprAggregationType, object rightExprParameterValue) {
			EntitySchemaQueryFilter filter;
			// Count goes through CreateCountFilter so that some counts can become existence
			// checks. Every other aggregation compares the aggregate expression directly.
			if (leftExprAggregationType == AggregationTypeStrict.Count) {
				filter = CreateCountFilter(comparisonType, leftExprColumnPath, rightExprParameterValue);
			} else {
				EntitySchemaQueryExpression leftExpression = CreateAggregationEntitySchemaExpression(leftExprColumnPath, leftExprAggregationType);
				filter = CreateAggregationFilter(comparisonType, leftExpression, rightExprParameterValue);
			}
			return filter;
		}

		/// <summary>
		/// Greater than 0 and GreaterOrEqual 1 both become Exists on the sub-entity, and Equal 0
		/// becomes NotExists. All other counts use a Count aggregate. For those three comparison
		/// types the value is unboxed as int, so it must be a boxed int, or the cast throws
		/// InvalidCastException.
		/// </summary>
		private EntitySchemaQueryFilter CreateCountFilter(FilterComparisonType comparisonType, string leftExprColumnPath, object rightExprParameterValue) {
			if (comparisonType == FilterComparisonType.Greater && (int)rightExprParameterValue == 0) {
				return new EntitySchemaQueryFilter(FilterComparisonType.Exists) {
					RightExpressions = {
						CreateSubEntitySchemaExpression(leftExprColumnPath),
					}
				};
			}
			if (comparisonType == FilterComparisonType.GreaterOrEqual && (int)rightExprParameterValue == 1) {
				return new EntitySchemaQueryFilter(FilterComparisonType.Exists) {
					RightExpressions = {
						CreateSubEntitySchemaExpression(leftExprColumnPath)
					}
				};
			}
			if (comparisonType == FilterComparisonType.Equal && (int)rightExprParameterValue == 0) {
				return new EntitySchemaQueryFilter(FilterComparisonType.NotExists) {
					RightExpressions = {
						CreateSubEntitySchemaExpression(leftExprColumnPath),
					}
				};
			}
			EntitySchemaQueryExpression leftExpression = CreateAggregationEntitySchemaExpression(leftExprColumnPath, AggregationTypeStrict.Count);
			return CreateAggregationFilter(comparisonType, leftExpression, rightExprParameterValue);
		}

		/// <summary>
		/// Copies the reader's column names and types into a table named CacheItemName, then Load
		/// consumes the reader. The table is stored under the same name, and the caller gets a
		/// fresh reader over this in-memory table, so later hits read the same rows.
		/// </summary>
		private IDataReader AddDataCacheItem(UserConnection userConnection, IDataReader dataReader) {
			var table = new DataTable(CacheItemName);
			for (int i = 0; i < dataReader.FieldCount; i++) {
				table.Columns.Add(dataReader.GetName(i), dataReader.GetFieldType(i));
			}
			table.Load(dataReader);
			((IBaseStore)GetCacheStore(userConnection))[CacheItemName] = table;
			return table.CreateDataReader();
		}

		/// <summary>
		/// An explicitly set Cache takes precedence over the connection's default store.
		/// </summary>
		private ICacheStore GetCacheStore(UserConnection userConnection) {
			return Cache ?? GetDefaultCacheStore(userConnection);
		}

		/// <summary>
		/// A cached table is reused when the user's SysCultureName is not loaded or matches the
		/// table's Locale name. Otherwise it counts as a miss, and the caller re-executes and
		/// overwrites the entry. AddDataCacheItem leaves Locale at the DataTable default, the
		/// current culture when the table was built.
		/// </summary>
		private bool TryGetCachedData(UserConnection userConnection, out IDataReader reader) {
			var table = GetCacheStore(userConnection)[CacheItemName] as DataTable;
			if (table != null) {
				if (!userConnection.CurrentUser.IsColumnValueLoaded("SysCultureName") ||
					IsLocalesEqual(userConnection.CurrentUser.SysCultureName, table.Locale.Name)) {
					reader = table.CreateDataReader();
					return true;
				}
			}
			reader = null;
			return false;
		}

		private bool IsLocalesEqual(string sysCultureName, string cachedValueLocaleName) {
			// Ordinal comparison, so culture names differing only in letter case do not match.
			return string.Equals(sysCultureName, cachedValueLocaleName, StringComparison.Ordinal);
		}

		#region Nested: QueryKind related

		/// <summary>
		/// Uses a QueryKind-specific connection only when this query's QueryKind is not None and
		/// the global UseQueryKinds setting is on. Otherwise it uses the default connection.
		/// </summary>
		private DBExecutor EnsureSpecialDBExecutor(UserConnection userConnection, QueryKind queryKind) {
			if (QueryKind != QueryKind.None && GlobalAppSettings.UseQueryKinds) {
				return userConnection.EnsureDBConnection(QueryKind);
			}
			return userConnection.EnsureDBConnection();
		}

		/// <summary>
		/// A blocking wrapper that passes sync true, so the chunked load runs without awaiting and
		/// GetResult returns the finished collection.
		/// </summary>
		private EntityCollection GetEntityCollectionByChunks(UserConnection userConnection, EntitySchemaQueryOptions userOptions = null) {
			return GetEntityCollectionByChunksAsync(userConnection, true, userOptions).GetAwaiter().GetResult();
		}

		private Task<EntityCollection> GetEntityCollectionByChunksAsync(UserConnection userConnection, EntitySchemaQueryOptions userOptions = null) {
			return GetEntityCollectionByChunksAsync(userConnection, false, userOptions);
		}

		#endregion
	}

}
