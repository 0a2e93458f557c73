namespace DorraVex.Common
{
	using System;
	using System.Runtime.Serialization;

	#region Class: InvalidTypeCastException

	/// <summary>
	/// The exception thrown when a value cannot be cast to the required type.
	/// </summary>
	[Serializable]
	public class InvalidTypeCastException : InvalidCastException
	{

		#region Constructors: Protected

		/// <summary>
		/// Initializes a new instance with serialized data.
		/// </summary>
		protected InvalidTypeCastException(SerializationInfo info, StreamingContext context) : base(info, context) {
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="InvalidTypeCastException"/> class.
		/// </summary>
		public InvalidTypeCastException() {
		}

		/// <summary>
		/// Initializes a new instance with the given message.
		/// </summary>
		public InvalidTypeCastException(string message) : base(message) {
		}

		/// <summary>
		/// Initializes a new instance with the given message and inner exception.
		/// </summary>
		public InvalidTypeCastException(string message, Exception innerException) : base(message, innerException) {
		}

		/// <summary>
		/// Initializes a new instance with a message formatted from the given format and arguments.
		/// </summary>
		public InvalidTypeCastException(string messageFormat, params object[] args) : base(FormatMessage(messageFormat, args)) {
		}

		/// <summary>
		/// Initializes a new instance for a cast from the source type to the target type.
		/// </summary>
		public InvalidTypeCastException(Type sourceType, Type targetType)
				: base($"Cannot cast type \"{sourceType}\" to type \"{targetType}\".") {
		}

		/// <summary>
		/// Initializes a new instance for a named value that cannot be cast to the target type.
		/// </summary>
		public InvalidTypeCastException(string name, Type targetType)
				: base($"Cannot cast value \"{name}\" to type \"{targetType}\".") {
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
