namespace DorraVex.Core.Entities
{
	#region Enum: EntitySchemaColumnUsageType

	/// <summary>
	/// Usage type of an entity schema column.
	/// </summary>
	public enum EntitySchemaColumnUsageType
	{
		/// <summary>
		/// General.
		/// </summary>
		General,

		/// <summary>
		/// Advanced.
		/// </summary>
		Advanced,

		/// <summary>
		/// Not used: the column has no usage type.
		/// </summary>
		None
	}

	#endregion

}
