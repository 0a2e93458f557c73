namespace DorraVex.Core.Process
{
	using System;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Store;

	/// <summary>
	/// Provides process parameters values.
	/// </summary>
	public interface IProcessParameterValueProvider
	{
		/// <summary>
		/// Get value of parameter by parameter map info.
		/// </summary>
		/// <param name="parameterMapInfo">Parameter map info.</param>
		/// <returns>Parameter value.</returns>
		object GetParameterValue(ProcessParameterMapInfo parameterMapInfo);
		
		/// <summary>
		/// Get value of parameter by parameter map info and detection flag process execution status.
		/// </summary>
		/// <param name="parameterMapInfo">Parameter map info.</param>
		/// <param name="isReExecution">Detection flag process execution status.</param>
		/// <returns>Parameter value.</returns>
		object GetParameterValue(ProcessParameterMapInfo parameterMapInfo, bool isReExecution);
		
		/// <summary>
		/// Get value of parameter by parameter map info, schema element and composite object.
		/// </summary>
		/// <param name="parameter">Parameter map info.</param>
		/// <param name="schemaElementUId">Schema element identifier.</param>
		/// <param name="compositeObject">Composit object.</param>
		/// <param name="isReExecution">Detection flag reexecution.</param>
		object GetParameterValue(ProcessSchemaParameter parameter, Guid schemaElementUId, object compositeObject, bool isReExecution);

		/// <summary>
		/// Calculate expression.
		/// </summary>
		/// <typeparam name="T">Expression result type.</typeparam>
		/// <param name="expressionText">Expression.</param>
		/// <returns>Calculation result.</returns>
		T EvalExpression<T>(string expressionText);
		
		/// <summary>
		/// Calculate expression.
		/// </summary>
		/// <param name="expressionText">Expression.</param>
		/// <param name="resultType">Requested type of expression result.</param>
		/// <returns>Calculation result.</returns>
		object EvalExpression(string expressionText, Type resultType);
		
		/// <summary>
		/// Calculate expression.
		/// </summary>
		/// <param name="expressionText">Expression.</param>
		/// <returns>Calculation result.</returns>
		object EvalExpression(string expressionText);
	}
}
