namespace DorraVex.Core.DB {
	using System;
	using DorraVex.Common;
	using DorraVex.Core.DB;

	#region Class: DBMetaActionExecuteErrorEventArgs

	/// <summary>
	/// Event arguments to handle errors occurred during the action execution.
	/// </summary>
	public class DBMetaActionExecuteErrorEventArgs : EventArgs {

		#region Constructors: Public

		/// <summary>
		/// The original exception is wrapped together with the action, so handlers always get a
		/// DBMetaActionExecuteException even when the cause was another type.
		/// </summary>
		public DBMetaActionExecuteErrorEventArgs(DBMetaAction action, Exception exception) {
			Action = action;
			Exception = new DBMetaActionExecuteException(action, exception);
		}

		#endregion

		#region Properties: Private
		#endregion

		#region Properties: Protected
		#endregion

		#region Properties: Public

		/// <summary>
		/// Instance of action meta data.
		/// </summary>
		public DBMetaAction Action {
			get;
			private set;
		}

		/// <summary>
		/// Occurred exception object.
		/// </summary>
		public DBMetaActionExecuteException Exception {
			get;
			private set;
		}

		/// <summary>
		/// Flag indicating whether execution should continue after the error.
		/// </summary>
		/// <value><c>True</c> to continue.</value>
		public bool Continue {
			// Left false unless a handler sets it; the caller reads it after raising the event to
			// decide whether to go on.
			get;
			set;
		}

		#endregion

#region Methods: Private
		#endregion

		#region Methods: Protected
		#endregion

		#region Methods: Public
		#endregion

		#region Methods: Internal
		#endregion

	}

	#endregion
}
