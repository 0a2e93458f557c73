namespace DorraVex.Core.DB
{
	using System;

	#region Class: DBMetaActionExecuteException

	/// <summary>
	/// The exception of an action under the database that failed.
	/// </summary>
	public class DBMetaActionExecuteException : DBMetaScriptException
	{

		#region Constructors: Public

		public DBMetaActionExecuteException(DBMetaAction action, Exception innerException)
			: base(innerException?.Message, innerException) {
			Action = action;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Action that failed.
		/// </summary>
		public DBMetaAction Action {
			get;
			private set;
		}

		#endregion

	}

	#endregion

}
