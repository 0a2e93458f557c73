namespace DorraVex.ServiceBus.Abstractions
{
	using System;
	using DorraVex.ServiceBus;

	/// <summary>
	/// Context in which messages are sent to the bus.
	/// </summary>
	[Serializable]
	public class SendContext
	{

		#region Constructors: Public

		public SendContext(UserContext userContext) {
			UserContext = userContext ?? throw new ArgumentNullException(nameof(userContext));
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// The user on whose behalf the messages are sent.
		/// </summary>
		public UserContext UserContext { get; }

		#endregion

	}
}
