/*
 * Asks for a process flow to start; it adds nothing to the base identifiers.
 */
namespace DorraVex.Core.Process.FlowMessages
{
	class StartProcessFlowRequest : BaseFlowMessage
	{

	}
}
