/*
 * Checks that the synchronous Handle and Publish calls on a handler block until its asynchronous
 * work has finished. It does this by asserting a flag that is set only after an awaited delay and
 * a yield.
 */
namespace DorraVex.Tests.Common
{
	using System.Threading;
	using System.Threading.Tasks;
	using DorraVex.Common.Messaging;
	using Xunit;

	public class MessagingTests
	{

		private class Ping : INotification
		{
			public bool Handled { get; set; }
		}

		private class SlowHandler : INotificationHandler<Ping>, IMessageHub
		{
			/// <summary>
			/// The flag is set only after the 50 ms delay and a yield, so a call that returned at
			/// the first await would leave it false.
			/// </summary>
			public async Task HandleAsync(Ping notification, CancellationToken cancellationToken = default) {
				await Task.Delay(50);
				await Task.Yield();
				notification.Handled = true;
			}

			public Task PublishAsync<TNotification>(TNotification notification,
					CancellationToken cancellationToken = default) where TNotification : INotification {
				// Publish is routed to HandleAsync, with the notification cast to Ping.
				return HandleAsync(notification as Ping, cancellationToken);
			}
		}

		[Fact]
		public void Handle_ReturnsAfterAsynchronousHandlerFinished() {
			var notification = new Ping();
			new SlowHandler().Handle(notification);
			Assert.True(notification.Handled);
		}

		[Fact]
		public void Publish_ReturnsAfterAsynchronousHandlerFinished() {
			var notification = new Ping();
			new SlowHandler().Publish(notification);
			Assert.True(notification.Handled);
		}

	}
}
