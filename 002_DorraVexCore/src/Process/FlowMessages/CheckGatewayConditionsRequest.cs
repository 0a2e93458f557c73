/*
 * Gateway conditions as (UId, expression, satisfied) entries, plus the strategy used to evaluate
 * them.
 */
namespace DorraVex.Core.Process.FlowMessages
{
	using System;
	using System.Collections.Generic;

	class CheckGatewayConditionsRequest : BaseFlowElementMessage
	{
		public ConditionEvalStrategy EvalStrategy { get; set; }

		public LinkedList<Tuple<Guid, string, bool>> GatewayConditions { get; set; }
	}
}
