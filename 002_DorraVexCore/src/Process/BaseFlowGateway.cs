/*
 * Gives gateway flow elements a visit hook that each subclass fills by implementing OnVisited,
 * which returns the elements reached from a visited element.
 */
using System.Collections.Generic;

namespace DorraVex.Core.Process
{
	internal abstract class BaseFlowGateway : FlowElement
	{
		protected BaseFlowGateway(BaseFlowGateway source) : base(source)
		{
		}

		public BaseFlowGateway(FlowSchema flowSchema, string bpmnElementName)
			: base(flowSchema, bpmnElementName)
		{
		}

		internal override void SubscribeOnVisited(System.Func<FlowElement, IEnumerable<FlowElement>> defaultHandler)
		{
			// Attaches the subclass's OnVisited rather than defaultHandler.
			Visited += OnVisited;
		}

		protected abstract IEnumerable<FlowElement> OnVisited(FlowElement flowElement);
	}
}
