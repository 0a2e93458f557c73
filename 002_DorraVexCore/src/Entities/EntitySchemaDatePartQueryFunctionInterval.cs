namespace DorraVex.Core.Entities
{
	#region Enum: EntitySchemaDatePartQueryFunctionInterval

	/// <summary>
	/// Date part of a date function of an entity schema query.
	/// </summary>
	public enum EntitySchemaDatePartQueryFunctionInterval
	{
		/// <summary>
		/// Year.
		/// </summary>
		Year,

		/// <summary>
		/// Month.
		/// </summary>
		Month,

		/// <summary>
		/// Week.
		/// </summary>
		Week,

		/// <summary>
		/// Day.
		/// </summary>
		Day,

		/// <summary>
		/// Day of week.
		/// </summary>
		Weekday,

		/// <summary>
		/// Hour.
		/// </summary>
		Hour,

		/// <summary>
		/// Hour and minute.
		/// </summary>
		HourMinute
	}

	#endregion

}
