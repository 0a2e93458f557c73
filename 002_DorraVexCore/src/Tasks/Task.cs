using System;
using DorraVex.Core.DI;

namespace DorraVex.Core.Tasks
{

	/// <summary>
	/// Представляет класс для работы с фоновыми задачами.
	/// </summary>
	/// <value>Фоновые задачи.</value>
	public static class Task
	{

		#region Properties: Internal

		/// <summary>
		/// Resolved from the container on first use, not at type load. The setter allows another
		/// runner to be put in place before first use.
		/// </summary>
		internal static Lazy<ITaskRunner> TaskRunner { get; set; } =
			new Lazy<ITaskRunner>(CoreApiContainer.Resolve<ITaskRunner>);

		#endregion

		#region Methods: Public

		/// <summary>
		/// Запускает указанную задачу.
		/// </summary>
		/// <typeparam name="TTask">Тип задачи.</typeparam>
		/// <typeparam name="TParameters">Тип параметров.</typeparam>
		/// <param name="parameters">Параметры.</param>
		public static void StartNew<TTask, TParameters>(TParameters parameters)
			where TTask : class, IBackgroundTask<TParameters>
		{
			// Resolves the runner if needed, then hands the task type and parameters to it.
			TaskRunner.Value.Run<TTask, TParameters>(parameters);
		}

		/// <summary>
		/// Запускает указанную задачу, которая требует пользовательского подключения.
		/// </summary>
		/// <typeparam name="TTask">Тип задачи.</typeparam>
		/// <typeparam name="TParameters">Тип параметров.</typeparam>
		/// <param name="parameters">Параметры.</param>
		public static void StartNewWithUserConnection<TTask, TParameters>(TParameters parameters)
			where TTask : class, IBackgroundTask<TParameters>, IUserConnectionRequired
		{
			// Limited by constraint to tasks that declare they need a user connection; the runner
			// supplies that connection.
			TaskRunner.Value.RunWithUserConnection<TTask, TParameters>(parameters);
		}

		#endregion

	}

}
