/*
 * Exception type that wraps an underlying cause with a message.
 */
using System;

namespace DorraVex.Core.DB
{
	#region Class: DBMetaScriptException

	/// <summary>
	/// The database script generator exception.
	/// </summary>
	public class DBMetaScriptException : Exception
	{

		#region Constructors: Public

		/// <summary>
		/// The only constructor; both arguments go straight to the base Exception.
		/// </summary>
		public DBMetaScriptException(string message, Exception innerException) : base(message, innerException) {
		}

		#endregion

	}

	#endregion

}
