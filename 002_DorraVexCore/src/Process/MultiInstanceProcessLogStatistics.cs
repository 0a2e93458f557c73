/*
 * Holds completed and failed counts, both starting at zero.
 */
namespace DorraVex.Core.Process
{
	internal class MultiInstanceProcessLogStatistics
	{
		public int CompletedCount { get; set; }
		public int FailedCount { get; set; }
	}
}
