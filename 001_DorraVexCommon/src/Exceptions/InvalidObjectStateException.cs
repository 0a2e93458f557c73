namespace DorraVex.Common
{
	using System;
	using System.Runtime.Serialization;

	#region Class: InvalidObjectStateException

	/// <summary>
	/// The exception thrown when an object is in a state that does not allow the operation.
	/// </summary>
	[Serializable]
	public class InvalidObjectStateException : Exception
	{

		#region Constructors: Protected

		/// <summary>
		/// Initializes a new instance with serialized data.
		/// </summary>
		protected InvalidObjectStateException(SerializationInfo info, StreamingContext context) : base(info, context) {
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="InvalidObjectStateException"/> class.
		/// </summary>
		public InvalidObjectStateException() {
		}

		/// <summary>
		/// Initializes a new instance with the given message.
		/// </summary>
		public InvalidObjectStateException(string message) : base(message) {
		}

		/// <summary>
		/// Initializes a new instance with the given message and inner exception.
		/// </summary>
		public InvalidObjectStateException(string message, Exception innerException) : base(message, innerException) {
		}

		/// <summary>
		/// Initializes a new instance with a message formatted from the given format and arguments.
		/// </summary>
		public InvalidObjectStateException(string messageFormat, params object[] args) : base(FormatMessage(messageFormat, args)) {
		}

		/// <summary>
		/// Initializes a new instance with the message of the localizable string.
		/// </summary>
		public InvalidObjectStateException(LocalizableString rm) : base(rm?.ToString()) {
		}

		/// <summary>
		/// Initializes a new instance with the message formatted with the name.
		/// </summary>
		public InvalidObjectStateException(string messageFormat, string name)
			: base(FormatMessage(messageFormat, new object[] { name })) {
		}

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
