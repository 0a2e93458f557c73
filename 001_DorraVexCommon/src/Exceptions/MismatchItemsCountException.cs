namespace DorraVex.Common
{
	using System;
	using System.Runtime.Serialization;

	#region Class: MismatchItemsCountException

	/// <summary>
	/// The exception thrown when the count of items does not match the expected count.
	/// </summary>
	[Serializable]
	public class MismatchItemsCountException : Exception
	{

		#region Constructors: Protected

		/// <summary>
		/// Initializes a new instance with serialized data.
		/// </summary>
		protected MismatchItemsCountException(SerializationInfo info, StreamingContext context) : base(info, context) {
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="MismatchItemsCountException"/> class.
		/// </summary>
		public MismatchItemsCountException() {
		}

		/// <summary>
		/// Initializes a new instance with the given message.
		/// </summary>
		public MismatchItemsCountException(string message) : base(message) {
		}

		/// <summary>
		/// Initializes a new instance with the given message and inner exception.
		/// </summary>
		public MismatchItemsCountException(string message, Exception innerException) : base(message, innerException) {
		}

		/// <summary>
		/// Initializes a new instance with a message formatted from the given format and arguments.
		/// </summary>
		public MismatchItemsCountException(string messageFormat, params object[] args) : base(FormatMessage(messageFormat, args)) {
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
