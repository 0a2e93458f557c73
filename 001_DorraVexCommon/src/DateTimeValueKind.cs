namespace DorraVex.Common
{

	#region Enum: Public

	/// <summary>
	/// Kind of a date and time value.
	/// </summary>
	public enum DateTimeValueKind
	{

		/// <summary>
		/// Date and time.
		/// </summary>
		DateTime = 0,

		/// <summary>
		/// Date only.
		/// </summary>
		Date = 1,

		/// <summary>
		/// Time only.
		/// </summary>
		Time = 2,

		/// <summary>
		/// Date and time in UTC.
		/// </summary>
		Utc = 3
	}

	#endregion

}
