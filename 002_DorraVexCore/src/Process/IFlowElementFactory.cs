/*
 * Creates a flow element for a given flow schema.
 */
namespace DorraVex.Core.Process
{
	interface IFlowElementFactory
	{
		FlowElement CreateFlowElement(FlowSchema flowSchema);
	}
}
