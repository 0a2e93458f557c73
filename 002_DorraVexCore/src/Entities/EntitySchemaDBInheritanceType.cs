namespace DorraVex.Core.Entities
{
	#region Enum: EntitySchemaDBInheritanceType

	/// <summary>
	/// Way a schema that inherits another keeps its data in the database.
	/// </summary>
	public enum EntitySchemaDBInheritanceType
	{
		/// <summary>
		/// The schema has a table of its own.
		/// </summary>
		None,

		/// <summary>
		/// The schema keeps its data in the table of the parent.
		/// </summary>
		Parent
	}

	#endregion

}
