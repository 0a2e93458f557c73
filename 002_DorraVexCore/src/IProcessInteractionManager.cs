/*
 * Declares the internal contract for process interaction. It sends execution data for a user and
 * root process, and reacts to notification changes and completed elements. CollectExecutionData
 * returns a disposable data provider.
 */
namespace DorraVex.Core
{
	using System;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Process;

	internal interface IProcessInteractionManager
	{

		bool ForceCollectExecutionData { get; }

		void SendExecutionData(Guid userId, Guid rootProcessUId, string executionData);

		void ElementNotificationChanged(ProcessElementNotification notification, EntityChangeType changeType);

		void ProcessElementCompleted(ProcessActivity element);

		/// <summary>
		/// The force flag pairs with the ForceCollectExecutionData property above.
		/// </summary>
		IProcessExecutionDataProvider CollectExecutionData(bool force);
	}
}
