namespace DorraVex.Core.Tasks
{
	using System;
	using DorraVex.Core.DI;
	using DorraVex.Core.Factories;
	using global::Common.Logging;

	#region Class: TaskRunner

	/// <summary>
	/// Runs background tasks on the thread pool; an error of a task is logged.
	/// </summary>
	internal class TaskRunner : ITaskRunner
	{

		#region Fields: Private

		private static readonly ILog _log = LogManager.GetLogger(typeof(TaskRunner));

		#endregion

		#region Methods: Private

		private static void Start<TParameters>(IBackgroundTask<TParameters> task, TParameters parameters) {
			System.Threading.Tasks.Task.Run(() => {
				try {
					task.Run(parameters);
				} catch (Exception e) {
					_log.Error($"Background task {task.GetType().FullName} failed", e);
				}
			});
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public void Run<TTask, TParameters>(TParameters parameters)
				where TTask : class, IBackgroundTask<TParameters> {
			Start(ClassFactory.Get<TTask>(), parameters);
		}

		/// <inheritdoc />
		/// <remarks>The task gets the user connection of the current scope, else the system user connection of the
		/// started application; without either it keeps its own.</remarks>
		public void RunWithUserConnection<TTask, TParameters>(TParameters parameters)
				where TTask : class, IBackgroundTask<TParameters>, IUserConnectionRequired {
			TTask task = ClassFactory.Get<TTask>();
			UserConnection userConnection = CoreApiContainer.Resolve<UserConnection>()
				?? CoreApiContainer.AppConnection?.SystemUserConnection;
			if (userConnection != null) {
				task.SetUserConnection(userConnection);
			}
			Start(task, parameters);
		}

		#endregion

	}

	#endregion

}
