namespace DorraVex.Core
{
	using DorraVex.Common.Messaging;

	#region Class: MessageHub

	/// <summary>
	/// The application's message hub, which delivers notifications to the handlers that the container
	/// resolves.
	/// </summary>
	internal static class MessageHub
	{

		#region Properties: Public

		/// <summary>
		/// The shared instance.
		/// </summary>
		public static IMessageHub Instance { get; } = new MessageHubService();

		#endregion

	}

	#endregion

}
