namespace DorraVex.Common
{
	using System;
	using System.Globalization;

	#region Class: DateTimeUtilities

	/// <summary>
	/// Methods that work with dates and times.
	/// </summary>
	public static class DateTimeUtilities
	{

		#region Methods: Private

		private static DateTime Create(DateTime value, int year, int month, int day, int hour = 0, int minute = 0,
				int second = 0) {
			return new DateTime(year, month, day, hour, minute, second, value.Kind);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the date of the value, moved by <paramref name="dayOffset"/> days. With
		/// <paramref name="useUtc"/> the result is of UTC kind, else of the kind of the value.
		/// </summary>
		public static DateTime DateTimeToDate(this DateTime value, int dayOffset = 0, bool useUtc = false) {
			DateTime date = value.Date.AddDays(dayOffset);
			return DateTime.SpecifyKind(date, useUtc ? DateTimeKind.Utc : value.Kind);
		}

		/// <summary>
		/// Returns the value without its seconds and fractions of a second.
		/// </summary>
		public static DateTime GetDateTimeTillMinutes(this DateTime value) {
			return Create(value, value.Year, value.Month, value.Day, value.Hour, value.Minute);
		}

		/// <summary>
		/// Returns the value without its fractions of a second.
		/// </summary>
		public static DateTime GetDateTimeTillSeconds(this DateTime value) {
			return Create(value, value.Year, value.Month, value.Day, value.Hour, value.Minute, value.Second);
		}

		/// <summary>
		/// Returns the start of the hour of the value, moved by <paramref name="offset"/> hours.
		/// </summary>
		public static DateTime StartOfHour(this DateTime value, int offset = 0) {
			return Create(value, value.Year, value.Month, value.Day, value.Hour).AddHours(offset);
		}

		/// <summary>
		/// Returns the start of the week of the value, by the first day of week of the current culture, moved
		/// by <paramref name="offset"/> weeks.
		/// </summary>
		public static DateTime StartOfWeek(this DateTime value, int offset = 0) {
			DayOfWeek firstDayOfWeek = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
			int daysFromStart = (7 + (value.DayOfWeek - firstDayOfWeek)) % 7;
			return value.Date.AddDays(-daysFromStart).AddDays(7 * offset);
		}

		/// <summary>
		/// Returns the start of the month of the value, moved by <paramref name="offset"/> months.
		/// </summary>
		public static DateTime StartOfMonth(this DateTime value, int offset = 0) {
			return Create(value, value.Year, value.Month, 1).AddMonths(offset);
		}

		/// <summary>
		/// Returns the quarter of the year of the value, from 1 to 4.
		/// </summary>
		public static int GetQuarter(this DateTime value) {
			return (value.Month - 1) / 3 + 1;
		}

		/// <summary>
		/// Returns the start of the quarter of the value, moved by <paramref name="offset"/> quarters.
		/// </summary>
		public static DateTime StartOfQuarter(this DateTime value, int offset = 0) {
			int firstMonth = (GetQuarter(value) - 1) * 3 + 1;
			return Create(value, value.Year, firstMonth, 1).AddMonths(3 * offset);
		}

		/// <summary>
		/// Returns the start of the half year of the value, moved by <paramref name="offset"/> half years.
		/// </summary>
		public static DateTime StartOfHalfYear(this DateTime value, int offset = 0) {
			int firstMonth = value.Month <= 6 ? 1 : 7;
			return Create(value, value.Year, firstMonth, 1).AddMonths(6 * offset);
		}

		/// <summary>
		/// Returns the start of the year of the value, moved by <paramref name="offset"/> years.
		/// </summary>
		public static DateTime StartOfYear(this DateTime value, int offset = 0) {
			return Create(value, value.Year, 1, 1).AddYears(offset);
		}

		/// <summary>
		/// Returns the time of day as a date and time on the least date.
		/// </summary>
		public static DateTime ToDateTime(TimeSpan time) {
			return DateTime.MinValue.Add(time);
		}

		#endregion

	}

	#endregion

}
