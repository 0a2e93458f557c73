namespace DorraVex.Core.Entities.Optimization.Interfaces
{
	using System.Collections.Generic;
	using DorraVex.Core.Entities.Optimization.Enums;

	#region Interface: IEntitySchemaQueryAnalyzeFilterRule

	/// <summary>
	/// Rule that picks the filters of an entity schema query to optimize.
	/// </summary>
	internal interface IEntitySchemaQueryAnalyzeFilterRule
	{

		#region Methods: Public

		/// <summary>
		/// Returns the optimization mode that the rule marks filters with.
		/// </summary>
		OptimizeFilterMode GetOptimizeFilterMode();

		/// <summary>
		/// Returns the filters of the flattened filter tree that the rule suits.
		/// </summary>
		IEnumerable<EntitySchemaQueryFilter> GetSuitableFilters(UserConnection userConnection,
			IEnumerable<FlatStructureFilterItem> flatStructure);

		#endregion

	}

	#endregion

}
