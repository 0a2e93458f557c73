/*
 * Carries five boolean settings for running a process; the class only stores them, and their
 * effect lies with the code that reads them.
 */
namespace DorraVex.Core.Process
{
	#region Classes: ProcessExecutorOptions

	internal sealed class ProcessExecutorOptions
	{

		#region Properties: Internal

		internal bool UseSpecifiedVersion { get; set; }

		internal bool UseSyncMode { get; set; }

		internal bool ShowExecutionPage { get; set; }

		internal bool UseRunProcessAccessControl { get; set; }

		internal bool IsCalledFromService { get; set; }

		#endregion
	}

	#endregion
}
