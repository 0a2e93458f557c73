/*
 * Internal contract that publishes event data of any type parameter.
 */
namespace DorraVex.Core.PubSub
{

	internal interface IPubSubEventPublisher
	{

		#region Methods: Public

		void Publish<TEvent>(TEvent eventData);

		#endregion

	}
}
