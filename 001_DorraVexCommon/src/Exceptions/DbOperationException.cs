namespace DorraVex.Common
{
	using System;
	using System.Runtime.Serialization;

	#region Class: DbOperationException

	/// <summary>
	/// The exception thrown when a database operation fails.
	/// </summary>
	[Serializable]
	public class DbOperationException : Exception
	{

		#region Constructors: Protected

		/// <summary>
		/// Initializes a new instance with serialized data.
		/// </summary>
		protected DbOperationException(SerializationInfo info, StreamingContext context) : base(info, context) {
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="DbOperationException"/> class.
		/// </summary>
		public DbOperationException() {
		}

		/// <summary>
		/// Initializes a new instance with the given message.
		/// </summary>
		public DbOperationException(string message) : base(message) {
		}

		/// <summary>
		/// Initializes a new instance with the given message and inner exception.
		/// </summary>
		public DbOperationException(string message, Exception innerException) : base(message, innerException) {
		}

		/// <summary>
		/// Initializes a new instance with a message formatted from the given format and arguments.
		/// </summary>
		public DbOperationException(string messageFormat, params object[] args) : base(FormatMessage(messageFormat, args)) {
		}

		/// <summary>
		/// Initializes a new instance with the given message, text of the failed query and inner exception.
		/// </summary>
		public DbOperationException(string message, string queryText, Exception innerException) : base(message, innerException) {
			QueryText = queryText;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Text of the query that failed.
		/// </summary>
		public string QueryText { get; }

		#endregion

		#region Methods: Private

		private static string FormatMessage(string messageFormat, object[] args) {
			if (messageFormat == null || args == null || args.Length == 0) {
				return messageFormat;
			}
			return string.Format(messageFormat, args);
		}

		#endregion

	}

	#endregion

}
