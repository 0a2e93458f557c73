/*
 * Builds the parameter info map for a running process from the schema's map and the current
 * runtime map. Only names present in the runtime map appear in the result. A name also found in
 * the schema gets a clone of the schema entry with the runtime flags merged in; any other name
 * keeps the runtime entry itself. With no schema map, the result is a copy of the runtime map.
 */
namespace DorraVex.Core.Process
{

	#region Using Directives

	using System.Collections.Generic;

	#endregion

	internal class ProcessParameterInfoComposer : IProcessParameterInfoComposer
	{
		#region Methods: Private

		/// <summary>
		/// Source and Value are taken from the runtime entry only when its Source differs. For
		/// example, with the same Source and values "a" (schema) and "b" (runtime), the result
		/// keeps "a". The three flags are always taken from the runtime entry.
		/// </summary>
		private static ProcessParameterInfo ApplyMerge(ProcessParameterInfo clonedSchemaParameterInfo, ProcessParameterInfo runtimeParameterInfo) {
			if (clonedSchemaParameterInfo.Source != runtimeParameterInfo.Source) {
				clonedSchemaParameterInfo.Source = runtimeParameterInfo.Source;
				clonedSchemaParameterInfo.Value = runtimeParameterInfo.Value;
			}
			clonedSchemaParameterInfo.IsNotActual = runtimeParameterInfo.IsNotActual;
			clonedSchemaParameterInfo.MustReadFromParameterStore = runtimeParameterInfo.MustReadFromParameterStore;
			clonedSchemaParameterInfo.HasCollectionWithOneElement = runtimeParameterInfo.HasCollectionWithOneElement;
			return clonedSchemaParameterInfo;
		}

		private static IDictionary<string, ProcessParameterInfo> ActualizeParametersInfo(IDictionary<string, ProcessParameterInfo> schemaParametersInfo, IDictionary<string, ProcessParameterInfo> currentParametersInfo)
		{
			var newParameterMappingInfo = new Dictionary<string, ProcessParameterInfo>();
			// A null runtime map gives an empty result, so schema-only parameters are never added.
			if (currentParametersInfo == null) {
				return newParameterMappingInfo;
			}
			foreach (KeyValuePair<string, ProcessParameterInfo> currentParameterInfo in currentParametersInfo) {
				string name = currentParameterInfo.Key;
				ProcessParameterInfo info = currentParameterInfo.Value;
				bool hasSchemaParameterInfo = schemaParametersInfo.TryGetValue(name, out ProcessParameterInfo schemaParameterInfo);
				if (hasSchemaParameterInfo) {
					// The schema entry is cloned so that the merge does not change the schema's
					// own map.
					ProcessParameterInfo clonedSchemaParameterInfo = schemaParameterInfo.Clone();
					newParameterMappingInfo[name] = ApplyMerge(clonedSchemaParameterInfo, info);
				} else {
					newParameterMappingInfo[name] = info;
				}
			}
			return newParameterMappingInfo;
		}

		#endregion

		#region Methods: Public
		
		public IDictionary<string, ProcessParameterInfo> ActualizeParameterMappingInfo(IDictionary<string, ProcessParameterInfo> schemaParametersInfo, IDictionary<string, ProcessParameterInfo> currentParametersInfo) {
			if (schemaParametersInfo != null) {
				return ActualizeParametersInfo(schemaParametersInfo, currentParametersInfo);
			}
			// The runtime entries are put into a new dictionary, but the ProcessParameterInfo
			// objects are not copied; a null runtime map makes the Dictionary constructor throw
			// ArgumentNullException.
			IDictionary<string, ProcessParameterInfo> dictionaryWithCurrentParameters = new Dictionary<string, ProcessParameterInfo>(currentParametersInfo);
			return dictionaryWithCurrentParameters;
		}
		
		#endregion
	}

}
