/*
 * Builds the default service registrations that CoreApiContainer turns into its root provider when
 * its static service collection is first made. Connections flow from
 * CoreApiContainer.AppConnection: GetSystemUserConnection reads the system user's connection from
 * it, and GetUserConnection prefers a UserConnection registered in the resolving scope and falls
 * back to the system one. Several singletons are registered once by their concrete type and then
 * exposed under interfaces by forwarding lambdas, so every interface shares one instance. The
 * formula item factories depend on call order: on each thread the mediator must be resolved before
 * the factories that read it.
 */
namespace DorraVex.Core.DI
{
	using System;
	using System.Linq;
	using DorraVex.Common.Culture;
	using DorraVex.Common.IO;
	using DorraVex.Common.Messaging;
	using DorraVex.Core.Campaign;
	using DorraVex.Core.Compilation;
	using DorraVex.Core.ConfigurationAssembly;
	using DorraVex.Core.Culture;
	using DorraVex.Core.DB;
	using DorraVex.Core.DB.DbComparer;
	using DorraVex.Core.DB.DbStructureReader;
	using DorraVex.Core.DcmProcess;
	using DorraVex.Core.DesignMode;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Entities.Events;
	using DorraVex.Core.Entities.Events.Interfaces;
	using DorraVex.Core.Entities.Optimization;
	using DorraVex.Core.Entities.Optimization.Interfaces;
	using DorraVex.Core.Formula.Converter;
	using DorraVex.Core.Formula.Converter.Function;
	using DorraVex.Core.Formula.Converter.Function.Date;
	using DorraVex.Core.Formula.Converter.Interfaces;
	using DorraVex.Core.Formula.Converter.Operands;
	using DorraVex.Core.Formula.Converter.Operators;
	using DorraVex.Core.Formula.Models;
	using DorraVex.Core.Formula.Models.Functions;
	using DorraVex.Core.Formula.Models.Functions.Dates;
	using DorraVex.Core.Formula.Models.Operands;
	using DorraVex.Core.Formula.Models.Operators;
	using DorraVex.Core.OperationLog;
	using DorraVex.Core.OrgStructure;
	using DorraVex.Core.Packages;
	using DorraVex.Core.Packages.FileStorage;
	using DorraVex.Core.PackageHierarchy;
	using DorraVex.Core.Process;
	using DorraVex.Core.PubSub;
	using DorraVex.Core.Reminding;
	using DorraVex.Core.RuntimeEntitySchema;
	using DorraVex.Core.SchemaResource;
	using DorraVex.Core.Services;
	using DorraVex.Core.SystemSettings.Notification;
	using DorraVex.Core.Tasks;
	using DorraVex.Core.Users;
	using DorraVex.IO;
	using Microsoft.Extensions.DependencyInjection;

	#region Class: CoreApiContainerRegistrations

	/// <summary>
	/// The default registrations of <see cref="CoreApiContainer"/>: the code's own implementations of the services
	/// that it resolves. <see cref="AppConnection"/> sets itself on initialization; the host registers the scoped
	/// <see cref="UserConnection"/>.
	/// </summary>
	internal static class CoreApiContainerRegistrations
	{

		#region Fields: Private

		/// <summary>
		/// The mediator that was made last on this thread: <see cref="FormulaItemConverter"/> resolves a new mediator
		/// and then, on the same thread, the factories that it registers in it, so each factory gets that mediator.
		/// </summary>
		[ThreadStatic]
		private static IFormulaItemFactoryMediator _formulaItemFactoryMediator;

		#endregion

		#region Methods: Private

		/// <summary>
		/// Goes through the transient AppConnection registration in Register, which returns
		/// CoreApiContainer.AppConnection; while that property is null, GetRequiredService finds no
		/// value and throws, so no system connection is available before initialization.
		/// </summary>
		private static UserConnection GetSystemUserConnection(System.IServiceProvider serviceProvider) {
			return serviceProvider.GetRequiredService<AppConnection>().SystemUserConnection;
		}

		/// <summary>
		/// Inside a scope where the host registered a UserConnection, services built with this act
		/// for that user; at the root provider, or without that registration, they act as the
		/// system user.
		/// </summary>
		private static UserConnection GetUserConnection(System.IServiceProvider serviceProvider) {
			return serviceProvider.GetService<UserConnection>() ?? GetSystemUserConnection(serviceProvider);
		}

		/// <summary>
		/// The new mediator is stored in the thread-static field as well as returned, which is how
		/// the factory lambdas below receive it without taking it from the provider.
		/// </summary>
		private static IFormulaItemFactoryMediator CreateFormulaItemFactoryMediator() {
			return _formulaItemFactoryMediator = new FormulaItemFactoryMediator();
		}

		/// <summary>
		/// Example: resolving a mediator M1 and then IFormulaItemFactory&lt;FormulaItem&gt; gives a
		/// factory over M1; resolving M2 next and then the DateAdd factory gives a factory over M2.
		/// A factory resolved on a thread before any mediator was resolved there gets a null
		/// mediator.
		/// </summary>
		private static void RegisterFormulaItemFactories(IServiceCollection services) {
			// Transient, so each resolve makes a fresh mediator and replaces the one held for the
			// thread.
			services.AddTransient(serviceProvider => CreateFormulaItemFactoryMediator());
			services.AddTransient<IFormulaItemFactory<FormulaItem>>(serviceProvider =>
				new FormulaItemFactory(_formulaItemFactoryMediator));
			services.AddTransient<IFormulaItemFactory<OperandFormulaItem>>(serviceProvider =>
				new OperandFormulaItemFactory(_formulaItemFactoryMediator));
			services.AddTransient<IFormulaItemFactory<ColumnOperandFormulaItem>>(serviceProvider =>
				new ColumnOperandFormulaItemFactory(_formulaItemFactoryMediator));
			services.AddTransient<IFormulaItemFactory<ConstOperandFormulaItem>>(serviceProvider =>
				new ConstOperandFormulaItemFactory(_formulaItemFactoryMediator));
			services.AddTransient<IFormulaItemFactory<OperatorFormulaItem>>(serviceProvider =>
				new OperatorFormulaItemFactory(_formulaItemFactoryMediator));
			services.AddTransient<IFormulaItemFactory<ParenthesesOperatorFormulaItem>>(serviceProvider =>
				new ParenthesesOperatorFormulaItemFactory(_formulaItemFactoryMediator));
			services.AddTransient<IFormulaItemFactory<ArithmeticOperatorFormulaItem>>(serviceProvider =>
				new ArithmeticOperatorFormulaItemFactory(_formulaItemFactoryMediator));
			services.AddTransient<IFormulaItemFactory<FunctionFormulaItem>>(serviceProvider =>
				new FunctionFormulaItemFactory(_formulaItemFactoryMediator));
			services.AddTransient<IFormulaItemFactory<DateAddFunctionFormulaItem>>(serviceProvider =>
				new DateAddFunctionFormulaItemFactory(_formulaItemFactoryMediator));
			services.AddTransient<IFormulaItemFactory<DateDiffFunctionFormulaItem>>(serviceProvider =>
				new DateDiffFunctionFormulaItemFactory(_formulaItemFactoryMediator));
			services.AddTransient<IFormulaItemFactory<GetDateFunctionFormulaItem>>(serviceProvider =>
				new GetDateFunctionFormulaItemFactory(_formulaItemFactoryMediator));
		}

		/// <summary>
		/// Directory providers and meta-info readers and writers are singletons, made once per
		/// built provider and shared by every resolver, including the file storage transaction
		/// registered in Register.
		/// </summary>
		private static void RegisterConfigurationAssembly(IServiceCollection services) {
			services.AddSingleton<IConfigurationRuntimeDirectoryProvider, ConfigurationRuntimeDirectoryProvider>();
			services.AddSingleton<IConfigurationMetaInfoFileReader, ConfigurationMetaInfoFileReader>();
			services.AddSingleton<IConfigurationMetaInfoFileWriter, ConfigurationMetaInfoFileWriter>();
			services.AddSingleton<IConfigurationAssemblyCurrentDirectoryProvider,
				ConfigurationAssemblyCurrentDirectoryProvider>();
			// The reader is registered by its own type so that the two interface registrations
			// below can forward to the same instance.
			services.AddSingleton<ConfigurationAssemblyReader>();
			// Forwarding keeps one ConfigurationAssemblyReader behind both interfaces; registering
			// the interfaces against the type directly would make two separate readers.
			services.AddSingleton<IConfigurationAssemblyReader>(serviceProvider =>
				serviceProvider.GetRequiredService<ConfigurationAssemblyReader>());
			services.AddSingleton<IConfigurationAssemblyModuleReader>(serviceProvider =>
				serviceProvider.GetRequiredService<ConfigurationAssemblyReader>());
			services.AddSingleton<IWorkspaceAssemblyLoader, WorkspaceAssemblyLoader>();
			// Transient: every resolve builds a new workspace builder over the AppConnection
			// current at that moment.
			services.AddTransient<IWorkspaceBuilder>(serviceProvider =>
				WorkspaceBuilderUtility.CreateWorkspaceBuilder(serviceProvider.GetRequiredService<AppConnection>()));
		}

		/// <summary>
		/// The schema managers that <see cref="SchemaManagerProvider"/> resolves while
		/// <see cref="GlobalAppSettings.UseSchemaManagersDI"/> is on.
		/// </summary>
		private static void RegisterSchemaManagers(IServiceCollection services) {
			// Every manager is transient, so each resolve returns a new instance that nothing else
			// in the container shares.
			services.AddTransient<EntitySchemaManager>();
			services.AddTransient<ValueListSchemaManager>();
			services.AddTransient<ImageListSchemaManager>();
			services.AddTransient<ClientUnitSchemaManager>();
			services.AddTransient<SourceCodeSchemaManager>();
			services.AddTransient<ProcessSchemaManager>();
			services.AddTransient<ProcessUserTaskSchemaManager>();
			services.AddTransient<CampaignSchemaManager>();
			services.AddTransient<DcmSchemaManager>();
			services.AddTransient<ServiceSchemaManager>();
		}

		/// <summary>
		/// The process engine of a user connection and the executor, runner and state manager that it uses.
		/// </summary>
		private static void RegisterProcessEngine(IServiceCollection services) {
			services.AddTransient<IProcessEngine, ProcessEngineImplementation>();
			services.AddTransient<IProcessInstanceStateManager, ProcessInstanceStateManager>();
			// The factory delegates are singletons, but each call of a delegate creates a new
			// executor for the connection and options passed in.
			services.AddSingleton<ProcessExecutorFactory>(serviceProvider =>
				(userConnection, options) => new ProcessExecutor(userConnection, options));
			// Each call makes a new runner for the connection it is given.
			services.AddSingleton<ProcessRunnerFactory>(serviceProvider =>
				(userConnection, useDistributedLockAcquireTimeout) => new ProcessRunner(userConnection));
			services.AddSingleton<ParameterValueReceiverFactory>(serviceProvider =>
				parameterNames => new ProcessParameterValueReceiver(parameterNames));
			services.AddTransient<IWebServiceUserTask, WebServiceUserTask>();
			services.AddTransient<IProcessSchemaElementParametersProvider, WebServiceParametersProvider>();
			// One activity handler per built provider, shared across scopes.
			services.AddSingleton<IUserTaskActivityHandler, UserTaskActivityHandler>();
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Adds the default registrations to the collection.
		/// </summary>
		internal static void Register(IServiceCollection services) {
			// Transient rather than singleton, so each resolve reads the static property anew and
			// a later assignment of CoreApiContainer.AppConnection is seen without rebuilding the
			// provider.
			services.AddTransient(serviceProvider => CoreApiContainer.AppConnection);
			// Registered by the concrete SystemUserConnection type; the cast throws
			// InvalidCastException if the system connection is of another type.
			services.AddTransient(serviceProvider => (SystemUserConnection)GetSystemUserConnection(serviceProvider));
			services.AddSingleton<IFile, FileWrapper>();
			services.AddSingleton<IDirectory, DirectoryWrapper>();
			services.AddSingleton<IUserConnectionAccessor, UserConnectionAccessor>();
			services.AddSingleton<IUserPasswordValidator, UserPasswordValidator>();
			services.AddSingleton<ICultureProvider, CultureProvider>();
			services.AddSingleton<IPubSubServer, InMemoryPubSubServer>();
			services.AddSingleton<ITaskRunner, TaskRunner>();
			services.AddSingleton<IAppSchedulerWraper, AppSchedulerWraper>();
			services.AddSingleton<IHttpWebRequestFactory, HttpWebRequestFactory>();
			RegisterFormulaItemFactories(services);
			RegisterConfigurationAssembly(services);
			RegisterSchemaManagers(services);
			// The delegate captures the provider it was resolved from, so within a scope with a
			// registered UserConnection it opens that user's connection, and otherwise the system
			// user's, at each call.
			services.AddTransient<DBExecutorFactory>(serviceProvider =>
				() => GetUserConnection(serviceProvider).EnsureDBConnection());
			services.AddSingleton<RightsStorageFactory>(serviceProvider =>
				userConnection => new RightsStorage(userConnection));
			// One CollectionStoreDBProvider is built per resolve of the factory and shared by all
			// collection stores that the returned delegate creates.
			services.AddTransient<ObsoleteCollectionStoreFactory>(serviceProvider => {
				var dbProvider = new CollectionStoreDBProvider((SystemUserConnection)GetSystemUserConnection(serviceProvider),
					serviceProvider.GetRequiredService<DBExecutorFactory>());
				return (processParameterStore, processUId) =>
					new ObsoleteProcessCollectionStore(dbProvider, processParameterStore, processUId);
			});
			services.AddTransient<IScriptSession, ScriptSession>();
			// Two separate transient registrations of ProcessDataStorage: resolving
			// IProcessDataStorage and IProcessEntityDataStorage yields two different instances,
			// unlike the forwarded singletons below.
			services.AddTransient<IProcessDataStorage>(serviceProvider => new ProcessDataStorage(
				GetSystemUserConnection(serviceProvider), serviceProvider.GetRequiredService<DBExecutorFactory>()));
			services.AddTransient<IProcessEntityDataStorage>(serviceProvider => new ProcessDataStorage(
				GetSystemUserConnection(serviceProvider), serviceProvider.GetRequiredService<DBExecutorFactory>()));
			services.AddTransient<IProcessLogStorage>(serviceProvider => new ProcessLogStorage(
				GetSystemUserConnection(serviceProvider), serviceProvider.GetRequiredService<DBExecutorFactory>()));
			services.AddTransient<IFlowSchemaStorage>(serviceProvider => new FlowSchemaStorage(
				GetSystemUserConnection(serviceProvider), serviceProvider.GetRequiredService<DBExecutorFactory>()));
			services.AddSingleton<IProcessFileStorage, ProcessFileStorage>();
			// Singleton: it holds the system user connection found at its first resolve for the
			// life of the provider.
			services.AddSingleton<ISysEntityPrcStartEventsHelper>(serviceProvider =>
				new SysEntityPrcStartEventsHelper(GetSystemUserConnection(serviceProvider)));
			services.AddTransient<ISysPrcPersistentStoreHelper>(serviceProvider =>
				new SysPrcPersistentStoreHelper(GetSystemUserConnection(serviceProvider)));
			services.AddTransient<ISysProcessElementToDoHelper>(serviceProvider =>
				new SysProcessElementToDoHelper(GetSystemUserConnection(serviceProvider)));
			services.AddSingleton<Func<ProcessActivity, IAssignmentOptionsInitializer>>(serviceProvider =>
				activity => new AssignmentOptionsInitializer(activity));
			services.AddSingleton<IDistributedLock, InMemoryDistributedLock>();
			services.AddTransient<IProcessRightsStorage>(serviceProvider =>
				new ProcessRightsStorage(GetSystemUserConnection(serviceProvider)));
			// Each call builds the security engine with its own ProcessRightsStorage over the same
			// connection.
			services.AddSingleton<ProcessSecurityEngineFactory>(serviceProvider =>
				userConnection => new ProcessSecurityEngine(userConnection, new ProcessRightsStorage(userConnection)));
			services.AddSingleton<ProcessParameterStoreFactory>(serviceProvider =>
				(processUIdProvider, dataStorage, schema, flowSchema) =>
					new ProcessParameterDataStore(processUIdProvider, dataStorage, schema, flowSchema));
			services.AddSingleton<SystemFileStorageTransactionFactory>(serviceProvider =>
				userConnection => new WorkspaceModuleStorageTransaction(userConnection));
			services.AddSingleton<IEntityEventListenerRegistration,
				EntityEventListenerRegistration<SysAdminUnitListener>>();
			services.AddTransient<IEntitySchemaRuntimeContentReader>(serviceProvider =>
				new EntitySchemaRuntimeContentReader(GetSystemUserConnection(serviceProvider)));
			services.AddSingleton<IRuntimeEntitySchemaCreator, RuntimeEntitySchemaCreator>();
			// Resource storage and schema manager provider are read from the workspace at resolve
			// time, so each invalidator uses the workspace current then.
			services.AddTransient<ISchemaResourceInvalidator>(serviceProvider => {
				AppConnection appConnection = serviceProvider.GetRequiredService<AppConnection>();
				return new ConfigurationResourceInvalidator(appConnection.Workspace.ResourceStorage,
					appConnection.Workspace.SchemaManagerProvider, appConnection);
			});
			services.AddTransient<IPackageNameResolver>(serviceProvider =>
				new WorkspaceUtilities(serviceProvider.GetRequiredService<AppConnection>()));
			services.AddTransient<IDataIsolationHelper>(serviceProvider => new DataIsolationHelper());
			services.AddTransient<IClientUnitSchemaDecorator>(serviceProvider =>
				new CoreClientUnitSchemaDecorator(serviceProvider.GetRequiredService<AppConnection>()));
			services.AddTransient<IDesignModeFactory, DesignModeFactory>();
			services.AddTransient<IPackageStorageFactory, PackageStorageFactory>();
			services.AddTransient<IStandalonePackage, StandalonePackage>();
			services.AddTransient<IProjectBuilder, ProjectBuilder>();
			services.AddTransient<IPackageTypeProvider>(serviceProvider =>
				new PackageTypeProvider(GetSystemUserConnection(serviceProvider)));
			// The reader uses the DB engine of the same connection it is given, scoped user or
			// system user.
			services.AddTransient<IDbStructureReader>(serviceProvider => {
				UserConnection userConnection = GetUserConnection(serviceProvider);
				return new DbStructureReader(userConnection, userConnection.DBEngine);
			});
			services.AddTransient<IEntitySchemaDbComparer, EntitySchemaDbComparer>();
			services.AddTransient<IEntitySchemaForeignKeyDbComparer, EntitySchemaForeignKeyDbComparer>();
			services.AddTransient<IEntitySchemaIndexDbComparer, EntitySchemaIndexDbComparer>();
			// The structure reader comes from the same provider, so in a scope both it and the
			// comparer use that scope's user connection.
			services.AddTransient<IEntitySchemaColumnDbComparer>(serviceProvider => {
				UserConnection userConnection = GetUserConnection(serviceProvider);
				return new EntitySchemaColumnDbComparer(serviceProvider.GetRequiredService<IDbStructureReader>(),
					userConnection.DBMetaScript.DbDataValueTypeResolver, userConnection.DBEngine, userConnection.DBEngine);
			});
			services.AddTransient<IQueryOptimizeHandlersFactory, QueryOptimizeHandlersFactory>();
			services.AddTransient<EntitySchemaQueryOptimizer>();
			services.AddTransient<EntitySchemaQueryAnalyzer>();
			services.AddTransient<IEntitySchemaQueryAnalyzeFilterRule, EntitySchemaQueryAnalyzeExistsFilterRule>();
			services.AddTransient<IEntitySchemaQueryOptimizeModeHandler, QuerySeparateModeHandler>();
			services.AddSingleton<IDbMetaCommentCacheStore, DbMetaCommentCacheStore>();
			services.AddTransient<IEntityBackReferencePropertiesGenerator>(serviceProvider =>
				new EntityBackReferencePropertiesGenerator(GetUserConnection(serviceProvider)));
			services.AddTransient<IFileStorage>(serviceProvider =>
				new WorkspaceModuleStorage(GetUserConnection(serviceProvider)));
			services.AddTransient<IFileStorageTransaction>(serviceProvider => new ConfigurationAssemblyFileStorageTransaction(
				serviceProvider.GetRequiredService<IConfigurationMetaInfoFileReader>(),
				serviceProvider.GetRequiredService<IConfigurationMetaInfoFileWriter>(),
				serviceProvider.GetRequiredService<IDirectory>(), serviceProvider.GetRequiredService<IFile>(),
				serviceProvider.GetRequiredService<IConfigurationRuntimeDirectoryProvider>()));
			// Each resolve builds a new QueryExecutor over the chosen connection; the three
			// actualizer registrations below do not share executors.
			services.AddTransient<IPackageDataHistoryUtilities>(serviceProvider => {
				UserConnection userConnection = GetUserConnection(serviceProvider);
				return new PackageDataHistoryUtilities(userConnection, new QueryExecutor(userConnection));
			});
			services.AddTransient<ISchemaRightPositionsActualizer>(serviceProvider => {
				UserConnection userConnection = GetUserConnection(serviceProvider);
				return new SchemaRightPositionsActualizer(userConnection, new QueryExecutor(userConnection));
			});
			services.AddTransient<IPackageHierarchyActualizer>(serviceProvider => {
				UserConnection userConnection = GetUserConnection(serviceProvider);
				return new PackageHierarchyActualizer(
					new PackageHierarchyDbProvider(userConnection, new QueryExecutor(userConnection)));
			});
			services.AddSingleton<ISysSettingsListener, SysSettingsOperationLogListener>();
			// RemindingSender is made once and forwarded to the sender interface and both
			// notification handler interfaces, so one instance handles reminding and background
			// build notifications.
			services.AddSingleton<RemindingSender>();
			services.AddSingleton<IRemindingSender>(serviceProvider => serviceProvider.GetRequiredService<RemindingSender>());
			services.AddSingleton<INotificationHandler<BaseRemindingNotification>>(serviceProvider =>
				serviceProvider.GetRequiredService<RemindingSender>());
			services.AddSingleton<INotificationHandler<ODataBackgroundBuildNotification>>(serviceProvider =>
				serviceProvider.GetRequiredService<RemindingSender>());
			// Same forwarding pattern: one repository, built over the system connection, serves as
			// the repository interface and as the handler of both org structure events.
			services.AddSingleton(serviceProvider =>
				new AdminUnitRepository((SystemUserConnection)GetSystemUserConnection(serviceProvider)));
			services.AddSingleton<IAdminUnitRepository>(serviceProvider =>
				serviceProvider.GetRequiredService<AdminUnitRepository>());
			services.AddSingleton<INotificationHandler<OrgStructureChangedEvent>>(serviceProvider =>
				serviceProvider.GetRequiredService<AdminUnitRepository>());
			services.AddSingleton<INotificationHandler<AdminUnitChangedEvent>>(serviceProvider =>
				serviceProvider.GetRequiredService<AdminUnitRepository>());
			// Registration order does not matter here; the process engine services are resolved
			// only when requested.
			RegisterProcessEngine(services);
			// The bridge is also forwarded as an IPubSubEventHandler, so the event server below
			// receives it among its handlers.
			services.AddSingleton<ProcessEventBridge>();
			services.AddSingleton<IProcessEventBridge>(serviceProvider =>
				serviceProvider.GetRequiredService<ProcessEventBridge>());
			services.AddSingleton<IPubSubEventHandler>(serviceProvider =>
				serviceProvider.GetRequiredService<ProcessEventBridge>());
			// The handler list is taken when the server is first resolved; handlers added later
			// through CoreApiContainer.Register reach events only after the provider is rebuilt,
			// which also makes a new server.
			services.AddSingleton(serviceProvider => {
				// The one server subscribes its handlers when it is made, so that published events reach them.
				var pubSubEventServer = new PubSubEventServer(serviceProvider.GetRequiredService<IPubSubServer>(),
					serviceProvider.GetServices<IPubSubEventHandler>().ToList());
				pubSubEventServer.SubscribeHandlers();
				return pubSubEventServer;
			});
			// Publisher and subscriber forward to the same server, so its handlers are subscribed
			// once however many of these interfaces are resolved.
			services.AddSingleton<IPubSubEventPublisher>(serviceProvider =>
				serviceProvider.GetRequiredService<PubSubEventServer>());
			services.AddSingleton<IPubSubEventSubscriber>(serviceProvider =>
				serviceProvider.GetRequiredService<PubSubEventServer>());
		}

		#endregion

	}

	#endregion

}
