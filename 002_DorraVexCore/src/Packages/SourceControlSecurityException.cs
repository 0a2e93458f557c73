namespace DorraVex.Core.Packages
{
	using System;
	using System.Runtime.Serialization;

	#region Class: SourceControlSecurityException

	/// <summary>
	/// The source control refused the credentials.
	/// </summary>
	[Serializable]
	public class SourceControlSecurityException : SourceControlOperationException
	{

		#region Constructors: Public

		/// <summary>
		/// Creates an exception with the given message.
		/// </summary>
		public SourceControlSecurityException(string message) : base(message) {
		}

		#endregion

		#region Constructors: Protected

		/// <summary>
		/// Restores a serialized exception.
		/// </summary>
		protected SourceControlSecurityException(SerializationInfo info, StreamingContext context) : base(info, context) {
		}

		#endregion

	}

	#endregion

}
