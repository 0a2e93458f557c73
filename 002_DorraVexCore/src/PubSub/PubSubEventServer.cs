/*
 * Connects typed events to a publish/subscribe server that works with string channels. Publish
 * sends an event as JSON on a channel named after the event type's full name. SubscribeHandlers
 * subscribes each handler once for each IPubSubEventHandler<T> interface it implements, turns
 * incoming JSON back into T and calls that interface's Handle.
 */
namespace DorraVex.Core.PubSub
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Linq.Expressions;
	using DorraVex.Common;
	using Newtonsoft.Json;

	internal class PubSubEventServer : IPubSubEventPublisher, IPubSubEventSubscriber
	{
		private readonly IPubSubServer _server;
		private readonly IList<IPubSubEventHandler> _handlers;

		public PubSubEventServer(
			IPubSubServer server,
			IList<IPubSubEventHandler> handlers)
		{
			_server = server;
			_handlers = handlers;
		}

		/// <summary>
		/// Compiles a delegate that casts the handler to IPubSubEventHandler&lt;messageType&gt; and
		/// the message to messageType, then calls Handle. The delegate is built once per
		/// subscription, so each message is dispatched without a reflection invoke.
		/// </summary>
		private static Action<IPubSubEventHandler, object> BuildHandler(Type messageType) {
			ParameterExpression handlerParam = Expression.Parameter(typeof(IPubSubEventHandler), "handler");
			ParameterExpression eventParam = Expression.Parameter(typeof(object), "msg");
			Type typeGeneric = typeof(IPubSubEventHandler<>).MakeGenericType(messageType);
			return Expression
				.Lambda<Action<IPubSubEventHandler, object>>(
					Expression
						.Call(
							Expression.Convert(handlerParam, typeGeneric),
							typeGeneric.GetMethod("Handle"),
							Expression.Convert(eventParam, messageType)),
					handlerParam, eventParam)
				.Compile();
		}

		/// <summary>
		/// Both publishing and subscribing use Type.FullName, so an event reaches only
		/// subscriptions for that exact type, not its base types or interfaces.
		/// </summary>
		private static string GetChannelName(Type eventType) {
			return eventType.FullName;
		}

		private void Subscribe(IPubSubEventHandler handler, Type messageType) {
			var messageHandler = BuildHandler(messageType);
			var messageChannel = GetChannelName(messageType);
			_server.Subscribe(messageChannel, (channelName, serializedMessage) => {
				var message = JsonConvert.DeserializeObject(serializedMessage, messageType);
				messageHandler(handler, message);
			});
		}

		public void SubscribeHandlers() {
			foreach (var handler in _handlers) {
				handler.GetType().GetInterfaces()
					.Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IPubSubEventHandler<>))
					.Select(item => item.GetGenericArguments()[0])
					.ForEach(messageType => Subscribe(handler, messageType));
			}
		}

		public void Publish<TEvent>(TEvent eventData) {
			var serializedEventData = JsonConvert.SerializeObject(eventData);
			var channelName = GetChannelName(typeof(TEvent));
			_server.Publish(channelName, serializedEventData);
		}

	}

}
