namespace DorraVex.Core.Entities.Optimization.Interfaces
{
	using DorraVex.Core.Entities.Optimization.Enums;

	#region Interface: IQueryOptimizeHandlersFactory

	/// <summary>
	/// Factory of the handlers of entity schema query optimization modes.
	/// </summary>
	internal interface IQueryOptimizeHandlersFactory
	{

		#region Methods: Public

		/// <summary>
		/// Returns the handler of the optimization mode.
		/// </summary>
		IEntitySchemaQueryOptimizeModeHandler GetQueryOptimizeHandler(OptimizeFilterMode mode);

		#endregion

	}

	#endregion

}
