/*
 * Times a process operation from construction to disposal, so a using block around the operation
 * measures it. The constructor stores the wrapped logger, the operation name and the activity,
 * then starts a stopwatch. Dispose disposes the wrapped logger, stops the timer and publishes the
 * elapsed milliseconds as a duration metric for that activity and operation name.
 */
using System;
using System.Diagnostics;

namespace DorraVex.Core.Process
{

	#region Class: ProcessPerformanceLogger

	/// <summary>
	/// Performance logger of process.
	/// </summary>
	internal class ProcessPerformanceLogger : IDisposable
	{

		#region Fields: Private

		private readonly Stopwatch _stopwatch;
		private readonly IDisposable _performanceLogger;
		private readonly string _operationName;
		private readonly ProcessActivity _processActivity;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessPerformanceLogger"/> class.
		/// </summary>
		public ProcessPerformanceLogger(IDisposable performanceLogger, string operationName, ProcessActivity processActivity) {
			_performanceLogger = performanceLogger;
			_operationName = operationName;
			_processActivity = processActivity;
			_stopwatch = Stopwatch.StartNew();
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Dispose implementation.
		/// </summary>
		public void Dispose() {
			_performanceLogger.Dispose();
			// The timer stops only after the wrapped logger is disposed, so the published duration
			// includes that disposal.
			_stopwatch.Stop();
			CommonProcessUtilities.PublishDurationMetric(_processActivity, _stopwatch.ElapsedMilliseconds, _operationName);
		}

		#endregion
	}

	#endregion
}
