using DorraVex.Core.Packages;
using DorraVex.Core;
using DorraVex.Core.Configuration;
using DorraVex.Core.Entities;
using DorraVex.Core.DesignMode;
using DorraVex.Core.DB;
using DorraVex.Core.Entities.Events.Interfaces;
using DorraVex.Core.Entities.Events;
using DorraVex.Core.Factories;
using DorraVex.Core.Store;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using DorraVex.Common;
using DorraVex.Common.IO;
using DorraVex.Core.DI;
using DorraVex.IO;
using Common.Logging;
using static DorraVex.Core.DesignMode.FileDesignModePathBuilder;

namespace DorraVex.Core
{
		#region Class: AppConnection

	/// <summary>
	/// Represents the main connection to the DorraVex server application on the client.
	/// Defines methods for the required server application initialization and work with its resources.
	/// </summary>
	/// <remarks>
	/// Before starting any work with DorraVex server application calculate initialization method
	/// <see cref="Initialize"/> or method <see cref="Initialize(ConfigurationSectionGroup)"/>.
	/// </remarks>
	public class  AppConnection: IAppInfo, IDisposable
	{

	#region Constants: Private

		private const string WorkspaceFeaturesFullTypeName = "DorraVex.Configuration.WorkspaceFeatures";
		private const string DefRepositoryUriConnectionStringName = "defRepositoryUri";
		private const string DefWorkingCopyPathConnectionStringName = "defWorkingCopyPath";
		private const string DefPackagesWorkingCopyPathConnectionStringName = "defPackagesWorkingCopyPath";
		private const string AutoUpdateDBStructureSettingName = "AutoUpdateDBStructure";
		private const string AutoInstallSqlScriptSettingName = "AutoInstallSqlScript";
		private const string AutoInstallPackageDataSettingName = "AutoInstallPackageData";
		private const string AutoRegenerateSchemaSourcesSettingName = "AutoRegenerateSchemaSources";
		private const string AllowedLocationsSettingName = "AllowedLocations";
		private const string UserManagementSauNameSettingName = "UserManagementSauName";
		private const string UserManagementSauPasswordSettingName = "UserManagementSauPassword";
		private const string SspUserRegistrationLicPackageName = "SspUserRegistrationLicPackage";
		private const string CompileByManagerDependenciesSettingName = "CompileByManagerDependencies";
		private const string UseSourceControlAuthenticationSettingName = "UseSourceControlAuthentication";
		private const string ConsumerInfoServiceUriName = "consumerInfoServiceUri";
		private const string ConsumerInfoServiceAccessInfoPageUriName = "consumerInfoServiceAccessInfoPageUri";
		private const string ClientPerformanceLoggerServiceUriName = "clientPerformanceLoggerServiceUri";
		private const string MlsConnectionStringName = "mlsDb";
		private const string SourceControlAuthPathConnectionStringName = "SourceControlAuthPath";
		private const string UseLoginUserLDAPEntryDNSettingName = "UseLoginUserLDAPEntryDN";
		private const string ElasticSearchCredentialsName = "elasticsearchCredentials";
		private const string S3ConnectionParametersName = "s3Connection";
		private static readonly ILog _log = LogManager.GetLogger(typeof(AppConnection));
		/// <summary>
		/// This flag is static, so all AppConnection instances in the process share it.
		/// </summary>
		private static bool _isClassFactoryInitialized;
		private NameValueCollection _appSettingsCollection;
		private bool _disposed;
		private ConnectionStringSettingsCollection _connectionStrings;
		private Culture.AppCultureProvider _appCultureProvider;
		private IDirectory _directoryWrapper;
		private IDesignModeFactory _designModeFactory;
		private ISystemUserConnectionProvider _systemUserConnectionProvider;
		[SuppressMessage("StyleCop.CSharp.NamingRules", "SA1305:FieldNamesMustNotUseHungarianNotation", Justification = "Reviewed.")]
		private string _s3ConnectionParameters;

	#endregion

	#region Properties: Internal

		/// <summary>
		/// Schema instances for entities with record rights.
		/// </summary>
		internal Dictionary<string, EntitySchema> RecordRightsEntitySchemas { get; } =
			new Dictionary<string, EntitySchema>();

		/// <summary>
		/// Schema instances for actual process elements entities.
		/// </summary>
		internal Dictionary<string, EntitySchema> ProcessElementsEntitySchemas { get; } =
			new Dictionary<string, EntitySchema>();

		/// <summary>
		/// When false, workspace initialization skips loading the compiled assembly and the
		/// workspace features.
		/// </summary>
		internal bool NeedToLoadWorkspaceAssembly { get; set; } = true;

		#endregion

	#region Fields: Private

		private IEnumerable<SysSettingRule> _sysSettingRules;
		private readonly ObservableCollection<string> _workspaceFeatures =
			new ObservableCollection<string>();

		private ManagerProvider _appManagerProvider;
		private bool _isDesignModeClassResolverInitialized;
		private DesignModeClassResolver _designModeClassResolver;
		private bool _isWorkspaceFeaturesClientScriptInitialized;
		private string _workspaceFeaturesClientScript;
		private string _consumerInfoServiceAccessInfoPageUri;
		private string _consumerInfoServiceUri;
		private string _clientPerformanceLoggerServiceUri;
		private string _elasticSearchCredentials;
		private readonly object _lock = new object();

		/// <summary>
		/// None means the global setting applies.
		/// </summary>
		private Option<bool> _useScopedSystemUserConnection = Option<bool>.None;

	#endregion

	#region Constructors: Public

		///<summary>
		/// Creates an instance of the <see cref="AppConnection"/> class.
		///</summary>
		public AppConnection() {
				// Each constructed connection assigns itself to the shared WorkspaceFeatures
				// instance.
				WorkspaceFeatures.Instance.AppConnection = this;
				_workspaceFeatures.CollectionChanged += OnWorkspaceFeaturesCollectionChanged;
				// The version check is on by default. Set it to false before Initialize to skip
				// it.
				IsCheckConfigurationVersion = true;
		}

		#endregion

	#region Destructors: Internal

		~AppConnection() {
				Dispose(false);
				// The handler is detached from the features collection only on the finalizer path.
				_workspaceFeatures.CollectionChanged -= OnWorkspaceFeaturesCollectionChanged;
		}

	#endregion

	#region Methods: Private

		private static void InitializeDependencies(SysWorkspace workspace) {
				InitializeClassFactoryBinding(workspace);
				// InitializeClassFactoryBinding runs on every call. The class factory initializer
				// and entity event listeners run on every call only while UseSchemaManagersDI is
				// off. While it is on, they run once per process, because the flag is static.
				if (!_isClassFactoryInitialized || !GlobalAppSettings.UseSchemaManagersDI) {
						CoreApiContainer.Resolve<IClassFactoryInitializer>()?.Initialize();
						_isClassFactoryInitialized = true;
						// Returning here still leaves the static flag set. While
						// UseSchemaManagersDI is on, a later call with an initialized workspace
						// assembly therefore does not reach the listener loading.
						if (!workspace.IsWorkspaceAssemblyInitialized) {
							return;
						}
						InitializeEntityEventsDependencies(workspace);
				}
		}

		private static void InitializeEntityEventsDependencies(SysWorkspace workspace) {
			IEntityEventListenersLoader loader = EntityEventListenersLoader.Instance;
			loader.IncludeListeners(workspace.WorkspaceAssembly);
			IEnumerable<IEntityEventListenerRegistration> registrations =
					CoreApiContainer.ResolveAll<IEntityEventListenerRegistration>();
			loader.IncludeListeners(registrations);
			InitializePackageAssemblyEntityEvents(workspace);
		}

		private static void InitializeClassFactoryBinding(SysWorkspace workspace) {
				if (!workspace.IsWorkspaceAssemblyInitialized) {
					return;
				}
				// The main workspace assembly always comes first. Standalone assemblies are
				// appended only when AllowStandaloneAssembly is on.
				var assemblies = new List<Assembly> { workspace.WorkspaceAssembly };
				if (GlobalAppSettings.AllowStandaloneAssembly) {
						assemblies.AddRange(workspace.WorkspaceAssemblies);
				}
				ClassFactory.Initialize(assemblies.ToArray());
				// A delegate is passed, so the container is asked for the instance when
				// ClassFactory invokes it, not here.
				ClassFactory.Bind<UserConnection>(CoreApiContainer.Resolve<UserConnection>);
				ClassFactory.Bind<AppConnection>(CoreApiContainer.Resolve<AppConnection>);
				ClassFactory.Bind<IHttpWebRequestFactory>(CoreApiContainer.Resolve<IHttpWebRequestFactory>);
				ClassFactory.Bind<IClientUnitSchemaDecorator>(CoreApiContainer.Resolve<IClientUnitSchemaDecorator>);
		}

		private static void InitializePackageAssemblyEntityEvents(SysWorkspace workspace) {
			if (!GlobalAppSettings.EnableRegisterEntityEventsFromRefAssemblies) {
					return;
			}
			IEntityEventListenersLoader loader = EntityEventListenersLoader.Instance;
			// A null result, like the switch being off, adds no listeners from referenced
			// assemblies.
			IEnumerable<Assembly> assemblies = workspace.WorkspaceAssemblies.GetEntityEventedOnly();
			if (assemblies == null) {
					return;
			}
			assemblies.ForEach(assembly => {
				loader.IncludeListeners(assembly);
			});
		}

		private void InitializeSystemUserConnection(ConfigurationSection schemaManagerProviderConfigurationSection) {
				// The provider is told whether a database connection is available.
				SystemUserConnectionProvider.Initialize(!WithoutConnectionToDB);
				Workspace.SchemaManagerProvider.Initialize(schemaManagerProviderConfigurationSection);
		}

		private string GetMlsConnectionString() {
				var connectionString = string.Empty;
				// An empty string is returned when the root configuration or the mlsDb entry is
				// missing.
				if (AppSettings.RootConfiguration != null) {
						var connectionStringSettings =
								AppSettings.RootConfiguration.ConnectionStrings.ConnectionStrings[MlsConnectionStringName];
						connectionString = (connectionStringSettings == null) ?
								string.Empty : connectionStringSettings.ConnectionString;
				}
				return connectionString;
		}

		#endregion

	#region Methods: Protected

		/// <summary>
		/// Destroys connection resources: clears the app manager provider and disposes the
		/// system user connection provider.
		/// </summary>
		/// <param name="disposing">Indicates whether the resources of the current instance were destroyed.
		/// It is used to make sure that each resource of the instance has been destroyed.</param>
		private void Dispose(bool disposing) {
				// Repeated calls return here. On the finalizer path (disposing is false) only the
				// flag is set and nothing is released.
				if (_disposed) {
						return;
				}
				if (disposing) {
						if (_appManagerProvider != null) {
								_appManagerProvider.Clear();
								_appManagerProvider = null;
						}
						SystemUserConnectionProvider.Dispose();
				}
				_disposed = true;
		}

		/// <summary>
		/// The value is read once from the root configuration, which must be set by then.
		/// </summary>
		private ConnectionStringSettingsCollection ConnectionStrings => _connectionStrings ??
				(_connectionStrings = AppSettings.RootConfiguration.ConnectionStrings.ConnectionStrings);

		private Version GetConfigurationVersion() {
				return new Version(SysSettings.GetDefValue<string>(SystemUserConnection, "ConfigurationVersion", "0.0.0.0"));
		}

		private Culture.AppCultureProvider AppCultureProvider => _appCultureProvider ??
			(_appCultureProvider = new Culture.AppCultureProvider(SystemUserConnection));

		#endregion

	#region Methods: Internal

		internal virtual IList<CultureInfo> GetCultures() {
				return SysCulture.GetCultures(SystemUserConnection);
		}

		/// <summary>
		/// Loads the primary culture from the database and sets the default culture.
		/// </summary>
		internal virtual void SetPrimaryCultureInResourceStorage() {
				string cultureName;
				Guid cultureId;
				try {
						// The cast throws InvalidCastException if the setting does not hold a
						// Guid. Only ItemNotFoundException falls back.
						cultureId = (Guid) SysSettings.GetDefValue(SystemUserConnection, "PrimaryCulture");
						var sysCulture = new SysCulture(SystemUserConnection);
						sysCulture.FetchFromDB(cultureId);
						cultureName = sysCulture.Name;
				} catch (ItemNotFoundException) {
						// This fallback applies when the primary culture record is missing, and
						// its Id is resolved by name.
						cultureName = "ru-RU";
						cultureId = AppCultureProvider.GetCultureIdByName(cultureName);
				}
				// GetCultureInfo throws CultureNotFoundException for a name the runtime does not
				// know.
				var primaryCulture = CultureInfo.GetCultureInfo(cultureName);
				GeneralResourceStorage.SetDefCulture(cultureId, primaryCulture);
				GeneralResourceStorage.CurrentCulture = primaryCulture;
		}

		/// <summary>
		/// Checks whether the `BPM'Online` version of the assembly matches the current configuration version.
		/// If the versions do not match, it throws an <see cref="AppStartupException"/>.
		/// </summary>
		internal void CheckConfigurationVersion() {
				var configurationVersion = GetConfigurationVersion();
				var coreVersion = AssemblyUtilities.GetExecutingAssemblyVersion();
				if (coreVersion.Major == configurationVersion.Major
							&& coreVersion.Minor == configurationVersion.Minor
							&& coreVersion.Build == configurationVersion.Build) {
						return;
				}
				var exceptionMessage = string.Format(
						new LocalizableString("DorraVex.Core", "AppConnection.Exception.CoreAndConfigurationVersionsAreIncompatibleError"),
						coreVersion, configurationVersion);
				throw new AppStartupException(exceptionMessage);
		}

		internal void UpdateUseOffsetFetchSettingState() {
				// This step can only turn the switch off. A switch configured off stays off, and
				// one configured on takes the database's answer.
				if (GlobalAppSettings.UseOffsetFetchPaging) {
						using (var dbExecutor = SystemUserConnection.EnsureDBConnection()) {
								GlobalAppSettings.UseOffsetFetchPaging = dbExecutor.IsOffsetPagingFeatureEnabled;
						}
				}
		}

		protected virtual void UpdateUseDaylightSavingTimeSupport() {
			// This is skipped without a database. Like the paging switch, it can only turn the
			// setting off.
			if (GlobalAppSettings.UseDaylightSavingTimeSupport && !WithoutConnectionToDB) {
				using (var dbExecutor = SystemUserConnection.EnsureDBConnection()) {
					GlobalAppSettings.UseDaylightSavingTimeSupport = dbExecutor.UseDaylightSavingTimeSupport;
				}
			}
		}

		internal bool UseUtcForDate { get; set; }

		internal Hashtable EntitiesWithDateColumn { get; set; }

		internal IDictionary<string, IList<string>> GetEntitiesWithDateColumn() {
				var result = new Dictionary<string, IList<string>>();
				if (EntitiesWithDateColumn != null) {
						// Values are split on commas without trimming. "Name,CreatedOn" gives
						// ["Name", "CreatedOn"], and "A, B" gives ["A", " B"]. The dictionary is
						// empty when the section is absent.
						result = EntitiesWithDateColumn.Cast<DictionaryEntry>().ToDictionary<DictionaryEntry, string, IList<string>>(kvp =>
							kvp.Key.ToString(), kvp =>
							kvp.Value.ToString().Split(',').ToList<string>());
				}
				return result;
		}

		internal bool IsCheckConfigurationVersion { get; set; }

		internal bool WithoutConnectionToDB { get; set; }

		internal IDirectory DirectoryWrapper => _directoryWrapper ??
			(_directoryWrapper = IOFactory.Instance.GetDirectoryWrapper());

		internal IDesignModeFactory DesignModeFactory {
				get => _designModeFactory ?? (_designModeFactory = new DesignModeFactory(this, DirectoryWrapper));
				set => _designModeFactory = value;
		}

		internal virtual SysWorkspace CreateSysWorkspace() {
				return new SysWorkspace(SystemUserConnection);
		}

		/// <summary>
		/// &amp;&amp; binds tighter than ||. Demo mode holds while the UTC time is before the due
		/// date, or when a license manager exists and reports demo mode.
		/// </summary>
		internal bool IsDemoMode => DateTime.UtcNow < GlobalAppSettings.DemoModeWithoutRestrictionsDueDate
				|| LicManager != null && LicManager.IsDemoMode;

		/// <summary>
		/// Checks application settings compatibility (whether feature settings are able to work simultaneously).
		/// </summary>
		internal void CheckSettingsCompatibility() {
				// File design mode and static file content cannot both be enabled.
				if (GlobalAppSettings.UseStaticFileContent && GlobalAppSettings.IsFileDesignModeEnabled) {
						throw new NotSupportedException(
							new LocalizableString("DorraVex.Core", "AppConnection.Exception.FileDesignModeAndStaticFileContentOptionsAreEnabled"));
				}
				// A non-default workspace, when workspaces cannot be created, rules out both
				// static and package file content.
				if (!Workspace.IsDefault && !GlobalAppSettings.CanCreateWorkspace) {
						if (GlobalAppSettings.UseStaticFileContent) {
								throw new NotSupportedException(
								new LocalizableString("DorraVex.Core", "AppConnection.Exception.WorkspacesAndStaticFileContentAreIncompatible"));
						}
						if (GlobalAppSettings.FeatureUsePackageFileContent) {
								throw new NotSupportedException(
								new LocalizableString("DorraVex.Core", "AppConnection.Exception.WorkspacesAndPackageFileContentAreIncompatible"));
						}
				}
		}

		internal Nullable<bool> AddAdditionalInfoInSqlQuery { get; set; }

		#endregion

	#region Properties: Public

		/// <summary>
		/// Gets a resolver for design mode classes.
		/// </summary>
		public DesignModeClassResolver DesignModeClassResolver {
			get {
					if (_isDesignModeClassResolverInitialized) {
						return _designModeClassResolver;
					}
					_designModeClassResolver = new DesignModeClassResolver(this);
					_isDesignModeClassResolverInitialized = true;
					return _designModeClassResolver;
			}
		}

		/// <summary>
		/// Gets a collection of workspace feature settings.
		/// </summary>
		public string WorkspaceFeaturesClientScript
		{
			get {
				// OnWorkspaceFeaturesCollectionChanged resets this flag, so the script is rebuilt
				// only after the feature list changes.
				if (!_isWorkspaceFeaturesClientScriptInitialized) {
					_workspaceFeaturesClientScript = GetWorkspaceFeaturesClientScript(_workspaceFeatures);
					_isWorkspaceFeaturesClientScriptInitialized = true;
				}
				return _workspaceFeaturesClientScript;
			}
		}

		/// <summary>
		/// Gets or sets to enable the IP filtering function.
		/// </summary>
		public bool UseIPRestriction { get; set; }

		/// <summary>
		/// Gets the locations allowed by the application settings.
		/// </summary>
		public string[] AllowedLocations { get; private set; } = new string[0];

		///<summary>
		/// Gets a value that indicates whether the system should automatically update the database structure.
		///</summary>
		public bool AutoUpdateDBStructure
		{
			get;
			private set;
		}

		///<summary>
		/// Gets a value that indicates whether the system should check and automatically install SQL script if required.
		///</summary>
		public bool AutoInstallSqlScript
		{
			get;
			private set;
		}

		///<summary>
		/// Gets a value that indicates whether the system should check and automatically install package data if required.
		///</summary>
		public bool AutoInstallPackageData
		{
			get;
			private set;
		}

		///<summary>
		/// Gets a value that indicates whether the system should automatically update the schema resource files (RESX) on application startup.
		/// During the development process, new elements are often added to the "LocalizableStrings" and "ProcessSchemaUserTasks" collections of the schema.
		/// Enabling this setting eliminates the need to manually regenerate the RESX file through the designer.
		///</summary>
		/// <remarks>
		/// If the option is enabled:
		/// 1) The updated resource file can be committed to source control to ensure it is up-to-date.
		/// 2) The project must contain an updated version of the *.Schema.resx file for the schema.
		/// Otherwise, regeneration will fail (silently, with a message in the DorraVex log).
		/// If both files are out of sync, the application will terminate on startup.
		/// 3) This option increases application startup time and should be avoided in production mode.
		///</remarks>
		///<example>
		/// <appSettings>
		///   <add key ="AutoRegenerateSchemaSources" value="true" />
		/// </appSettings>
		/// </example>
		public bool AutoRegenerateSchemaSources {
			get;
			private set;
		}

		/// <summary>
		/// Gets or sets a value that defines whether BPMS uses SLO when metadata is loaded from file.
		/// </summary>
		public bool UseSlo {
			get;
			internal set;
		}

		/// <summary>
		/// Gets a value that defines whether DorraVex uses authentication on web server.
		/// </summary>
		public bool UseSourceControlAuthentication {
			get;
			internal set;
		}

		/// <summary>
		/// Gets the service account credentials for user creation (Login and Password).
		/// </summary>
		public string[] UserManagementCredentials {
			get;
			internal set;
		}

		/// <summary>
		/// Gets or sets a value that defines whether DorraVex should compile the dependent schemas
		/// when the  schema is being compiled by the manager.
		/// </summary>
		public bool CompileByManagerDependencies {
			get;
			private set;
		}

		/// <summary>
		/// Returns or sets a value that defines whether DorraVex uses advanced logic of extending client schema.
		/// </summary>
		public bool UseExtendClientUnit {
			get;
			set;
		}

		/// <summary>
		/// Returns or sets a value that defines whether DorraVex shows parent elements in client schema.
		/// </summary>
		public bool ShowClientUnitSchemaParentElements {
			get;
			set;
		}

		/// <summary>
		/// Returns a value that indicates whether this application is used for mobile clients only. It means that authorization based on cookie must be performed and session lifetime check must be enabled.
		/// </summary>
		public bool UseForMobileOnly {
			get;
			private set;
		}

		/// <summary>
		/// Returns or sets a value that defines whether DorraVex serializes process parameters in compiled format.
		/// </summary>
		public bool UseCompiledProcessParamsSerialization {
			get;
			internal set;
		}

		/// <summary>
		/// Returns url for sdk help
		/// </summary>
		public string SdkHelpUrl {
			get;
			private set;
		}

		/// <summary>
		/// Returns Licence Maintenance package name
		/// </summary>
		public string SspUserRegistrationLicPackage {
			get;
			internal set;
		}

		/// <summary>
		/// Returns or sets a value that defines whether DorraVex uses client unit instance cache.
		/// </summary>
		public bool UseClientUnitInstanceCache {
			get;
			internal set;
		}

		public string ConsumerInfoServiceAccessInfoPageUri {
			get {
				// Only a non-empty value is cached, so an empty one is looked up again on each
				// read.
				if (string.IsNullOrEmpty(_consumerInfoServiceAccessInfoPageUri)) {
					var workspaceConnectionStringSettings = ConnectionStrings[ConsumerInfoServiceAccessInfoPageUriName];
					_consumerInfoServiceAccessInfoPageUri = workspaceConnectionStringSettings.ConnectionString;
				}
				return _consumerInfoServiceAccessInfoPageUri;
			}
		}

		public string ConsumerInfoServiceUri {
			get {
				if (string.IsNullOrEmpty(_consumerInfoServiceUri)) {
					var workspaceConnectionStringSettings = ConnectionStrings[ConsumerInfoServiceUriName];
					_consumerInfoServiceUri = workspaceConnectionStringSettings.ConnectionString;
				}
				return _consumerInfoServiceUri;
			}
		}

		public string ClientPerformanceLoggerServiceUri {
			get {
				if (string.IsNullOrEmpty(_clientPerformanceLoggerServiceUri)) {
					var workspaceConnectionStringSettings = ConnectionStrings[ClientPerformanceLoggerServiceUriName];
					// A missing entry gives null, which is looked up again on the next read.
					_clientPerformanceLoggerServiceUri = workspaceConnectionStringSettings?.ConnectionString;
				}
				return _clientPerformanceLoggerServiceUri;
			}
		}

		public string ElasticSearchCredentials {
			get {
				if (string.IsNullOrEmpty(_elasticSearchCredentials)) {
					var workspaceConnectionStringSettings = ConnectionStrings[ElasticSearchCredentialsName];
					_elasticSearchCredentials = workspaceConnectionStringSettings.ConnectionString;
				}
				return _elasticSearchCredentials;
			}
		}

		/// <summary>
		/// Gets a value that defines whether DorraVex should use PathThrough authentication.
		/// </summary>
		public bool UsePathThroughAuthentication {
			get;
			private set;
		}

		/// <summary>
		/// Gets licence server connection string
		/// </summary>
		public string MlsConnectionString {
				get;
				internal set;
		}

		/// <summary>
		/// Gets or sets number of rows in the entity, maximum acceptable to get `TotalRowsCount`.
		/// </summary>
		public int MaxEntityRowCount {
				get;
				internal set;
		}

		/// <summary>
		/// Gets or sets a value for determine the method to get LDAP user entry.
		/// </summary>
		public bool UseLoginUserLDAPEntryDN {
				get;
				internal set;
		}

		#region Methods: Private

		private bool IsWorkspaceLoaded(int workspaceNumber) {
			// The Number column must be loaded before comparing. A workspace fetched without it
			// counts as not loaded.
			return Workspace != null && Workspace.IsColumnValueLoaded("Number")
								&& Workspace.Number == workspaceNumber;
		}

		#endregion

		/// <summary>
		/// Gets the current workspace with a unique ID.
		/// </summary>
		public Guid WorkspaceId {
			get {
				return Workspace.Id;
			}
		}

		/// <summary>
		/// Gets or sets the element to be used for SAML user search.
		/// </summary>
		public string PartnerIdP {
				get;
				internal set;
		}

		/// <summary>
		/// Gets or sets SAML response attribute containing the username.
		/// </summary>
		public string SamlNameFieldName {
				get;
				protected set;
		}

		/// <summary>
		/// Gets or sets SAML response attribute containing the user role.
		/// </summary>
		public string SamlRoleFieldName {
				get;
				protected set;
		}

		/// <summary>
		/// Gets or sets the system type of the default user.
		/// </summary>
		public string DefUserType {
				get;
				protected set;
		}

		/// <summary>
		/// Return true if fail over process completion enabled, otherwise false.
		/// </summary>
		public virtual bool IsFailOverProcessCompletionEnabled {
			get {
				// Fail-over needs a service bus mode other than InMemory and both message bus
				// switches on.
				return AppSettings.ServiceBusSection.OperatingMode != "InMemory"
						&& GlobalAppSettings.FeatureUseMessageBusForStartProcesses
						&& GlobalAppSettings.FeatureUseMessageBusForCompleteExecutingProcessElements;
			}
		}

		/// <summary>
		/// Gets the current configurable collection of the system settings.
		/// </summary>
		/// <remarks>
		/// Packages usage information is initialized in the process of application initialization and could
		/// be updated by the method <see cref="SysPackage.PackageFileInstallOnInstalled"/> after import packages.
		/// </remarks>
		/// <returns>Configurable collection of the system settings.</returns>
		public IEnumerable<SysSettingRule> SysSettingRules
		{
			get {
					// The getter never returns null, because an empty list is created when nothing
					// has been assigned.
					return _sysSettingRules ?? (_sysSettingRules = new List<SysSettingRule>());
			}
			internal set => _sysSettingRules = value;
		}

		#endregion

	#region Properties: Protected

		/// <summary>
		/// Gets or sets connection strings to S3-compatible file storage.
		/// </summary>
		internal virtual string S3ConnectionParameters {
			get {
				if (_s3ConnectionParameters.IsNullOrEmpty()) {
					// Only a non-empty value is cached, so an empty one is read from the
					// connection strings on each access.
					var connectionSettings = ConnectionStrings[S3ConnectionParametersName];
					_s3ConnectionParameters = connectionSettings.ConnectionString;
				}
				return _s3ConnectionParameters;
			}
		}

		#endregion

	#region Properties: Public

			/// <summary>
			/// Gets the global license manager for the current instance.
			/// </summary>
			/// <remarks>
			/// The application connection may not have a license manager associated with it.
			/// </remarks>
			public LicManager LicManager {
					get;
					internal set;
			}
			/// <summary>
			/// Gets the domain application configuration.
			/// </summary>
			/// <remarks>
			/// Is configured in the application configuration file.
			/// </remarks>
			public AppConfigurationSectionGroup AppSettings {
				get;
				private set;
			}

			/// <summary>
			/// Gets the workspace instance.
			/// </summary>
			public SysWorkspace Workspace {
					get;
					set;
			}
			/// <summary>
			/// Gets the initialized collection of the package managers.
			/// </summary>
			/// <remarks>
			/// This collection is initialized after reading the configuration settings,
			/// which can be specified in the <see cref="AppConfigurationSectionGroup.ManagerProviderConfigurationSection">ManagerProvider</see> section.
			/// Use the <see cref="ManagerProvider.IsInitialized"/> property to check if this collection was initialized.
			/// </remarks>
			public ManagerProvider AppManagerProvider {
				get {
					return _appManagerProvider ?? (_appManagerProvider = new ManagerProvider(this));
					}
				protected internal set => _appManagerProvider = value;
				}

			/// <summary>
			/// Gets the new connection to the system with the administrator rights.
			/// </summary>
			public virtual UserConnection SystemUserConnection {
					get {
							return SystemUserConnectionProvider.GetInstance();
					}
			}

			/// <summary>
			/// Gets the file design mode configuration.
			/// </summary>
			/// <remarks>
			/// Is defined in the application web configuration file.
			/// </remarks>
			public FileDesignModeSection FileDesignModeSettings {
				get;
				internal set;
			}
		#endregion

	#region Methods: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="AppConnection"/> class with the specified configuration section fields.
		/// </summary>
		/// <param name="appSettingsSectionGroup">Group of configuration sections of the application.</param>
		public void Initialize(ConfigurationSectionGroup appSettingsSectionGroup) {
				CoreApiContainer.AppConnection = this;
				InitializeGlobalAppSettings(appSettingsSectionGroup);
				Initialize();
		}

		internal void InitializeGlobalAppSettings(ConfigurationSectionGroup appSettingsSectionGroup) {
				AppSettings = (AppConfigurationSectionGroup) appSettingsSectionGroup;
				_appSettingsCollection = ConfigurationManager.AppSettings;
				GlobalAppSettings.Initialize(_appSettingsCollection, AppSettings);
		}

		/// <summary>
		/// Call InitializeGlobalAppSettings first, because this method reads AppSettings and
		/// _appSettingsCollection, which that method sets.
		/// </summary>
		internal void Initialize() {
			// The unboxing cast throws if the property does not hold a bool.
			if (AppSettings?.Authentication != null) {
				UseIPRestriction = (bool) AppSettings.Authentication.GetPropertyValue("UseIPRestriction");
			}
			InitializeStoreAdapters();
			InitializeSysSettingsRules();
			AppManagerProvider.Initialize(AppSettings.ManagerProviderConfigurationSection, ManagerScope.app);
			var resourceConfigurationGroup = (ResourceConfigurationSectionGroup) AppSettings.ResourcesConfigurationSectionGroup;
			LicManager = (LicManager) AppManagerProvider.GetManager("LicManager");
			// Relative resource directories are made absolute against the application base
			// directory before GeneralResourceStorage.Initialize reads them.
			resourceConfigurationGroup.GeneralSettingsSection.ResourceDirectory = FileUtilities.MakeAbsolutePath(
				AppDomain.CurrentDomain.BaseDirectory,
				resourceConfigurationGroup.GeneralSettingsSection.ResourceDirectory);
			resourceConfigurationGroup.GeneralSettingsSection.UIResourceDirectory = FileUtilities.MakeAbsolutePath(
				AppDomain.CurrentDomain.BaseDirectory,
				resourceConfigurationGroup.GeneralSettingsSection.UIResourceDirectory);
			GeneralResourceStorage.Initialize(resourceConfigurationGroup);
			// The system user connection is set up only when a DB configuration group exists.
			if (AppSettings.DBConfigurationSectionGroup != null) {
				InitializeSystemUserConnection(AppSettings.SchemaManagerProviderConfigurationSection);
				// The process services restore the interpreted processes with the connection of the system user.
				Process.ProcessServiceProvider.GetInstance().StartServices(userInfo => SystemUserConnection);
			}
			// With WithoutConnectionToDB set, the version check and culture loading are both
			// skipped.
			if (!WithoutConnectionToDB) {
				if (AppSettings.DBConfigurationSectionGroup != null) {
					if (IsCheckConfigurationVersion) {
						CheckConfigurationVersion();
					}
				}
				// Cultures must load first, because SetPrimaryCultureInResourceStorage sets the
				// DefCultureId used below.
				InitializeCulture();
				var userInfo = SystemUserConnection.CurrentUser;
				if (userInfo != null) {
					userInfo.SysCultureId = GeneralResourceStorage.DefCultureId;
				}
			}
			if (AppSettings.FileDesignModeSection != null) {
					FileDesignModeSettings = (FileDesignModeSection) AppSettings.FileDesignModeSection;
			}
			// A missing or empty setting takes the given default. Convert.ToBoolean accepts "true"
			// or "false" in any case and throws FormatException for values such as "1" or "yes".
			AutoUpdateDBStructure = GetBooleanValueFromAppSettings(AutoUpdateDBStructureSettingName, false);
			AutoInstallSqlScript = GetBooleanValueFromAppSettings(AutoInstallSqlScriptSettingName, false);
			AutoInstallPackageData = GetBooleanValueFromAppSettings(AutoInstallPackageDataSettingName, false);
			AutoRegenerateSchemaSources = GetBooleanValueFromAppSettings(AutoRegenerateSchemaSourcesSettingName, false);
			UseSlo = GetBooleanValueFromAppSettings("UseSlo", false);
			UsePathThroughAuthentication = GlobalAppSettings.UsePathThroughAuthentication;
			PartnerIdP = _appSettingsCollection["PartnerIdP"];
			SamlNameFieldName = _appSettingsCollection["SAMLNameFieldName"];
			SamlRoleFieldName = _appSettingsCollection["SAMLRoleFieldName"];
			DefUserType = _appSettingsCollection["DefUserType"];
			UserManagementCredentials = GetUserManagementCredentialsAppSettings();
			CompileByManagerDependencies =
					GetBooleanValueFromAppSettings(CompileByManagerDependenciesSettingName, false);
			UseExtendClientUnit = GetBooleanValueFromAppSettings("UseExtendClientUnit", false);
			ShowClientUnitSchemaParentElements = GetBooleanValueFromAppSettings("ShowClientUnitSchemaParentElements", true);
			UseForMobileOnly = GetBooleanValueFromAppSettings("UseForMobileOnly", false);
			UseCompiledProcessParamsSerialization =
					GetBooleanValueFromAppSettings("UseCompiledProcessParamsSerialization", false);
			UseClientUnitInstanceCache = GetBooleanValueFromAppSettings("UseClientUnitInstanceCache", false);
			SdkHelpUrl = _appSettingsCollection["SdkHelpUrl"];
			UseUtcForDate = GetBooleanValueFromAppSettings("UseUtcForDate", false);
			EntitiesWithDateColumn = (Hashtable) ConfigurationManager.GetSection("entitiesWithDateColumn");
			UseSourceControlAuthentication = GetBooleanValueFromAppSettings(UseSourceControlAuthenticationSettingName, false);
			UseLoginUserLDAPEntryDN = GetBooleanValueFromAppSettings(UseLoginUserLDAPEntryDNSettingName, false);
			SspUserRegistrationLicPackage = _appSettingsCollection[SspUserRegistrationLicPackageName];
			MlsConnectionString = GetMlsConnectionString();
			// The value is 0 when the setting is absent. Convert.ToInt32 throws FormatException
			// for non-numeric text and OverflowException outside the Int32 range.
			MaxEntityRowCount = GetIntValueFromAppSettings("MaxEntityRowCount");
			// This gets false, not null, when the setting is absent, because the helper returns a
			// bool.
			AddAdditionalInfoInSqlQuery = GetBooleanValueFromAppSettings("AddAdditionalInfoInSqlQuery");
			LoadAllowedLocations();

			// These steps run last and may open a database connection through the system user
			// connection.
			UpdateUseOffsetFetchSettingState();
			UpdateUseDaylightSavingTimeSupport();
		}

		protected internal virtual void InitializeCulture() {
				IList<CultureInfo> cultures = GetCultures();
				// The cache is cleared first, so a repeated call replaces the culture list instead
				// of adding to it.
				GeneralResourceStorage.ClearCultureCache();
				GeneralResourceStorage.AddCultureInfo(cultures);
				SetPrimaryCultureInResourceStorage();
		}

		/// <summary>
		/// Initializes the workspace component by the number of the specified workspace.
		/// </summary>
		/// <param name="workspaceNumber">Number of the workspace (last digits of the database table in SysWorkspace).</param>
		public void InitializeWorkspace(int workspaceNumber) {
				// Zero is accepted, and only negative numbers are rejected.
				if (workspaceNumber < 0) {
						throw new ArgumentOutOfRangeException("workspaceNumber");
				}
				// This is checked outside the lock, so asking again for the loaded number returns
				// without database access.
				if (IsWorkspaceLoaded(workspaceNumber)) {
					return;
				}
				lock (_lock) {
						// Workspace is replaced before the lookup. If the number is not found, the
						// exception leaves it holding this new, unfetched instance.
						Workspace = CreateSysWorkspace();
						Guid workspaceId;
						using (var dbExecutor = SystemUserConnection.EnsureDBConnection()) {
								string sqlText = SystemUserConnection.DBEngine.GetWorkspaceIdByNumberSelectSqlText();
								var queryParameters = new QueryParameterCollection {
										new QueryParameter("WorkspaceNumber", workspaceNumber, "Integer")
								};
								workspaceId = dbExecutor.InternalExecuteScalar<Guid>(sqlText, queryParameters);
						}
						if (Workspace.FetchFromDB(workspaceId)) {
								InitializeWorkspace(Workspace);
						} else {
								throw new ItemNotFoundException(
										new LocalizableString("DorraVex.Core", "WorkspaceCollection.Exception.ItemNotFoundBy.Number"),
										new[] { workspaceNumber.ToString(CultureInfo.InvariantCulture) });
						}
				}
		}

		/// <summary>
		/// Initializes the workspace component by the specified workspace.
		/// </summary>
		/// <param name="workspaceName">Name of the workspace.</param>
		public void InitializeWorkspace(string workspaceName) {
				if (string.IsNullOrEmpty(workspaceName)) {
						throw new ArgumentNullOrEmptyException("workspaceName");
				}
				// A workspace with the same name already loaded returns early, and the name
				// comparison is case-sensitive.
				if (Workspace != null && Workspace.IsColumnValueLoaded("Name") && Workspace.Name == workspaceName) {
					return;
				}
				lock (SystemUserConnection) {
						Workspace = new SysWorkspace(SystemUserConnection);
						if (Workspace.FetchFromDB("Name", workspaceName)) {
								InitializeWorkspace(Workspace);
						} else {
								throw new ItemNotFoundException(
									new LocalizableString("DorraVex.Core", "WorkspaceCollection.Exception.ItemNotFoundBy.Name"),
									new[] { workspaceName });
						}
				}
		}

		/// <summary>
		/// Returns the assembly version, if there is an assembly in the database, otherwise - null.
		/// </summary>
		public int? GetWorkspaceAssemblyVersion() {
				// Workspace must be set. The method returns null when no SysWorkspace row has this
				// Id.
				Select select = (Select)new Select(SystemUserConnection)
						.Column("Version")
						.From("SysWorkspace")
						.Where("Id").IsEqual(new QueryParameter(Workspace.Id));
				lock (SystemUserConnection) {
						using (var dbExecutor = SystemUserConnection.EnsureDBConnection()) {
								using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
										if (reader.Read()) {
												return DBUtilities.GetColumnValue<int>(reader, "Version");
										}
										return null;
								}
						}
				}
		}

		private void InitializeStoreAdapters() {
				var dataStoreSection = AppSettings.StoreDataAdaptersConfigurationSection as StoreAdaptersConfigurationSection;
				// Both store sections are required, and a missing one stops startup with
				// AppStartupException. Data stores are set up before cache stores.
				if (dataStoreSection == null) {
					throw new AppStartupException(
						new LocalizableString("DorraVex.Core", "AppConnection.Exception.StoreDataAdaptersConfigurationSectionDoesNotExist"));
				}
				InitializeStoreAdaptersSection(dataStoreSection, typeof(DataLevel));
				var cacheStoreSection = AppSettings.StoreCacheAdaptersConfigurationSection as StoreAdaptersConfigurationSection;
				if (cacheStoreSection == null) {
						throw new AppStartupException(
						new LocalizableString("DorraVex.Core", "AppConnection.Exception.StoreCacheAdaptersConfigurationSectionDoesNotExist"));
				}
				InitializeStoreAdaptersSection(cacheStoreSection, typeof(CacheLevel));
		}

		private void InitializeSysSettingsRules() {
				var sysSettingRules = new List<SysSettingRule>();
				// Without the section the method returns before assigning, so rules already held
				// stay in place.
				if (!(AppSettings.SysSettingsConfigurationSection is SysSettingsConfigurationSection section)) {
					return;
				}
				foreach (SysSettingConfigurationElement settingConfigElement in section.SysSettings) {
						// Enum.TryParse is case-insensitive here and also accepts numeric text.
						// Entries whose type or operation fails to parse are skipped without
						// logging.
						bool isRuleOperationTypeValid = Enum.TryParse(settingConfigElement.ValueType, true,
								out SysSettingRuleType ruleOperationType);
						bool isRuleActionTypeValid = Enum.TryParse(settingConfigElement.Operation, true,
								out SysSettingRuleOperation ruleActionType);
						if (!isRuleOperationTypeValid || !isRuleActionTypeValid) {
							continue;
						}
						var rule = new SysSettingRule(settingConfigElement.Key, settingConfigElement.Value,
								ruleOperationType, ruleActionType);
						sysSettingRules.Add(rule);
				}
				_sysSettingRules = sysSettingRules;
		}

		private void InitializeStoreAdaptersSection(StoreAdaptersConfigurationSection section, Type levelType) {
				foreach (StoreAdaptersSectionElement storeConfig in section.StoreAdapters) {
						// An adapter type must implement IBaseStore. Otherwise the as-cast yields
						// null and parameter initialization fails.
						object parsed = Activator.CreateInstance(storeConfig.AdapterType);
						// Enum.Parse is case-sensitive here. It throws for a level name that
						// levelType does not define, which stops startup.
						var level = Enum.Parse(levelType, storeConfig.LevelName);
						InitializeStoreParameters(parsed as IBaseStore, storeConfig.Parameters);
						if (level is DataLevel dataLevel) {
								Store.Store.Data[dataLevel] = parsed as IDataStore;
						} else if (level is CacheLevel cacheLevel) {
								ICacheStore store = parsed as ICacheStore;
								// Each proxy wraps the store built so far, so the last proxy
								// listed ends up outermost. With adapter S and proxies P1 then P2,
								// the level gets P2, whose CacheStore is P1, whose CacheStore is
								// S.
								foreach (ProxyElement proxyConfig in storeConfig.Proxies) {
										var proxyStore = (ICacheStoreProxy)Activator.CreateInstance(proxyConfig.Type);
										InitializeStoreParameters(proxyStore, proxyConfig.Parameters);
										proxyStore.CacheStore = store;
										store = proxyStore;
								}
								Store.Store.Cache[cacheLevel] = store;
						}
				}
		}

		private void InitializeStoreParameters(IBaseStore store, ParameterElementCollection parametersConfig) {
				var parameters = new Dictionary<string, string>();
				foreach (ParameterElement paramConfig in parametersConfig) {
						// Dictionary.Add throws ArgumentException when two parameters share a
						// name.
						parameters.Add(paramConfig.Name, paramConfig.Value);
				}
				store.Initialize(parameters);
		}

		private void InitializeWorkspace(SysWorkspace workspace) {
				Assembly assembly = null;
				// When NeedToLoadWorkspaceAssembly is false, assembly stays null and the feature
				// list is left unchanged.
				if (NeedToLoadWorkspaceAssembly) {
					assembly = LoadWorkspaceAssembly(workspace);
				}
				// Package assemblies and dependencies both skip their work unless the workspace
				// assembly is initialized, so they follow the loading step. The compatibility
				// check runs last because it reads Workspace.IsDefault from the fetched workspace.
				InitializePackageAssemblies();
				InitializeDependencies(workspace);
				workspace.SchemaManagerProvider.Initialize(AppSettings.SchemaManagerProviderConfigurationSection);
				workspace.ResourceStorage = new SchemaResourceStorage(Workspace);
				LoadWorkspaceFeaturesList(assembly);
				CheckSettingsCompatibility();
		}

		private void LoadWorkspaceFeaturesList(Assembly assembly) {
				if (assembly == null) {
					return;
				}
				ICompatibilityFeatures workspaceFeaturesConfig;
				try {
						Type workspaceFeaturesType = assembly.GetType(WorkspaceFeaturesFullTypeName);
						if (workspaceFeaturesType == null) {
							return;
						}
						workspaceFeaturesConfig = Activator.CreateInstance(workspaceFeaturesType) as ICompatibilityFeatures;
						if (workspaceFeaturesConfig == null) {
							return;
						}
				} catch (Exception exception) {
						var message = new LocalizableString("DorraVex.Core", "AppConnection.Exception.WorkspaceFeaturesLoadGeneralError");
						_log.Error(message, exception);
						return;
				}
				IList<string> workspaceFeatures = workspaceFeaturesConfig.GetFeatures();
				// Clear raises CollectionChanged, which drops the cached client script.
				_workspaceFeatures.Clear();
				_workspaceFeatures.AddRange(workspaceFeatures);
		}

		#region Methods: Private

		private void LoadAllowedLocations() {
				string values = _appSettingsCollection[AllowedLocationsSettingName];
				// "a; b;" gives ["a", "b", ""], so empty entries are kept. A missing setting keeps
				// the previous value, which starts as an empty array.
				AllowedLocations = !String.IsNullOrEmpty(values)
						? values.Split(';').Select(a => a.Trim()).ToArray()
						: AllowedLocations;
		}

		private void OnWorkspaceFeaturesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
			_isWorkspaceFeaturesClientScriptInitialized = false;
		}

		private string GetWorkspaceFeaturesClientScript(ICollection<string> workspaceFeatures) {
			var script = string.Empty;
			// With no features the script is an empty string, so the client gets no
			// DorraVex.WorkspaceFeatures object at all. For features "A" and "B" the object holds
			// 'A': true and 'B': true, and hasFeature('C') returns false. The trailing comma after
			// the last entry is allowed in JavaScript object literals.
			if (workspaceFeatures.Count > 0) {
				StringBuilder sb = new StringBuilder();
				sb.AppendLine(@"
					DorraVex.WorkspaceFeatures = function() {
						var features = {");
				foreach (string feature in workspaceFeatures) {
					sb.Append("'");
					sb.Append(feature);
					sb.AppendLine("': true,");
				}
				sb.AppendLine(@"
						};

						return {
							hasFeature: function(feature) {
								return features[feature] === true;
							}
						};
					}();");
				script = sb.ToString();
			}
			return script;
		}

		private Assembly LoadWorkspaceAssembly(SysWorkspace workspace) {
			IWorkspaceAssemblyLoader loader = DesignModeFactory.GetWorkspaceAssemblyLoader();
			Assembly workspaceAssembly = null;
			// Every failure path clears both the workspace's assembly and the return value, so the
			// caller gets null and feature loading is skipped. Errors are logged and never
			// rethrown.
			Action<string, Exception> handleError = (message, exception) => {
					workspace.WorkspaceAssembly = null;
					workspaceAssembly = null;
					_log.Error(message, exception);
			};
			try {
					workspaceAssembly = loader.LoadAssemblyToWorkspace(workspace);
					// GetTypes forces every type to load now. A broken assembly then fails here
					// with ReflectionTypeLoadException rather than at first use of a type.
					workspaceAssembly?.GetTypes();
			} catch (ReflectionTypeLoadException typeLoadException) {
				var message = new LocalizableString("DorraVex.Core", "AppConnection.Exception.LoadAssemblyError");
				StringBuilder sb = new StringBuilder();
				sb.AppendLine(message);
				// Loader exceptions are grouped by message, so a cause reported for many types
				// appears once in the log.
				typeLoadException.LoaderExceptions
						.GroupBy(exception => exception.Message)
						.Select(exception => exception.First())
						.ForEach(exception => {
							sb.AppendLine(exception.Message);
						});
				handleError(sb.ToString(), typeLoadException);
			} catch (Exception exception) {
				var message = new LocalizableString("DorraVex.Core", "AppConnection.Exception.LoadAssemblyError");
				handleError(message, exception);
			}
			return workspaceAssembly;
		}

		private void InitializePackageAssemblies() {
			if (!Workspace.IsWorkspaceAssemblyInitialized) {
			  return;
			}
			Workspace.LoadPackageAssemblies();
		}

		private int GetIntValueFromAppSettings(string settingName, int defValue = 0) {
			if (string.IsNullOrWhiteSpace(settingName)) {
				throw new ArgumentNullOrEmptyException(nameof(settingName));
			}
			string strValue = _appSettingsCollection[settingName];
			if (!string.IsNullOrEmpty(strValue)) {
					return Convert.ToInt32(strValue);
			}
			return defValue;
		}

		private bool GetBooleanValueFromAppSettings(string settingName, bool defValue = false) {
			if (string.IsNullOrWhiteSpace(settingName)) {
				throw new ArgumentNullOrEmptyException(nameof(settingName));
			}
			string strValue = _appSettingsCollection[settingName];
			if (!string.IsNullOrEmpty(strValue)) {
					return Convert.ToBoolean(strValue);
			}
			return defValue;
		}

		private string[] GetUserManagementCredentialsAppSettings() {
				string login = _appSettingsCollection[UserManagementSauNameSettingName];
				string password = _appSettingsCollection[UserManagementSauPasswordSettingName];
				// The result is null unless both values are present, and otherwise holds [login,
				// password].
				if (login.IsNullOrEmpty() || password.IsNullOrEmpty()) {
					return null;
				}
				return new[] { login, password };
		}

		private string GetDefaultWorkingCopyPath(string connectionStringName, string workspaceName) {
			ConnectionStringSettings workspaceConnectionStringSettings = AppSettings.RootConfiguration.ConnectionStrings.ConnectionStrings[connectionStringName];
			// An empty string is returned when the connection string entry is missing.
			if (workspaceConnectionStringSettings != null) {
					return WorkspaceBuilder.PrepareWorkspacePath(workspaceConnectionStringSettings.ConnectionString, workspaceName);
			}
			return string.Empty;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Checks for any workspace feature.
		/// </summary>
		/// <param name="feature">Feature key.</param>
		public bool HasWorkspaceFeature(string feature) {
			// Matching is ordinal and case-sensitive.
			return _workspaceFeatures.Contains(feature);
		}

		/// <summary>
		/// Returns the default path for axes with the given name.
		/// </summary>
		/// <param name="workspaceName">workspace name</param>
		public string GetWorkspaceDefaultWorkingCopyPath(string workspaceName) {
			return GetDefaultWorkingCopyPath(
				DefWorkingCopyPathConnectionStringName, workspaceName
			);
		}

		/// <summary>
		/// Returns the default path to packages for a workspace with the given name.
		/// </summary>
		/// <param name="workspaceName">workspace name</param>
		public string GetPackagesDefaultWorkingCopyPath(string workspaceName) {
			// File design mode always uses the workspace packages path. Otherwise the configured
			// path is used, falling back to the workspace packages path when it is blank.
			if (FileDesignModeSettings?.Enabled ?? false) return GetWorkspacePackagesPath();
			var result = GetDefaultWorkingCopyPath(
				DefPackagesWorkingCopyPathConnectionStringName, workspaceName
			);
			return result.IsNotNullOrWhiteSpace() ? result : GetWorkspacePackagesPath();
		}

		/// <summary>
		/// OpenAuth Returns the default path for axes with the given name.
		/// </summary>
		/// <param name="workspaceName">workspace name</param>
		public virtual string GetSourceControlAuthPath(string workspaceName) {
			return GetDefaultWorkingCopyPath(
				SourceControlAuthPathConnectionStringName, workspaceName
			);
		}

		/// <summary>
		/// Closes the resources of the current instance and releases the resources without destroying the object.
		/// </summary>
		/// <remarks>
		/// Calling this method, the managed and dynamic resources of the instance are destroyed, but the object itself is not destroyed,
		/// so after usage you must call methods <see cref="Close"/>, <see cref="Dispose()"/> or the destructor
		/// so that the resources that were explicitly destroyed are not re-destroyed.
		/// </remarks>
		public void Close() {
				Dispose();
		}

		/// <summary>
		/// Destroys connection resources: clears the app manager provider and disposes the
		/// system user connection provider.
		/// </summary>
		public void Dispose() {
				Dispose(true);
				// Once resources are released, the finalizer is not needed.
				GC.SuppressFinalize(this);
		}

		#endregion

	#endregion

	#region Properties: Internal

		internal bool UseScopedSystemUserConnection {
			get {
				// A value set explicitly overrides the global setting. Until one is set, the
				// global setting is read on every access.
				if (!_useScopedSystemUserConnection.HasValue) {
					return GlobalAppSettings.UseScopedSystemUserConnection;
				}
				return _useScopedSystemUserConnection.Value;
			}
			set {
				_useScopedSystemUserConnection = Option<bool>.Some(value);
			}
		}

		internal ISystemUserConnectionProvider SystemUserConnectionProvider {
			get => GetSystemUserConnectionProvider();
			set => _systemUserConnectionProvider = value;
		}

		private ISystemUserConnectionProvider GetSystemUserConnectionProvider() {
			// The provider is created once, on first access. Changing
			// UseScopedSystemUserConnection later has no effect unless the provider is set to null
			// first.
			return _systemUserConnectionProvider ??= (UseScopedSystemUserConnection
				? new ScopedSystemUserConnectionProvider(this) as ISystemUserConnectionProvider
				: new SingleInstanceSystemUserConnectionProvider(this));
		}

		#endregion

		}

	#endregion

}
