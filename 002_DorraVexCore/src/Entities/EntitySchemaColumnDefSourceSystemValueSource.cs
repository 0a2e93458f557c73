namespace DorraVex.Core.Entities
{
	#region Enum: EntitySchemaColumnDefSourceSystemValueSource

	/// <summary>
	/// System values that a default value of an entity schema column can take.
	/// </summary>
	public enum EntitySchemaColumnDefSourceSystemValueSource
	{
		/// <summary>
		/// Current time.
		/// </summary>
		CurrentTime,

		/// <summary>
		/// Current date.
		/// </summary>
		CurrentDate,

		/// <summary>
		/// Current date and time.
		/// </summary>
		CurrentDateTime,

		/// <summary>
		/// Current user.
		/// </summary>
		CurrentUser,

		/// <summary>
		/// Contact of the current user.
		/// </summary>
		CurrentUserContact,

		/// <summary>
		/// Account of the current user.
		/// </summary>
		CurrentUserAccount,

		/// <summary>
		/// New unique identifier.
		/// </summary>
		GenerateUId,

		/// <summary>
		/// New sequential unique identifier.
		/// </summary>
		GenerateSequentialUId
	}

	#endregion

}
