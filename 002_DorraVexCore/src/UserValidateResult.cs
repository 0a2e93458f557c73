namespace DorraVex.Core
{

	#region Enum: UserValidateResult

	/// <summary>
	/// Result of the check of a user's login and password.
	/// </summary>
	public enum UserValidateResult
	{
		/// <summary>
		/// The login and password are valid.
		/// </summary>
		Success,

		/// <summary>
		/// The login is empty or no such user exists.
		/// </summary>
		InvalidLogin,

		/// <summary>
		/// The password is empty or wrong.
		/// </summary>
		InvalidPassword,

		/// <summary>
		/// The user is not active.
		/// </summary>
		Blocked
	}

	#endregion

}
