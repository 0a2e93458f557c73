namespace DorraVex.Core.Configuration
{
	#region Enum: EntitySchemaRecordRightOperation

	/// <summary>
	/// Operation that a record right applies to, as in the EntitySchemaRecordRightOperation value list.
	/// </summary>
	public enum EntitySchemaRecordRightOperation
	{
		/// <summary>
		/// Reading of the record.
		/// </summary>
		Read = 0,

		/// <summary>
		/// Editing of the record.
		/// </summary>
		Edit = 1,

		/// <summary>
		/// Deleting of the record.
		/// </summary>
		Delete = 2
	}

	#endregion

}
