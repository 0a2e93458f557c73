/*
 * Two event argument carriers for a process activity: the before-args hold a settable IsCanceled
 * flag and the executing context, and the after-args add the result, a flow context id and any
 * error.
 */
namespace DorraVex.Core.Process
{
	using System;
	using DorraVex.Common;
	using DorraVex.Core.Entities.Events;


	#region Class: ProcessActivityBeforeEventArgs

	public class ProcessActivityBeforeEventArgs: EventArgs
	{

		public bool IsCanceled { get; set;}


		public ProcessExecutingContext Context { get; set;}

	}

	#endregion


	#region Class: ProcessActivityAfterEventArgs

	public class ProcessActivityAfterEventArgs: EventArgs
	{

		public bool Result { get; set;}


		public ProcessExecutingContext Context { get; set;}

		public Guid FlowContextId { get; set; }

		public bool ErrorOccured { get; set; }

		public Exception Exception { get; set; }
	}

	#endregion

}
