/*
 * An immutable record naming a process by UId, with a flag for whether the cancel request targets
 * a subprocess.
 */
namespace DorraVex.Core.Process
{
	using System;

	internal class ProcessCancelRequestedEvent
	{
		public ProcessCancelRequestedEvent(Guid processUId, bool isForSubProcess = false) {
			ProcessUId = processUId;
			IsForSubProcess = isForSubProcess;
		}

		public Guid ProcessUId { get; }
		public bool IsForSubProcess { get; }
	}
}
