namespace DorraVex.Core.Packages
{
	using System;
	using System.Runtime.Serialization;

	#region Class: ForeignPackageException

	/// <summary>
	/// The element belongs to a package that the current maintainer cannot change.
	/// </summary>
	[Serializable]
	public class ForeignPackageException : Exception
	{

		#region Constructors: Public

		/// <summary>
		/// Creates an exception with the given message.
		/// </summary>
		public ForeignPackageException(string message) : base(message) {
		}

		#endregion

		#region Constructors: Protected

		/// <summary>
		/// Restores a serialized exception.
		/// </summary>
		protected ForeignPackageException(SerializationInfo info, StreamingContext context) : base(info, context) {
		}

		#endregion

	}

	#endregion

}
