namespace DorraVex.Common
{
	using System;
	using System.Runtime.Serialization;

	#region Class: UnsupportedTypeException

	/// <summary>
	/// The exception thrown when a type or a value of an enumeration is not supported.
	/// </summary>
	[Serializable]
	public class UnsupportedTypeException : Exception
	{

		#region Constructors: Protected

		/// <summary>
		/// Initializes a new instance with serialized data.
		/// </summary>
		protected UnsupportedTypeException(SerializationInfo info, StreamingContext context) : base(info, context) {
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="UnsupportedTypeException"/> class.
		/// </summary>
		public UnsupportedTypeException() {
		}

		/// <summary>
		/// Initializes a new instance with the given message.
		/// </summary>
		public UnsupportedTypeException(string message) : base(message) {
		}

		/// <summary>
		/// Initializes a new instance with the given message and inner exception.
		/// </summary>
		public UnsupportedTypeException(string message, Exception innerException) : base(message, innerException) {
		}

		/// <summary>
		/// Initializes a new instance with a message formatted from the given format and arguments.
		/// </summary>
		public UnsupportedTypeException(string messageFormat, params object[] args) : base(FormatMessage(messageFormat, args)) {
		}

		/// <summary>
		/// Initializes a new instance for the given type.
		/// </summary>
		public UnsupportedTypeException(Type type) : base($"Type \"{type}\" is not supported.") {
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
