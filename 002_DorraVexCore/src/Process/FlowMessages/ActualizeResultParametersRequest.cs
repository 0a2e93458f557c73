/*
 * Carries the flow context, schema element and multi-instance data used to actualize that
 * element's result parameters.
 */
namespace DorraVex.Core.Process.FlowMessages
{
	using System;

	class ActualizeResultParametersRequest : BaseFlowMessage
	{
		public Guid FlowContextId { get; set; }
		public Guid SchemaElementUId { get; set; }
		public MultiInstanceExecutionData MultiInstanceExecutionData { get; set; }
	}
}
