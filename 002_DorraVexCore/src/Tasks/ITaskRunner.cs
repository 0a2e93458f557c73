namespace DorraVex.Core.Tasks
{
	using System.Threading.Tasks;

	/// <summary>
	/// Интерфейс, содержащий методы для запуска подготовленных фоновых задач
	/// <br/>
	/// <br/>
	/// <br/>Подготовленные фоновые задачи, содержащие методы интерфейса <see cref="IBackgroundTask{TParameters}"/>,
	/// выполняются в отдельных потоках. Таким образом, для выполнения задачи не требуется отдельный скрипт или обработчик. <br/>
	/// <br/>
	/// <br/>Пример использования методов: 
	/// <br/>
	/// <code language="cs">
	/// // Подготовка параметров задачи
	/// 	private void PrepareReadOnlySessionMode()
	/// 	{
	/// 		new ReadOnlySessionStateTask(userConnection)
	/// 		.SetSessionState(true)
	/// 		.WithConnectionString(userConnection.ConnectionString)
	/// 		.WithInitializingComponents(ClassManager.GetRequiredClasses())
	/// 		.RunBackgroundTask();
	/// 	}
	///	// Класс, описывающий параметры задачи
	///	public sealed class ReadOnlySessionStateTask : IBackgroundTask&lt;ReadOnlySessionStateParameters&gt;
	///	{
	///		public ReadOnlySessionStateTask(UserConnection userConnection)
	///		{
	///			_userConnection = userConnection;
	///		}
	///
	///		// Класс, описывающий параметры фоновой задачи
	///		private class ReadOnlySessionStateParameters
	///		{
	///			public ReadOnlySessionStateParameters(bool sessionState, string connectionString, 
	///				InitializingComponent[] initializingComponents)
	///			{
	///				SessionState = sessionState;
	///				ConnectionString = connectionString;
	///				InitializingComponents = initializingComponents;
	///			}
	///
	///			public bool SessionState { get; }
	///			public string ConnectionString { get; }
	///			public InitializingComponent[] InitializingComponents { get; }
	///		}
	///
	///		// Метод, выполняющий фоновую задачу
	///		public void Run(ReadOnlySessionStateParameters parameters)
	///		{
	///			InitializeComponents(parameters.InitializingComponents);
	///			InitializeUserConnectionWithModifiedConnectionString(parameters.ConnectionString);
	///			SetSessionMode(parameters.SessionState);
	///		}
	///	}
	///	// Запуск фоновой задачи
	/// 	private void RunBackgroundTask(ReadOnlySessionStateParameters parameters) {
	/// 		Task.Factory.StartNew((parameters) =&gt;
	/// 			Run((ReadOnlySessionStateParameters)parameters), parameters);
	/// 	}
	/// </code>
	/// </summary>
	public interface ITaskRunner
	{

		/// <summary>
		/// Запускает подготовленную фоновую задачу в асинхронном режиме
		/// </summary>
		/// <typeparam name="TTask">Тип задачи</typeparam>
		/// <typeparam name="TParameters">Параметры задачи</typeparam>
		/// <param name="parameters">Подготовленные параметры для задачи</param>
		void Run<TTask, TParameters>(TParameters parameters)
			where TTask : class, IBackgroundTask<TParameters>;

		/// <summary>
		/// Запускает подготовленную фоновую задачу c разрешенной настройкой подключения пользователя в асинхронном режиме
		/// </summary>
		/// <typeparam name="TTask">Тип задачи</typeparam>
		/// <typeparam name="TParameters">Параметры задачи</typeparam>
		/// <param name="parameters">Подготовленные параметры для задачи</param>
		void RunWithUserConnection<TTask, TParameters>(TParameters parameters)
			where TTask : class, IBackgroundTask<TParameters>, IUserConnectionRequired;
	}
}
