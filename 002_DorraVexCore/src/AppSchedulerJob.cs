namespace DorraVex.Core
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using DorraVex.Core.DI;
	using Quartz;

	#region Class: AppSchedulerJob

	/// <summary>
	/// Job of <see cref="AppSchedulerWraper"/>: runs its work under the connection of the user the job was created
	/// for, or of the system user.
	/// </summary>
	public abstract class AppSchedulerJob : IJob
	{

		#region Constants: Internal

		internal const string WorkspaceNameKey = "WorkspaceName";
		internal const string UserNameKey = "UserName";
		internal const string IsSystemUserKey = "IsSystemUser";

		#endregion

		#region Fields: Private

		private static readonly string[] _serviceKeys = { WorkspaceNameKey, UserNameKey, IsSystemUserKey };

		#endregion

		#region Methods: Private

		private static UserConnection CreateUserConnection(AppConnection appConnection, string userName) {
			var userConnection = new UserConnection(appConnection);
			userConnection.Initialize();
			userConnection.Login(userName, null, false);
			return userConnection;
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Does the work of the job.
		/// </summary>
		/// <param name="userConnection">Connection of the job user.</param>
		/// <param name="dataMap">Data of the job.</param>
		/// <param name="parameters">Parameters of the job: its data without the service keys.</param>
		protected abstract void Execute(UserConnection userConnection, JobDataMap dataMap,
			IDictionary<string, object> parameters);

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public Task Execute(IJobExecutionContext context) {
			JobDataMap dataMap = context.MergedJobDataMap;
			AppConnection appConnection = CoreApiContainer.Resolve<AppConnection>()
				?? throw new InvalidOperationException("AppConnection is not registered in CoreApiContainer.");
			bool isSystemUser = dataMap.ContainsKey(IsSystemUserKey) && dataMap.GetBooleanValue(IsSystemUserKey);
			UserConnection userConnection = isSystemUser
				? appConnection.SystemUserConnection
				: CreateUserConnection(appConnection, dataMap.GetString(UserNameKey));
			Dictionary<string, object> parameters = dataMap
				.Where(item => !_serviceKeys.Contains(item.Key))
				.ToDictionary(item => item.Key, item => item.Value);
			try {
				Execute(userConnection, dataMap, parameters);
			} catch (Exception e) {
				throw new JobExecutionException(e);
			} finally {
				if (!isSystemUser) {
					userConnection.Close(SessionEndMethod.SystemCloseSession, false);
				}
			}
			return Task.CompletedTask;
		}

		#endregion

	}

	#endregion

}
