/*
 * Lets callers report a process cancel request and subscribe to such reports.
 */
namespace DorraVex.Core.Process
{
	using System;

	interface IProcessEventBridge
	{
		event Action<ProcessCancelRequestedEvent> ProcessCancelRequested;

		void NotifyProcessCancelRequested(ProcessCancelRequestedEvent eventData);
	}
}
