/*
 * Registers an element log entry with a type name, caption suffix and total iteration count.
 */
namespace DorraVex.Core.Process.FlowMessages
{
	class RegisterProcessElementLogRequest : BaseProcessElementLogRequest
	{
		public string TypeName { get; set; }
		public string CaptionSuffix { get; set; }
		public int TotalNumberOfIterations { get; set; }
	}
}
