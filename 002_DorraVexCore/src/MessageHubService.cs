/*
 * Publishes a notification to every handler registered in the core container for the
 * notification's runtime type. For each type, PublishAsync builds a compiled delegate that calls
 * the generic InvokeHandlers closed over that type, and caches it. This lets a type known only at
 * run time reach the static generic method without reflection on each call. InvokeHandlers
 * resolves all handlers and awaits them one after another; an exception from one handler is logged
 * and the remaining handlers still run.
 */
namespace DorraVex.Core {
	
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Linq.Expressions;
	using System.Reflection;
	using System.Threading;
	using System.Threading.Channels;
	using System.Threading.Tasks;
	using DorraVex.Common.Messaging;
	using DorraVex.Core.DI;
	using global::Common.Logging;

	internal class MessageHubService : IMessageHub {
		
		private readonly ConcurrentDictionary<Type, Func<HandlerArguments, Task>> _handlers =
			new ConcurrentDictionary<Type, Func<HandlerArguments, Task>>();

		/// <summary>
		/// Looked up by name among the static non-public methods; CreateInvocation closes it with
		/// MakeGenericMethod for each message type.
		/// </summary>
		private static readonly MethodInfo _genericInvocationHandler =
			typeof(MessageHubService).GetMethod(nameof(InvokeHandlers), BindingFlags.Static | BindingFlags.NonPublic);
		
		private static ILog _log;

		internal static ILog Log {
			// The logger is fetched on first use unless one has been assigned.
			get => _log ?? (_log = LogManager.GetLogger(nameof(MessageHubService)));
			set => _log = value;
		}

		private static async Task InvokeHandlers<TNotification>(HandlerArguments arguments)
			where TNotification : INotification {
			IEnumerable<INotificationHandler<TNotification>> handlers =
				CoreApiContainer.ResolveAll<INotificationHandler<TNotification>>();
			foreach (INotificationHandler<TNotification> handler in handlers) {
				try {
					await handler.HandleAsync((TNotification)arguments.Message, arguments.CancellationToken);
				} catch (Exception ex) {
					string message = $"An error occured while \"{handler.GetType().Name}\" " +
						$"is handling notification \"{typeof(TNotification).Name}\".";
					Log.Error(message, ex);
				}
			}
		}
		
		private Func<HandlerArguments, Task> CreateInvocation(Type messageType) {
			ParameterExpression messageInstanceExpression =
				Expression.Parameter(typeof(HandlerArguments), "arguments");
			Expression actualMessageExpression = Expression.Call(
				_genericInvocationHandler.MakeGenericMethod(messageType),
				messageInstanceExpression);
			Func<HandlerArguments, Task> result = 
				Expression.Lambda<Func<HandlerArguments, Task>>(actualMessageExpression, messageInstanceExpression)
					.Compile();
			return result;
		}
		
		public async Task PublishAsync<TNotification>(
				TNotification notification, CancellationToken cancellationToken)
			where TNotification : INotification {
			Func<HandlerArguments, Task> handler =
				_handlers.GetOrAdd(notification.GetType(), CreateInvocation);
			await handler(new HandlerArguments {
				Message = notification,
				CancellationToken = cancellationToken
			});
		}

		/// <summary>
		/// Bundles the message and the token into the single parameter the compiled lambda takes.
		/// </summary>
		private class HandlerArguments {
			public object Message { get; set; }
			public CancellationToken CancellationToken { get; set; }
		}
		
	}
	
}
