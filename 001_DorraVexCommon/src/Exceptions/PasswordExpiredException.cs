namespace DorraVex.Common
{
	using System;
	using System.Runtime.Serialization;

	#region Class: PasswordExpiredException

	/// <summary>
	/// The exception thrown when the user's password has expired or must be changed.
	/// </summary>
	[Serializable]
	public class PasswordExpiredException : Exception
	{

		#region Constructors: Protected

		/// <summary>
		/// Initializes a new instance with serialized data.
		/// </summary>
		protected PasswordExpiredException(SerializationInfo info, StreamingContext context) : base(info, context) {
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="PasswordExpiredException"/> class.
		/// </summary>
		public PasswordExpiredException() : this(false) {
		}

		/// <summary>
		/// Initializes a new instance; <paramref name="isReminding"/> tells that the password has not expired yet.
		/// </summary>
		public PasswordExpiredException(bool isReminding) : base("The password has expired and must be changed.") {
			IsReminding = isReminding;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Whether the password only comes close to its expiry.
		/// </summary>
		public bool IsReminding { get; }

		#endregion

	}

	#endregion

}
