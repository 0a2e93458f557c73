namespace DorraVex.Core.Entities.Optimization.Interfaces
{
	using DorraVex.Core.Entities.Optimization.Enums;

	#region Interface: IEntitySchemaQueryOptimizeModeHandler

	/// <summary>
	/// Handler that optimizes a filter of an entity schema query marked with its mode.
	/// </summary>
	internal interface IEntitySchemaQueryOptimizeModeHandler
	{

		#region Methods: Public

		/// <summary>
		/// Applies the optimization to the filter.
		/// </summary>
		void ApplyRule(UserConnection userConnection, EntitySchemaQueryFilter filter);

		/// <summary>
		/// Returns the optimization mode that the handler serves.
		/// </summary>
		OptimizeFilterMode GetOptimizeFilterMode();

		#endregion

	}

	#endregion

}
