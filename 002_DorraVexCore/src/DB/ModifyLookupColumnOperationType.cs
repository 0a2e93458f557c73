namespace DorraVex.Core.DB
{
	#region Enum: ModifyLookupColumnOperationType

	/// <summary>
	/// Operation done on the values of a changed lookup column.
	/// </summary>
	public enum ModifyLookupColumnOperationType
	{
		/// <summary>
		/// Sets the display value or the default value.
		/// </summary>
		SetDefValue,

		/// <summary>
		/// Adds the missing records to the referenced table.
		/// </summary>
		AddNewRecords,

		/// <summary>
		/// Sets the empty identifier.
		/// </summary>
		SetEmptyGuid
	}

	#endregion

}
