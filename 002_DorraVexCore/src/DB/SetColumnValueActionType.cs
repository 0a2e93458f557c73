namespace DorraVex.Core.DB
{
	#region Enum: SetColumnValueActionType

	/// <summary>
	/// Value that the column value action sets.
	/// </summary>
	public enum SetColumnValueActionType
	{
		/// <summary>
		/// Sets the column default value.
		/// </summary>
		SetDefValue,

		/// <summary>
		/// Sets null.
		/// </summary>
		SetNull
	}

	#endregion

}
