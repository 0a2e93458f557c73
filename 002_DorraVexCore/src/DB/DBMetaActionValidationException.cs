namespace DorraVex.Core.DB
{
	using System;

	#region Class: DBMetaActionValidationException

	/// <summary>
	/// The exception of a failed validation of the data before the database structure changes.
	/// </summary>
	public class DBMetaActionValidationException : Exception
	{

		#region Constructors: Public

		public DBMetaActionValidationException(string message) : base(message) {
			ValidationMessage = new DBMetaScriptValidationMessage(message, message);
		}

		public DBMetaActionValidationException(DBMetaScriptValidationMessage validationMessage)
			: base(validationMessage?.Message) {
			ValidationMessage = validationMessage;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Validation message.
		/// </summary>
		public DBMetaScriptValidationMessage ValidationMessage {
			get;
			private set;
		}

		#endregion

	}

	#endregion

}
