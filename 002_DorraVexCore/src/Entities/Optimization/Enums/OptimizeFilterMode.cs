namespace DorraVex.Core.Entities.Optimization.Enums
{
	#region Enum: OptimizeFilterMode

	/// <summary>
	/// Optimization mode of an entity schema query filter.
	/// </summary>
	public enum OptimizeFilterMode
	{
		/// <summary>
		/// No optimization.
		/// </summary>
		None,

		/// <summary>
		/// The filter is run as a separate query.
		/// </summary>
		SeparateQuery
	}

	#endregion

}
