namespace DorraVex.Core.DB {
	using System;
	using DorraVex.Common;
	using DorraVex.Core.DB;

	#region Class: DBMetaActionExecutedEventArgs

	/// <summary>
	/// Event arguments after executing of current action.
	/// </summary>
	public class DBMetaActionExecutedEventArgs : EventArgs {

		#region Constructors: Public

		/// <summary>
		/// Carries only the finished action; its Executed flag and query can be read from it.
		/// </summary>
		public DBMetaActionExecutedEventArgs(DBMetaAction action) {
			Action = action;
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
