namespace DorraVex.Core.Entities
{
	#region Enum: FilterType

	/// <summary>
	/// Type of an entity schema query filter item.
	/// </summary>
	public enum FilterType
	{
		/// <summary>
		/// Simple filter.
		/// </summary>
		SimpleFilter,

		/// <summary>
		/// Group of filters.
		/// </summary>
		FilterSet,

		/// <summary>
		/// Negated filter.
		/// </summary>
		NotFilter,

		/// <summary>
		/// Function filter.
		/// </summary>
		Function
	}

	#endregion

}
