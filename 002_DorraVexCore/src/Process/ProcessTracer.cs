/*
 * Provides a tracer that does nothing. There is a single shared instance exposed as Empty, and the
 * private constructor blocks any others. IsPerformTracing is always false, and every trace method
 * has an empty body. Callers get an object they can invoke freely without recording anything.
 */
using System;

namespace DorraVex.Core.Process
{
	#region Class: ProcessTracer

	internal class ProcessTracer : IProcessElementParametersTracer, IProcessParametersTracer
	{

		#region Fields: Internal

		/// <summary>
		/// This is the only instance; it is typed as the element tracer interface, although the
		/// class also implements the process-parameters tracer.
		/// </summary>
		internal static readonly IProcessElementParametersTracer Empty = new ProcessTracer();

		#endregion

		#region Constructors: Private

		private ProcessTracer() { }

		#endregion

		#region Properties: Public

		public bool IsPerformTracing => false;

		#endregion

		#region Methods: Public

		public void TraceExecuting(ProcessActivity activity) { }

		public void TraceExecuted(ProcessActivity activity) { }

		public void TraceExecuting(MultiInstanceParameters parameters, Guid contextId,
				MultiInstanceExecutionData executionData, Process owner) {

		}

		public void TraceExecuted(MultiInstanceParameters parameters, Guid contextId,
				MultiInstanceExecutionData executionData, Process owner) {

		}

		#endregion

	}

	#endregion

}
