using DorraVex.Core.DB;
using System.Collections.Generic;
using System.Threading;

namespace DorraVex.Core.Process
{
	/// <summary>
	/// Represents the context of process execution.
	/// </summary>
	public class ProcessExecutingContext
	{

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessExecutingContext"/> class.
		/// </summary>
		/// <param name="userConnection">The User connection.</param>
		public ProcessExecutingContext(UserConnection userConnection) {
			// UserConnection is assigned only here and cannot change afterwards.
			UserConnection = userConnection;
		}
		#region Properties: Public

		/// <summary>
		/// The User connection. User connection instance.
		/// </summary>
		public UserConnection UserConnection {
			get;
		}

		/// <summary>
		/// The process for which it is necessary to continue the execution.
		/// </summary>
		public Process Process {
			get;
			set;
		}

		/// <summary>
		/// The name of the process component initiated process continuation.
		/// </summary>
		public string SenderName {
			get;
			set;
		}
		
		/// <summary>
		/// Each context gets its own empty queues. QueueTasks holds element names; QueueTasksV2
		/// holds queue elements. Both are get-only, so callers fill them but cannot replace them.
		/// </summary>
		public Queue<string> QueueTasks { get; } = new Queue<string>();
		
		public Queue<ProcessQueueElement> QueueTasksV2 { get; } = new Queue<ProcessQueueElement>();

		public ProcessQueueElement QueueElement { get; set; }

		/// <summary>
		/// The object thrown by the signal in event.
		/// </summary>
		public object ThrowEventArgs {
			get;
			set;
		}
		
		/// <summary>
		/// Cancel access for workflow execution.
		/// </summary>
		public CancellationToken CancellationToken => Process?.CancellationToken ?? CancellationToken.None;
		#endregion

	}
}
