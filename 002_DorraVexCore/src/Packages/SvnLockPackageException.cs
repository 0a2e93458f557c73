namespace DorraVex.Core.Packages
{
	using System;
	using System.Runtime.Serialization;

	#region Class: SvnLockPackageException

	/// <summary>
	/// An element of a locked package cannot be unlocked.
	/// </summary>
	[Serializable]
	public class SvnLockPackageException : Exception
	{

		#region Constructors: Public

		/// <summary>
		/// Creates an exception with the given message.
		/// </summary>
		public SvnLockPackageException(string message) : base(message) {
		}

		#endregion

		#region Constructors: Protected

		/// <summary>
		/// Restores a serialized exception.
		/// </summary>
		protected SvnLockPackageException(SerializationInfo info, StreamingContext context) : base(info, context) {
		}

		#endregion

	}

	#endregion

}
