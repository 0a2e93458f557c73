/*
 * Picks the EXISTS filters of an EntitySchemaQuery that may be moved into a separate query.
 * GetSuitableFilters receives the flattened filter tree and groups it by collection. It takes the
 * first collection that holds at least two EXISTS filters and nothing that disqualifies it, and
 * keeps that collection's enabled filters. Those filters then pass through the exception
 * predicates, and any filter for which one predicate returns true is dropped. The row-count
 * predicate uses the connection that GetSuitableFilters stores, so the predicates work only after
 * that call has set it.
 */
namespace DorraVex.Core.Entities.Optimization
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Core.Entities.Optimization.Enums;
	using DorraVex.Core.Entities.Optimization.Interfaces;
	using DorraVex.Common;
	using DorraVex.Core.Store;

	/// <summary>
	/// Класс отвечает за анализ фильтров в запросе EntitySchemaQuery и определяет,
	/// какие из них можно оптимизировать в последующем.
	/// </summary>
	internal class EntitySchemaQueryAnalyzeExistsFilterRule: IEntitySchemaQueryAnalyzeFilterRule
	{
		/// <summary>
		/// Cache group in the local-only store that holds row counts, keyed by schema name.
		/// </summary>
		private const string GetDBRowsCountCacheGroupName = "GetDBRowsCount";
		
		private UserConnection _userConnection;
		/// <summary>
		/// A collection needs at least this many EXISTS filters before any of them is considered.
		/// </summary>
		private readonly int _minCountExistsFiltersInOneGroup = 2;
		/// <summary>
		/// Row-count threshold from app settings: RowsCountRule excludes a subquery whose root
		/// table has fewer rows than this.
		/// </summary>
		private readonly int _rowsCountForOptimization = GlobalAppSettings.QueryOptimizeRowsCountInSourceSchema;
		/// <summary>
		/// Lifetime in minutes of a cached row count; once it passes, the next lookup asks the
		/// database again.
		/// </summary>
		private readonly int _dbRowsCountCacheExpireMinutes = GlobalAppSettings.QueryOptimizeRowsCountExpireMinutes;
		
		private List<EntitySchemaQueryFilter> ApplyFilterExceptionsRules(List<EntitySchemaQueryFilter> filters)
		{
			var predicates = Predicates();
			filters = ApplyFilterExceptionsRule(filters, predicates);
			return filters;
		}

		/// <summary>
		/// Removes every filter that matches at least one predicate and keeps the rest in order.
		/// Example: for filters A, B, C where only B matches ExistWithJoinRule, the result is A, C.
		/// </summary>
		private List<EntitySchemaQueryFilter> ApplyFilterExceptionsRule(List<EntitySchemaQueryFilter> result,
			Func<EntitySchemaQueryFilter, bool>[] exceptPredicates)
		{
			var exceptList = result.Where(filter => exceptPredicates
				.Any(predicate => predicate(filter))).ToList();
			result = result.Where(item => !exceptList.Contains(item)).ToList();
			return result;
		}
		
		/// <summary>
		/// Excludes a filter whose EXISTS subquery reads a small table. It returns true only if a
		/// subquery exists and its root schema's cached row count is below the threshold; a filter
		/// without a subquery is kept.
		/// </summary>
		private bool RowsCountRule(EntitySchemaQueryFilter filter)
		{
			bool result = false;
			EntitySchemaQuery subQuery = filter.RightExpressions.FirstOrDefault()?.SubQuery;
			if (subQuery != null)
			{
				result = GetDBRowsCount(subQuery.RootSchema?.Name) < _rowsCountForOptimization;
			}
			return result;
		}

		/// <summary>
		/// Excludes a filter whose subquery ends with a non-empty OR collection. Only the
		/// subquery's last filter item is checked, and any other shape or a missing subquery gives
		/// false.
		/// </summary>
		private bool OrConditionInExistsRule(EntitySchemaQueryFilter filter)
		{
			IEntitySchemaQueryFilterItem filterItem = filter.RightExpressions.FirstOrDefault()?.SubQuery
				?.Filters.LastOrDefault();
			EntitySchemaQueryFilterCollection filterCol = filterItem as EntitySchemaQueryFilterCollection;
			bool result = false;
			if (filterCol != null)
			{
				result = filterCol.LogicalOperation == LogicalOperationStrict.Or && filterCol.Any();
			}
			return result;
		}

		/// <summary>
		/// Возвращает группу кеширования store с ключом <paramref name="groupName"/>.
		/// </summary>
		/// <param name="groupName">Имя группу кеширования</param>
		/// <returns>Группа кеширования.</returns>
		private ISynchronizedLocalCache GetCacheGroupStore(string groupName) {
			return Store.Cache.LocalOnly(groupName);
		}
		
		/// <summary>
		/// Returns the cached row count for the schema and asks the database through the stored
		/// connection only when the cache has no live entry.
		/// </summary>
		private int GetDBRowsCount(string schemaName)
		{
			return GetCacheGroupStore(GetDBRowsCountCacheGroupName).GetOrInit<int>(schemaName, entry =>
			{
				entry.Value = _userConnection.DBMetaScript.GetDBRowsCount(schemaName);
				entry.AbsoluteExpiration = DateTime.UtcNow.AddMinutes(_dbRowsCountCacheExpireMinutes);
			});
		}
		
		/// <summary>
		/// Compares the subquery root schema name with the parent schema of the first filter's left
		/// column and returns true, which excludes the filter, when they differ. A first item that
		/// is not a plain filter also gives true; a missing subquery gives false.
		/// </summary>
		private bool ExistWithJoinRule(EntitySchemaQueryFilter filter)
		{
			EntitySchemaQuery existsFilter = filter.RightExpressions.FirstOrDefault()?.SubQuery;
			EntitySchemaColumn rightColumn = (existsFilter?.Filters.FirstOrDefault() as EntitySchemaQueryFilter)
				?.LeftExpression.SchemaColumn;
			return existsFilter?.RootSchema.Name != rightColumn?.ParentSchema.Name;
		}
		
		/// <summary>
		/// Exception predicates, applied in this order; because the method is virtual, a derived
		/// rule can return a different set.
		/// </summary>
		protected virtual Func<EntitySchemaQueryFilter, bool>[] Predicates()
		{
			return new Func<EntitySchemaQueryFilter, bool>[]
			{
				ExistWithJoinRule, RowsCountRule, OrConditionInExistsRule,
			};
		}
		
		public OptimizeFilterMode GetOptimizeFilterMode()
		{
			return OptimizeFilterMode.SeparateQuery;
		}

		/// <summary>
		/// Stores the connection for the predicates, then reads the setting that decides whether an
		/// OR operation disqualifies a group.
		/// </summary>
		public IEnumerable<EntitySchemaQueryFilter> GetSuitableFilters(UserConnection userConnection,
			IEnumerable<FlatStructureFilterItem> flatStructure)
		{
			ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
			_userConnection = userConnection;
			var suitableFilters = new List<EntitySchemaQueryFilter>();
			var groups = flatStructure.GroupBy(a => a.Group);
			bool useOperatorCheck = GlobalAppSettings.UseQueryOptimizeOperatorCheck;
			// A group qualifies when it has at least two EXISTS items and no item that is OR while
			// the operator check is on, nor a non-EXISTS item that carries a filter. Header items
			// have no filter, so only their operation counts. Nested collections form their own
			// groups and do not affect the parent. Example: an AND of two EXISTS filters and one
			// Equal filter is rejected, while an AND of two EXISTS filters plus a nested
			// collection qualifies.
			var groupForOptimization = groups.Where(group => group.Count(count =>
					count.ComparisonType == FilterComparisonType.Exists) >= _minCountExistsFiltersInOneGroup
				&& !group.Any(item => (item.LogicalOperation == LogicalOperation.Or && useOperatorCheck)
				|| (item.ComparisonType != FilterComparisonType.Exists && item.Filter != null)))
				.FirstOrDefault();
			// When no group qualifies, the result is an empty list, never null.
			if (groupForOptimization == null)
			{
				return suitableFilters;
			}
			// Header items carry no filter, so dropping nulls leaves only the group's real
			// filters; disabled filters are skipped as well.
			suitableFilters = groupForOptimization.Select(a => a.Filter).Where(a => a != null && a.IsEnabled)
				.ToList();
			suitableFilters= ApplyFilterExceptionsRules(suitableFilters);
			return suitableFilters;
		}
	}
}
