namespace DorraVex.Core.Process
{
	using System;

	/// <summary>
	/// Process start type.
	/// </summary>
	[Flags]
	public enum ProcessStartType
	{
		/// <summary>
		/// Can not be started.
		/// </summary>
		None = 0,

		/// <summary>
		/// Manually.
		/// </summary>
		Manual = 1 << 0,

		/// <summary>
		/// By timer event.
		/// </summary>
		Timer = 1 << 1,

		/// <summary>
		/// By signal event.
		/// </summary>
		Signal = 1 << 2,

		/// <summary>
		/// By message event.
		/// </summary>
		Message = 1 << 3
	}
}
