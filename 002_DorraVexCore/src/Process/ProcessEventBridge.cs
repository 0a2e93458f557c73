using DorraVex.Core.PubSub;

namespace DorraVex.Core.Process
{

	/// <summary>
	/// Event handler connector for the current process.
	/// </summary>
	internal class ProcessEventBridge : IPubSubEventHandler<ProcessCancelRequestedEvent>, IProcessEventBridge
	{

		#region Events

		/// <summary>
		/// The callback function called when ProcessCancelRequestedEvent event occurred.
		/// </summary>
		public event System.Action<ProcessCancelRequestedEvent> ProcessCancelRequested;
		#endregion

		#region Interface Implementations: IPubSubEventHandler<ProcessCancelRequestedEvent>

		/// <summary>
		/// Handler for the publish/subscriber event which interrupts process executing.
		/// </summary>
		/// <param name="eventData">The event data.</param>
		public void Handle(ProcessCancelRequestedEvent eventData) {
			// Pub/sub delivery goes through the same method as direct notification, so both paths
			// reach the same subscribers.
			NotifyProcessCancelRequested(eventData);
		}
		#endregion

		#region Methods: Public

		/// <summary>
		/// Raises the ProcessCancelRequested event by calling the corresponding
		/// handler.
		/// </summary>
		/// <param name="eventData">The ProcessCancelRequestedEvent object to pass to the handler.</param>
		public void NotifyProcessCancelRequested(ProcessCancelRequestedEvent eventData) {
			// With no subscribers, the event is dropped without error. The null-conditional reads
			// the delegate once, so it is not invoked after becoming null.
			ProcessCancelRequested?.Invoke(eventData);
		}
		#endregion

	}
}
