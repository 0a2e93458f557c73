namespace DorraVex.Core.Entities
{
	#region Enum: EntityLoadState

	/// <summary>
	/// Load state of an entity.
	/// </summary>
	public enum EntityLoadState
	{
		/// <summary>
		/// Not loaded.
		/// </summary>
		NotLoaded,

		/// <summary>
		/// Partially loaded.
		/// </summary>
		PartialLoaded,

		/// <summary>
		/// Loaded.
		/// </summary>
		Loaded
	}

	#endregion

}
