namespace DorraVex.Core.DB
{
	#region Enum: GroupItemUsageType

	/// <summary>
	/// How the actions of a group are used.
	/// </summary>
	public enum GroupItemUsageType
	{
		/// <summary>
		/// All selected actions of the group run.
		/// </summary>
		All,

		/// <summary>
		/// Only one action of the group is selected at a time.
		/// </summary>
		Switch
	}

	#endregion

}
