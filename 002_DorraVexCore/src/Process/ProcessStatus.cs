namespace DorraVex.Core.Process
{

	#region Enum: ProcessStatus

	/// <summary>
	/// Process status. 
	/// </summary>
	public enum ProcessStatus
	{

		/// <summary>
		/// The process is inactive. 
		/// </summary>
		Inactive = 0,

		/// <summary>
		/// The process is in progress. 
		/// </summary>
		Running = 1,

		/// <summary>
		/// The process is completed. 
		/// </summary>
		Done = 2,

		/// <summary>
		/// An error occurred while executing the process. 
		/// </summary>
		Error = 3,

		/// <summary>
		/// The process is cancelled. 
		/// </summary>
		Cancelled = 4,

		/// <summary>
		/// The process is in a cancelling mode.
		/// </summary>
		Cancelling = 5,

		/// <summary>
		/// The process element is created and has not been executed yet.
		/// </summary>
		Idle = 6,

		/// <summary>
		/// The process is registered and has not been started yet.
		/// </summary>
		Registered = 7,

		/// <summary>
		/// The process element is waiting for an event.
		/// </summary>
		Wait = 8,

		/// <summary>
		/// The process element is being executed.
		/// </summary>
		Executing = 9
	}

	#endregion
}
