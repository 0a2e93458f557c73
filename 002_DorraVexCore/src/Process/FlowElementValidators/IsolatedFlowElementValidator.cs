/*
 * Rejects flow nodes that lack the connections their BPMN element name requires; elements that are
 * not flow nodes always pass.
 */
namespace DorraVex.Core.Process.FlowElementValidators
{
	using DorraVex.Common;

	class IsolatedFlowElementValidator : IFlowElementValidator
	{
		public ProcessSchemaError ProcessSchemaError {
			get {
				return ProcessSchemaError.IsolatedElement;
			}
		}

		public bool IsCorrect(ProcessSchemaFlowElement element) {
			ValidateUtilities.CheckArgumentNull(element, nameof(element));
			var isIsolated = false;
			if (element is ProcessSchemaFlowNode flowNode) {
				// "ESP" nodes are never isolated. "SE", "SS", "SM" and "STE" need an outgoing
				// link, "TE" needs an incoming one, and all other names need both.
				switch (flowNode.BpmnElementName) {
					case "ESP": 
						// Событие подпроцесса связано с областью видимости родителя
						break;
					case "SE":
					case "SS":
					case "SM":
					case "STE":
						isIsolated = flowNode.Outgoings.Count == 0;
						break;
					case "TE":
						isIsolated = flowNode.Incomings.Count == 0;
						break;
					default:
						isIsolated = flowNode.Outgoings.Count == 0 || flowNode.Incomings.Count == 0;
						break;
				}
			}
			return !isIsolated;
		}
	}
}
