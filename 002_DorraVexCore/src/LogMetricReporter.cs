namespace DorraVex.Core
{
	using DorraVex.Core.Factories;
	using DorraVex.Monitoring;
	using global::Common.Logging;
	using Newtonsoft.Json;

	#region Class: LogMetricReporter

	/// <summary>
	/// Writes the metrics, as JSON, to the "Metrics" log with the Info level.
	/// </summary>
	[DefaultBinding(typeof(IMetricReporter))]
	public class LogMetricReporter : IMetricReporter
	{

		#region Fields: Private

		private static readonly ILog _log = LogManager.GetLogger("Metrics");

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public void Report(IMetric metric) {
			if (metric == null || !_log.IsInfoEnabled) {
				return;
			}
			_log.Info(JsonConvert.SerializeObject(new {
				metric.Name,
				Fields = metric.GetFieldValues(),
				Tags = metric.GetTags()
			}));
		}

		#endregion

	}

	#endregion

}
