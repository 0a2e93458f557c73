namespace DorraVex.Core.PubSub
{

	/// <summary>
	/// Handler of events published through <see cref="IPubSubEventPublisher"/>; it handles the events of the
	/// types given by its <see cref="IPubSubEventHandler{TEvent}"/> interfaces.
	/// </summary>
	internal interface IPubSubEventHandler
	{
	}

	/// <summary>
	/// Interface for handling events.
	/// </summary>
	/// <typeparam name="TEvent">The type of event that should be handled.</typeparam>
	internal interface IPubSubEventHandler<in TEvent>
		: IPubSubEventHandler
	{
		#region Methods: Public

		/// <summary>
		/// Handle the event.
		/// </summary>
		/// <param name="eventData">The event data.</param>
		void Handle(TEvent eventData);
		#endregion
	}
}
