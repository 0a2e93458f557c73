using System.Threading;
using System.Threading.Tasks;

namespace DorraVex.Common.Messaging
{
	/// <summary>
	/// Handles notifications of one type.
	/// </summary>
	/// <typeparam name="TNotification">Notification type.</typeparam>
	public interface INotificationHandler<in TNotification>
		where TNotification : INotification
	{
		/// <summary>
		/// Handles the notification.
		/// </summary>
		Task HandleAsync(TNotification notification, CancellationToken cancellationToken = default);
	}
}
