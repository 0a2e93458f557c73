namespace DorraVex.Core.DB
{
	#region Enum: ModifyLookupColumnDirectionType

	/// <summary>
	/// Direction of the lookup column type change.
	/// </summary>
	public enum ModifyLookupColumnDirectionType
	{
		/// <summary>
		/// Lookup column becomes a text column.
		/// </summary>
		LookupToText,

		/// <summary>
		/// Text column becomes a lookup column.
		/// </summary>
		TextToLookup
	}

	#endregion

}
