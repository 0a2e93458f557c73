using System;
using DorraVex.Core.Configuration;
using DorraVex.Core.DI;
using DorraVex.Core.PubSub;
using DorraVex.Core.Store;

namespace DorraVex.Core.Process
{
	#region Class: ProcessServiceProvider

	/// <summary>
	/// Провайдер сервисов процессов.
	/// </summary>
	public class ProcessServiceProvider : IProcessServiceProvider
	{

		#region Fields: Private

		/// <summary>
		/// Process-wide singleton, created lazily under double-checked locking. _isStarted is
		/// volatile so its state is visible across threads.
		/// </summary>
		private static ProcessServiceProvider _instance;
		private static readonly object _instanceLock = new object();
		private volatile bool _isStarted;
		private Func<string, UserConnection> _userConnectionFactory;
		private IFlowSchemaStateService _flowSchemaStateService;

		/// <summary>
		/// Publisher and bridge are resolved only on first use, and then only once for this
		/// instance.
		/// </summary>
		private readonly Lazy<IPubSubEventPublisher> _eventPublisher =
			new Lazy<IPubSubEventPublisher>(CoreApiContainer.Resolve<IPubSubEventPublisher>);

		private readonly Lazy<IProcessEventBridge> _eventBridge =
			new Lazy<IProcessEventBridge>(CoreApiContainer.Resolve<IProcessEventBridge>);

		/// <summary>
		/// Менеджер состояния экземпляров процессов.
		/// </summary>
		private static IProcessInstanceStateManager ProcessInstanceStateManager =>
			CoreApiContainer.Resolve<IProcessInstanceStateManager>();

		#endregion

		#region Constructors: Private

		private ProcessServiceProvider() { }

		#endregion

		#region Properties: Internal

		/// <summary>
		/// Сервис хранения состояния процедуры.
		/// </summary>
		internal IProcessComponentSetStateService InternalFlowEngineStateService { get; set; }

		#endregion

		#region Properties: Public

		/// <summary>
		/// Получает сервис хранения состояния процедуры.
		/// </summary>
		IProcessComponentSetStateService IProcessServiceProvider.InternalFlowEngineStateService =>
			InternalFlowEngineStateService;

		/// <summary>
		/// Получает сервис хранения состояния схемы процесса.
		/// </summary>
		IFlowSchemaStateService IProcessServiceProvider.FlowSchemaStateService => _flowSchemaStateService;

		/// <inheritdoc cref="IProcessServiceProvider.PubSubEventPublisher"/>
		IPubSubEventPublisher IProcessServiceProvider.PubSubEventPublisher =>
			_eventPublisher.Value;

		/// <inheritdoc cref="IProcessServiceProvider.ProcessEventBridge"/>
		IProcessEventBridge IProcessServiceProvider.ProcessEventBridge =>
			_eventBridge.Value;

		/// <inheritdoc cref="IProcessServiceProvider.AssignmentOptionsInitializerFactory" />
		Func<ProcessActivity, IAssignmentOptionsInitializer> IProcessServiceProvider.AssignmentOptionsInitializerFactory {
			get; set;
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Выполнить действие, используя указанное пользовательское подключение.
		/// </summary>
		/// <param name="userConnection">Пользовательское подключение.</param>
		/// <param name="action">Метод выполнения.</param>
		internal static void Execute(UserConnection userConnection, Action action) {
			// Starts the services with a factory that always returns the given connection, and
			// always stops them in finally. If the services were already started, StartServices
			// does nothing and the old factory stays in place.
			ProcessServiceProvider instance = GetInstance();

			try {
				instance.StartServices(userInfo => userConnection);
				action.Invoke();
			} finally {
				instance.StopServices();
			}
		}

		/// <summary>
		/// Запускает необходимые сервисы.
		/// </summary>
		/// <param name="stateService">Сервис хранения состояния схемы процесса.</param>
		/// <param name="queueManager">Менеджер сообщений</param>
		internal void StartServices<T>(T stateService, IMessageQueueManager queueManager = null)
			where T : IProcessComponentSetStateService, IFlowSchemaStateService {
			((IProcessServiceProvider)this).AssignmentOptionsInitializerFactory =
				CoreApiContainer.Resolve<Func<ProcessActivity, IAssignmentOptionsInitializer>>();
			// The same object serves as both the component-set state service and the flow schema
			// state service.
			InternalFlowEngineStateService = stateService;
			_flowSchemaStateService = stateService;
			_isStarted = true;
		}

		/// <summary>
		/// Восстанавливает выполнение экземпляра процесса по переданному состоянию.
		/// </summary>
		/// <param name="serializedData">Состояние выполнения экземпляра процесса.</param>
		/// <param name="userInfo">Информация о пользовательском подключении.</param>
		internal ProcessComponentSet RestoreProcess(string serializedData, string userInfo) {
			// Builds a connection from the saved user info and rebuilds the process from its
			// serialized state. This fails if StartServices was never called and no factory is
			// set.
			var userConnection = _userConnectionFactory.Invoke(userInfo);
			IProcessInstanceStateManager ism = ProcessInstanceStateManager;
			ism.Initialize(userConnection);
			return (ProcessComponentSet) ism.GetProcessByUId(serializedData, true);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Возвращает экземпляр провайдера сервисов процессов.
		/// </summary>
		public static ProcessServiceProvider GetInstance() {
			// Fast path that takes no lock once the instance exists.
			if (_instance != null) {
				return _instance;
			}
			lock (_instanceLock) {
				return _instance ?? (_instance = new ProcessServiceProvider());
			}
		}

		/// <summary>
		/// Запускает необходимые сервисы.
		/// </summary>
		/// <param name="userConnectionFactory">Фабрика создания пользовтаельского подключения.</param>
		public void StartServices(Func<string, UserConnection> userConnectionFactory) {
			// A second start, before StopServices has been called, has no effect.
			if (_isStarted) {
				return;
			}
			_userConnectionFactory = userConnectionFactory;
			// Called with null to get the service connection. With a null factory, the store
			// provider is given a null connection.
			var serviceUserConnection = _userConnectionFactory?.Invoke(null);
			Type type = typeof(SysPrcPersistentStore);
			var dbProvider = new PersistentStoreDBProvider(serviceUserConnection,
				type.Name);
			var stateService = new FlowEngineStateService(RestoreProcess,
				Store.Store.Cache, dbProvider);
			StartServices(stateService);
		}

		/// <summary>
		/// Останавливает сервисы.
		/// </summary>
		public void StopServices() {
			// Only clears the flag, so the next StartServices builds new services. The current
			// services stay assigned.
			_isStarted = false;
		}

		/// <summary>
		/// Создает экземпляр <see cref="ProcessComponentSet"/>.
		/// </summary>
		/// <param name="userConnection">Пользовательское подключение.</param>
		/// <param name="schema">Схема процесса.</param>
		public ProcessComponentSet CreateProcessComponentSet(UserConnection userConnection, BaseProcessSchema schema) {
			// The state service must also implement IProcessParameterStore, or this cast throws.
			return CreateProcessComponentSet(userConnection, schema, (IProcessParameterStore)InternalFlowEngineStateService);
		}

		/// <inheritdoc cref="IProcessServiceProvider.CreateProcessComponentSet(UserConnection, BaseProcessSchema, IProcessParameterStore)"/>
		public ProcessComponentSet CreateProcessComponentSet(UserConnection userConnection, BaseProcessSchema schema,
			IProcessParameterStore parameterStore)
		{
			return new ProcessComponentSet(userConnection, schema, parameterStore);
		}

		#endregion

	}

	#endregion

}
