namespace DorraVex.Core.Packages
{
	using System;
	using System.Runtime.Serialization;

	#region Class: SourceControlLockException

	/// <summary>
	/// An item of the source control is locked by another user.
	/// </summary>
	[Serializable]
	public class SourceControlLockException : SourceControlOperationException
	{

		#region Constructors: Public

		/// <summary>
		/// Creates an exception with the given message.
		/// </summary>
		public SourceControlLockException(string message) : base(message) {
		}

		/// <summary>
		/// Creates an exception with the given message, item and lock owner.
		/// </summary>
		public SourceControlLockException(string message, string itemName, string userName) : base(message) {
			ItemName = itemName;
			UserName = userName;
		}

		#endregion

		#region Constructors: Protected

		/// <summary>
		/// Restores a serialized exception.
		/// </summary>
		protected SourceControlLockException(SerializationInfo info, StreamingContext context) : base(info, context) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Name of the locked item.
		/// </summary>
		public string ItemName { get; }

		/// <summary>
		/// Name of the user who holds the lock.
		/// </summary>
		public string UserName { get; }

		#endregion

	}

	#endregion

}
