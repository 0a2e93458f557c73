namespace DorraVex.Common
{
	using System;
	using System.Runtime.Serialization;

	#region Class: ObjectIsReadOnlyException

	/// <summary>
	/// The exception thrown on an attempt to change a read-only object.
	/// </summary>
	[Serializable]
	public class ObjectIsReadOnlyException : Exception
	{

		#region Constructors: Protected

		/// <summary>
		/// Initializes a new instance with serialized data.
		/// </summary>
		protected ObjectIsReadOnlyException(SerializationInfo info, StreamingContext context) : base(info, context) {
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="ObjectIsReadOnlyException"/> class.
		/// </summary>
		public ObjectIsReadOnlyException() {
		}

		/// <summary>
		/// Initializes a new instance with the given message.
		/// </summary>
		public ObjectIsReadOnlyException(string message) : base(message) {
		}

		/// <summary>
		/// Initializes a new instance with the given message and inner exception.
		/// </summary>
		public ObjectIsReadOnlyException(string message, Exception innerException) : base(message, innerException) {
		}

		/// <summary>
		/// Initializes a new instance with a message formatted from the given format and arguments.
		/// </summary>
		public ObjectIsReadOnlyException(string messageFormat, params object[] args) : base(FormatMessage(messageFormat, args)) {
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
