namespace CyviVan.Messaging.MessageBus
{

	/// <summary>
	/// Creates message buses for a send context.
	/// </summary>
	public interface IBusFactory<in TSendContext>
	{

		#region Methods: Public

		/// <summary>
		/// Returns the bus that sends in the context.
		/// </summary>
		IBus Create(TSendContext sendContext);

		#endregion

	}
}
