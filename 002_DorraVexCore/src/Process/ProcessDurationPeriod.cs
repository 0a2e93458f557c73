namespace DorraVex.Core.Process
{

	#region Enum: ProcessDurationPeriod

	/// <summary>
	/// Process duration period type.
	/// </summary>
	public enum ProcessDurationPeriod
	{

		/// <summary>
		/// Numbers are explicit, so a stored period stays valid when members are reordered.
		/// </summary>
		Minutes = 0,

		Hours = 1,

		Days = 2,

		Weeks = 3,

		Months = 4
	}

	#endregion
}
