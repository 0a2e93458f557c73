/*
 * Asks for a named flow element to run with the attached flow context.
 */
namespace DorraVex.Core.Process.FlowMessages
{
	class ExecuteProcessElementRequest : BaseFlowElementMessage
	{
		public FlowContext FlowContext { get; set; }
	}
}
