/*
 * Adds CancelExecution by process id alongside the public executor's CancelExecutionAsync.
 */
namespace DorraVex.Core.Process
{
	using System;

	interface IInternalProcessExecutor : IProcessExecutor
	{
		void CancelExecution(Guid processId);
	}
}
