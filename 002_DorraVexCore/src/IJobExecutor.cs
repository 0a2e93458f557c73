namespace DorraVex.Core
{
	using System.Collections.Generic;

	/// <summary>
	/// Базовый объект для выполнения заданий.
	/// </summary>
	public interface IJobExecutor
	{
		/// <summary>
		/// Runs the job under the given connection. The parameters are those passed when the job
		/// was scheduled.
		/// </summary>
		void Execute(UserConnection userConnection, IDictionary<string, object> parameters);
	}
}
