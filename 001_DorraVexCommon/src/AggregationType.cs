namespace DorraVex.Common
{
	#region Enum: AggregationType

	/// <summary>
	/// Aggregation type, with none.
	/// </summary>
	public enum AggregationType
	{
		/// <summary>
		/// No aggregation.
		/// </summary>
		None,

		/// <summary>
		/// Count.
		/// </summary>
		Count,

		/// <summary>
		/// Sum.
		/// </summary>
		Sum,

		/// <summary>
		/// Average.
		/// </summary>
		Avg,

		/// <summary>
		/// Minimum.
		/// </summary>
		Min,

		/// <summary>
		/// Maximum.
		/// </summary>
		Max
	}

	#endregion

}
