namespace DorraVex.Core.Process
{
	/// <summary>
	/// Define type of timer event expression.
	/// </summary>
	public enum StartTimerEventExpresionType
	{
		/// <summary>
		/// No exprassions.
		/// </summary>
		Empty = -1,

		/// <summary>
		/// Single run.
		/// </summary>
		SingleRun,

		/// <summary>
		/// Minute and hour.
		/// </summary>
		MinuteHour,

		/// <summary>
		/// Day.
		/// </summary>
		Day,

		/// <summary>
		/// Week.
		/// </summary>
		Week,

		/// <summary>
		/// Moth.
		/// </summary>
		Month,

		/// <summary>
		/// Year.
		/// </summary>
		Year,

		/// <summary>
		/// Custom cron expression.
		/// </summary>
		CustomCronExpression
	}
}
