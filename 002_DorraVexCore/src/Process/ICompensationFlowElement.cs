/*
 * A flow element that can run compensation, given a flow visitor and compensation data.
 */
namespace DorraVex.Core.Process
{
	interface ICompensationFlowElement : IFlowElement
	{
		void Compensate(FlowVisitor visitor, CompensationData compensationData);
	}
}
