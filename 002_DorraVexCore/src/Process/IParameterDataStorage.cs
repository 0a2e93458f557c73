/*
 * Parameter storage built on collection storage, adding per-instance parameter info, bulk saving
 * of parameter data against a schema, removal per process, and reads of a single path.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Common;
	using Store;

	interface IParameterDataStorage : ICollectionDataStorage
	{
		IDictionary<string, ProcessParameterInfo> GetParametersInfo(Guid processUId, BaseProcessSchema baseProcessSchema);

		void SaveParameterData(Guid processUId, BaseProcessSchema baseProcessSchema, IReadOnlyCollection<ParameterData> parametersData);

		void RemoveParametersData(Guid processUId);

		Option<object> GetParameterData(Guid processUId, string path, BaseProcessSchema baseProcessSchema);
	}
}
