/*
 * Event data telling whether a process element was cloned.
 */
namespace DorraVex.Core.Process {
	using System;

	internal class ActualizeOwnerStateEventArgs : EventArgs {

		public bool ProcessElementIsCloned { get; set; }
	}
}
