/*
 * Stores links between process instances and entity records: listeners on entity changes,
 * registration and existence checks of process and entity pairs, removal of those links per
 * process, dashboard items for a record, and to-do data for elements.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Core.Entities;

	using DorraVex.Common;

	interface IProcessEntityDataStorage
	{
		void SetProcessListener(EntityProcessListenerData listenerData, UserConnection userConnection);

		IList<DashboardItem> GetDashboardItems(int rowCount, Guid entitySchemaUId, Guid entityId, Guid cultureId);

		bool GetIsProcessEntityExist(Guid processId, Guid entitySchemaUId, Guid entityId);

		void RegisterProcessEntity(Guid processId, Guid entitySchemaUId, Guid entityId, Guid userId, string primaryDisplayColumnValue);

		void RemoveProcessEntities(Guid processUId);

		IDictionary<Guid, ProcessElementToDoData> GetProcessElementsToDo(IList<Guid> elementIds);
	}
}
