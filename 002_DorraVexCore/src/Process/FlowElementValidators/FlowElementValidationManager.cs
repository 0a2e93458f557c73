/*
 * Runs a list of flow element validators against a schema element, in list order, and stops at the
 * first one that rejects it. The result then carries that validator's error together with the
 * given element name, or the element's caption or name when no name is given. The parameterless
 * constructor uses only the invalid-element check.
 */
namespace DorraVex.Core.Process.FlowElementValidators
{
	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Common;

	class FlowElementValidationManager
	{
		List<IFlowElementValidator> _flowElementValidators;

		public FlowElementValidationManager() {
			_flowElementValidators = new List<IFlowElementValidator>
			{
				new InvalidFlowElementValidator()
			};
		}

		public FlowElementValidationManager(IEnumerable<IFlowElementValidator> flowElementValidators) {
			ValidateUtilities.CheckArgumentNull(flowElementValidators, nameof(flowElementValidators));
			_flowElementValidators = flowElementValidators.ToList();
		}

		public bool Validate(ProcessSchemaFlowElement element, string elementName, out IncorrectFlowElement result) {
			ValidateUtilities.CheckArgumentNull(element, nameof(element));
			result = null;
			foreach (var validator in _flowElementValidators) {
				bool isCorrect = validator.IsCorrect(element);
				if (!isCorrect) {
					result = new IncorrectFlowElement(validator.ProcessSchemaError, elementName ?? element.GetCaptionOrName());
					return false;
				}
			}
			return true;
		}
	}
}
