namespace DorraVex.Core.DB
{
	#region Enum: ActionModifyType

	/// <summary>
	/// Modification made by the action.
	/// </summary>
	public enum ActionModifyType
	{
		/// <summary>
		/// Creates the object.
		/// </summary>
		Create,

		/// <summary>
		/// Changes the object.
		/// </summary>
		Edit,

		/// <summary>
		/// Renames the object.
		/// </summary>
		Rename,

		/// <summary>
		/// Deletes the object.
		/// </summary>
		Delete
	}

	#endregion

}
