namespace DorraVex.Common
{
	using System;
	using System.Runtime.Serialization;

	#region Class: MetaDoesNotExistException

	/// <summary>
	/// The exception thrown when the requested metadata does not exist.
	/// </summary>
	[Serializable]
	public class MetaDoesNotExistException : Exception
	{

		#region Constructors: Protected

		/// <summary>
		/// Initializes a new instance with serialized data.
		/// </summary>
		protected MetaDoesNotExistException(SerializationInfo info, StreamingContext context) : base(info, context) {
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="MetaDoesNotExistException"/> class.
		/// </summary>
		public MetaDoesNotExistException() {
		}

		/// <summary>
		/// Initializes a new instance with the given message.
		/// </summary>
		public MetaDoesNotExistException(string message) : base(message) {
		}

		/// <summary>
		/// Initializes a new instance with the given message and inner exception.
		/// </summary>
		public MetaDoesNotExistException(string message, Exception innerException) : base(message, innerException) {
		}

		/// <summary>
		/// Initializes a new instance with a message formatted from the given format and arguments.
		/// </summary>
		public MetaDoesNotExistException(string messageFormat, params object[] args) : base(FormatMessage(messageFormat, args)) {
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
