namespace DorraVex.ServiceBus
{
	using System;

	/// <summary>
	/// The user on whose behalf a message is sent.
	/// </summary>
	[Serializable]
	public class UserContext
	{

		#region Constructors: Public

		public UserContext(string userName, string sessionId, string cultureName, Guid externalAccessId) {
			UserName = userName;
			SessionId = sessionId;
			CultureName = cultureName;
			ExternalAccessId = externalAccessId;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Context of no user, for messages that the application sends on its own behalf.
		/// </summary>
		public static UserContext Nobody { get; } = new UserContext(string.Empty, string.Empty, string.Empty, Guid.Empty);

		/// <summary>
		/// Name of the user.
		/// </summary>
		public string UserName { get; }

		/// <summary>
		/// Identifier of the user's session.
		/// </summary>
		public string SessionId { get; }

		/// <summary>
		/// Name of the user's culture.
		/// </summary>
		public string CultureName { get; }

		/// <summary>
		/// Identifier of the external access the user works through, or <see cref="Guid.Empty"/>.
		/// </summary>
		public Guid ExternalAccessId { get; }

		#endregion

	}
}
