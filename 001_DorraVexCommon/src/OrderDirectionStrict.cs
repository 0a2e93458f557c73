namespace DorraVex.Common
{

	#region Enum: Public

	/// <summary>
	/// Sort direction of an ordered item.
	/// </summary>
	public enum OrderDirectionStrict
	{

		/// <summary>
		/// Not set.
		/// </summary>
		None = 0,

		/// <summary>
		/// Ascending.
		/// </summary>
		Ascending = 1,

		/// <summary>
		/// Ascending.
		/// </summary>
		Asc = Ascending,

		/// <summary>
		/// Descending.
		/// </summary>
		Descending = 2,

		/// <summary>
		/// Descending.
		/// </summary>
		Desc = Descending
	}

	#endregion

}
