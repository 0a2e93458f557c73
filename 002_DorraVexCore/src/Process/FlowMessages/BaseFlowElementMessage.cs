/*
 * Flow message that also names the flow element it concerns.
 */
namespace DorraVex.Core.Process.FlowMessages
{
	class BaseFlowElementMessage : BaseFlowMessage
	{
		#region Properties: Public

		public string FlowElementName { get; set; }

		#endregion Properties: Public
	}
}
