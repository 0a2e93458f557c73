/*
 * Lists by name the flow elements whose execution is to be cancelled.
 */
namespace DorraVex.Core.Process.FlowMessages
{
	using System.Collections.Generic;

	class CancelElementsRequest : BaseFlowMessage
	{
		public List<string> FlowElementNames { get; set; }
	}
}
