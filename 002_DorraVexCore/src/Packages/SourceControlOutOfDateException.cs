namespace DorraVex.Core.Packages
{
	using System;
	using System.Runtime.Serialization;

	#region Class: SourceControlOutOfDateException

	/// <summary>
	/// The working copy is older than the source control head.
	/// </summary>
	[Serializable]
	public class SourceControlOutOfDateException : SourceControlOperationException
	{

		#region Constructors: Public

		/// <summary>
		/// Creates an exception with the given message.
		/// </summary>
		public SourceControlOutOfDateException(string message) : base(message) {
		}

		#endregion

		#region Constructors: Protected

		/// <summary>
		/// Restores a serialized exception.
		/// </summary>
		protected SourceControlOutOfDateException(SerializationInfo info, StreamingContext context) : base(info, context) {
		}

		#endregion

	}

	#endregion

}
