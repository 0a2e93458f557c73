/*
 * Reports the error text raised while a flow element was executing.
 */
using System;
namespace DorraVex.Core.Process.FlowMessages
{
	class ElementExecutionErrorMessage : BaseFlowElementMessage
	{
		public string ErrorMessage { get; set; }
		public Guid FlowElementUId { get; set; }
	}
}
