namespace DorraVex.Common.PerformanceLogging
{
	/// <summary>
	/// Logs the start and the duration of an operation.
	/// </summary>
	internal interface IPerformanceTimeLogger
	{
		/// <summary>
		/// Logs the start of the operation.
		/// </summary>
		void LogStart();

		/// <summary>
		/// Logs the duration of the operation.
		/// </summary>
		/// <param name="milliseconds">Duration in milliseconds.</param>
		void LogTime(long milliseconds);
	}
}
