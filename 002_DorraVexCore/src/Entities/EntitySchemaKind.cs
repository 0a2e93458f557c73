namespace DorraVex.Core.Entities
{
	#region Enum: EntitySchemaKind

	/// <summary>
	/// Kind of an entity schema.
	/// </summary>
	public enum EntitySchemaKind
	{
		/// <summary>
		/// General schema.
		/// </summary>
		General,

		/// <summary>
		/// Schema of localized column values.
		/// </summary>
		Localization,

		/// <summary>
		/// Schema of the change log.
		/// </summary>
		TrackChangesInDB,

		/// <summary>
		/// Schema of record rights.
		/// </summary>
		RecordRight
	}

	#endregion

}
