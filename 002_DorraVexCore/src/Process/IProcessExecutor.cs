/*
 * Public entry point for running a process schema found by name, by caption or by unique id. Each
 * lookup has overloads that take string parameter values keyed by parameter name. Where results
 * are wanted, an overload either takes names of result parameters and returns a ProcessDescriptor,
 * or takes one result parameter name and returns its value as TResult. Cancellation is by process
 * id.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;

	public interface IProcessExecutor
	{
		ProcessDescriptor Execute(string processSchemaName);

		ProcessDescriptor Execute(string processSchemaName, IEnumerable<string> resultParameterNames);

		ProcessDescriptor Execute(string processSchemaName, IReadOnlyDictionary<string, string> parameterValues);

		ProcessDescriptor Execute(
			string processSchemaName,
			IReadOnlyDictionary<string, string> parameterValues,
			IEnumerable<string> resultParameterNames);

		/// <summary>
		/// The caller chooses TResult, and the named result parameter comes back as that type.
		/// </summary>
		TResult Execute<TResult>(string processSchemaName, string resultParameterName);

		TResult Execute<TResult>(
			string processSchemaName,
			string resultParameterName,
			IReadOnlyDictionary<string, string> parameterValues);

		ProcessDescriptor ExecuteByCaption(string processSchemaCaption);

		ProcessDescriptor ExecuteByCaption(
			string processSchemaCaption,
			IReadOnlyDictionary<string, string> parameterValues);

		TResult ExecuteByCaption<TResult>(string processSchemaCaption, string resultParameterName);

		TResult ExecuteByCaption<TResult>(
			string processSchemaCaption,
			string resultParameterName,
			IReadOnlyDictionary<string, string> parameterValues);

		ProcessDescriptor Execute(Guid processSchemaUId);

		ProcessDescriptor Execute(Guid processSchemaUId, IReadOnlyDictionary<string, string> parameterValues);

		ProcessDescriptor Execute(
			Guid processSchemaUId,
			IReadOnlyDictionary<string, string> parameterValues,
			IEnumerable<string> resultParameterNames);
		
		ProcessDescriptor Execute(Guid processSchemaUId, IEnumerable<string> resultParameterNames);

		TResult Execute<TResult>(Guid processSchemaUId, string resultParameterName);

		TResult Execute<TResult>(
			Guid processSchemaUId,
			string resultParameterName,
			IReadOnlyDictionary<string, string> parameterValues);
		
		/// <summary>
		/// Only cancellation carries the Async suffix; the run methods return a descriptor or a
		/// result.
		/// </summary>
		void CancelExecutionAsync(Guid processId);
	}
}
