/*
 * Returns only the gateway conditions found satisfied, each flagged true.
 */
namespace DorraVex.Core.Process.FlowMessages
{
	using System;
	using System.Collections.Generic;

	class CheckGatewayConditionsResponse : BaseFlowElementMessage
	{
		public LinkedList<Tuple<Guid, string, bool>> GatewayConditions { get; set; }
	}
}
