namespace DorraVex.Core.Process
{
	using System;

	/// <summary>
	/// The class to select flow service instance
	/// </summary>
	public interface IMessageQueueManager : IDisposable
	{
		/// <summary>
		/// Gets the instance of <see cref="IMessageQueueManagerItem"/>.
		/// </summary>
		IMessageQueueManagerItem FlowEngineInstance { get; }

		/// <summary>
		/// Gets the instance of <see cref="IMessageQueueManagerItem"/>.
		/// </summary>
		IMessageQueueManagerItem TaskExecutorInstance { get; }
		
		/// <summary>
		/// Gets the value, which shows, is external message queue shared.
		/// </summary>
		bool IsExternalQueue { get; }
	}
}
