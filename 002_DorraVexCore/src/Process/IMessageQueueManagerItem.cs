namespace DorraVex.Core.Process
{
	using System;

	/// <summary>
	/// Queue endpoint that raises events for received messages and for receive errors.
	/// </summary>
	public interface IMessageQueueManagerItem : IDisposable
	{
		/// <summary>
		/// Fires when message is received.
		/// </summary>
		event Action<TaskServiceQueueItem> ReceiveMessage;

		/// <summary>
		/// Fires when receiving process error.
		/// </summary>
		event Action<string> Error;

		/// <summary>
		/// Priority defaults to zero when it is not given.
		/// </summary>
		void Send(TaskServiceQueueItem message, byte priority = 0);
	}
}
