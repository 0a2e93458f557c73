/*
 * Serializable enumeration of task service queue item types, from Start through Cancel.
 */
namespace DorraVex.Core.Process
{
	using System;

	#region Enumeration: TaskServiceQueueItemType

	[Serializable]
	public enum TaskServiceQueueItemType
	{
		Start,
		Terminate,
		Execute,
		Completed,
		Failed,
		CheckGatewayConditions,
		Cancel
	}

	#endregion
}
