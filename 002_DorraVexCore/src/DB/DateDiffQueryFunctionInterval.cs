namespace DorraVex.Core.DB
{

	#region Enum: DateDiffQueryFunctionInterval

	/// <summary>
	/// Единица разницы дат для функции запроса.
	/// </summary>
	public enum DateDiffQueryFunctionInterval
	{
		/// <summary>
		/// Годы.
		/// </summary>
		Year,

		/// <summary>
		/// Месяцы.
		/// </summary>
		Month,

		/// <summary>
		/// Недели.
		/// </summary>
		Week,

		/// <summary>
		/// Дни.
		/// </summary>
		Day,

		/// <summary>
		/// Часы.
		/// </summary>
		Hour,

		/// <summary>
		/// Минуты.
		/// </summary>
		Minute,

		/// <summary>
		/// Секунды.
		/// </summary>
		Second
	}

	#endregion

}
