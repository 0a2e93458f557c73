namespace DorraVex.Core
{
	using global::Common.Logging;

	#region Class: AuthenticationLog

	/// <summary>
	/// Log of sign-in and session events.
	/// </summary>
	public static class AuthenticationLog
	{

		#region Properties: Public

		/// <summary>
		/// The logger named "Authentication".
		/// </summary>
		public static ILog Logger { get; } = LogManager.GetLogger("Authentication");

		#endregion

	}

	#endregion

}
