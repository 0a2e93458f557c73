/*
 * One test resolves the publish/subscribe server from CoreApiContainer and subscribes three
 * handlers on two GUID-named channels, then publishes to each channel. It then publishes a
 * ProcessCancelRequestedEvent through the event publisher and waits for it on the process event
 * bridge. Each handler completes a TaskCompletionSource, and every wait is bounded to five
 * seconds, so a lost message fails the test instead of hanging it.
 */
namespace DorraVex.Tests.PubSub
{
	using System;
	using System.Threading.Tasks;
	using DorraVex.Core;
	using DorraVex.Core.DI;
	using DorraVex.Core.Process;
	using DorraVex.Core.PubSub;
	using Xunit;

	/// <summary>
	/// The in-process publish/subscribe server of the container: string channels, and the typed events that
	/// travel over them to the registered handlers.
	/// </summary>
	public class PubSubServerTests
	{

		[Fact]
		public async Task Publish_ReachesTheSubscribersOfItsChannelOnly_TypedEventsReachTheirHandler() {
			var server = CoreApiContainer.Resolve<IPubSubServer>();
			// Fresh GUID names keep subscriptions from other tests off these channels.
			string channel = "Test_" + Guid.NewGuid();
			string otherChannel = "Test_" + Guid.NewGuid();
			// RunContinuationsAsynchronously keeps the awaiting test code off the thread that
			// delivers the message.
			var first = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
			var second = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
			var other = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
			// Handlers get the channel name and the message; this one records both, e.g. channel +
			// ":node1".
			server.Subscribe(channel, (name, message) => first.TrySetResult(name + ":" + message));
			server.Subscribe(channel, (name, message) => second.TrySetResult(message));
			server.Subscribe(otherChannel, (name, message) => other.TrySetResult(message));
			server.Publish(channel, "node1");
			Assert.Equal(channel + ":node1", await first.Task.WaitAsync(TimeSpan.FromSeconds(5)));
			Assert.Equal("node1", await second.Task.WaitAsync(TimeSpan.FromSeconds(5)));
			// Had the first publish reached otherChannel, TrySetResult would already hold "node1"
			// and the next assert would fail; this is how channel separation is checked.
			server.Publish(otherChannel, "end");
			Assert.Equal("end", await other.Task.WaitAsync(TimeSpan.FromSeconds(5)));

			var bridge = CoreApiContainer.Resolve<IProcessEventBridge>();
			var cancelRequested = new TaskCompletionSource<ProcessCancelRequestedEvent>(
				TaskCreationOptions.RunContinuationsAsynchronously);
			Action<ProcessCancelRequestedEvent> onCancelRequested = eventData => cancelRequested.TrySetResult(eventData);
			bridge.ProcessCancelRequested += onCancelRequested;
			try {
				Guid processUId = Guid.NewGuid();
				CoreApiContainer.Resolve<IPubSubEventPublisher>().Publish(new ProcessCancelRequestedEvent(processUId, true));
				ProcessCancelRequestedEvent received = await cancelRequested.Task.WaitAsync(TimeSpan.FromSeconds(5));
				Assert.Equal(processUId, received.ProcessUId);
				Assert.True(received.IsForSubProcess);
			} finally {
				// Detaches the handler even when the wait fails, so it does not stay on the
				// container's bridge after the test.
				bridge.ProcessCancelRequested -= onCancelRequested;
			}
		}

	}
}
