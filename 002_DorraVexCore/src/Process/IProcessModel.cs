namespace DorraVex.Core.Process
{
	using System;
	using DorraVex.Core.Entities;

	/// <summary>
	/// Represents interface of process model.
	/// </summary>
	public interface IProcessModel
	{
		/// <summary>
		/// Gets method of script task.
		/// </summary>
		/// <param name="methodName">Method name.</param>
		/// <returns>Method of script task.</returns>
		Func<ProcessExecutingContext, bool> GetScriptTaskMethod(string methodName);

		/// <summary>
		/// Gets method which execute after activity save.
		/// </summary>
		/// <param name="methodName">Method name.</param>
		/// <returns>Method of script task.</returns>
		Action<Entity> GetAfterActivitySaveMethod(string methodName);
	}
}
