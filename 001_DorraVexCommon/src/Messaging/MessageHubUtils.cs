/*
 * Gives IMessageHub a void Publish that hands a delegate calling PublishAsync to AsyncPump.Run.
 */
using System;
using System.Threading.Tasks;
using DorraVex.Common.Threading;

namespace DorraVex.Common.Messaging
{
	public static class MessageHubUtils
	{
		public static void Publish<TNotification>(this IMessageHub source, TNotification notification)
			where TNotification : INotification
		{
			// The lambda defers PublishAsync until AsyncPump invokes it.
			Func<Task> func = () => source.PublishAsync(notification);
			AsyncPump.Run(func);
		}
	}
}
