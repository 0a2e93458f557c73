namespace DorraVex.Core.Entities
{
	#region Enum: EntitySchemaColumnDefSource

	/// <summary>
	/// Source of the default value of an entity schema column.
	/// </summary>
	public enum EntitySchemaColumnDefSource
	{
		/// <summary>
		/// No default value.
		/// </summary>
		None,

		/// <summary>
		/// Constant.
		/// </summary>
		Const,

		/// <summary>
		/// System setting.
		/// </summary>
		Settings,

		/// <summary>
		/// System value.
		/// </summary>
		SystemValue
	}

	#endregion

}
