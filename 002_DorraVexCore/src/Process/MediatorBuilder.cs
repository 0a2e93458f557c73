/*
 * Files each handler under every IHandler<T> interface it implements, then builds a mediator. For
 * Send<T>, the mediator calls every handler registered for exactly T, in the order they were
 * registered.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	internal class MediatorBuilder
	{
		private readonly Dictionary<Type, List<object>> _handlersByMessageType =
			new Dictionary<Type, List<object>>();

		public void Register<THandler>(THandler handler)
		{
			// Uses the runtime type, so a handler passed in as a base type still registers for all
			// of its IHandler interfaces; registering the same object twice delivers each message
			// to it twice.
			var interfaces = handler.GetType().GetInterfaces()
				.Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IHandler<>));
			foreach (Type i in interfaces)
			{
				Type messageType = i.GetGenericArguments().First();
				if (!_handlersByMessageType.TryGetValue(messageType, out List<object> handlers))
				{
					handlers = new List<object>();
					_handlersByMessageType[messageType] = handlers;
				}
				handlers.Add(handler);
			}
		}

		public IMediator Build()
		{
			// The mediator shares this builder's dictionary, so handlers registered after Build
			// still receive messages.
			return new Mediator(_handlersByMessageType);
		}

		private class Mediator : IMediator
		{
			private readonly Dictionary<Type, List<object>> _handlersByMessageType;

			public Mediator(Dictionary<Type, List<object>> handlersByMessageType)
			{
				_handlersByMessageType = handlersByMessageType;
			}

			public void Send<TMessage>(TMessage message)
			{
				// The lookup uses the static TMessage, and a type with no handlers is a silent
				// no-op.
				if (!_handlersByMessageType.TryGetValue(typeof(TMessage), out List<object> handlers))
				{
					return;
				}
				foreach (object handler in handlers)
				{
					((IHandler<TMessage>)handler).Receive(message);
				}
			}
		}
	}
}
