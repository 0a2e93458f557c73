/*
 * Runs a scheduled job by loading the executor type named in the job data, creating it through the
 * class factory and handing it the remaining parameters.
 */
namespace DorraVex.Core
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Core.Factories;
	using Quartz;

	#region Class: AppSchedulerClassJob

	/// <summary>
	/// Job that runs the <see cref="IJobExecutor"/> class named in its data.
	/// </summary>
	public class AppSchedulerClassJob : AppSchedulerJob
	{

		#region Constants: Internal

		internal const string ClassNameKey = "ClassName";

		#endregion

		#region Methods: Protected

		/// <inheritdoc />
		protected override void Execute(UserConnection userConnection, JobDataMap dataMap,
				IDictionary<string, object> parameters) {
			string className = dataMap.GetString(ClassNameKey);
			// The class name is dropped from the parameters so that the executor receives only its
			// own values.
			parameters.Remove(ClassNameKey);
			// Passing true makes an unknown name throw; the base job wraps that in a
			// JobExecutionException.
			Type type = Type.GetType(className, true);
			var executor = (IJobExecutor)ClassFactory.Get(type);
			executor.Execute(userConnection, parameters);
		}

		#endregion

	}

	#endregion

}
