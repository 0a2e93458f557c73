namespace DorraVex.Core.Entities
{
	#region Enum: EntitySchemaQueryMacrosType

	/// <summary>
	/// Macros of a date filter of an entity schema query.
	/// </summary>
	public enum EntitySchemaQueryMacrosType
	{
		/// <summary>
		/// Current user.
		/// </summary>
		CurrentUser,

		/// <summary>
		/// Contact of the current user.
		/// </summary>
		CurrentUserContact,

		/// <summary>
		/// Yesterday.
		/// </summary>
		Yesterday,

		/// <summary>
		/// Today.
		/// </summary>
		Today,

		/// <summary>
		/// Tomorrow.
		/// </summary>
		Tomorrow,

		/// <summary>
		/// Previous week.
		/// </summary>
		PreviousWeek,

		/// <summary>
		/// Current week.
		/// </summary>
		CurrentWeek,

		/// <summary>
		/// Next week.
		/// </summary>
		NextWeek,

		/// <summary>
		/// Previous month.
		/// </summary>
		PreviousMonth,

		/// <summary>
		/// Current month.
		/// </summary>
		CurrentMonth,

		/// <summary>
		/// Next month.
		/// </summary>
		NextMonth,

		/// <summary>
		/// Previous quarter.
		/// </summary>
		PreviousQuarter,

		/// <summary>
		/// Current quarter.
		/// </summary>
		CurrentQuarter,

		/// <summary>
		/// Next quarter.
		/// </summary>
		NextQuarter,

		/// <summary>
		/// Previous half of the year.
		/// </summary>
		PreviousHalfYear,

		/// <summary>
		/// Current half of the year.
		/// </summary>
		CurrentHalfYear,

		/// <summary>
		/// Next half of the year.
		/// </summary>
		NextHalfYear,

		/// <summary>
		/// Previous year.
		/// </summary>
		PreviousYear,

		/// <summary>
		/// Current year.
		/// </summary>
		CurrentYear,

		/// <summary>
		/// Next year.
		/// </summary>
		NextYear,

		/// <summary>
		/// Previous hour.
		/// </summary>
		PreviousHour,

		/// <summary>
		/// Current hour.
		/// </summary>
		CurrentHour,

		/// <summary>
		/// Next hour.
		/// </summary>
		NextHour,

		/// <summary>
		/// Previous N days.
		/// </summary>
		PreviousNDays,

		/// <summary>
		/// Next N days.
		/// </summary>
		NextNDays,

		/// <summary>
		/// Previous N hours.
		/// </summary>
		PreviousNHours,

		/// <summary>
		/// Next N hours.
		/// </summary>
		NextNHours,

		/// <summary>
		/// Day of year in the previous N days.
		/// </summary>
		PreviousNDaysOfYear,

		/// <summary>
		/// Day of year in the next N days.
		/// </summary>
		NextNDaysOfYear,

		/// <summary>
		/// Day of year of today.
		/// </summary>
		DayOfYearToday,

		/// <summary>
		/// Day of year of today plus a number of days.
		/// </summary>
		DayOfYearTodayPlusDaysOffset,

		/// <summary>
		/// Year.
		/// </summary>
		Year,

		/// <summary>
		/// Month.
		/// </summary>
		Month,

		/// <summary>
		/// Day of month.
		/// </summary>
		DayOfMonth,

		/// <summary>
		/// Day of week.
		/// </summary>
		DayOfWeek,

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
