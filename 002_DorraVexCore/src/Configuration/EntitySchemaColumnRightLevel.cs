namespace DorraVex.Core.Configuration
{
	#region Enum: EntitySchemaColumnRightLevel

	/// <summary>
	/// Access level to an entity schema column, as in the EntitySchemaColumnRightLevel value list.
	/// </summary>
	public enum EntitySchemaColumnRightLevel
	{
		/// <summary>
		/// No access.
		/// </summary>
		Deny = 0,

		/// <summary>
		/// Can read the column.
		/// </summary>
		CanRead = 1,

		/// <summary>
		/// Can edit the column.
		/// </summary>
		CanEdit = 2
	}

	#endregion

}
