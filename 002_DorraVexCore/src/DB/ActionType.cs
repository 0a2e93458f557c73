namespace DorraVex.Core.DB
{
	#region Enum: ActionType

	/// <summary>
	/// Kind of the database structure action.
	/// </summary>
	public enum ActionType
	{
		/// <summary>
		/// Arbitrary query.
		/// </summary>
		Query,

		/// <summary>
		/// Table of the entity schema.
		/// </summary>
		Schema,

		/// <summary>
		/// Table column.
		/// </summary>
		Column,

		/// <summary>
		/// Index.
		/// </summary>
		Index,

		/// <summary>
		/// Primary key.
		/// </summary>
		PrimaryKey,

		/// <summary>
		/// Foreign key.
		/// </summary>
		ForeignKey,

		/// <summary>
		/// Default value constraint.
		/// </summary>
		DefValue,

		/// <summary>
		/// Trigger.
		/// </summary>
		Trigger,

		/// <summary>
		/// Data validation.
		/// </summary>
		Validate,

		/// <summary>
		/// Group of actions.
		/// </summary>
		Group,

		/// <summary>
		/// Saving of the stored structure meta information.
		/// </summary>
		DBMetaInfoItem
	}

	#endregion

}
