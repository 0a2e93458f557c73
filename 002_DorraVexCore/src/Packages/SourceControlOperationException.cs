namespace DorraVex.Core.Packages
{
	using System;
	using System.Runtime.Serialization;

	#region Class: SourceControlOperationException

	/// <summary>
	/// An operation of the source control failed.
	/// </summary>
	[Serializable]
	public class SourceControlOperationException : Exception
	{

		#region Constructors: Public

		/// <summary>
		/// Creates an exception with the given message.
		/// </summary>
		public SourceControlOperationException(string message) : base(message) {
		}

		/// <summary>
		/// Creates an exception with the given message and inner exception.
		/// </summary>
		public SourceControlOperationException(string message, Exception innerException)
			: base(message, innerException) {
		}

		#endregion

		#region Constructors: Protected

		/// <summary>
		/// Restores a serialized exception.
		/// </summary>
		protected SourceControlOperationException(SerializationInfo info, StreamingContext context) : base(info, context) {
		}

		#endregion

	}

	#endregion

}
