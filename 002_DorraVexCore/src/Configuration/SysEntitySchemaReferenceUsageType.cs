namespace DorraVex.Core.Configuration
{
	#region Enum: SysEntitySchemaReferenceUsageType

	/// <summary>
	/// Usage type of a column that references another schema, as in the
	/// SysEntitySchemaReferenceUsageType value list; the values follow the column usage types.
	/// </summary>
	public enum SysEntitySchemaReferenceUsageType
	{
		/// <summary>
		/// General.
		/// </summary>
		General = 0,

		/// <summary>
		/// Advanced.
		/// </summary>
		Advanced = 1,

		/// <summary>
		/// None.
		/// </summary>
		None = 2
	}

	#endregion

}
