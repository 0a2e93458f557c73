namespace CyviVan.Messaging.MessageBus
{

	/// <summary>
	/// Message bus bound to the context it was created for.
	/// </summary>
	public interface IBus
	{

		#region Methods: Public

		/// <summary>
		/// Sends the message to the incoming queue of the application itself.
		/// </summary>
		void SendToIncoming<TMessage>(TMessage message) where TMessage : class;

		#endregion

	}
}
