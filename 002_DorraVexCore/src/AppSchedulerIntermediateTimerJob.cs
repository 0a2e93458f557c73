namespace DorraVex.Core
{
	using System;
	using System.Collections.Generic;
	using Quartz;

	#region Class: AppSchedulerIntermediateTimerJob

	/// <summary>
	/// Job of an intermediate timer of a business process: completes the waiting timer element.
	/// </summary>
	public class AppSchedulerIntermediateTimerJob : AppSchedulerJob
	{

		#region Constants: Internal

		internal const string ProcessElementUIdKey = "ProcessElementUId";

		#endregion

		#region Methods: Protected

		/// <inheritdoc />
		protected override void Execute(UserConnection userConnection, JobDataMap dataMap,
				IDictionary<string, object> parameters) {
			var processElementUId = new Guid(dataMap.GetString(ProcessElementUIdKey));
			userConnection.ProcessEngine.CompleteExecuting(processElementUId);
		}

		#endregion

	}

	#endregion

}
