/*
 * Applies the optimization modes already set on a query's filters. Optimize stores the connection
 * and walks the filter tree depth-first. Each filter whose mode is not None goes to the handler
 * that the factory returns for that mode.
 */
namespace DorraVex.Core.Entities.Optimization
{
	using DorraVex.Core.Entities.Optimization.Enums;
	using DorraVex.Core.Entities.Optimization.Interfaces;
	using DorraVex.Common;

	/// <summary>
	/// Класс отвечает за одптимизацию фильтра в запросе EntitySchemaQuery.
	/// </summary>
	internal class EntitySchemaQueryOptimizer
	{
		private readonly IQueryOptimizeHandlersFactory _optimizeHandlersFactory;
		
		/// <summary>
		/// Set by Optimize and read by ApplyFilterRule, so the private methods depend on Optimize
		/// being the entry point.
		/// </summary>
		private UserConnection _userConnection;

		public EntitySchemaQueryOptimizer(IQueryOptimizeHandlersFactory optimizeHandlersFactory)
		{
			ValidateUtilities.CheckArgumentNull(optimizeHandlersFactory, "optimizeHandlersFactory");
			_optimizeHandlersFactory = optimizeHandlersFactory;
		}
		
		/// <summary>
		/// Оптимизирует запрос EntitySchemaQuery по переданным фильтрам.
		/// </summary>
		/// <param name="filters">Фильтры.</param>
		private void OptimizeFilters(EntitySchemaQueryFilterCollection filters)
		{
			foreach (IEntitySchemaQueryFilterItem filter in filters)
			{
				// Nested collections are visited recursively, so filters at any depth are handled.
				if (filter is EntitySchemaQueryFilterCollection filterCol)
				{
					OptimizeFilters(filterCol);
					continue;
				}
				var filterItem = filter as EntitySchemaQueryFilter;
				ApplyFilterRule(filterItem);
			}
		}
		
		private void ApplyFilterRule(EntitySchemaQueryFilter filterItem)
		{
			OptimizeFilterMode mode = filterItem.OptimizeFilterMode;
			// Filters without a mode are left unchanged, and no handler is looked up for them.
			if (mode == OptimizeFilterMode.None)
			{
				return;
			}
			// The factory throws if no handler, or more than one handler, reports this mode.
			GetOptimizeHandler(mode).ApplyRule(_userConnection, filterItem);
		}

		private IEntitySchemaQueryOptimizeModeHandler GetOptimizeHandler(OptimizeFilterMode mode)
			=> _optimizeHandlersFactory.GetQueryOptimizeHandler(mode);
		
		public void Optimize(UserConnection userConnection, EntitySchemaQuery entitySchemaQuery)
		{
			ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
			_userConnection = userConnection;
			OptimizeFilters(entitySchemaQuery.Filters);
		}
	}
}
