/*
 * Maps an optimization mode to its handler. Handlers are resolved from the container on first use
 * and kept; Single throws when no handler or several handlers report the requested mode.
 */
namespace DorraVex.Core.Entities.Optimization
{
	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Core.DI;
	using DorraVex.Core.Entities.Optimization.Enums;
	using DorraVex.Core.Entities.Optimization.Interfaces;

	internal class QueryOptimizeHandlersFactory : IQueryOptimizeHandlersFactory
	{
		private IEnumerable<IEntitySchemaQueryOptimizeModeHandler> _handlers;

		protected IEnumerable<IEntitySchemaQueryOptimizeModeHandler> Handlers =>
			_handlers ?? (_handlers = CoreApiContainer.ResolveAll<IEntitySchemaQueryOptimizeModeHandler>());
		
		public IEntitySchemaQueryOptimizeModeHandler GetQueryOptimizeHandler(OptimizeFilterMode mode)
		{
			return Handlers.Single(h => h.GetOptimizeFilterMode() == mode);
		}
	}
}
