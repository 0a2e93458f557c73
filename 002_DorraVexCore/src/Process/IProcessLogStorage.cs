/*
 * Writes the process log: it registers process and element entries, getting a DateTime back for
 * each, and updates them. It also forces status changes for a process or its elements, sets status
 * by schema or for a list of processes, and reads multi-instance statistics.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	
	interface IProcessLogStorage
	{
		void UpdateProcessStatusBySchemaId(Guid processSchemaId, ProcessStatus status);
		
		void UpdateProcessesStatus(IEnumerable<Guid> processIds, ProcessStatus status);

		void ForceUpdateProcessElementsStatus(ProcessElementLog elementLog);

		DateTime Register(ProcessElementLog elementLog);
		
		DateTime Register(ProcessLog logItem);

		void Update(ProcessElementLog elementLog);

		IEnumerable<Guid> ForceUpdateProcessLog(Guid processId, ProcessStatus processStatus);

		void Update(ProcessLog processLog);

		IEnumerable<Guid> SetRootProcessLogStatus(ProcessLog processLog);
		
		Dictionary<Guid, MultiInstanceProcessLogStatistics> GetMultiInstanceProcessLogStatistic(Guid sysProcessLogId);
	}
}
