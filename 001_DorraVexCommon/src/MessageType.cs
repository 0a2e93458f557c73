namespace DorraVex.Common
{

	#region Enum: Public

	/// <summary>
	/// Kind of a message.
	/// </summary>
	public enum MessageType
	{

		/// <summary>
		/// Error.
		/// </summary>
		Error = 0,

		/// <summary>
		/// Warning.
		/// </summary>
		Warning = 1,

		/// <summary>
		/// Information.
		/// </summary>
		Information = 2,

		/// <summary>
		/// Information.
		/// </summary>
		Info = Information,

		/// <summary>
		/// Message meant for the user.
		/// </summary>
		UserType = 3
	}

	#endregion

}
