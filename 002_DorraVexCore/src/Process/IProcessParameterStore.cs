namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Common;

	/// <summary>
	/// The storage of process schema parameter values.
	/// </summary>
	public interface IProcessParameterStore
	{
		/// <summary>
		/// Returns the set of parameter info paths for a process instance.
		/// </summary>
		HashSet<string> GetParameterInfoPathes(Guid processUId);

		/// <summary>
		/// Find returns no info when the path is missing, while GetParameterInfo is the strict
		/// lookup.
		/// </summary>
		ProcessParameterInfo FindParameterInfo(Guid processUId, string parameterPath);

		ProcessParameterInfo GetParameterInfo(Guid processUId, string parameterPath);

		/// <summary>
		/// Saves the info of many paths at once; SaveParameterInfo saves one path.
		/// </summary>
		void SaveParametersInfo(Guid processUId, IDictionary<string, ProcessParameterInfo> pathParametersInfo);

		void SaveParameterInfo(Guid processUId, string parameterPath, ProcessParameterInfo parameterInfo);

		/// <summary>
		/// Removes the parameter info of the instance; the values themselves go through
		/// RemoveParameterValues.
		/// </summary>
		void RemoveParametersInfo(Guid processUId);

		/// <summary>
		/// Returns the parameter map info of the process, keyed by path.
		/// </summary>
		Dictionary<string, ProcessParameterInfo> GetParametersMapInfo(Guid processUId);
		/// <summary>
		/// Returns a collection of paths to the parameters of the process.
		/// </summary>
		/// <param name="processUId">Process instance identifier.</param>
		HashSet<string> GetProcessParameterPathes(Guid processUId);

		/// <summary>
		/// Sets the <see langword="string"/> value of the parameter.
		/// </summary>
		/// <param name="processUId">Process instance identifier.</param>
		/// <param name="parameterPath">Parameter path.</param>
		/// <param name="value">Parameter value.</param>
		void SetParameterValue(Guid processUId, string parameterPath, string value);

		/// <summary>
		/// Sets the <see cref="Guid"/> value of the parameter.
		/// </summary>
		/// <param name="processUId">Process instance identifier.</param>
		/// <param name="parameterPath">Parameter path.</param>
		/// <param name="value">Parameter value.</param>
		void SetParameterValue(Guid processUId, string parameterPath, Guid value);

		/// <summary>
		/// Sets the <see langword="int"/> value of the parameter.
		/// </summary>
		/// <param name="processUId">Process instance identifier.</param>
		/// <param name="parameterPath">Parameter path.</param>
		/// <param name="value">Parameter value.</param>
		void SetParameterValue(Guid processUId, string parameterPath, int value);

		/// <summary>
		/// Sets the <see langword="decimal"/> value of the parameter.
		/// </summary>
		/// <param name="processUId">Process instance identifier.</param>
		/// <param name="parameterPath">Parameter path.</param>
		/// <param name="value">Parameter value.</param>
		void SetParameterValue(Guid processUId, string parameterPath, decimal value);

		/// <summary>
		/// Sets the <see langword="double"/> value of the parameter.
		/// </summary>
		/// <param name="processUId">Process instance identifier.</param>
		/// <param name="parameterPath">Parameter path.</param>
		/// <param name="value">Parameter value.</param>
		void SetParameterValue(Guid processUId, string parameterPath, double value);

		/// <summary>
		/// Sets the <see cref="Enum"/> value of the parameter.
		/// </summary>
		/// <param name="processUId">Process instance identifier.</param>
		/// <param name="parameterPath">Parameter path.</param>
		/// <param name="value">Parameter value.</param>
		void SetParameterValue(Guid processUId, string parameterPath, Enum value);

		/// <summary>
		/// Sets the <see cref="DateTime"/> value of the parameter.
		/// </summary>
		/// <param name="processUId">Process instance identifier.</param>
		/// <param name="parameterPath">Parameter path.</param>
		/// <param name="value">Parameter value.</param>
		void SetParameterValue(Guid processUId, string parameterPath, DateTime value);

		/// <summary>
		/// Sets the <see langword="bool"/> value of the parameter.
		/// </summary>
		/// <param name="processUId">Process instance identifier.</param>
		/// <param name="parameterPath">Parameter path.</param>
		/// <param name="value">Parameter value.</param>
		void SetParameterValue(Guid processUId, string parameterPath, bool value);

		/// <summary>
		/// Sets the <see cref="LocalizableString"/> value of the parameter.
		/// </summary>
		/// <param name="processUId">Process instance identifier.</param>
		/// <param name="parameterPath">Parameter path.</param>
		/// <param name="value">Parameter value.</param>
		void SetParameterValue(Guid processUId, string parameterPath, LocalizableString value);

		/// <summary>
		/// Sets the <see cref="ISerializableObject"/> value of the parameter.
		/// </summary>
		/// <param name="processUId">Process instance identifier.</param>
		/// <param name="parameterPath">Parameter path.</param>
		/// <param name="value">Parameter value.</param>
		void SetParameterValue(Guid processUId, string parameterPath, ISerializableObject value);

		/// <summary>
		/// Generic overload used when none of the typed overloads above applies.
		/// </summary>
		void SetParameterValue<T>(Guid processUId, string parameterPath, T value);

		/// <summary>
		/// Returns the value of the parameter. If the <see langword="string"/> parameter no exists,
		/// method returns <see langword="false"/>.
		/// </summary>
		/// <param name="processUId">Process instance identifier.</param>
		/// <param name="parameterPath">Parameter path.</param>
		/// <param name="value">Parameter value.</param>
		bool TryGetParameterValue(Guid processUId, string parameterPath, out string value);

		/// <summary>
		/// Returns the value of the parameter. If the <see cref="Guid"/> parameter no exists,
		/// method returns <see langword="false"/>.
		/// </summary>
		/// <param name="processUId">Process instance identifier.</param>
		/// <param name="parameterPath">Parameter path.</param>
		/// <param name="value">Parameter value.</param>
		bool TryGetParameterValue(Guid processUId, string parameterPath, out Guid value);

		/// <summary>
		/// Returns the value of the parameter. If the <see langword="int"/> parameter no exists,
		/// method returns <see langword="false"/>.
		/// </summary>
		/// <param name="processUId">Process instance identifier.</param>
		/// <param name="parameterPath">Parameter path.</param>
		/// <param name="value">Parameter value.</param>
		bool TryGetParameterValue(Guid processUId, string parameterPath, out int value);

		/// <summary>
		/// Returns the value of the parameter. If the <see langword="decimal"/> no exists,
		/// method returns <see langword="false"/>.
		/// </summary>
		/// <param name="processUId">Process instance identifier.</param>
		/// <param name="parameterPath">Parameter path.</param>
		/// <param name="value">Parameter value.</param>
		bool TryGetParameterValue(Guid processUId, string parameterPath, out decimal value);

		/// <summary>
		/// Returns the value of the parameter. If the <see langword="double"/> parameter no exists,
		/// method returns <see langword="false"/>.
		/// </summary>
		/// <param name="processUId">Process instance identifier.</param>
		/// <param name="parameterPath">Parameter path.</param>
		/// <param name="value">Parameter value.</param>
		bool TryGetParameterValue(Guid processUId, string parameterPath, out double value);

		/// <summary>
		/// Returns the value of the parameter. If the <see cref="Enum"/> parameter no exists,
		/// method returns <see langword="false"/>.
		/// </summary>
		/// <param name="processUId">Process instance identifier.</param>
		/// <param name="parameterPath">Parameter path.</param>
		/// <param name="value">Parameter value.</param>
		bool TryGetParameterValue(Guid processUId, string parameterPath, out Enum value);

		/// <summary>
		/// Returns the value of the parameter. If the <see cref="DateTime"/> parameter no exists,
		/// method returns <see langword="false"/>.
		/// </summary>
		/// <param name="processUId">Process instance identifier.</param>
		/// <param name="parameterPath">Parameter path.</param>
		/// <param name="value">Parameter value.</param>
		bool TryGetParameterValue(Guid processUId, string parameterPath, out DateTime value);

		/// <summary>
		/// Returns the value of the parameter. If the <see langword="bool"/> parameter no exists,
		/// method returns <see langword="false"/>.
		/// </summary>
		/// <param name="processUId">Process instance identifier.</param>
		/// <param name="parameterPath">Parameter path.</param>
		/// <param name="value">Parameter value.</param>
		bool TryGetParameterValue(Guid processUId, string parameterPath, out bool value);

		/// <summary>
		/// Returns the value of the parameter. If the parameter no exists,
		/// method returns <see langword="false"/>.
		/// </summary>
		/// <param name="processUId">Process instance identifier.</param>
		/// <param name="parameterPath">Parameter path.</param>
		/// <param name="value">Parameter value.</param>
		bool TryGetParameterValue(Guid processUId, string parameterPath, out LocalizableString value);

		/// <summary>
		/// Deletes the values of the parameter.
		/// </summary>
		/// <param name="processUId">Process instance identifier.</param>
		void RemoveParameterValues(Guid processUId);

		/// <summary>
		/// Returns the value of the parameter.
		/// </summary>
		/// <param name="processUId">Process instance identifier.</param>
		/// <param name="parameterPath">Parameter path.</param>
		object FindParameterValue(Guid processUId, string parameterPath);

		/// <summary>
		/// Gets the value of the process schema parameter.
		/// </summary>
		/// <param name="processUId">Process instance identifier.</param>
		/// <param name="parameterPath">Parameter path.</param>
		object GetParameterValue(Guid processUId, string parameterPath);

		/// <summary>
		/// Checks if the specified process parameter path is present in schema instance data.
		/// </summary>
		/// <param name="processUId">Process instance identifier.</param>
		/// <param name="parameterPath">Parameter path.</param>
		/// <returns><c>true</c> if successful; otherwise, <c>false</c>.</returns>
		bool ContainsParameterPath(Guid processUId, string parameterPath);
	}
}
