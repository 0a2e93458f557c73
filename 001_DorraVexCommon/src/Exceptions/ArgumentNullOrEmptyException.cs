namespace DorraVex.Common
{
	using System;
	using System.Runtime.Serialization;

	#region Class: ArgumentNullOrEmptyException

	/// <summary>
	/// The exception thrown when an argument is null or empty.
	/// </summary>
	[Serializable]
	public class ArgumentNullOrEmptyException : ArgumentException
	{

		#region Constructors: Protected

		/// <summary>
		/// Initializes a new instance with serialized data.
		/// </summary>
		protected ArgumentNullOrEmptyException(SerializationInfo info, StreamingContext context) : base(info, context) {
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="ArgumentNullOrEmptyException"/> class.
		/// </summary>
		public ArgumentNullOrEmptyException() {
		}

		/// <summary>
		/// Initializes a new instance for the argument of the given name.
		/// </summary>
		public ArgumentNullOrEmptyException(string paramName) : base($"Argument \"{paramName}\" is null or empty.", paramName) {
		}

		/// <summary>
		/// Initializes a new instance with the given message for the argument of the given name.
		/// </summary>
		public ArgumentNullOrEmptyException(string message, string paramName) : base(message, paramName) {
		}

		/// <summary>
		/// Initializes a new instance for the argument of the given name with the inner exception.
		/// </summary>
		public ArgumentNullOrEmptyException(string paramName, Exception innerException)
				: base($"Argument \"{paramName}\" is null or empty.", paramName, innerException) {
		}

		#endregion

	}

	#endregion

}
