/*
 * Builds runtime flow elements from schema elements, and builds subprocesses from a schema element
 * together with a base process schema.
 */
namespace DorraVex.Core.Process
{
	interface IProcessElementFactory
	{
		ProcessFlowElement CreateProcessElement(BaseProcessSchemaElement schemaElement);

		Process CreateSubProcess(BaseProcessSchemaElement schemaSubProcess, BaseProcessSchema baseProcessSchema);
	}
}
