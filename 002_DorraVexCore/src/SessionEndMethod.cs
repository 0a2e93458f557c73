namespace DorraVex.Core
{

	#region Enum: SessionEndMethod

	/// <summary>
	/// How a user session ended; stored as a number in SysUserSession.SessionEndMethod.
	/// </summary>
	public enum SessionEndMethod
	{
		/// <summary>
		/// The system closed the session.
		/// </summary>
		SystemCloseSession,

		/// <summary>
		/// An administrator terminated the session.
		/// </summary>
		AdminTermination,

		/// <summary>
		/// The session was left open and closed as obsolete.
		/// </summary>
		Obsolete
	}

	#endregion

}
