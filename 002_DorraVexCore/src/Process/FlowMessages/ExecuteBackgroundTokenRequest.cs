/*
 * Asks for a background token of the given type to run in a flow context.
 */
namespace DorraVex.Core.Process.FlowMessages
{
	using System;

	class ExecuteBackgroundTokenRequest : BaseFlowElementMessage
	{
		public Guid FlowContextId { get; set; }
		public BackgroundTokenType TokenType { get; set; }
	}
}
