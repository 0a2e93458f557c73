namespace DorraVex.Monitoring
{

	/// <summary>
	/// Reports metrics.
	/// </summary>
	public interface IMetricReporter
	{

		#region Methods: Public

		/// <summary>
		/// Reports the metric.
		/// </summary>
		void Report(IMetric metric);

		#endregion

	}
}
