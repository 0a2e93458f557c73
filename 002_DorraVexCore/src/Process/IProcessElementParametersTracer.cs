/*
 * Extends the activity tracer with a tracing switch and with before and after hooks for
 * multi-instance execution, which take a context id and the owning process.
 */
namespace DorraVex.Core.Process
{
	using System;

	internal interface IProcessElementParametersTracer : IProcessParametersTracer
	{
		bool IsPerformTracing { get; }

		void TraceExecuting(MultiInstanceParameters parameters, Guid contextId, MultiInstanceExecutionData executionData, Process owner);

		void TraceExecuted(MultiInstanceParameters parameters, Guid contextId, MultiInstanceExecutionData executionData, Process owner);
	}
}
