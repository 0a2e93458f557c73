/*
 * Immutable pair of the schema error that was found and the name of the element it was found on;
 * the validation manager fills it.
 */
namespace DorraVex.Core.Process.FlowElementValidators
{
	internal class IncorrectFlowElement
	{
		public ProcessSchemaError ProcessSchemaError
		{
			get;
			private set;
		}

		public string ElementName
		{
			get;
			private set;
		}

		public IncorrectFlowElement(ProcessSchemaError processSchemaError, string elementName) {
			ProcessSchemaError = processSchemaError;
			ElementName = elementName;
		}
	}
}
