/*
 * Decides which filters of an EntitySchemaQuery get an optimization mode. Analyze flattens the
 * query's filter tree into one list and hands that list to each analyze rule resolved from the
 * container. Every filter a rule returns is then set to that rule's mode.
 * EntitySchemaQueryOptimizer reads the modes written here to choose a handler for each filter.
 */
namespace DorraVex.Core.Entities.Optimization
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core.Entities.Optimization.Enums;
	using DorraVex.Core.Entities.Optimization.Interfaces;
	using DorraVex.Core.DI;

	/// <summary>
	/// Класс отвечает за анализ запросов EntitySchemaQuery.
	/// </summary>
	internal class EntitySchemaQueryAnalyzer
	{
		/// <summary>
		/// Правила применения оптимизации фильтров.
		/// </summary>
		internal IEnumerable<IEntitySchemaQueryAnalyzeFilterRule> FilterRules =>
			CoreApiContainer.ResolveAll<IEntitySchemaQueryAnalyzeFilterRule>().ToList();
		
		/// <summary>
		/// Получает список фильтров.
		/// </summary>
		/// <param name="filters"> Фильтр или список фильтров анализируемого запроса.</param>
		/// <param name="layer"> Слой фильтра или списка фильтров.</param>
		private IEnumerable<FlatStructureFilterItem> GetFlatStructureFilters(EntitySchemaQueryFilterCollection filters,
			int layer = 0)
		{
			// Each collection gets a new Guid as its group and a header item with no filter, so a
			// rule can see the collection's operation even when it holds only nested collections.
			// Example: AND(A, B, OR(C)) gives a header plus A and B in group 1 at layer 0, then a
			// header plus C in group 2 at layer 1.
			var resultList = new List<FlatStructureFilterItem>();
			var groupNumber = Guid.NewGuid();
			// Converts the collection's operation into the LogicalOperation type that flat items
			// store; every item of the group copies it.
			var logicalOperation = filters.LogicalOperation.ToNormal();
			var flatStructureItem = new FlatStructureFilterItem()
			{
				Group = groupNumber,
				Layer = layer,
				LogicalOperation = logicalOperation
			};
			resultList.Add(flatStructureItem);
			foreach (IEntitySchemaQueryFilterItem filterItem in filters)
			{
				if (filterItem is EntitySchemaQueryFilter filterActual)
				{
					flatStructureItem = new FlatStructureFilterItem()
					{
						ComparisonType = filterActual.ComparisonType,
						Layer = layer,
						Group = groupNumber,
						LogicalOperation = logicalOperation,
						Filter = filterActual
					};
					resultList.Add(flatStructureItem);
					continue;
				}
				// Anything that is not a single filter is treated as a collection, and the cast
				// throws for any other item type.
				var filterCollection = (EntitySchemaQueryFilterCollection) filterItem;
				// Nested items follow their parent's items in the list, one layer deeper and under
				// their own group.
				IEnumerable<FlatStructureFilterItem> filterItems = GetFlatStructureFilters(filterCollection, layer + 1);
				resultList.AddRange(filterItems);
			}
			return resultList;
		}

		public bool Analyze(UserConnection userConnection, EntitySchemaQuery entitySchemaQuery)
		{
			bool isQueryModified = false;
			// The flat list is built once and shared by all rules.
			IEnumerable<FlatStructureFilterItem> flatStructureFilters =
				GetFlatStructureFilters(entitySchemaQuery.Filters);
			// FilterRules resolves the rules from the container on each access. A later rule may
			// overwrite the mode an earlier rule set on the same filter.
			foreach (var rule in FilterRules)
			{
				//проверяем для записи необходимый список фильтров.
				IEnumerable<EntitySchemaQueryFilter> filters = rule.GetSuitableFilters(userConnection, flatStructureFilters);
				if (filters == null || !filters.Any())
				{
					continue;
				}
				OptimizeFilterMode optimizeFilterMode = rule.GetOptimizeFilterMode();
				foreach (var filtersPredicate in filters)
				{
					filtersPredicate.OptimizeFilterMode = optimizeFilterMode;
				}
				// True when at least one rule returned a non-empty list, even if the modes it set
				// were already in place.
				isQueryModified = true;
			}
			return isQueryModified;
		}
	}
}
