namespace DorraVex.Common
{
	using System;
	using System.Runtime.Serialization;

	#region Class: NotAllowedIPAddressException

	/// <summary>
	/// The exception thrown when a request comes from an IP address that is not allowed.
	/// </summary>
	[Serializable]
	public class NotAllowedIPAddressException : Exception
	{

		#region Constructors: Protected

		/// <summary>
		/// Initializes a new instance with serialized data.
		/// </summary>
		protected NotAllowedIPAddressException(SerializationInfo info, StreamingContext context) : base(info, context) {
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="NotAllowedIPAddressException"/> class.
		/// </summary>
		public NotAllowedIPAddressException() {
		}

		/// <summary>
		/// Initializes a new instance with the given message.
		/// </summary>
		public NotAllowedIPAddressException(string message) : base(message) {
		}

		/// <summary>
		/// Initializes a new instance with the given message and inner exception.
		/// </summary>
		public NotAllowedIPAddressException(string message, Exception innerException) : base(message, innerException) {
		}

		/// <summary>
		/// Initializes a new instance with a message formatted from the given format and arguments.
		/// </summary>
		public NotAllowedIPAddressException(string messageFormat, params object[] args) : base(FormatMessage(messageFormat, args)) {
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
