namespace DorraVex.Core
{
	using System;

	#region Interface: IPubSubServer

	/// <summary>
	/// Server of publish/subscribe messages by channel.
	/// </summary>
	public interface IPubSubServer
	{

		#region Methods: Public

		/// <summary>
		/// Publishes the message to the channel.
		/// </summary>
		/// <param name="channel">Channel name.</param>
		/// <param name="message">Message.</param>
		void Publish(string channel, string message);

		/// <summary>
		/// Subscribes the handler to the messages of the channel.
		/// </summary>
		/// <param name="channel">Channel name.</param>
		/// <param name="handler">Handler that receives the channel name and the message.</param>
		void Subscribe(string channel, Action<string, string> handler);

		#endregion

	}

	#endregion

}
