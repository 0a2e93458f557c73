/*
 * Accepts an element exactly when its own IsValid flag is set, and reports the invalid-element
 * error otherwise.
 */
namespace DorraVex.Core.Process.FlowElementValidators
{
	using DorraVex.Common;

	class InvalidFlowElementValidator : IFlowElementValidator
	{
		public ProcessSchemaError ProcessSchemaError {
			get {
				return ProcessSchemaError.InvalidElement;
			}
		}

		public bool IsCorrect(ProcessSchemaFlowElement element) {
			ValidateUtilities.CheckArgumentNull(element, nameof(element));
			return element.IsValid;
		}
	}
}
