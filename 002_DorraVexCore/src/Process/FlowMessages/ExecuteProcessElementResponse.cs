/*
 * Reports the flow context, element, resulting process status and any error text after an element
 * has run.
 */
namespace DorraVex.Core.Process.FlowMessages
{
	using System;

	class ExecuteProcessElementResponse : BaseFlowElementMessage
	{
		#region Properties: Public

		public Guid FlowContextId { get; set; }

		public ProcessStatus Status { get; set; }

		public string ErrorMessage { get; set; }

		#endregion Properties: Public
	}
}
