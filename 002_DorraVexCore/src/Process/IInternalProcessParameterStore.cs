/*
 * Internal extension of the parameter store that writes values and parameter info directly and
 * records two path sets per process instance, one of parameter paths and one of parameter-info
 * paths. It also removes values for selected paths. GetParametersInfo returns the info keyed by
 * path and takes a process schema.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Common;
	using Store;

	interface IInternalProcessParameterStore : IProcessParameterStore
	{
		void InternalSetParameterValue<T>(Guid processUId, string parameterPath, T value);
		
		void SetProcessParameterPaths(Guid processUId, HashSet<string> parameterPaths);

		void SetParameterInfoPaths(Guid processUId, HashSet<string> parameterPaths);

		void InternalSaveParameterInfo(Guid processUId, string parameterPath, ProcessParameterInfo parameterInfo);
		
		Dictionary<string, ProcessParameterInfo> GetParametersInfo(Guid processUId, BaseProcessSchema schema);

		void RemoveParameterValues(Guid processUId, IEnumerable<string> parameterPaths);
	}
}
