namespace DorraVex.Common
{
	#region Enum: AggregationTypeStrict

	/// <summary>
	/// Aggregation type.
	/// </summary>
	public enum AggregationTypeStrict
	{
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
