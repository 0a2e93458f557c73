#region usings

using DorraVex.Common;
using DorraVex.Core.Configuration;
using DorraVex.Core.DB;
using DorraVex.Core.Entities.Optimization;
using System;
using System.Collections.Generic;
using System.Linq;
using SelectQuery = DorraVex.Core.DB.Select;

#endregion

namespace DorraVex.Core.Entities
{
	#region Class: EntitySchemaQuery

	/// <summary>
	/// Represents a metaclass of query objects.
	/// </summary>
	public partial class EntitySchemaQuery : IManagerItemInstance, ICloneable
	{

		#region Methods: Public

		/// <summary>
		/// Creates a hierarchic entity schema filter.
		/// </summary>
		/// <param name="comparisonType">Type of comparison of columns in expression.</param>
		/// <param name="leftExpressionColumnPath">Path to column of expression left side.</param>
		/// <param name="rightExpressionColumnPaths">Paths to columns of expression right side.</param>
		/// <returns>Returns a holder of comparison expression of entity schema.</returns>
		public IEntitySchemaQueryFilterItem CreateFilter(FilterComparisonType comparisonType, string leftExpressionColumnPath,
			params string[] rightExpressionColumnPaths) {
			// A path can split into several lookup parts. With exactly one part, a single filter
			// is built. With more, each part is passed back through this method, and the results
			// are joined with OR.
			var multiLookupColumns = _rootSchema.GetMultiLookupPathParts(leftExpressionColumnPath);
			if (multiLookupColumns.Length == 1) {
				var rootFilter = new EntitySchemaQueryFilter(comparisonType) {
					LeftExpression = CreateSchemaColumnExpression(leftExpressionColumnPath)
				};
				// Each right-side path is split into its lookup parts too. Every part becomes a
				// separate right expression on the same filter.
				foreach (var rightExpressionColumnPath in rightExpressionColumnPaths) {
					var left = _rootSchema.GetMultiLookupPathParts(rightExpressionColumnPath);
					foreach (var column in left) {
						var expression = CreateSchemaColumnExpression(column);
						// Every right expression gets a fresh UId, so expressions built from the
						// same path still differ from each other.
						expression.UId = Guid.NewGuid();
						rootFilter.RightExpressions.Add(expression);
					}
				}
				return rootFilter;
			}
			// The OR collection means a row matches when any one of the lookup parts satisfies the
			// comparison.
			var leftFilterCollection = new EntitySchemaQueryFilterCollection(this, LogicalOperationStrict.Or);
			foreach (var multiLookupColumn in multiLookupColumns) {
				leftFilterCollection.Add(CreateFilter(comparisonType, multiLookupColumn, rightExpressionColumnPaths));
			}
			return leftFilterCollection;
		}

		/// <summary>
		/// Creates a hierarchic entity schema filter.
		/// </summary>
		/// <param name="comparisonType">Type of comparison of columns in expression.</param>
		/// <param name="leftExpressionColumnPath">Path to column of expression left side.</param>
		/// <param name="rightExpression">Object of expression right side.</param>
		/// <returns>Returns a holder of comparison expression of entity schema.</returns>
		public IEntitySchemaQueryFilterItem CreateFilter(FilterComparisonType comparisonType, string leftExpressionColumnPath,
			EntitySchemaQueryExpression rightExpression) {
			// This uses the same splitting as the path overload. The one right expression instance
			// is shared by every per-part filter in the OR collection.
			var multiLookupColumns = _rootSchema.GetMultiLookupPathParts(leftExpressionColumnPath);
			if (multiLookupColumns.Length == 1) {
				return new EntitySchemaQueryFilter(comparisonType) {
					LeftExpression = CreateSchemaColumnExpression(leftExpressionColumnPath),
					RightExpressions =
					{
						rightExpression
					}
				};
			}
			var leftFilterCollection = new EntitySchemaQueryFilterCollection(this, LogicalOperationStrict.Or);
			foreach (var multiLookupColumn in multiLookupColumns) {
				leftFilterCollection.Add(CreateFilter(comparisonType, multiLookupColumn, rightExpression));
			}
			return leftFilterCollection;
		}

		/// <summary>
		/// Creates a hierarchic entity schema filter.
		/// </summary>
		/// <param name="comparisonType">Type of comparison of columns in expression.</param>
		/// <param name="leftExpressionColumnPath">Path to column of expression left side.</param>
		/// <param name="rightExpressionValue">Object of expression parameter value.</param>
		/// <returns>Returns a holder of comparison expression of entity schema.</returns>
		public IEntitySchemaQueryFilterItem CreateFilter(FilterComparisonType comparisonType, string leftExpressionColumnPath,
			EntitySchemaQueryFunction rightExpressionValue){
			return CreateFilter(comparisonType, CreateSchemaColumnExpression(leftExpressionColumnPath), rightExpressionValue);
		}

		/// <summary>
		/// Creates a hierarchic entity schema filter.
		/// </summary>
		/// <param name="comparisonType">Type of comparison of columns in expression.</param>
		/// <param name="leftExpression">Object of expression left side.</param>
		/// <param name="macrosType">Type of macros.</param>
		/// <param name="rightValue">Object of expression right side.</param>
		/// <returns>Returns a holder of comparison expression of entity schema.</returns>
		public IEntitySchemaQueryFilterItem CreateFilter(FilterComparisonType comparisonType, EntitySchemaQueryExpression leftExpression,
			EntitySchemaQueryMacrosType macrosType, int rightValue = 0) {
			// Period macros map onto the next-N or previous-N helpers, each with its own base
			// macro. Tomorrow or NextHour is the base for "next", and Today or CurrentHour is the
			// base for "previous".
			switch (macrosType) {
				case EntitySchemaQueryMacrosType.CurrentUser:
					return CreateFilter(comparisonType, leftExpression, CreateCurrentUserFunction());
				case EntitySchemaQueryMacrosType.CurrentUserContact:
					return CreateFilter(comparisonType, leftExpression, CreateCurrentUserContactFunction());
				case EntitySchemaQueryMacrosType.NextNDays:
					return CreateNextNPeriodsFilter(comparisonType, leftExpression, EntitySchemaQueryMacrosType.Tomorrow, rightValue);
				case EntitySchemaQueryMacrosType.PreviousNDays:
					return CreatePriviosNPeriodsFilter(comparisonType, leftExpression, EntitySchemaQueryMacrosType.Today, rightValue);
				case EntitySchemaQueryMacrosType.NextNHours:
					return CreateNextNPeriodsFilter(comparisonType, leftExpression, EntitySchemaQueryMacrosType.NextHour, rightValue);
				case EntitySchemaQueryMacrosType.PreviousNHours:
					return CreatePriviosNPeriodsFilter(comparisonType, leftExpression, EntitySchemaQueryMacrosType.CurrentHour, rightValue);
				case EntitySchemaQueryMacrosType.Hour:
				{
					// Datepart values are kept within their bounds before the filter is built.
					// Hours and years start at 0, while days of month and months start at 1.
					var rightValue2 = RounInBound(rightValue, 0, MaxHour);
					return CreateFilterByDatepartMacrosType(macrosType, comparisonType, leftExpression, rightValue2);
				}
				case EntitySchemaQueryMacrosType.DayOfMonth:
				{
					var rightValue2 = RounInBound(rightValue, 1, MaxDayOfMonth);
					return CreateFilterByDatepartMacrosType(macrosType, comparisonType, leftExpression, rightValue2);
				}
				case EntitySchemaQueryMacrosType.Month:
				{
					var rightValue2 = RounInBound(rightValue, 1, MaxMonth);
					return CreateFilterByDatepartMacrosType(macrosType, comparisonType, leftExpression, rightValue2);
				}
				case EntitySchemaQueryMacrosType.Year:
				{
					var rightValue2 = RounInBound(rightValue, 0, MaxYear);
					return CreateFilterByDatepartMacrosType(macrosType, comparisonType, leftExpression, rightValue2);
				}
				default:
					// Any other macro type is treated as a standard period with no numeric value,
					// so rightValue is ignored.
					return CreateStandartPeriodFilter(comparisonType, leftExpression, macrosType);
			}
		}

		/// <summary>
		/// Creates a hierarchic entity schema filter.
		/// </summary>
		/// <param name="comparisonType">Type of comparison of columns in expression.</param>
		/// <param name="leftExpression">Object of expression left side.</param>
		/// <param name="macrosType">Type of macros.</param>
		/// <param name="dateValue">Object of expression right side.</param>
		/// <param name="daysOffset">Number of days in offset from current date. Used only for 'NextNDaysOfYear' and 'PreviousNDaysOfYear'.</param>
		/// <returns>Returns a holder of comparison expression of entity schema.</returns>
		public IEntitySchemaQueryFilterItem CreateFilter(FilterComparisonType comparisonType, EntitySchemaQueryExpression leftExpression,
		EntitySchemaQueryMacrosType macrosType, DateTime dateValue, int daysOffset = 0) {
			switch (macrosType) {
				case EntitySchemaQueryMacrosType.HourMinute:
					return CreateFilterByHourMinute(comparisonType, leftExpression, dateValue);
				case EntitySchemaQueryMacrosType.DayOfYearToday:
					// The day-of-year macro compares against today with no offset and keeps the
					// caller's comparison type.
					return GetDayOfYearFilter(macrosType, leftExpression, dateValue, comparisonType, 0);
				case EntitySchemaQueryMacrosType.DayOfYearTodayPlusDaysOffset:
					// The caller's comparison type is ignored here, and the filter is always Equal
					// to today plus daysOffset.
					return GetDayOfYearFilter(macrosType, leftExpression, dateValue, FilterComparisonType.Equal, daysOffset);
				case EntitySchemaQueryMacrosType.NextNDaysOfYear:
					// Next and previous N days of year always use Between, whatever comparison
					// type is passed.
					return GetDayOfYearFilter(macrosType, leftExpression, dateValue, FilterComparisonType.Between, daysOffset);
				case EntitySchemaQueryMacrosType.PreviousNDaysOfYear:
					// The offset is negated, so a positive daysOffset reaches back into the past.
					// For example, 7 becomes -7.
					return GetDayOfYearFilter(macrosType, leftExpression, dateValue, FilterComparisonType.Between, -daysOffset);
				default:
					// Only the day-of-year and hour-minute macros accept a DateTime value. Any
					// other macro type throws.
					throw new UnsupportedTypeException(macrosType.ToString());
			}
		}

		/// <summary>
		/// Creates a hierarchic entity schema filter.
		/// </summary>
		/// <param name="comparisonType">Type of comparison of columns in expression.</param>
		/// <param name="leftExpression">Object of expression left side.</param>
		/// <param name="macrosType">Type of macros.</param>
		/// <param name="rightValue">Object of expression right side.</param>
		/// <returns>Returns a holder of comparison expression of entity schema.</returns>
		public IEntitySchemaQueryFilterItem CreateFilter(FilterComparisonType comparisonType, EntitySchemaQueryExpression leftExpression,
			EntitySchemaQueryMacrosType macrosType, DayOfWeek rightValue) {
			// Only the DayOfWeek macro is accepted. Any other type throws.
			if (macrosType == EntitySchemaQueryMacrosType.DayOfWeek) {
				// The day number comes from the system user connection rather than the current
				// query connection.
				int value = GetDayOfWeekNumber(_rootSchema.SystemUserConnection, rightValue);
				return CreateFilterByDatepartMacrosType(macrosType, comparisonType, leftExpression, value);
			}
			throw new UnsupportedTypeException(macrosType.ToString());
		}

		/// <summary>
		/// Creates a hierarchic entity schema filter.
		/// </summary>
		/// <param name="comparisonType">Type of comparison of columns in expression.</param>
		/// <param name="leftExpressionColumnPath">Path to column of expression left side.</param>
		/// <param name="macrosType">Type of macros.</param>
		/// <param name="rightValue">Object of expression right side.</param>
		/// <returns>Returns a holder of comparison expression of entity schema.</returns>
		public IEntitySchemaQueryFilterItem CreateFilter(FilterComparisonType comparisonType, string leftExpressionColumnPath,
			EntitySchemaQueryMacrosType macrosType, int rightValue = 0) {
			return CreateFilter(comparisonType, CreateSchemaColumnExpression(leftExpressionColumnPath), macrosType, rightValue);
		}

		/// <summary>
		/// Creates a hierarchic entity schema filter.
		/// </summary>
		/// <param name="comparisonType">Type of comparison of columns in expression.</param>
		/// <param name="leftExpressionColumnPath">Path to column of expression left side.</param>
		/// <param name="macrosType">Type of macros.</param>
		/// <param name="rightValue">Object of expression right side.</param>
		/// <returns>Returns a holder of comparison expression of entity schema.</returns>
		public IEntitySchemaQueryFilterItem CreateFilter(FilterComparisonType comparisonType, string leftExpressionColumnPath,
			EntitySchemaQueryMacrosType macrosType, DateTime rightValue) {
			return CreateFilter(comparisonType, CreateSchemaColumnExpression(leftExpressionColumnPath),
				macrosType, rightValue);
		}

		/// <summary>
		/// Creates a hierarchic entity schema filter.
		/// </summary>
		/// <param name="comparisonType">Type of comparison of columns in expression.</param>
		/// <param name="leftExpressionColumnPath">Path to column of expression left side.</param>
		/// <param name="macrosType">Type of macros.</param>
		/// <param name="rightValue">Object of expression right side.</param>
		/// <returns>Returns a holder of comparison expression of entity schema.</returns>
		public IEntitySchemaQueryFilterItem CreateFilter(FilterComparisonType comparisonType, string leftExpressionColumnPath,
			EntitySchemaQueryMacrosType macrosType, DayOfWeek rightValue) {
			return CreateFilter(comparisonType, CreateSchemaColumnExpression(leftExpressionColumnPath),
				macrosType, rightValue);
		}

		/// <summary>
		/// Creates a hierarchic entity schema filter.
		/// </summary>
		/// <param name="comparisonType">Type of comparison of columns in expression.</param>
		/// <param name="leftExpressionColumnPath">Path to column of expression left side.</param>
		/// <param name="rightExpressionValue">Object of expression right side.</param>
		/// <returns>Returns a holder of comparison expression of entity schema.</returns>
		public IEntitySchemaQueryFilterItem CreateFilter(FilterComparisonType comparisonType,
			string leftExpressionColumnPath, EntitySchemaQuery rightExpressionValue) {
			// The whole query becomes a single right-side subquery expression. Unlike the path
			// overloads, the left path is not split into lookup parts.
			return new EntitySchemaQueryFilter(comparisonType) {
				LeftExpression = CreateSchemaColumnExpression(leftExpressionColumnPath),
				RightExpressions =
				{
					new EntitySchemaQueryExpression(rightExpressionValue)
				}
			};
		}

		/// <summary>
		/// Creates an aggregate entity schema expression.
		/// </summary>
		/// <param name="leftExprColumnPath">Path to sub query column.</param>
		/// <param name="leftExprAggregationType">Type of aggregation in sub quer for expression left side.</param>
		/// <returns>Aggregate entity schema expression.</returns>
		public EntitySchemaQueryExpression CreateAggregationEntitySchemaExpression(string leftExprColumnPath,
			AggregationTypeStrict leftExprAggregationType) {
			// The aggregated subquery runs over the schema that owns the target column, reached
			// through the given path.
			EntitySchemaColumn schemaColumn = _rootSchema.GetSchemaColumnByPath(leftExprColumnPath);
			var subSchema = (EntitySchema) (schemaColumn.ParentMetaSchema);
			EntitySchemaQuery subEsq = CreateSubQuery(subSchema);
			// Count aggregates the primary key column of the subschema. Every other aggregation
			// type uses the target column itself.
			string columnName = leftExprAggregationType == AggregationTypeStrict.Count ? subSchema.GetDBPrimaryColumnName()
				: schemaColumn.Name;
			subEsq.AddColumn(subEsq.CreateAggregationFunction(leftExprAggregationType, columnName));
			// The reverse filter ties each subquery row back to the outer query's row.
			CreateSubQueryReverseFilter(subEsq, leftExprColumnPath);
			return new EntitySchemaQueryExpression(subEsq);
		}

		/// <summary>
		/// This works like CreateAggregationEntitySchemaExpression. The difference is that, when
		/// the global setting is on, a path of the reverse-reference form that starts with "[" and
		/// has nothing between its first two ":" characters has its subschema and column read from
		/// the path text. The column is not taken from the resolved schema column in that case.
		/// </summary>
		public EntitySchemaQueryExpression CreateAggregationEntitySchemaExpressionWithReverseColumnFixCheck(
			string leftExprColumnPath, AggregationTypeStrict leftExprAggregationType) {
			EntitySchemaColumn schemaColumn = _rootSchema.GetSchemaColumnByPath(leftExprColumnPath);

			// All three conditions must hold: the setting is enabled, the path starts with "[",
			// and the text between two ":" characters is empty.
			var fixReverseColumn = GlobalAppSettings.BuildEsqReverseAggregationColumnsWithoutExistsFilters
			                       && leftExprColumnPath.StartsWith("[")
			                       && StringUtilities.IsNullOrEmpty(StringUtilities.Between(leftExprColumnPath, ":", ":"));

			// In that case, the subschema is looked up by the name between "[" and the first ":".
			EntitySchema subSchema = fixReverseColumn ?
				_entitySchemaManager.GetInstanceByName(StringUtilities.Between(leftExprColumnPath, "[", ":")) :
				(EntitySchema) (schemaColumn.ParentMetaSchema);
			EntitySchemaQuery subEsq = CreateSubQuery(subSchema);

			string columnName = leftExprAggregationType == AggregationTypeStrict.Count ? subSchema.GetDBPrimaryColumnName()
				: schemaColumn.Name;

			if (fixReverseColumn) {
				// The column name is the text that starts two characters after the first "]". This
				// skips the bracket and the one character that follows it. It overrides the Count
				// choice made just above, so Count also aggregates that column.
				columnName = leftExprColumnPath.Substring(leftExprColumnPath.IndexOf("]") + 2);
			}
			
			subEsq.AddColumn(subEsq.CreateAggregationFunction(leftExprAggregationType, columnName));
			// The fix flag is passed on, so the reverse filter is built to match the same path
			// form.
			CreateSubQueryReverseFilter(subEsq, leftExprColumnPath, fixReverseColumn);
			return new EntitySchemaQueryExpression(subEsq);
		}

		/// <summary>
		/// Creates a sub entity schema expression.
		/// </summary>
		/// <param name="leftExprColumnPath">Path to sub query column.</param>
		/// <returns>Sub entity schema expression.</returns>
		public EntitySchemaQueryExpression CreateSubEntitySchemaExpression(string leftExprColumnPath) {
			// This builds a non-aggregated subquery that selects the target column. It is used by
			// the Exists and NotExists filters.
			EntitySchemaColumn schemaColumn = _rootSchema.GetSchemaColumnByPath(leftExprColumnPath);
			var subSchema = (EntitySchema) schemaColumn.ParentMetaSchema;
			EntitySchemaQuery subEsq = CreateSubQuery(subSchema);
			subEsq.AddColumn(schemaColumn.Name);
			CreateSubQueryReverseFilter(subEsq, leftExprColumnPath);
			return new EntitySchemaQueryExpression(subEsq);
		}

		/// <summary>
		/// Creates a hierarchic entity schema filter with right function expression.
		/// </summary>
		/// <param name="comparisonType">Type of comparison of columns in expression.</param>
		/// <param name="leftExprColumnPath">Path to sub query column for expression left side.</param>
		/// <param name="leftExprAggregationType">Type of aggregation in sub query for expression left side.</param>
		/// <param name="rightExprParameterValue">Value of function parameter expression for right side.</param>
		/// <returns>Entity schema filter.</returns>
		public EntitySchemaQueryFilter CreateFilter(FilterComparisonType comparisonType,
			string leftExprColumnPath, AggregationTypeStrict leftExprAggregationType, int rightExprParameterValue) {
			return CreateAggregationFilter(comparisonType, leftExprColumnPath, leftExprAggregationType, rightExprParameterValue);
		}

		/// <summary>
		/// Creates a hierarchic entity schema filter with right function expression.
		/// </summary>
		/// <param name="comparisonType">Type of comparison of columns in expression.</param>
		/// <param name="leftExprColumnPath">Path to sub query column for expression left side.</param>
		/// <param name="leftExprAggregationType">Type of aggregation in sub query for expression left side.</param>
		/// <param name="rightExprParameterValue">Value of function parameter expression for right side.</param>
		/// <returns>Entity schema filter.</returns>
		public EntitySchemaQueryFilter CreateFilter(FilterComparisonType comparisonType,
			string leftExprColumnPath, AggregationTypeStrict leftExprAggregationType, double rightExprParameterValue) {
			return CreateAggregationFilter(comparisonType, leftExprColumnPath, leftExprAggregationType, rightExprParameterValue);
		}

		/// <summary>
		/// Creates a hierarchic entity schema filter with right function expression.
		/// </summary>
		/// <param name="comparisonType">Type of comparison of columns in expression.</param>
		/// <param name="leftExprColumnPath">Path to sub query column for expression left side.</param>
		/// <param name="leftExprAggregationType">Type of aggregation in sub query for expression left side.</param>
		/// <param name="rightExprParameterValue">Value of function parameter expression for right side.</param>
		/// <returns>Entity schema filter.</returns>
		public EntitySchemaQueryFilter CreateFilter(FilterComparisonType comparisonType,
			string leftExprColumnPath, AggregationTypeStrict leftExprAggregationType, DateTime rightExprParameterValue) {
			return CreateAggregationFilter(comparisonType, leftExprColumnPath, leftExprAggregationType, rightExprParameterValue);
		}

		/// <summary>
		/// Creates a hierarchic entity schema filter with right function expression.
		/// </summary>
		/// <param name="comparisonType">Type of comparison of columns in expression.</param>
		/// <param name="leftExprColumnPath">Path to sub query column for expression left side.</param>
		/// <param name="leftExprAggregationType">Type of aggregation in sub query for expression left side.</param>
		/// <param name="rightExprParameterValue">Value of function parameter expression for right side.</param>
		/// <returns>Entity schema filter.</returns>
		public EntitySchemaQueryFilter CreateFilter(FilterComparisonType comparisonType,
			string leftExprColumnPath, AggregationTypeStrict leftExprAggregationType, string rightExprParameterValue) {
			return CreateAggregationFilter(comparisonType, leftExprColumnPath, leftExprAggregationType, rightExprParameterValue);
		}

		/// <summary>
		/// Creates a hierarchic entity schema filter with right function expression.
		/// </summary>
		/// <param name="comparisonType">Type of comparison of columns in expression.</param>
		/// <param name="leftExprColumnPath">Path to sub query column for expression left side.</param>
		/// <param name="leftExprAggregationType">Type of aggregation in sub query for expression left side.</param>
		/// <param name="rightExprParameterValue">Value of function parameter expression for right side.</param>
		/// <param name="leftExprSubQuery">Sub query of left side expression.</param>
		/// <returns>Entity schema filter.</returns>
		public EntitySchemaQueryFilter CreateFilter(FilterComparisonType comparisonType,
			string leftExprColumnPath, AggregationTypeStrict leftExprAggregationType, object rightExprParameterValue,
			out EntitySchemaQuery leftExprSubQuery) {
			EntitySchemaQueryFilter filter = CreateAggregationFilter(comparisonType, leftExprColumnPath,
				leftExprAggregationType, rightExprParameterValue);
			// The aggregation subquery can sit on either side of the filter. When the left side is
			// empty, it is expected as the first right expression.
			if (filter.LeftExpression != null) {
				leftExprSubQuery = filter.LeftExpression.SubQuery;
			} else {
				leftExprSubQuery = filter.RightExpressions[0].SubQuery;
			}
			return filter;
		}

		/// <summary>
		/// Creates a hierarchic macros entity schema filter.
		/// </summary>
		/// <param name="comparisonType">Type of comparison of columns in expression.</param>
		/// <param name="leftExprColumnPath">Path to sub query column for expression left side.</param>
		/// <param name="leftExprAggregationType">Type of aggregation in sub query for expression left side.</param>
		/// <param name="macrosType">Type of macros expression.</param>
		/// <param name="daysCount">Days count for macros expression.</param>
		/// <returns>Entity schema filter.</returns>
		public IEntitySchemaQueryFilterItem CreateFilter(FilterComparisonType comparisonType,
			string leftExprColumnPath, AggregationTypeStrict leftExprAggregationType,
			EntitySchemaQueryMacrosType macrosType, int daysCount = 0) {
			// The aggregated subquery becomes the left side, and then the macro overload applies
			// daysCount as its numeric value.
			EntitySchemaQueryExpression expression = CreateAggregationEntitySchemaExpression(leftExprColumnPath, leftExprAggregationType);
			return CreateFilter(comparisonType, expression, macrosType, daysCount);
		}

		/// <summary>
		/// Creates a hierarchic macros entity schema filter.
		/// </summary>
		/// <param name="comparisonType">Type of comparison of columns in expression.</param>
		/// <param name="leftExprColumnPath">Path to sub query column for expression left side.</param>
		/// <param name="leftExprAggregationType">Type of aggregation in sub query for expression left side.</param>
		/// <param name="macrosType">Type of macros expression.</param>
		/// <param name="leftExprSubQuery">Sub query of left side.</param>
		/// <param name="daysCount">Days count for macros expression.</param>
		/// <returns>Entity schema filter.</returns>
		public IEntitySchemaQueryFilterItem CreateFilter(FilterComparisonType comparisonType,
		string leftExprColumnPath, AggregationTypeStrict leftExprAggregationType,
		EntitySchemaQueryMacrosType macrosType, out EntitySchemaQuery leftExprSubQuery, int daysCount = 0) {
			EntitySchemaQueryExpression expression = CreateAggregationEntitySchemaExpression(leftExprColumnPath, leftExprAggregationType);
			leftExprSubQuery = expression.SubQuery;
			return CreateFilter(comparisonType, expression, macrosType, daysCount);
		}

		/// <summary>
		/// Creates a hierarchic entity schema filter with right parameters collection.
		/// </summary>
		/// <param name="comparisonType">Type of comparison of columns in expression.</param>
		/// <param name="useDisplayValue">Use or not display value.</param>
		/// <param name="leftExpressionColumnPath">Path to column of expression left side.</param>
		/// <param name="rightExpressionParameterValues">Parameters collection of expression right side.</param>
		/// <returns>Entity schema filter.</returns>
		public IEntitySchemaQueryFilterItem CreateFilterWithParameters(FilterComparisonType comparisonType, bool useDisplayValue,
			string leftExpressionColumnPath, params object[] rightExpressionParameterValues) {
			// All overloads share one static helper. This instance and its root schema are passed
			// in explicitly.
			return CreateFilterWithCollectionParameters(this, _rootSchema, comparisonType, useDisplayValue,
				leftExpressionColumnPath, rightExpressionParameterValues);
		}

		/// <summary>
		/// Creates a hierarchic entity schema filter with right parameters collection.
		/// </summary>
		/// <param name="comparisonType">Type of comparison of columns in expression.</param>
		/// <param name="leftExpressionColumnPath">Path to column of expression left side.</param>
		/// <param name="rightExpressionParameterValues">Parameters collection of expression right side.</param>
		/// <returns>Entity schema filter.</returns>
		public IEntitySchemaQueryFilterItem CreateFilterWithParameters(FilterComparisonType comparisonType,
			string leftExpressionColumnPath, params object[] rightExpressionParameterValues) {
			return CreateFilterWithCollectionParameters(this, _rootSchema, comparisonType, false,
				leftExpressionColumnPath, rightExpressionParameterValues);
		}

		/// <summary>
		/// Creates a hierarchic entity schema filter with right parameters collection.
		/// </summary>
		/// <param name="comparisonType">Type of comparison of columns in expression.</param>
		/// <param name="leftExpressionColumnPath">Path to column of expression left side.</param>
		/// <param name="rightExpressionParameterValues">Parameters collection of expression right side.</param>
		/// <param name="useDisplayValue">Use or not display value.</param>
		/// <returns>Entity schema filter.</returns>
		public IEntitySchemaQueryFilterItem CreateFilterWithParameters(FilterComparisonType comparisonType,
			string leftExpressionColumnPath, IEnumerable<object> rightExpressionParameterValues, bool useDisplayValue = false) {
			return CreateFilterWithCollectionParameters(this, _rootSchema, comparisonType, useDisplayValue,
				leftExpressionColumnPath, rightExpressionParameterValues);
		}

		/// <summary>
		/// Creates a hierarchic entity schema filter.
		/// </summary>
		/// <param name="leftExpressionColumnPath">Path to column of comparison expression of entity schema.</param>
		/// <returns>Entity schema filter.</returns>
		public IEntitySchemaQueryFilterItem CreateIsNullFilter(string leftExpressionColumnPath){
			return new EntitySchemaQueryFilter(FilterComparisonType.IsNull) {
				LeftExpression = CreateSchemaColumnExpression(leftExpressionColumnPath)
			};
		}

		/// <summary>
		/// Creates a hierarchic entity schema filter.
		/// </summary>
		/// <param name="leftExpressionColumnPath">Path to column of comparison expression of entity schema.</param>
		/// <returns>Entity schema filter.</returns>
		public IEntitySchemaQueryFilterItem CreateIsNotNullFilter(string leftExpressionColumnPath) {
			return new EntitySchemaQueryFilter(FilterComparisonType.IsNotNull) {
				LeftExpression = CreateSchemaColumnExpression(leftExpressionColumnPath)
			};
		}

		/// <summary>
		/// Creates a hierarchic entity schema filter.
		/// </summary>
		/// <param name="rightExpressionColumnPath">Path to sub query column for expression right side.</param>
		/// <returns>Entity schema filter.</returns>
		public EntitySchemaQueryFilter CreateExistsFilter(string rightExpressionColumnPath) {
			// Exists and NotExists filters have no left expression. Only the subquery on the right
			// side decides the result.
			return new EntitySchemaQueryFilter(FilterComparisonType.Exists) {
				RightExpressions =
				{
					CreateSubEntitySchemaExpression(rightExpressionColumnPath)
				}
			};
		}

		/// <summary>
		/// Creates a hierarchic entity schema filter.
		/// </summary>
		/// <param name="rightExpressionColumnPath">Path to sub query column for expression right side.</param>
		/// <returns>Entity schema filter.</returns>
		public EntitySchemaQueryFilter CreateNotExistsFilter(string rightExpressionColumnPath) {
			return new EntitySchemaQueryFilter(FilterComparisonType.NotExists) {
				RightExpressions =
				{
					CreateSubEntitySchemaExpression(rightExpressionColumnPath)
				}
			};
		}

		/// <summary>
		/// Removes entity schema query column by name.
		/// </summary>
		/// <param name="columnName">Column name.</param>
		public void RemoveColumn(string columnName) {
			Columns.RemoveByName(columnName);
		}

		/// <summary>
		/// Добавляет в схему агрегированную колонку с указанным типом агрегации
		/// и пути для нужной колонки на связанной схеме.
		/// </summary>
		/// <param name="columnPath">Путь колонки, участвующей в создании агрегированной колонки.</param>
		/// <param name="aggregationType">Тип агрегации.</param>
		/// <param name="subQuery">Подзапрос.</param>
		/// <returns>Возвращает созданную колонку.</returns>
		public EntitySchemaQueryColumn AddColumn(string columnPath, AggregationTypeStrict aggregationType,
		out EntitySchemaQuery subQuery) {
			// The aggregated value is a subquery expression. The out parameter lets the caller add
			// more filters to that subquery after the column is added.
			EntitySchemaQueryExpression valueExpression = CreateAggregationEntitySchemaExpression(columnPath, aggregationType);
			var column = new EntitySchemaQueryColumn {
				ValueExpression = valueExpression
			};
			// A UId is assigned only when it is still empty. An existing identifier is never
			// overwritten.
			if (GuidUtilities.IsEmpty(column.ValueExpression.UId)) {
				column.ValueExpression.UId = Guid.NewGuid();
			}
			AddColumn(column);
			subQuery = valueExpression.SubQuery;
			return column;
		}

		/// <summary>
		/// Добавляет секцию выборки.
		/// </summary>
		/// <param name="queryColumn">Секция выборки.</param>
		public void AddColumn(EntitySchemaQueryColumn queryColumn) {
			// Every column added here is guaranteed a non-empty UId and a unique name. Unnamed
			// columns get a unique name based on "Column".
			if (GuidUtilities.IsEmpty(queryColumn.UId)) {
				queryColumn.UId = Guid.NewGuid();
			}
			if (string.IsNullOrEmpty(queryColumn.Name)) {
				queryColumn.Name = Columns.GetUniqueName("Column");
			}
			Columns.Add(queryColumn);
		}

		/// <summary>
		/// Adds new column with path parameter.
		/// </summary>
		/// <param name="columnPath">Path to column.</param>
		/// <returns>Column object of entity schema.</returns>
		public EntitySchemaQueryColumn AddColumn(string columnPath) {
			if (string.IsNullOrEmpty(columnPath)) {
				throw new ArgumentNullOrEmptyException(ColumnPath);
			}
			EntitySchemaQueryColumn column = CreateColumn(columnPath);
			AddColumn(column);
			return column;
		}

		/// <summary>
		/// Adds new column with function parameter.
		/// </summary>
		/// <param name="function">Function object of entity schema.</param>
		/// <returns>Column object of entity schema.</returns>
		public EntitySchemaQueryColumn AddColumn(EntitySchemaQueryFunction function) {
			// Function columns get unique names based on "Function". Both the column and its value
			// expression get a UId if none is set.
			var column = new EntitySchemaQueryColumn(Columns.GetUniqueName("Function"));
			if (GuidUtilities.IsEmpty(column.UId)) {
				column.UId = Guid.NewGuid();
			}
			column.ValueExpression = new EntitySchemaQueryExpression(function);
			if (GuidUtilities.IsEmpty(column.ValueExpression.UId)) {
				column.ValueExpression.UId = Guid.NewGuid();
			}
			Columns.Add(column);
			return column;
		}

		/// <summary>
		/// Добавление всех незащищенных колонок схемы
		/// </summary>
		/// <param name="skipSystemColumns">Пропустить добавление системных колонок (таких как "Id", "CreatedOn",
		/// "ModifiedOn", "CreatedBy", "ModifiedBy").</param>
		public void AddAllSchemaColumns(bool skipSystemColumns = false) {
			// The primary column is skipped in the loop because it is already present as
			// PrimaryQueryColumn. It is only made visible at the end.
			foreach (EntitySchemaColumn column in _rootSchema.Columns) {
				if (column == _rootSchema.PrimaryColumn) {
					continue;
				}
				// System columns are skipped only when requested. The primary column is shown
				// regardless of this flag.
				if (skipSystemColumns && _rootSchema.GetIsSystemColumn(column)) {
					continue;
				}
				AddColumn(column.Name);
			}
			PrimaryQueryColumn.IsVisible = true;
		}

		/// <summary>
		/// Creates and gets query columns collection with query columns
		/// which have aggregations.
		/// </summary>
		/// <returns>Columns collection with query columns which have aggregations.</returns>
		public EntitySchemaQueryColumnCollection GetSummaryColumns() {
			var summaryColumns = new EntitySchemaQueryColumnCollection(this);
			foreach (EntitySchemaQueryColumn column in Columns) {
				// A column counts as a summary column only if it is both selecting and has an
				// aggregation type. Others are skipped without an error.
				if (column.IsSelecting && column.SummaryType != AggregationType.None) {
					summaryColumns.Add(column);
				}
			}
			return summaryColumns;
		}

		/// <summary>
		/// Creates and gets query columns collection with specified columns
		/// which have aggregations.
		/// </summary>
		/// <param name="columnNames">Columns names for aggregations.</param>
		/// <returns>Columns collection with specified columns which have aggregations.</returns>
		public EntitySchemaQueryColumnCollection GetSummaryColumns(IEnumerable<string> columnNames) {
			var summaryColumns = new EntitySchemaQueryColumnCollection(this);
			EntitySchemaQueryColumn column;
			foreach (string columnName in columnNames) {
				column = Columns.GetByName(columnName);
				// When names are given explicitly, the check is strict. A column without a summary
				// type, or one that is not selecting, throws instead of being skipped.
				if (column.SummaryType == AggregationType.None) {
					throw new InvalidObjectStateException("EntitySchemaQueryColumn.Exception.InvalidSummaryType", column.Name);
				}
				if (!column.IsSelecting) {
					throw new InvalidObjectStateException("EntitySchemaQueryColumn.Exception.UnselectingSummaryColumn", column.Name);
				}
				summaryColumns.Add(column);
			}
			return summaryColumns;
		}

		/// <summary>
		/// Сбрасывает построенные запросы GetSelectQuery() и GetPageableSelectQuery().
		/// </summary>
		public void ResetSelectQuery() {
			// Both cached queries must be cleared after the columns or filters change. Otherwise
			// the Get*SelectQuery methods keep returning the old query.
			_selectQuery = null;
			_pageableSelectQuery = null;
		}

		#endregion

		#region Methods: Public
		public SelectQuery GetSelectQuery(UserConnection userConnection) {
			return GetSelectQuery(userConnection, false);
		}

		/// <summary>
		/// Создает выборку из базы данных.
		/// </summary>
		/// <param name="userConnection">Конфигурация БД.</param>
		/// <returns>Текст запроса на языке SQL.</returns>
		public SelectQuery GetSelectQuery(UserConnection userConnection, bool isPrimaryColumnFilterEnabled) {
			// The cached query is returned before any check or rebuild. Later changes to columns
			// or filters are ignored until ResetSelectQuery is called.
			var queryOptimizationApplied = false;
			if (_selectQuery != null) {
				return _selectQuery;
			}
			if (_rootSchema.IsVirtual) {
				throw new SelectFromVirtualSchemaException(_rootSchema);
			}
			// The analyzer runs before the query is built. Only its result decides whether the
			// optimizer runs later.
			if (QueryOptimize && EntitySchemaQueryAnalyzer != null) {
				queryOptimizationApplied = EntitySchemaQueryAnalyzer.Analyze(userConnection, this);
			}
			// The connection and security engine are stored on the instance for the helpers called
			// below. This is why building a query is not reentrant.
			_userConnection = userConnection;
			_dbSecurityEngine = userConnection.DBSecurityEngine;
			var querySelect = CreateSelect();
			querySelect.RowCount = RowCount;
			// Current variables are set here for column and join building, set again before
			// ordering, and cleared once the query is complete.
			InitializeCurrentVariables(querySelect);
			EntitySchemaQueryExpressionCollection selectQueryExpressions = Columns.GetSelectingExpressions();
			InitializeColumns(selectQueryExpressions);
			InitializeLocalizableColumns(selectQueryExpressions);
			InitializeJoinInfo();
			AddJoins(selectQueryExpressions);
			AddQueryColumns(selectQueryExpressions, userConnection.DBEngine);
			// Group-by items are added only when at least one selecting column aggregates.
			// Non-aggregated columns then become grouping keys.
			if (Columns.HasAggregationSelectingColumn()) {
				AddGroupByItems(selectQueryExpressions);
			}
			var whereAllQueryExpressions = new EntitySchemaQueryExpressionCollection(this);
			// Filter expressions are collected before joins are added for them. This makes columns
			// used only in WHERE still get their joins.
			AddConditionQueryExpressions(whereAllQueryExpressions, Filters);
			AddJoins(whereAllQueryExpressions);
			// The optimizer runs after all joins exist and before the conditions are written. This
			// lets it change the join structure the conditions will use.
			if (queryOptimizationApplied && EntitySchemaQueryOptimizer != null) {
				EntitySchemaQueryOptimizer.Optimize(userConnection, this);
			}
			AddConditions(querySelect);
			// The primary column condition is added only on request. The parameterless overload
			// never adds it.
			if (isPrimaryColumnFilterEnabled) {
				AddPrimaryColumnCondition(querySelect);
			}
			InitializeCurrentVariables(querySelect);
			AddOrderItems(Columns, userConnection.DBEngine);
			ClearCurrentVariables();
			// A query with no columns is rejected after ordering. This happens after the
			// conditions and joins are already built, and nothing is cached.
			if (querySelect.Columns.Count == 0) {
				throw new InvalidObjectStateException("EntitySchemaQueryColumn.Exception.EmptySelectQueryColumns");
			}

			querySelect.QueryKind = QueryKind;
			querySelect.QueryOptimize = QueryOptimize;
			QueryOptimizationApplied = queryOptimizationApplied;
			// The query is cached only after it is fully built, so a thrown exception leaves the
			// cache empty.
			_selectQuery = querySelect;
			HintsHelper.SpecifyNoLockHints(_selectQuery, CanReadUncommitedData);
			return _selectQuery;
		}


		/// <summary>
		/// Creates and gets query to database to fetch records.
		/// </summary>
		/// <param name="userConnection">Database administration.</param>
		/// <param name="options">Parameters for paged query.</param>
		/// <returns>SQL query text.</returns>
		public SelectQuery GetSelectQuery(UserConnection userConnection, EntitySchemaQueryOptions options) {
			// The paged query is reused only for the same paging direction. In that case, only the
			// condition parameter values are refreshed.
			if (_pageableSelectQuery != null && _lastPageableSelectDirection == options.PageableDirection) {
				UpdatePageableSelectConditionParameterValues(options.PageableConditionValues);
				return _pageableSelectQuery;
			}

			// This flag tracks whether the primary column had to be added to the paged query just
			// for paging.
			_primaryQueryColumnIsForciblySelected = false;

			_lastPageableSelectDirection = options.PageableDirection;
			_lastPageableSelectConditionParameters.Clear();

			// This builds the plain select, or returns the cached one. Its ORDER BY items drive
			// the paging conditions below.
			SelectQuery selectQuery = GetSelectQuery(userConnection);

			QueryColumnExpressionCollection columns = selectQuery.Columns;

			var pageableQueryOptions = new PageableSelectOptions(options.PageableRowCount, options.PageableDirection) {
				RowsOffset = options.RowsOffset
			};

			// Each ordered column gets a paging condition compared against the last value from the
			// previous page. These parameters are kept by column name so later calls can refresh
			// them.
			foreach (OrderByItem orderByItem in selectQuery.OrderByItems) {
				string orderByItemQueryAlias = orderByItem.Expression.SourceColumnAlias;
				EntitySchemaQueryColumn orderColumn = GetQueryColumn(Columns, orderByItemQueryAlias);
				QueryParameter conditionParameter = CreateQueryParameter(options.PageableConditionValues, orderColumn);
				// Text columns of maximum size are cast to short text before they are compared in
				// the paging condition.
				if (IsMaxSizeTextDataValueType(orderColumn)) {
					pageableQueryOptions.AddCondition(CreateCastToShortTextExpression(columns.FindByAlias(orderByItemQueryAlias)),
						orderByItem, conditionParameter);
				} else {
					// A null text value is replaced with the type's default when the engine does
					// not treat an empty string as null and the column is not a lookup. Otherwise
					// the comparison with the last value would not match rows that hold an empty
					// string.
					if (conditionParameter.ValueType is TextDataValueType && conditionParameter.Value == null
						&& !userConnection.DBEngine.IsEmptyStringEqualNull && !orderColumn.IsLookup) {
						conditionParameter.Value = conditionParameter.ValueType.DefValue;
					}
					pageableQueryOptions.AddCondition(columns.FindByAlias(orderByItemQueryAlias), orderByItem, conditionParameter);
				}
				_lastPageableSelectConditionParameters.Add(orderColumn.Name, conditionParameter);
			}

			// In an aggregated query, every selecting column without an explicit order also gets a
			// paging condition. There is no primary key to page by in that case.
			if (Columns.HasAggregationSelectingColumn()) {
				foreach (EntitySchemaQueryColumn column in Columns) {
					if (column.IsSelecting && column.OrderDirection == OrderDirection.None) {
						string orderByItemQueryAlias = GetOrderByColumnAlias(column);
						QueryParameter conditionParameter = CreateQueryParameter(options.PageableConditionValues, column);
						pageableQueryOptions.AddCondition(columns.FindByAlias(orderByItemQueryAlias), conditionParameter);
						_lastPageableSelectConditionParameters.Add(column.Name, conditionParameter);
					}
				}
			} else if (PrimaryQueryColumn.OrderDirection == OrderDirection.None) {
				PageableSelectCondition primaryCondition = pageableQueryOptions.PrimaryCondition;
				QueryParameter conditionParameter = CreateQueryParameter(options.PageableConditionValues, PrimaryQueryColumn);
				primaryCondition.LastValueParameter = conditionParameter;
				if (PrimaryQueryColumn.IsSelecting) {
					primaryCondition.LeftExpression = columns.FindByAlias(PrimaryQueryColumn.ValueExpression.QueryColumnAlias);
				} else {
					// The primary column is not selected, so an expression with a new unique alias
					// is created for it. That expression is inserted into the column list later.
					_primaryQueryColumnIsForciblySelected = true;

					EntitySchemaQueryExpression expression = PrimaryQueryColumn.ValueExpression;
					// The alias is made unique within the selected columns and limited to
					// AliasMaxLength.
					expression.QueryColumnAlias = columns.GetUniqueAlias(expression.SchemaColumnName, AliasMaxLength);
					primaryCondition.LeftExpression = expression.CreateQueryColumnExpression(userConnection.DBSecurityEngine);
				}
				_lastPageableSelectConditionParameters.Add(PrimaryQueryColumn.Name, conditionParameter);
			}

			// This returns the plain select cached above, unless it was reset, so the paging
			// changes below apply to that same query object.
			_pageableSelectQuery = GetSelectQuery(userConnection);

			// Offset/fetch paging is used only when it is enabled and the offset is zero or
			// positive. Otherwise the query is converted with ToPageable.
			if (UseOffsetFetchPaging && pageableQueryOptions.RowsOffset >= 0) {
				_pageableSelectQuery.OffsetFetch(pageableQueryOptions.RowsOffset, pageableQueryOptions.RowCount);

				// Without the additional sort by Id (or on Oracle when it is not forced), the
				// primary key is added to the sort order only when no ordered column produced a
				// paging condition.
				if (!GlobalAppSettings.UseAdditionalSortingByIdWhenOffsetFetch || userConnection.DBEngine.DBEngineType == DBEngineType.Oracle &&
						!GlobalAppSettings.ForceUseAdditionalSortingByIdWhenOffsetFetchForOracle) {
					if (!pageableQueryOptions.HasOrderByItemsConditions) {
						var orderByItem = new OrderByItem(new QueryColumnExpression(pageableQueryOptions.PrimaryCondition.LeftExpression.Alias),
							OrderDirectionStrict.Ascending);
						_pageableSelectQuery.OrderByItems.Add(orderByItem);
					}
				} else {
					// With the additional sort by Id, the primary column is appended once. It
					// follows the direction of the first sort item, or ascending when there are no
					// sort items, which keeps row order stable across pages.
					bool primaryColumnAlreadyUsedInSort = _pageableSelectQuery.OrderByItems.Any(
						orderByItem => orderByItem.Expression.SourceColumnAlias == PrimaryQueryColumn.ValueQueryAlias);
					if (!primaryColumnAlreadyUsedInSort) {
						var orderByItem = new OrderByItem(new QueryColumnExpression(PrimaryQueryColumn.ValueQueryAlias),
							_pageableSelectQuery.OrderByItems.Count == 0
								? OrderDirectionStrict.Ascending
								: _pageableSelectQuery.OrderByItems.First().Direction);
						_pageableSelectQuery.OrderByItems.Add(orderByItem);
					}
				}
			} else {
				_pageableSelectQuery = _pageableSelectQuery.ToPageable(pageableQueryOptions);
			}

			// The primary column expression goes first in the column list only when paging relies
			// on it and the user did not select it.
			if (pageableQueryOptions.HasPrimaryCondition && !PrimaryQueryColumn.IsSelecting) {
				_pageableSelectQuery.Columns.Insert(0, pageableQueryOptions.PrimaryCondition.LeftExpression);
			}

			HintsHelper.SpecifyNoLockHints(_pageableSelectQuery, CanReadUncommitedData);

			return _pageableSelectQuery;
		}

		/// <summary>
		/// Создает выборку из базы данных.
		/// </summary>
		/// <param name="userConnection">Конфигурация БД.</param>
		/// <param name="summaryColumns">Колонки для агрегации.</param>
		/// <returns>Текст запроса на языке SQL.</returns>
		public SelectQuery GetSummarySelectQuery(UserConnection userConnection, EntitySchemaQueryColumnCollection summaryColumns) {
			// Unlike GetSelectQuery, this query is rebuilt on every call and is never cached.
			if (_rootSchema.IsVirtual) {
				throw new SelectFromVirtualSchemaException(_rootSchema);
			}
			// A null or empty collection throws, because a summary query needs at least one
			// aggregated column.
			if (summaryColumns == null || summaryColumns.Count == 0) {
				throw new ArgumentNullOrEmptyException("summaryColumns");
			}
			_userConnection = userConnection;
			_dbSecurityEngine = userConnection.DBSecurityEngine;
			SelectQuery innerSelect = CreateSelect();
			InitializeCurrentVariables(innerSelect);
			EntitySchemaQueryExpressionCollection selectQueryExpressions = summaryColumns.GetSelectingValueExpressions();
			InitializeColumns(selectQueryExpressions);
			InitializeJoinInfo();
			AddJoins(selectQueryExpressions);
			bool hasAggregation = Columns.HasAggregationSelectingColumn();
			if (hasAggregation) {
				// With aggregating columns, grouping must happen in an inner select, along with
				// the joins that grouping needs.
				AddGroupByItemsAndAddLinkedJoins(Columns);
			}
			SelectQuery groupBySelect;
			// Grouped or union sources are wrapped as the subquery "SubSelectSource". The inner
			// select returns raw values under their aliases, and the outer select aggregates them
			// under the same aliases.
			if (hasAggregation || innerSelect.HasUnionQueries) {
				groupBySelect = new SelectQuery(_userConnection).From(innerSelect).As("SubSelectSource");
				groupBySelect.CanReadUncommitedData = CanReadUncommitedData;
				foreach (EntitySchemaQueryColumn column in summaryColumns) {
					QueryColumnExpression expression = column.ValueExpression.CreateQueryColumnExpression(_dbSecurityEngine);
					innerSelect.Column(expression);
					groupBySelect.Column(column.CreateSummaryQueryColumnExpression(
						Column.SourceColumn("SubSelectSource", expression.Alias))).As(expression.Alias);
				}
			} else {
				// In the simple case, the aggregates are applied directly in the single select.
				foreach (EntitySchemaQueryColumn column in summaryColumns) {
					QueryColumnExpression expression = column.ValueExpression.CreateQueryColumnExpression(_dbSecurityEngine);
					innerSelect.Column(column.CreateSummaryQueryColumnExpression(expression)).As(expression.Alias);
				}
				groupBySelect = innerSelect;
			}
			// Conditions always go on the inner select, so they filter rows before any outer
			// aggregation.
			AddConditions(innerSelect);
			ClearCurrentVariables();
			return groupBySelect;
		}

		/// <summary>
		/// Создает строку запроса к БД для загрузки агрегированных данных.
		/// </summary>
		/// <param name="userConnection">Конфигурация БД.</param>
		/// <returns>Текст запроса на языке SQL.</returns>
		public SelectQuery GetSummarySelectQuery(UserConnection userConnection) {
			return GetSummarySelectQuery(userConnection, GetSummaryColumns());
		}

		/// <summary>
		/// Создает выборку из базы данных.
		/// </summary>
		/// <param name="userConnection">Конфигурация БД.</param>
		/// <param name="columnNames">Имена колонок для агрегации.</param>
		/// <returns>Текст запроса на языке SQL.</returns>
		public SelectQuery GetSummarySelectQuery(UserConnection userConnection, IEnumerable<string> columnNames) {
			return GetSummarySelectQuery(userConnection, GetSummaryColumns(columnNames));
		}

		/// <summary>
		/// Создает выборку из базы данных.
		/// </summary>
		/// <param name="userConnection">Конфигурация БД.</param>
		/// <param name="columnNames">Имена колонок для агрегации.</param>
		/// <returns>Текст запроса на языке SQL.</returns>
		public SelectQuery GetSummarySelectQuery(UserConnection userConnection, params string[] columnNames) {
			return GetSummarySelectQuery(userConnection, GetSummaryColumns(columnNames));
		}
		#endregion
	}

	#endregion

}
