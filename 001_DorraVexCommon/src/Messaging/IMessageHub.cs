using System.Threading;
using System.Threading.Tasks;

namespace DorraVex.Common.Messaging
{
	/// <summary>
	/// Delivers notifications to their handlers.
	/// </summary>
	public interface IMessageHub
	{
		/// <summary>
		/// Publishes the notification to every handler of its type.
		/// </summary>
		Task PublishAsync<TNotification>(TNotification notification, CancellationToken cancellationToken = default)
			where TNotification : INotification;
	}
}
