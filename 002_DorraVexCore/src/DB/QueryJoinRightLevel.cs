namespace DorraVex.Core.DB
{
	#region Enum: QueryJoinRightLevel

	/// <summary>
	/// Use of rights in the joins of an entity schema query.
	/// </summary>
	public enum QueryJoinRightLevel
	{
		/// <summary>
		/// Rights are not applied to the joins.
		/// </summary>
		Disabled = 0,

		/// <summary>
		/// Rights are applied to the joins of the additional and localized columns.
		/// </summary>
		EnabledForAdditionalColumns = 1
	}

	#endregion

}
