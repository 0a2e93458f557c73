using System;
using System.Collections.Generic;

namespace DorraVex.Core.Process
{

	/// <summary>
	/// Represents descriptor of the process.
	/// </summary>
	public class ProcessDescriptor
	{

		#region Properties: Public

		/// <summary>
		/// Process identifier.
		/// </summary>
		public Guid UId { get; set; }

		/// <summary>
		/// Loads the status of the process.
		/// </summary>
		public ProcessStatus ProcessStatus { get; set; }

		/// <summary>
		/// Indicates whether a task is available that is ready for execution.
		/// If false and the task queue is empty, then these descriptors can be removed from the collection on the application side.
		/// </summary>
		public bool IsNextElementReady { get; set; }

		/// <summary>
		/// User Task Count.
		/// </summary>
		public int WaitingUserTasksCount { get; set; }

		/// <summary>
		/// Process execution results.
		/// </summary>
		public IReadOnlyDictionary<string, object> ResultParameterValues { get; set; }

		#endregion

	}

}
