namespace DorraVex.Common
{
	using System;
	using System.Runtime.Serialization;

	#region Class: ArgumentMismatchItemsCountException

	/// <summary>
	/// The exception thrown when an argument has a wrong count of items.
	/// </summary>
	[Serializable]
	public class ArgumentMismatchItemsCountException : ArgumentException
	{

		#region Constructors: Protected

		/// <summary>
		/// Initializes a new instance with serialized data.
		/// </summary>
		protected ArgumentMismatchItemsCountException(SerializationInfo info, StreamingContext context) : base(info, context) {
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="ArgumentMismatchItemsCountException"/> class.
		/// </summary>
		public ArgumentMismatchItemsCountException() {
		}

		/// <summary>
		/// Initializes a new instance for the argument of the given name.
		/// </summary>
		public ArgumentMismatchItemsCountException(string paramName) : base($"Argument \"{paramName}\" has a wrong count of items.", paramName) {
		}

		/// <summary>
		/// Initializes a new instance with the given message for the argument of the given name.
		/// </summary>
		public ArgumentMismatchItemsCountException(string message, string paramName) : base(message, paramName) {
		}

		/// <summary>
		/// Initializes a new instance for the argument of the given name with the inner exception.
		/// </summary>
		public ArgumentMismatchItemsCountException(string paramName, Exception innerException)
				: base($"Argument \"{paramName}\" has a wrong count of items.", paramName, innerException) {
		}

		#endregion

	}

	#endregion

}
