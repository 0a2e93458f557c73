/*
 * Emulates a message queue in process with two items wired to each other. Sending on the
 * flow-engine item raises ReceiveMessage on the task-executor item, and sending on the
 * task-executor item raises it on the flow-engine item. Both items are created lazily by their
 * properties.
 */
namespace DorraVex.Core.Process {
	using System;
	using DorraVex.Common;

	#region Class: QueueEmulator
	public class QueueEmulator : IMessageQueueManager
	{

		#region Properties: Public

		public IMessageQueueManagerItem FlowEngineInstance {			
			get {
				// Created on first read; each lambda looks up the other field only when a message
				// is sent, so both properties must have been read before either item sends.
				if (_flowEngineInstance == null) {
					InitializeFlowEngine();
				}
				return _flowEngineInstance;
			}
		}

		public IMessageQueueManagerItem TaskExecutorInstance {
			get {
				if (_taskExecutorInstance == null) {
					InitializeTaskExecutorTask();
				}
				return _taskExecutorInstance;
			}
		}

		/// <summary>
		/// Reports that messages never leave the process.
		/// </summary>
		public bool IsExternalQueue => false;

		#endregion

		#region Methods: Private

		private void InitializeFlowEngine() {
			_flowEngineInstance = 
				new QueueEmulatorItem((TaskServiceQueueItem message) => {
					// Sending from the flow engine raises ReceiveMessage on the task executor.
					_taskExecutorInstance.InvokeMessage(message);
				});
		}

		private void InitializeTaskExecutorTask() {
			_taskExecutorInstance =
				new QueueEmulatorItem((TaskServiceQueueItem message) => {
					_flowEngineInstance.InvokeMessage(message);
				});
		}

		#endregion

		#region Methods: IDisposable

		public void Dispose()
		{
		}

		#endregion

		#region Properties: Private

		private QueueEmulatorItem _flowEngineInstance;
		private QueueEmulatorItem _taskExecutorInstance;

		#endregion

	}

	public class QueueEmulatorItem : IMessageQueueManagerItem
	{
		private readonly Action<TaskServiceQueueItem> _sendMessageAction;

		#region Constructor: Public

		public QueueEmulatorItem(Action<TaskServiceQueueItem> sendMessageDel)
		{
			_sendMessageAction = sendMessageDel;
		}

		#endregion

		#region Events: Public

		public event Action<string> Error;
		private void OnError(string message) {
			if (Error == null) {
				// Raising with no subscribers throws instead of silently dropping the message;
				// OnReceiveMessage applies the same rule.
				throw new ArgumentNullOrEmptyException(string.Format(new LocalizableString("DorraVex.Core", "QueueEmulatorItem.Exception.SubscribersAreNotFound")));
			}
			Error(message);
		}

		public event Action<TaskServiceQueueItem> ReceiveMessage;
		private void OnReceiveMessage(TaskServiceQueueItem message) {
			if (ReceiveMessage == null) {
				throw new ArgumentNullOrEmptyException(string.Format(new LocalizableString("DorraVex.Core", "QueueEmulatorItem.Exception.SubscribersAreNotFound")));
			}
			ReceiveMessage(message);
		}
		
		public void InvokeMessage(TaskServiceQueueItem message) {
			OnReceiveMessage(message);
		}

		#endregion

		#region Methods: Public

		public void Dispose()
		{
		}

		/// <summary>
		/// The priority argument is accepted but has no effect; the message goes straight to the
		/// peer item's receive handler.
		/// </summary>
		public void Send(TaskServiceQueueItem message, byte priority = 0)
		{
			_sendMessageAction(message);
		}

		#endregion

	}

	#endregion
}
