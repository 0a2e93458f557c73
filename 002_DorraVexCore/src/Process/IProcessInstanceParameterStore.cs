namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Common;
	using DorraVex.Core.Store;

	/// <summary>
	/// The storage of process schema parameter values.
	/// </summary>
	interface IProcessInstanceParameterStore
	{
		/// <summary>
		/// Process collections storage.
		/// </summary>
		IProcessCollectionStore CollectionStore { get; }

		/// <summary>
		/// Updates the value at a parameter map path.
		/// </summary>
		void UpdateParameterValue<TValue>(string parameterPath, TValue value);
		
		/// <summary>
		/// Sets the value of the process schema parameter.
		/// </summary>
		/// <typeparam name="TValue">The type of the parameter value.</typeparam>
		/// <param name="parameter">Process schema parameter.</param>
		/// <param name="schemaElementUId">Unique identifier schema element.</param>
		/// <param name="value">The value of the parameter.</param>
		[Obsolete("CRM-64066 | Method is not in use and will be removed in upcoming releases. Instead of use  UpdateParameterValue method")]
		void SetParameterValue<TValue>(ProcessSchemaParameter parameter, Guid schemaElementUId, TValue value);

		/// <summary>
		/// Sets the value at a parameter map path.
		/// </summary>
		void SetParameterValue<TValue>(string parameterPath, TValue value);

		/// <summary>
		/// Searches for the value of the process schema parameter.
		/// </summary>
		/// <param name="parameterPath">Parameter path schema.</param>
		/// <param name="value">Value of the process schema parameter.</param>
		/// <returns><c>true</c> if successful; otherwise, <c>false</c>.</returns>
		bool TryFindValue(string parameterPath, out object value);
		
		/// <summary>
		/// Returns value of process schema parameter.
		/// </summary>
		object FindParameterValue(string parameterPath);
		
		/// <summary>
		/// Looks up the value and asks for it as the given type.
		/// </summary>
		object FindParameterValue(string parameterPath, Type valueType);
		

		/// <summary>
		/// Gets the value of the process schema parameter.
		/// </summary>
		/// <param name="parameterPath">Parameter path schema.</param>
		object GetParameterValue(string parameterPath);

		/// <summary>
		/// Returns value of the parameter.
		/// </summary>
		/// <typeparam name="T">Parameter type.</typeparam>
		/// <param name="parameterPath">Parameter path schema.</param>
		/// <param name="value">Parameter value.</param>
		/// <returns><c>true</c> if successful; otherwise, <c>false</c>.</returns>
		bool TryGetParameterValue<T>(string parameterPath, out T value);
		
		/// <summary>
		/// Deletes the value of the process schema parameter.
		/// </summary>
		void RemoveParameterValues();
		
		/// <summary>
		/// Aligns the stored parameter map info with the given flow schema.
		/// </summary>
		void SynchronizeParametersMapInfo(FlowSchema flowSchema);
		
		/// <summary>
		/// Persists values and hands back a parameter store.
		/// </summary>
		IProcessParameterStore PersistParameterValuesOld();
		
		/// <summary>
		/// Persists values without returning a store.
		/// </summary>
		void PersistParameterValues();
		
		/// <summary>
		/// Switches to in-memory mode and returns the store used from then on.
		/// </summary>
		IProcessParameterStore EnterInMemoryMode();

		/// <summary>
		/// Checks contain the parameter mapping path in schema instance parameters mapping.
		/// </summary>
		/// <param name="parameterPath">The parameter mapping path in schema instance.</param>
		/// <returns><c>true</c> if successful; otherwise, <c>false</c>.</returns>
		bool GetContainsMapPath(string parameterPath);
		
		/// <summary>
		/// Returns method indicates the process parameter has value.
		/// </summary>
		bool GetHasValue(string parameterPath);
		
		/// <summary>
		/// Looks up parameter info by a value rather than by a path.
		/// </summary>
		ProcessParameterInfo FindParameterInfoByValue(string value);

		ProcessParameterInfo FindParameterInfo(string parameterPath);

		/// <summary>
		/// Get is the strict counterpart of FindParameterInfo.
		/// </summary>
		ProcessParameterInfo GetParameterInfo(string parameterPath);

		IDictionary<string, ProcessParameterInfo> GetParametersInfo();
	}
}
