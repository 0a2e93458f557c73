namespace DorraVex.Core.Packages
{
	using System;
	using System.Runtime.Serialization;

	#region Class: SvnLockException

	/// <summary>
	/// A package element cannot be locked in the source control.
	/// </summary>
	[Serializable]
	public class SvnLockException : Exception
	{

		#region Constructors: Public

		/// <summary>
		/// Creates an exception with the given message.
		/// </summary>
		public SvnLockException(string message) : base(message) {
		}

		#endregion

		#region Constructors: Protected

		/// <summary>
		/// Restores a serialized exception.
		/// </summary>
		protected SvnLockException(SerializationInfo info, StreamingContext context) : base(info, context) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Name of the locked schema.
		/// </summary>
		public string SchemaName { get; set; }

		/// <summary>
		/// Name of the user who holds the lock.
		/// </summary>
		public string UserName { get; set; }

		#endregion

	}

	#endregion

}
