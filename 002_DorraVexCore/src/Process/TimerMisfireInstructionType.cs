namespace DorraVex.Core.Process
{
	/// <summary>
	/// Specifies what happens with timers misfired for some reason.
	/// </summary>
	public enum TimerMisfireInstructionType : byte
	{
		/// <summary>
		/// Ignores any missed firings of a timer and does nothing. Executes right on time after fall.
		/// </summary>
		IgnoreMisfires,

		/// <summary>
		/// Fires immediately.
		/// </summary>
		FireNow
	}
}
