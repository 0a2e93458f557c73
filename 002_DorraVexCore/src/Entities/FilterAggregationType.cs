namespace DorraVex.Core.Entities
{
	#region Enum: FilterAggregationType

	/// <summary>
	/// Aggregation type of a group filter.
	/// </summary>
	public enum FilterAggregationType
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
