/*
 * Sends messages of any type to a flow visitor and runs a flow element within a visitor.
 */
namespace DorraVex.Core.Process
{
	using DorraVex.Common;

	interface IFlowService
	{
		void SendMessage<TMessage>(TMessage message, FlowVisitor visitor);

		void ExecuteElement(FlowElement flowElement, FlowVisitor flowVisitor);
	}
}
