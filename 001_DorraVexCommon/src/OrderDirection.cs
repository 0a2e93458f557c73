namespace DorraVex.Common
{

	#region Enum: Public

	/// <summary>
	/// Sort direction, which may be left unset.
	/// </summary>
	public enum OrderDirection
	{

		/// <summary>
		/// Not sorted.
		/// </summary>
		None = 0,

		/// <summary>
		/// Not sorted.
		/// </summary>
		NotSet = None,

		/// <summary>
		/// Not sorted.
		/// </summary>
		NotSpecified = None,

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
