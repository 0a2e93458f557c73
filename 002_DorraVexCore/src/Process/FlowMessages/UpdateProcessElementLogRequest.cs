/*
 * Updates an element log entry with a new status and an error description.
 */
namespace DorraVex.Core.Process.FlowMessages
{
	class UpdateProcessElementLogRequest : BaseProcessElementLogRequest
	{
		public ProcessStatus Status { get; set; }
		public string ErrorDescription { get; set; }
	}
}
