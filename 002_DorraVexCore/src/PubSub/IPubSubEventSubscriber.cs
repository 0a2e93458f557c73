/*
 * Internal contract with one parameterless method that subscribes event handlers.
 */
namespace DorraVex.Core.PubSub
{
	internal interface IPubSubEventSubscriber
	{
		#region Methods: Public

		void SubscribeHandlers();

		#endregion
	}
}
