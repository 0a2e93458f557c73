namespace DorraVex.Core.Entities
{
	#region Enum: EntityChangeType

	/// <summary>
	/// Type of change of an entity.
	/// </summary>
	public enum EntityChangeType
	{
		/// <summary>
		/// No change.
		/// </summary>
		None,

		/// <summary>
		/// Inserted.
		/// </summary>
		Inserted,

		/// <summary>
		/// Updated.
		/// </summary>
		Updated,

		/// <summary>
		/// Deleted.
		/// </summary>
		Deleted
	}

	#endregion

}
