namespace DorraVex.Core.Entities
{
	#region Enum: EntitySchemaColumnRequirementType

	/// <summary>
	/// Level at which an entity schema column is required.
	/// </summary>
	public enum EntitySchemaColumnRequirementType
	{
		/// <summary>
		/// Not required.
		/// </summary>
		None,

		/// <summary>
		/// Required in the application.
		/// </summary>
		ApplicationLevel,

		/// <summary>
		/// Required in the database.
		/// </summary>
		DBLevel
	}

	#endregion

}
