namespace DorraVex.Core.Configuration
{
	using System;
	using System.Runtime.Serialization;

	#region Class: SystemOperationRestrictedException

	/// <summary>
	/// The exception thrown when a system operation is asked for on a connection whose system
	/// operations are restricted.
	/// </summary>
	[Serializable]
	public class SystemOperationRestrictedException : Exception
	{

		#region Constructors: Protected

		/// <summary>
		/// Initializes a new instance with serialized data.
		/// </summary>
		protected SystemOperationRestrictedException(SerializationInfo info, StreamingContext context)
			: base(info, context) {
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance with the default message.
		/// </summary>
		public SystemOperationRestrictedException()
			: base("System operations are restricted for the current connection.") {
		}

		/// <summary>
		/// Initializes a new instance with the given message.
		/// </summary>
		public SystemOperationRestrictedException(string message)
			: base(message) {
		}

		#endregion

	}

	#endregion

}
