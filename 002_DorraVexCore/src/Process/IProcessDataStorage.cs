/*
 * Persists runtime state of process instances on top of parameter and collection storage: element
 * data, process data, listeners, intermediate events and completion info. Each kind of data is
 * registered first and updated later. Element data is read back per process, and process data as a
 * dictionary keyed by id. Deletion comes in two forms: one that runs through the caller's
 * DBExecutor, and a forced one that returns a sequence of ids.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Store;

	interface IProcessDataStorage : IParameterDataStorage, ICollectionDataStorage
	{
		void Register(ProcessElementData data);

		void Update(ProcessElementData data);

		ProcessElementsData GetProcessElementsData(Guid processUId);
		
		void Register(ProcessData data);

		bool Register(ProcessListenerData listenerData, bool checkElementExist);

		void Update(ProcessData data, UserConnection userConnection);

		IDictionary<Guid, ProcessData> GetProcessData(Guid processUId);

		[Obsolete("7.18.4 | Method is not in use and will be removed in upcoming releases. Use GetProcessData method instead")]
		bool TryGetProcessData(Guid processUId, out ProcessData processData);

		/// <summary>
		/// Maps an element unique id to the id of its process.
		/// </summary>
		Guid GetProcessId(Guid elementUId);

		ProcessElementCompletionInfo GetElementCompletionInfo(Guid processElementUId);

		IList<ProcessIntermediateEventData> GetProcessIntermediateEvents(string signal);

		[Obsolete("7.18.4 | Method is not in use and will be removed in upcoming releases")]
		IDictionary<Guid, ProcessElementToDoData> GetProcessElementsToDo(IList<Guid> elementIds);
		
		void RemoveProcessListener(string entitySchemaName, string entitySchemaPrimaryColumnName, Guid entityId, Guid processElementUId, EntityChangeType entityChangeType, DBExecutor dbExecutor);

		void DeleteProcessData(Guid processId, DBExecutor dbExecutor);

		IEnumerable<Guid> ForceDeleteProcessData(Guid processId);
		
		IList<Guid> GetProcessIds(Guid entitySchemaUId, Guid recordId, string managerName);

		IList<DorraVex.Core.Configuration.ProcessListener> GetProcessListeners(Guid entitySchemaUId, Guid recordId, EntityChangeType changeType, DBExecutor dbExecutor);
	}
}
