namespace DorraVex.Core.Process
{
	using System;

	/// <summary>
	/// Script session.
	/// </summary>
	public interface IScriptSession : IDisposable
	{
		/// <summary>
		/// Execute dynamic code and return result.
		/// </summary>
		/// <typeparam name="T">Execution result type.</typeparam>
		/// <param name="expression">Dynamic code.</param>
		/// <returns>Execution result.</returns>
		T Eval<T>(string expression);

		/// <summary>
		/// Execute dynamic code and return result.
		/// </summary>
		/// <param name="expression">Dynamic code.</param>
		/// <param name="resultType">Execution result type</param>
		/// <returns>Execution result.</returns>
		object Eval(string expression, Type resultType = null);

		/// <summary>
		/// Set variable value.
		/// </summary>
		/// <param name="name">Variable name.</param>
		/// <param name="value">Variable value.</param>
		void SetVariable(string name, object value);

		/// <summary>
		/// Set variable value.
		/// </summary>
		/// <param name="name">Variable name.</param>
		/// <param name="value">Variable value.</param>
		/// <param name="type">Variable type.</param>
		void SetVariable(string name, object value, Type type);

		/// <summary>
		/// Add additional reference.
		/// </summary>
		/// <param name="type">Type.</param>
		void AddReference(Type type);

		/// <summary>
		/// Validate expression.
		/// </summary>
		/// <param name="expression">Expression.</param>
		/// <param name="resultType">Result type.</param>
		void Validate(string expression, Type resultType);
	}
}
