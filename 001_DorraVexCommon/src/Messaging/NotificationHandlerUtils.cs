/*
 * Gives any INotificationHandler a void Handle that passes a delegate calling HandleAsync to
 * AsyncPump.Run, returning no Task to the caller.
 */
using System;
using System.Threading.Tasks;
using DorraVex.Common.Threading;

namespace DorraVex.Common.Messaging
{
	public static class NotificationHandlerUtils
	{
		public static void Handle<TNotification>(this INotificationHandler<TNotification> source,
			TNotification notification)
			where TNotification : INotification
		{
			Func<Task> func = () => source.HandleAsync(notification);
			AsyncPump.Run(func);
		}
	}
}
