namespace DorraVex.Core.DB
{
	#region Enum: TriggerType

	/// <summary>
	/// Events on which the trigger fires.
	/// </summary>
	public enum TriggerType
	{
		/// <summary>
		/// Before insert.
		/// </summary>
		BeforeInsert,

		/// <summary>
		/// After insert.
		/// </summary>
		AfterInsert,

		/// <summary>
		/// Before update.
		/// </summary>
		BeforeUpdate,

		/// <summary>
		/// After update.
		/// </summary>
		AfterUpdate,

		/// <summary>
		/// Before delete.
		/// </summary>
		BeforeDelete,

		/// <summary>
		/// After delete.
		/// </summary>
		AfterDelete,

		/// <summary>
		/// Before insert or update.
		/// </summary>
		BeforeInsertUpdate,

		/// <summary>
		/// After insert or update.
		/// </summary>
		AfterInsertUpdate,

		/// <summary>
		/// Before insert or delete.
		/// </summary>
		BeforeInsertDelete,

		/// <summary>
		/// After insert or delete.
		/// </summary>
		AfterInsertDelete,

		/// <summary>
		/// Before update or delete.
		/// </summary>
		BeforeUpdateDelete,

		/// <summary>
		/// After update or delete.
		/// </summary>
		AfterUpdateDelete,

		/// <summary>
		/// Before insert, update or delete.
		/// </summary>
		BeforeInsertUpdateDelete,

		/// <summary>
		/// After insert, update or delete.
		/// </summary>
		AfterInsertUpdateDelete
	}

	#endregion

}
