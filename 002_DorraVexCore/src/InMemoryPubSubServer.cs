/*
 * In-process publish/subscribe. Publish queues a channel-and-payload message on an unbounded
 * channel. One background loop, started by the constructor, reads the messages in order and calls
 * every handler subscribed to that channel name. Handlers are kept in a concurrent bag, so a
 * handler subscribed twice is called twice and call order is not fixed. Dispose stops the queue
 * and drops all subscriptions.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading.Channels;
using System.Threading.Tasks;
using Common.Logging;

namespace DorraVex.Core
{
	using DorraVex.Common;

	internal class InMemoryPubSubServer : IPubSubServer, IDisposable
	{
		private readonly ILog _logger;

		private readonly ConcurrentDictionary<string, ConcurrentBag<Action<string, string>>> _handlers =
			new ConcurrentDictionary<string, ConcurrentBag<Action<string, string>>>();

		private readonly Channel<Message> _messagesChannel;

		internal InMemoryPubSubServer(ILog logger) {
			_logger = logger;
			_messagesChannel = Channel.CreateUnbounded<Message>(new UnboundedChannelOptions {
				AllowSynchronousContinuations = false,
				SingleReader = true,
				SingleWriter = true
			});
			Task.Run(HandleMessages);
			_logger.Info("InMemoryPubSubServer started.");
		}

		public InMemoryPubSubServer() : this(LogManager.GetLogger<InMemoryPubSubServer>()) {
		}

		/// <summary>
		/// A failing handler is logged as a warning and does not stop the other handlers or the
		/// loop.
		/// </summary>
		private void InvokeHandler(Action<string, string> handler, Message message) {
			if (_logger.IsDebugEnabled) {
				_logger.Debug($"Executing handler {handler.GetHashCode()} for {message.Channel} channel");
			}
			try {
				handler(message.Channel, message.Payload);
			} catch (Exception e) {
				_logger.Warn($"Channel: {message.Channel} Message: {message.Payload}", e);
			}
		}

		private async Task HandleMessages() {
			ChannelReader<Message> reader = _messagesChannel.Reader;
			// Ends once Dispose has completed the writer and every queued message has been read.
			while (await reader.WaitToReadAsync()) {
				Message message = await reader.ReadAsync();
				// Messages for a channel with no subscribers are read and dropped; ToArray takes a
				// snapshot, so handlers added during dispatch wait for the next message.
				if (_handlers.TryGetValue(message.Channel, out ConcurrentBag<Action<string, string>> handlers)) {
					foreach (Action<string, string> handler in handlers.ToArray()) {
						InvokeHandler(handler, message);
					}
				}
			}
			_logger.Info("InMemoryPubSubServer stopped.");
		}

		private class Message
		{
			public Message(string channel, string payload) {
				Channel = channel;
				Payload = payload;
			}

			public string Channel { get; }

			public string Payload { get; }
		}

		public void Dispose() {
			// Handlers are cleared right away, so messages still queued at completion find no
			// handlers.
			_messagesChannel.Writer.Complete();
			_handlers.Clear();
		}

		public void Publish(string channel, string message) {
			ValidateUtilities.CheckArgumentNullOrEmpty(channel, nameof(channel));
			ValidateUtilities.CheckArgumentNull(message, nameof(message));
			// On an unbounded channel, TryWrite fails only once the writer is completed, for
			// example after Dispose; the message is then lost and a warning is logged.
			if (!_messagesChannel.Writer.TryWrite(new Message(channel, message))) {
				_logger.Warn($"Publish attempt to {channel} failed. Message: {message}");
			}
		}

		public void Subscribe(string channel, Action<string, string> handler) {
			ValidateUtilities.CheckArgumentNullOrEmpty(channel, nameof(channel));
			ValidateUtilities.CheckArgumentNull(handler, nameof(handler));
			
			ConcurrentBag<Action<string, string>> handlers =
				_handlers.GetOrAdd(channel, _ => new ConcurrentBag<Action<string, string>>());
			handlers.Add(handler);
			
			if (_logger.IsDebugEnabled) {
				// Frame 1 is the caller of Subscribe, logged to show where the subscription came
				// from.
				string methodName = new StackFrame(1).GetMethod()?.Name;
				_logger.Debug($"Handler {handler.GetHashCode()} subscribed to {channel} from {methodName}");
			}
		}
	}
}
