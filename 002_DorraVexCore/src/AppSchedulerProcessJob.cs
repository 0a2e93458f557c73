namespace DorraVex.Core
{
	using System.Collections.Generic;
	using System.Linq;
	using Quartz;

	#region Class: AppSchedulerProcessJob

	/// <summary>
	/// Job that runs the business process named in its data, with the other data as parameter values.
	/// </summary>
	public class AppSchedulerProcessJob : AppSchedulerJob
	{

		#region Constants: Internal

		internal const string ProcessNameKey = "ProcessName";

		#endregion

		#region Methods: Protected

		/// <inheritdoc />
		protected override void Execute(UserConnection userConnection, JobDataMap dataMap,
				IDictionary<string, object> parameters) {
			string processName = dataMap.GetString(ProcessNameKey);
			IReadOnlyDictionary<string, string> parameterValues = parameters
				.Where(item => item.Key != ProcessNameKey)
				.ToDictionary(item => item.Key, item => item.Value?.ToString());
			userConnection.ProcessEngine.ProcessExecutor.Execute(processName, parameterValues);
		}

		#endregion

	}

	#endregion

}
