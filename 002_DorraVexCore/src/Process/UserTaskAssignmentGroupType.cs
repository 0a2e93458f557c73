namespace DorraVex.Core.Process
{
	/// <summary>
	/// Assignment group type user task. This parameter definition method users to perform the assignment.
	/// </summary>
	public enum UserTaskAssignmentGroupType
	{
		/// <summary>
		/// User assignment.
		/// </summary>
		None,

		/// <summary>
		/// Role assignment.
		/// </summary>
		AdminUnitRole
	}
}
