namespace DorraVex.Core.DB {
	using System;

	#region Class: ExecutedChangedEventArgs

	/// <summary>
	/// Event argument to handle the Executed property changed event.
	/// </summary>
	public class ExecutedChangedEventArgs : EventArgs {

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the ExecutedChangedEventArgs class with the given parameters.
		/// </summary>
		/// <param name="isExecuted">Executed property value.</param>
		public ExecutedChangedEventArgs(bool isExecuted) {
			// Holds the new value, not the old one; the event is raised only when the value
			// actually changes.
			_executed = isExecuted;
		}
		#endregion

		#region Fields: Private
		private bool _executed = false;
		#endregion

		#region Properties: Public

		/// <summary>
		/// The current value of Executed property.
		/// </summary>
		public bool Executed {
			get {
				return _executed;
			}
		}

		#endregion
	}
	#endregion
}
