using System;
using System.Collections.ObjectModel;

namespace DorraVex.Core.Process
{

	/// <summary>
	/// Represents an element with a splitting rule.
	/// When multiple flows are supplied upon exit, the subsequent execution of the process continues in the one that completes with the first event associated with it.
	/// </summary>
	public class ProcessExclusiveEventBasedGateway : ProcessFlowElement
	{

		#region Fields: Private

		private Collection<string> _events;

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets or sets the names of the workflow elements used in the exclusive
		/// gateway element.
		/// </summary>
		public Collection<string> Events {
			// Never returns null: a null assignment is replaced on the next read.
			get => _events ?? (_events = new Collection<string>());
			set => _events = value;
		}
		#endregion

		#region Methods: Public

		/// <summary>
		/// Method for canceling the execution of those blocks of the workflow from
		/// which the first event was not triggered.
		/// </summary>
		/// <param name="executedEventName">The name of the item that triggered first.</param>
		public void CancelNonexecutedEvents(string executedEventName) {
			// A null or empty name cancels nothing.
			if (string.IsNullOrEmpty(executedEventName)) {
				return;
			}
			foreach (string eventName in Events) {
				// Ordinal comparison, so names must match case exactly. The triggered element
				// itself is skipped.
				if (!eventName.Equals(executedEventName, StringComparison.Ordinal)) {
					ProcessFlowElement element = Owner.FindFlowElementByName(eventName);
					// Non-catch elements are left alone. Message catch events are removed from the
					// activated list whatever their status. Other catch events are cancelled only
					// while running.
					if (element is ProcessIntermediateCatchEvent processIntermediateCatchEvent) {
						if (processIntermediateCatchEvent is ProcessIntermediateCatchMessageEvent) {
							Owner.ActivatedEventElements.Remove(processIntermediateCatchEvent.Name);
						} else if (processIntermediateCatchEvent.Status == ProcessStatus.Running) {
							processIntermediateCatchEvent.CancelExecuting();
						}
					}
				}
			}
		}
		#endregion

	}
}
