namespace DorraVex.Core
{
	using System;

	#region Class: MimeTypeResult

	/// <summary>
	/// Result of the detection of a MIME type: the type, or the error that stopped the detection.
	/// </summary>
	public class MimeTypeResult
	{

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance with the detected type.
		/// </summary>
		public MimeTypeResult(string type) {
			Type = type;
		}

		/// <summary>
		/// Initializes a new instance with the type to use and the error of the detection.
		/// </summary>
		public MimeTypeResult(string type, Exception error) : this(type) {
			Error = error;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets the MIME type.
		/// </summary>
		public string Type { get; }

		/// <summary>
		/// Gets the error of the detection, or null.
		/// </summary>
		public Exception Error { get; }

		/// <summary>
		/// Gets whether the detection failed.
		/// </summary>
		public bool HasError => Error != null;

		#endregion

	}

	#endregion

}
