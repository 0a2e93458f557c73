/*
 * Marked obsolete; traces a process activity before and after it executes.
 */
namespace DorraVex.Core.Process
{
	using System;

	[Obsolete("7.16.4 | Interface is not in use and will be removed in upcoming releases")]
	public interface IProcessParametersTracer
	{
		void TraceExecuting(ProcessActivity activity);

		void TraceExecuted(ProcessActivity activity);
	}
}
