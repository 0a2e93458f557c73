namespace DorraVex.Core.DB
{

	#region Enum: DatePartQueryFunctionInterval

	/// <summary>
	/// Часть даты для функций запроса.
	/// </summary>
	public enum DatePartQueryFunctionInterval
	{
		/// <summary>
		/// Год.
		/// </summary>
		Year,

		/// <summary>
		/// Месяц.
		/// </summary>
		Month,

		/// <summary>
		/// Неделя.
		/// </summary>
		Week,

		/// <summary>
		/// День.
		/// </summary>
		Day,

		/// <summary>
		/// День недели.
		/// </summary>
		Weekday,

		/// <summary>
		/// Час.
		/// </summary>
		Hour,

		/// <summary>
		/// Часы и минуты.
		/// </summary>
		HourMinute
	}

	#endregion

}
