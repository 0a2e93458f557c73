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
		Cancelling = 5
	}

	#endregion
}
