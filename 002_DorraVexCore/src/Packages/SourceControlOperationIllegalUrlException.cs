namespace DorraVex.Core.Packages
{
	using System;
	using System.Runtime.Serialization;

	#region Class: SourceControlOperationIllegalUrlException

	/// <summary>
	/// The source control address is not valid for the operation.
	/// </summary>
	[Serializable]
	public class SourceControlOperationIllegalUrlException : SourceControlOperationException
	{

		#region Constructors: Public

		/// <summary>
		/// Creates an exception with the given message.
		/// </summary>
		public SourceControlOperationIllegalUrlException(string message) : base(message) {
		}

		/// <summary>
		/// Creates an exception with the given message and source control address.
		/// </summary>
		public SourceControlOperationIllegalUrlException(string message, string url) : base(message) {
			Url = url;
		}

		#endregion

		#region Constructors: Protected

		/// <summary>
		/// Restores a serialized exception.
		/// </summary>
		protected SourceControlOperationIllegalUrlException(SerializationInfo info, StreamingContext context) : base(info, context) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Source control address.
		/// </summary>
		public string Url { get; }

		#endregion

	}

	#endregion

}
