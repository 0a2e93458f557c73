namespace DorraVex.Core
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Process;

	#region Class: ProcessInteractionManager

	/// <summary>
	/// Collects the execution data (the pages of the user tasks) that the processes of a user connection send,
	/// for the caller that asked for it with <see cref="CollectExecutionData"/>.
	/// </summary>
	internal class ProcessInteractionManager : IProcessInteractionManager
	{

		#region Class: ExecutionDataProvider

		/// <summary>
		/// Gathers the execution data sent while it is not disposed.
		/// </summary>
		private class ExecutionDataProvider : IProcessExecutionDataProvider
		{

			private readonly ProcessInteractionManager _manager;

			internal ExecutionDataProvider(ProcessInteractionManager manager, bool force) {
				_manager = manager;
				Force = force;
			}

			internal bool Force { get; }

			internal List<string> ExecutionData { get; } = new List<string>();

			/// <inheritdoc />
			public string GetExecutionData() {
				return ExecutionData.LastOrDefault();
			}

			/// <inheritdoc />
			public void Dispose() {
				_manager._providers.Remove(this);
			}

		}

		#endregion

		#region Fields: Private

		private readonly List<ExecutionDataProvider> _providers = new List<ExecutionDataProvider>();

		#endregion

		#region Properties: Public

		/// <inheritdoc />
		public bool ForceCollectExecutionData => _providers.Any(provider => provider.Force);

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public void SendExecutionData(Guid userId, Guid rootProcessUId, string executionData) {
			foreach (ExecutionDataProvider provider in _providers) {
				provider.ExecutionData.Add(executionData);
			}
		}

		/// <inheritdoc />
		public void ElementNotificationChanged(ProcessElementNotification notification, EntityChangeType changeType) {
			CommonProcessUtilities.ProcessLog.DebugFormat("Notification {0} of process element: {1}",
				notification.Id, changeType);
		}

		/// <inheritdoc />
		public void ProcessElementCompleted(ProcessActivity element) {
			CommonProcessUtilities.ProcessLog.DebugFormat("Process element {0} completed", element.UId);
		}

		/// <inheritdoc />
		public IProcessExecutionDataProvider CollectExecutionData(bool force) {
			var provider = new ExecutionDataProvider(this, force);
			_providers.Add(provider);
			return provider;
		}

		#endregion

	}

	#endregion

}
