namespace DorraVex.Common
{

	#region Enum: Public

	/// <summary>
	/// Kind of an item of a resource package.
	/// </summary>
	public enum ResourceItemType
	{

		/// <summary>
		/// String value.
		/// </summary>
		String = 0,

		/// <summary>
		/// Group of items.
		/// </summary>
		Group = 1,

		/// <summary>
		/// Image value.
		/// </summary>
		Image = 2

	}

	#endregion

}
