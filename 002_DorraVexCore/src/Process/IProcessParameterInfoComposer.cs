/*
 * Builds an updated parameter mapping from schema parameter info and current parameter info, each
 * keyed by parameter path.
 */
namespace DorraVex.Core.Process
{
	using System.Collections;
	using System.Collections.Generic;
	using DorraVex.Common;

	interface IProcessParameterInfoComposer
	{
		IDictionary<string, ProcessParameterInfo> ActualizeParameterMappingInfo(
			IDictionary<string, ProcessParameterInfo> schemaParametersInfo,
			IDictionary<string, ProcessParameterInfo> currentParametersInfo);
	}
}
