/*
 * Reads and changes whether a process, keyed by its system schema id, is enabled; enabling and
 * disabling take a user connection.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;

	internal interface IBaseProcessSchemaSettingsHelper
	{
		
		bool GetIsProcessEnabled(Guid sysSchemaId);

		
		IDictionary<Guid, Guid> GetDisabledProcesses();
		
		void EnableProcess(UserConnection userConnection, Guid sysSchemaId);

		
		void DisableProcess(UserConnection userConnection, Guid sysSchemaId);
	}
}
