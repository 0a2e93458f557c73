namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Common;

	/// <summary>
	/// Turns a process schema into a flow schema and resolves parameter map paths against it.
	/// </summary>
	interface IFlowSchemaGenerator
	{
		IReadOnlyList<ExpressionConverter> ExpressionConvertors { get; }

		FlowSchema Generate();

		IProcessElementMetaInfo GetParametrizedProcessSchemaElement(Guid schemaElementUId);
		
		IReadOnlyList<IProcessElementMetaInfo> GetParametrizedSchemaElements();
		
		/// <summary>
		/// Find returns no parameter when it is missing, while the Get overloads are the strict
		/// lookups.
		/// </summary>
		ProcessSchemaParameter FindProcessSchemaParameter(ProcessParameterMapInfo parameterMapInfo);
		
		ProcessSchemaParameter GetProcessSchemaParameter(string parameterMapPath);
		
		ProcessSchemaParameter GetProcessSchemaParameter(ProcessParameterMapInfo parameterMapInfo);
		
		/// <summary>
		/// The Try methods report failure through the return value instead of throwing.
		/// </summary>
		bool TryGetProcessItemName(string parameterMapPath, out string itemName);
		
		/// <summary>
		/// Generates without throwing and hands back the outcome in the generator result.
		/// </summary>
		bool TryGenerate(out FlowSchemaGeneratorResult generatorResult);

		/// <summary>
		/// Trying to get type for result element.
		/// </summary>
		/// <param name="schemaElementUId">Result element UID.</param>
		/// <param name="type">Result element type (if exists).</param>
		/// <returns>If type exists - true; otherwise - false.</returns>
		bool TryGetResultParameterValueType(Guid schemaElementUId, out Type type);
	}
}
