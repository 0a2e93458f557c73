namespace DorraVex.Monitoring
{
	using System.Collections.Generic;

	/// <summary>
	/// Measurement that the application reports, with its field values and tags.
	/// </summary>
	public interface IMetric
	{

		#region Properties: Public

		/// <summary>
		/// Name of the metric.
		/// </summary>
		string Name { get; }

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the measured values by field name.
		/// </summary>
		IDictionary<string, object> GetFieldValues();

		/// <summary>
		/// Returns the tags that describe the measurement.
		/// </summary>
		IDictionary<string, object> GetTags();

		#endregion

	}
}
