namespace DorraVex.Common
{
	using System;
	using System.Runtime.Serialization;

	#region Class: ArgumentEmptyException

	/// <summary>
	/// The exception thrown when an argument is empty.
	/// </summary>
	[Serializable]
	public class ArgumentEmptyException : ArgumentException
	{

		#region Constructors: Protected

		/// <summary>
		/// Initializes a new instance with serialized data.
		/// </summary>
		protected ArgumentEmptyException(SerializationInfo info, StreamingContext context) : base(info, context) {
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="ArgumentEmptyException"/> class.
		/// </summary>
		public ArgumentEmptyException() {
		}

		/// <summary>
		/// Initializes a new instance for the argument of the given name.
		/// </summary>
		public ArgumentEmptyException(string paramName) : base($"Argument \"{paramName}\" is empty.", paramName) {
		}

		/// <summary>
		/// Initializes a new instance with the given message for the argument of the given name.
		/// </summary>
		public ArgumentEmptyException(string message, string paramName) : base(message, paramName) {
		}

		/// <summary>
		/// Initializes a new instance for the argument of the given name with the inner exception.
		/// </summary>
		public ArgumentEmptyException(string paramName, Exception innerException)
				: base($"Argument \"{paramName}\" is empty.", paramName, innerException) {
		}

		#endregion

	}

	#endregion

}
