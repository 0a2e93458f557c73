namespace DorraVex.Core.Configuration
{
	#region Enum: EntitySchemaRecordRightLevel

	/// <summary>
	/// Access level of a record right, as in the EntitySchemaRecordRightLevel value list.
	/// </summary>
	public enum EntitySchemaRecordRightLevel
	{
		/// <summary>
		/// The operation is denied.
		/// </summary>
		Deny = 0,

		/// <summary>
		/// The operation is allowed.
		/// </summary>
		Allow = 1,

		/// <summary>
		/// The operation is allowed and the right can be granted to others.
		/// </summary>
		AllowAndGrant = 2
	}

	#endregion

}
