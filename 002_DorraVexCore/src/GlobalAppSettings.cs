namespace DorraVex.Core
{
	using System;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.Globalization;
	using System.Linq;
	using System.Reflection;

	#region Class: GlobalAppSettings

	/// <summary>
	/// Application settings and feature switches, read from the appSettings collection and the features section.
	/// A setting is read under its property name; a feature switch (property "Feature" + code) also from the
	/// features section under its code, which takes precedence.
	/// </summary>
	public static class GlobalAppSettings
	{

		#region Constants: Private

		private const string FeaturePrefix = "Feature";

		#endregion

		#region Properties: Public

		/// <summary>
		/// Setting "alias max length in query".
		/// </summary>
		public static int AliasMaxLengthInQuery { get; set; } = 128;

		/// <summary>
		/// Switch "allow only one session per user".
		/// </summary>
		public static bool AllowOnlyOneSessionPerUser { get; set; }

		/// <summary>
		/// Switch "allow package elements move".
		/// </summary>
		public static bool AllowPackageElementsMove { get; set; }

		/// <summary>
		/// Switch "allow standalone assembly".
		/// </summary>
		public static bool AllowStandaloneAssembly { get; set; }

		/// <summary>
		/// Switch "build esq reverse aggregation columns without exists filters".
		/// </summary>
		public static bool BuildEsqReverseAggregationColumnsWithoutExistsFilters { get; set; }

		/// <summary>
		/// Switch "can create workspace".
		/// </summary>
		public static bool CanCreateWorkspace { get; set; }

		/// <summary>
		/// Switch "check duplicate element u ids in package".
		/// </summary>
		public static bool CheckDuplicateElementUIdsInPackage { get; set; }

		/// <summary>
		/// Whether the licence version is checked. A licence check reads it: it is not read from the settings.
		/// </summary>
		public static bool CheckLicVersion { get; } = true;

		/// <summary>
		/// Switch "clear data and cache on session end".
		/// </summary>
		public static bool ClearDataAndCacheOnSessionEnd { get; set; }

		/// <summary>
		/// Switch "clear sys settings cache once per schema data".
		/// </summary>
		public static bool ClearSysSettingsCacheOncePerSchemaData { get; set; }

		/// <summary>
		/// Setting "configuration project path".
		/// </summary>
		public static string ConfigurationProjectPath { get; set; } = string.Empty;

		/// <summary>
		/// Setting "configuration runtime directory".
		/// </summary>
		public static string ConfigurationRuntimeDirectory { get; set; } = string.Empty;

		/// <summary>
		/// Setting "core target framework".
		/// </summary>
		public static string CoreTargetFramework { get; set; } = string.Empty;

		/// <summary>
		/// Setting "current security key".
		/// </summary>
		public static string CurrentSecurityKey { get; set; } = string.Empty;

		/// <summary>
		/// Setting "def ui culture name".
		/// </summary>
		public static string DefUICultureName { get; set; } = string.Empty;

		/// <summary>
		/// Date until which the demo mode works without restrictions. A licence check reads it: it is not read
		/// from the settings, and the minimum date leaves the check in force.
		/// </summary>
		public static DateTime DemoModeWithoutRestrictionsDueDate { get; } = DateTime.MinValue;

		/// <summary>
		/// Switch "deny custom query api usage".
		/// </summary>
		public static bool DenyCustomQueryApiUsage { get; set; }

		/// <summary>
		/// Switch "deny sql text api usage".
		/// </summary>
		public static bool DenySqlTextApiUsage { get; set; }

		/// <summary>
		/// Switch "disable local synchronized cache".
		/// </summary>
		public static bool DisableLocalSynchronizedCache { get; set; }

		/// <summary>
		/// Switch "disable set def values to loaded not required columns".
		/// </summary>
		public static bool DisableSetDefValuesToLoadedNotRequiredColumns { get; set; }

		/// <summary>
		/// Switch "enable column def value user connection race condition fix".
		/// </summary>
		public static bool EnableColumnDefValueUserConnectionRaceConditionFix { get; set; }

		/// <summary>
		/// Switch "enable db connection pool status logging".
		/// </summary>
		public static bool EnableDbConnectionPoolStatusLogging { get; set; }

		/// <summary>
		/// Switch "enable forming ordered lookup column with other columns in esq".
		/// </summary>
		public static bool EnableFormingOrderedLookupColumnWithOtherColumnsInEsq { get; set; }

		/// <summary>
		/// Switch "enable long lived db connections logging".
		/// </summary>
		public static bool EnableLongLivedDbConnectionsLogging { get; set; }

		/// <summary>
		/// Switch "enable long lived db transactions logging".
		/// </summary>
		public static bool EnableLongLivedDbTransactionsLogging { get; set; }

		/// <summary>
		/// Switch "enable perf sql log write callstack".
		/// </summary>
		public static bool EnablePerfSqlLogWriteCallstack { get; set; }

		/// <summary>
		/// Switch "enable register di bindings from ref assemblies".
		/// </summary>
		public static bool EnableRegisterDIBindingsFromRefAssemblies { get; set; }

		/// <summary>
		/// Switch "enable register entity events from ref assemblies".
		/// </summary>
		public static bool EnableRegisterEntityEventsFromRefAssemblies { get; set; }

		/// <summary>
		/// Switch "enable throw exception on insert to db if validating failure".
		/// </summary>
		public static bool EnableThrowExceptionOnInsertToDBIfValidatingFailure { get; set; }

		/// <summary>
		/// Switch "exclude current schema on parent loading".
		/// </summary>
		public static bool ExcludeCurrentSchemaOnParentLoading { get; set; }

		/// <summary>
		/// Feature switch "actualize schema right positions".
		/// </summary>
		public static bool FeatureActualizeSchemaRightPositions { get; set; }

		/// <summary>
		/// Feature switch "allow interrupt process execution".
		/// </summary>
		public static bool FeatureAllowInterruptProcessExecution { get; set; }

		/// <summary>
		/// Feature switch "analyze after activity save script code in process user tasks".
		/// </summary>
		public static bool FeatureAnalyzeAfterActivitySaveScriptCodeInProcessUserTasks { get; set; }

		/// <summary>
		/// Feature switch "async build o data entities dll".
		/// </summary>
		public static bool FeatureAsyncBuildODataEntitiesDll { get; set; }

		/// <summary>
		/// Feature switch "clear flow elements in process component set".
		/// </summary>
		public static bool FeatureClearFlowElementsInProcessComponentSet { get; set; }

		/// <summary>
		/// Feature switch "clear sub process parameters source value".
		/// </summary>
		public static bool FeatureClearSubProcessParametersSourceValue { get; set; }

		/// <summary>
		/// Feature switch "complete technical activities using entity".
		/// </summary>
		public static bool FeatureCompleteTechnicalActivitiesUsingEntity { get; set; }

		/// <summary>
		/// Feature switch "dcm auto transition from last stage to previous".
		/// </summary>
		public static bool FeatureDcmAutoTransitionFromLastStageToPrevious { get; set; }

		/// <summary>
		/// Feature switch "deserialize entity display column value name".
		/// </summary>
		public static bool FeatureDeserializeEntityDisplayColumnValueName { get; set; }

		/// <summary>
		/// Feature switch "detach workspace assembly changed from compilation".
		/// </summary>
		public static bool FeatureDetachWorkspaceAssemblyChangedFromCompilation { get; set; }

		/// <summary>
		/// Feature switch "disable admin rights in script task".
		/// </summary>
		public static bool FeatureDisableAdminRightsInScriptTask { get; set; }

		/// <summary>
		/// Feature switch "disable incompatible embedded process".
		/// </summary>
		public static bool FeatureDisableIncompatibleEmbeddedProcess { get; set; }

		/// <summary>
		/// Feature switch "disable join rights when using master records".
		/// </summary>
		public static bool FeatureDisableJoinRightsWhenUsingMasterRecords { get; set; }

		/// <summary>
		/// Feature switch "do not generate process source code".
		/// </summary>
		public static bool FeatureDoNotGenerateProcessSourceCode { get; set; }

		/// <summary>
		/// Feature switch "duplicate is null condition in rights subquery".
		/// </summary>
		public static bool FeatureDuplicateIsNullConditionInRightsSubquery { get; set; }

		/// <summary>
		/// Feature switch "enable dcm background mode".
		/// </summary>
		public static bool FeatureEnableDcmBackgroundMode { get; set; }

		/// <summary>
		/// Feature switch "enable o data crc type".
		/// </summary>
		public static bool FeatureEnableODataCRCType { get; set; }

		/// <summary>
		/// Feature switch "enable perf sql log".
		/// </summary>
		public static bool FeatureEnablePerfSqlLog { get; set; }

		/// <summary>
		/// Feature switch "enable sync parent for changed manager item".
		/// </summary>
		public static bool FeatureEnableSyncParentForChangedManagerItem { get; set; }

		/// <summary>
		/// Feature switch "esq reset select query when filter state changed".
		/// </summary>
		public static bool FeatureEsqResetSelectQueryWhenFilterStateChanged { get; set; }

		/// <summary>
		/// Feature switch "external access restrictions".
		/// </summary>
		public static bool FeatureExternalAccessRestrictions { get; set; }

		/// <summary>
		/// Feature switch "generate embedded process schema classes".
		/// </summary>
		public static bool FeatureGenerateEmbeddedProcessSchemaClasses { get; set; }

		/// <summary>
		/// Feature switch "generate embedded process serialization code".
		/// </summary>
		public static bool FeatureGenerateEmbeddedProcessSerializationCode { get; set; }

		/// <summary>
		/// Feature switch "generate entity schema classes" (on unless the runtime entity schema metadata serves
		/// the schemas: the managers create the compiled schemas from these classes).
		/// </summary>
		public static bool FeatureGenerateEntitySchemaClasses { get; set; } = true;

		/// <summary>
		/// Feature switch "get active process version using package order".
		/// </summary>
		public static bool FeatureGetActiveProcessVersionUsingPackageOrder { get; set; }

		/// <summary>
		/// Feature switch "get topology package position ordered by name".
		/// </summary>
		public static bool FeatureGetTopologyPackagePositionOrderedByName { get; set; }

		/// <summary>
		/// Feature switch "handle process errors by task service".
		/// </summary>
		public static bool FeatureHandleProcessErrorsByTaskService { get; set; }

		/// <summary>
		/// Feature switch "hide db exception details".
		/// </summary>
		public static bool FeatureHideDbExceptionDetails { get; set; }

		/// <summary>
		/// Feature switch "load packages bin assemblies on app start".
		/// </summary>
		public static bool FeatureLoadPackagesBinAssembliesOnAppStart { get; set; }

		/// <summary>
		/// Feature switch "log failed queries".
		/// </summary>
		public static bool FeatureLogFailedQueries { get; set; }

		/// <summary>
		/// Feature switch "need save campaign flow schema data".
		/// </summary>
		public static bool FeatureNeedSaveCampaignFlowSchemaData { get; set; }

		/// <summary>
		/// Feature switch "o data entities compilation in separated dll".
		/// </summary>
		public static bool FeatureODataEntitiesCompilationInSeparatedDll { get; set; }

		/// <summary>
		/// Feature switch "optimize managers synchronization".
		/// </summary>
		public static bool FeatureOptimizeManagersSynchronization { get; set; }

		/// <summary>
		/// Feature switch "optimize package dependencies validation".
		/// </summary>
		public static bool FeatureOptimizePackageDependenciesValidation { get; set; }

		/// <summary>
		/// Feature switch "perform assembly resolve in lock".
		/// </summary>
		public static bool FeaturePerformAssemblyResolveInLock { get; set; }

		/// <summary>
		/// Feature switch "process execution cancellation".
		/// </summary>
		public static bool FeatureProcessExecutionCancellation { get; set; }

		/// <summary>
		/// Feature switch "process parameter collections".
		/// </summary>
		public static bool FeatureProcessParameterCollections { get; set; }

		/// <summary>
		/// Feature switch "reinitialize managers on workspace assembly changed".
		/// </summary>
		public static bool FeatureReinitializeManagersOnWorkspaceAssemblyChanged { get; set; }

		/// <summary>
		/// Feature switch "remove dcm from active process data store on entity validate".
		/// </summary>
		public static bool FeatureRemoveDcmFromActiveProcessDataStoreOnEntityValidate { get; set; }

		/// <summary>
		/// Feature switch "replace query column consts with parameters".
		/// </summary>
		public static bool FeatureReplaceQueryColumnConstsWithParameters { get; set; }

		/// <summary>
		/// Feature switch "reset parameter values before re execute process element".
		/// </summary>
		public static bool FeatureResetParameterValuesBeforeReExecuteProcessElement { get; set; }

		/// <summary>
		/// Feature switch "sort package dependencies by u id".
		/// </summary>
		public static bool FeatureSortPackageDependenciesByUId { get; set; }

		/// <summary>
		/// Feature switch "ssp system schema restricted".
		/// </summary>
		public static bool FeatureSspSystemSchemaRestricted { get; set; }

		/// <summary>
		/// Feature switch "store workflow state in sys process data".
		/// </summary>
		public static bool FeatureStoreWorkflowStateInSysProcessData { get; set; }

		/// <summary>
		/// Feature switch "use cached entity schema manager".
		/// </summary>
		public static bool FeatureUseCachedEntitySchemaManager { get; set; }

		/// <summary>
		/// Feature switch "use cached process user task schema manager".
		/// </summary>
		public static bool FeatureUseCachedProcessUserTaskSchemaManager { get; set; }

		/// <summary>
		/// Feature switch "use cached source code schema manager".
		/// </summary>
		public static bool FeatureUseCachedSourceCodeSchemaManager { get; set; }

		/// <summary>
		/// Feature switch "use code analyzer".
		/// </summary>
		public static bool FeatureUseCodeAnalyzer { get; set; }

		/// <summary>
		/// Feature switch "use def value initialization for extra property".
		/// </summary>
		public static bool FeatureUseDefValueInitializationForExtraProperty { get; set; }

		/// <summary>
		/// Feature switch "use esq offset paging in entity query provider".
		/// </summary>
		public static bool FeatureUseEsqOffsetPagingInEntityQueryProvider { get; set; }

		/// <summary>
		/// Feature switch "use fast load dcm action dashboard".
		/// </summary>
		public static bool FeatureUseFastLoadDcmActionDashboard { get; set; }

		/// <summary>
		/// Feature switch "use first initialize basic properties".
		/// </summary>
		public static bool FeatureUseFirstInitializeBasicProperties { get; set; }

		/// <summary>
		/// Feature switch "use force generate flow schema".
		/// </summary>
		public static bool FeatureUseForceGenerateFlowSchema { get; set; }

		/// <summary>
		/// Feature switch "use group cache in admin unit repository".
		/// </summary>
		public static bool FeatureUseGroupCacheInAdminUnitRepository { get; set; }

		/// <summary>
		/// Feature switch "use interpretable process only".
		/// </summary>
		public static bool FeatureUseInterpretableProcessOnly { get; set; }

		/// <summary>
		/// Feature switch "use is interactive process elements behaviour".
		/// </summary>
		public static bool FeatureUseIsInteractiveProcessElementsBehaviour { get; set; }

		/// <summary>
		/// Feature switch "use manager to find parent process schema id".
		/// </summary>
		public static bool FeatureUseManagerToFindParentProcessSchemaId { get; set; }

		/// <summary>
		/// Feature switch "use message bus for complete executing process elements".
		/// </summary>
		public static bool FeatureUseMessageBusForCompleteExecutingProcessElements { get; set; }

		/// <summary>
		/// Feature switch "use message bus for start processes".
		/// </summary>
		public static bool FeatureUseMessageBusForStartProcesses { get; set; }

		/// <summary>
		/// Feature switch "use multi instance process parameter tracing".
		/// </summary>
		public static bool FeatureUseMultiInstanceProcessParameterTracing { get; set; }

		/// <summary>
		/// Feature switch "use new embedded process designer".
		/// </summary>
		public static bool FeatureUseNewEmbeddedProcessDesigner { get; set; }

		/// <summary>
		/// Feature switch "use new process user task schema designer".
		/// </summary>
		public static bool FeatureUseNewProcessUserTaskSchemaDesigner { get; set; }

		/// <summary>
		/// Feature switch "use o data v4".
		/// </summary>
		public static bool FeatureUseODataV4 { get; set; }

		/// <summary>
		/// Feature switch "use o data v4 back ref properties".
		/// </summary>
		public static bool FeatureUseODataV4BackRefProperties { get; set; }

		/// <summary>
		/// Feature switch "use obsolete process owner initialization".
		/// </summary>
		public static bool FeatureUseObsoleteProcessOwnerInitialization { get; set; }

		/// <summary>
		/// Feature switch "use optimized collection store".
		/// </summary>
		public static bool FeatureUseOptimizedCollectionStore { get; set; }

		/// <summary>
		/// Feature switch "use package file content".
		/// </summary>
		public static bool FeatureUsePackageFileContent { get; set; }

		/// <summary>
		/// Feature switch "use parallel schema building".
		/// </summary>
		public static bool FeatureUseParallelSchemaBuilding { get; set; }

		/// <summary>
		/// Feature switch "use parameter const values validation rule".
		/// </summary>
		public static bool FeatureUseParameterConstValuesValidationRule { get; set; }

		/// <summary>
		/// Feature switch "use parent query admin rights in sub query".
		/// </summary>
		public static bool FeatureUseParentQueryAdminRightsInSubQuery { get; set; }

		/// <summary>
		/// Feature switch "use process invocation calls".
		/// </summary>
		public static bool FeatureUseProcessInvocationCalls { get; set; }

		/// <summary>
		/// Feature switch "use process notification metrics".
		/// </summary>
		public static bool FeatureUseProcessNotificationMetrics { get; set; }

		/// <summary>
		/// Feature switch "use process parameter data optimization".
		/// </summary>
		public static bool FeatureUseProcessParameterDataOptimization { get; set; }

		/// <summary>
		/// Feature switch "use process parameter provider in expression validation".
		/// </summary>
		public static bool FeatureUseProcessParameterProviderInExpressionValidation { get; set; }

		/// <summary>
		/// Feature switch "use process resulting collection".
		/// </summary>
		public static bool FeatureUseProcessResultingCollection { get; set; }

		/// <summary>
		/// Feature switch "use process synchronization".
		/// </summary>
		public static bool FeatureUseProcessSynchronization { get; set; }

		/// <summary>
		/// Feature switch "use process user task schema from meta data".
		/// </summary>
		public static bool FeatureUseProcessUserTaskSchemaFromMetaData { get; set; }

		/// <summary>
		/// Feature switch "use runtime entity schema metadata".
		/// </summary>
		public static bool FeatureUseRuntimeEntitySchemaMetadata { get; set; }

		/// <summary>
		/// Feature switch "use safe process source generation".
		/// </summary>
		public static bool FeatureUseSafeProcessSourceGeneration { get; set; }

		/// <summary>
		/// Feature switch "use schema manager caption optimization".
		/// </summary>
		public static bool FeatureUseSchemaManagerCaptionOptimization { get; set; }

		/// <summary>
		/// Feature switch "use separated odata entities dll".
		/// </summary>
		public static bool FeatureUseSeparatedOdataEntitiesDll { get; set; }

		/// <summary>
		/// Feature switch "use start dcm without changing stage".
		/// </summary>
		public static bool FeatureUseStartDcmWithoutChangingStage { get; set; }

		/// <summary>
		/// Feature switch "use synchronized local cache single app mode".
		/// </summary>
		public static bool FeatureUseSynchronizedLocalCacheSingleAppMode { get; set; }

		/// <summary>
		/// Feature switch "use synchronous process startup".
		/// </summary>
		public static bool FeatureUseSynchronousProcessStartup { get; set; }

		/// <summary>
		/// Feature switch "use sys settings engine".
		/// </summary>
		public static bool FeatureUseSysSettingsEngine { get; set; } = true;

		/// <summary>
		/// Feature switch "use system user for background execution".
		/// </summary>
		public static bool FeatureUseSystemUserForBackgroundExecution { get; set; }

		/// <summary>
		/// Feature switch "use user email login".
		/// </summary>
		public static bool FeatureUseUserEmailLogin { get; set; }

		/// <summary>
		/// Feature switch "use verification of process parameter direction".
		/// </summary>
		public static bool FeatureUseVerificationOfProcessParameterDirection { get; set; }

		/// <summary>
		/// Feature switch "validate only hierarchy during moving package elements".
		/// </summary>
		public static bool FeatureValidateOnlyHierarchyDuringMovingPackageElements { get; set; }

		/// <summary>
		/// Feature switch "write multi instance process element log".
		/// </summary>
		public static bool FeatureWriteMultiInstanceProcessElementLog { get; set; }

		/// <summary>
		/// Names of setting "force administrated by columns schema names".
		/// </summary>
		public static ICollection<string> ForceAdministratedByColumnsSchemaNames { get; set; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Names of setting "force administrated by operations schema names".
		/// </summary>
		public static ICollection<string> ForceAdministratedByOperationsSchemaNames { get; set; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Names of setting "force administrated by records schema names".
		/// </summary>
		public static ICollection<string> ForceAdministratedByRecordsSchemaNames { get; set; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Switch "force use additional sorting by id when offset fetch for oracle".
		/// </summary>
		public static bool ForceUseAdditionalSortingByIdWhenOffsetFetchForOracle { get; set; }

		/// <summary>
		/// Setting "hash salt".
		/// </summary>
		public static string HashSalt { get; set; } = string.Empty;

		/// <summary>
		/// Setting "initialization security vector".
		/// </summary>
		public static string InitializationSecurityVector { get; set; } = string.Empty;

		/// <summary>
		/// Switch "is file design mode enabled".
		/// </summary>
		public static bool IsFileDesignModeEnabled { get; set; }

		/// <summary>
		/// Switch "is loader".
		/// </summary>
		public static bool IsLoader { get; set; }

		/// <summary>
		/// Switch "is schema renaming enabled".
		/// </summary>
		public static bool IsSchemaRenamingEnabled { get; set; }

		/// <summary>
		/// Switch "load assembly from byte array".
		/// </summary>
		public static bool LoadAssemblyFromByteArray { get; set; }

		/// <summary>
		/// Switch "log administrated schemas cache changes".
		/// </summary>
		public static bool LogAdministratedSchemasCacheChanges { get; set; }

		/// <summary>
		/// Setting "long lived db operation age threshold minutes".
		/// </summary>
		public static int LongLivedDbOperationAgeThresholdMinutes { get; set; } = 10;

		/// <summary>
		/// Setting "long lived db operation logging frequency minutes".
		/// </summary>
		public static int LongLivedDbOperationLoggingFrequencyMinutes { get; set; } = 5;

		/// <summary>
		/// Switch "mark only erroneous schema data as needed to be installed".
		/// </summary>
		public static bool MarkOnlyErroneousSchemaDataAsNeededToBeInstalled { get; set; }

		/// <summary>
		/// Setting "max configuration assembly backup count".
		/// </summary>
		public static int MaxConfigurationAssemblyBackupCount { get; set; } = 5;

		/// <summary>
		/// Sliding expiration of the memory cache store items.
		/// </summary>
		public static TimeSpan MemoryCacheStoreSlidingExpiration { get; set; } = TimeSpan.FromMinutes(20);

		/// <summary>
		/// Names of setting "metric enabled process elements".
		/// </summary>
		public static ICollection<string> MetricEnabledProcessElements { get; set; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Switch "need cast max size text column in esq condition".
		/// </summary>
		public static bool NeedCastMaxSizeTextColumnInEsqCondition { get; set; }

		/// <summary>
		/// Switch "need check alias in query".
		/// </summary>
		public static bool NeedCheckAliasInQuery { get; set; } = true;

		/// <summary>
		/// Switch "net standard compatibility mode".
		/// </summary>
		public static bool NetStandardCompatibilityMode { get; set; }

		/// <summary>
		/// Setting "perf sql log time elapsed threshold".
		/// </summary>
		public static int PerfSqlLogTimeElapsedThreshold { get; set; } = 0;

		/// <summary>
		/// Setting "perf sql logs directory".
		/// </summary>
		public static string PerfSqlLogsDirectory { get; set; } = string.Empty;

		/// <summary>
		/// Setting "performance logger threshold".
		/// </summary>
		public static int PerformanceLoggerThreshold { get; set; } = 0;

		/// <summary>
		/// Setting "query optimize rows count expire minutes".
		/// </summary>
		public static int QueryOptimizeRowsCountExpireMinutes { get; set; } = 60;

		/// <summary>
		/// Setting "query optimize rows count in source schema".
		/// </summary>
		public static int QueryOptimizeRowsCountInSourceSchema { get; set; } = 10000;

		/// <summary>
		/// Switch "re encrypt secure settings values in package data".
		/// </summary>
		public static bool ReEncryptSecureSettingsValuesInPackageData { get; set; }

		/// <summary>
		/// Switch "read package u id from metadata".
		/// </summary>
		public static bool ReadPackageUIdFromMetadata { get; set; }

		/// <summary>
		/// Switch "refresh m vw sys schema extending on save".
		/// </summary>
		public static bool RefreshMVwSysSchemaExtendingOnSave { get; set; }

		/// <summary>
		/// Switch "refresh managers on install".
		/// </summary>
		public static bool RefreshManagersOnInstall { get; set; }

		/// <summary>
		/// Switch "replace extend parent for standalone package".
		/// </summary>
		public static bool ReplaceExtendParentForStandalonePackage { get; set; }

		/// <summary>
		/// Switch "reregister o data service when edm model changed".
		/// </summary>
		public static bool ReregisterODataServiceWhenEdmModelChanged { get; set; }

		/// <summary>
		/// Names of setting "restricted select schema access names".
		/// </summary>
		public static HashSet<string> RestrictedSelectSchemaAccessNames { get; set; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Switch "save sys schema content in transaction".
		/// </summary>
		public static bool SaveSysSchemaContentInTransaction { get; set; }

		/// <summary>
		/// Switch "separated install schema associated data and generate schema sources".
		/// </summary>
		public static bool SeparatedInstallSchemaAssociatedDataAndGenerateSchemaSources { get; set; }

		/// <summary>
		/// Switch "set schema created by id equal to current user".
		/// </summary>
		public static bool SetSchemaCreatedByIdEqualToCurrentUser { get; set; }

		/// <summary>
		/// Switch "show process execution page after timer".
		/// </summary>
		public static bool ShowProcessExecutionPageAfterTimer { get; set; }

		/// <summary>
		/// Switch "skip init instance resources on update db structure".
		/// </summary>
		public static bool SkipInitInstanceResourcesOnUpdateDbStructure { get; set; }

		/// <summary>
		/// Switch "skip not localizable columns in localization entity".
		/// </summary>
		public static bool SkipNotLocalizableColumnsInLocalizationEntity { get; set; }

		/// <summary>
		/// Switch "sort package schema data content".
		/// </summary>
		public static bool SortPackageSchemaDataContent { get; set; }

		/// <summary>
		/// Switch "specify parent schemas in chunks".
		/// </summary>
		public static bool SpecifyParentSchemasInChunks { get; set; }

		/// <summary>
		/// Setting "standalone package project file directory path".
		/// </summary>
		public static string StandalonePackageProjectFileDirectoryPath { get; set; } = string.Empty;

		/// <summary>
		/// Switch "suppress sys schema content save errors".
		/// </summary>
		public static bool SuppressSysSchemaContentSaveErrors { get; set; }

		/// <summary>
		/// Setting "tenant id".
		/// </summary>
		public static string TenantId { get; set; } = string.Empty;

		/// <summary>
		/// Switch "thread safe initialize items".
		/// </summary>
		public static bool ThreadSafeInitializeItems { get; set; }

		/// <summary>
		/// Switch "update db structure once for each schema name".
		/// </summary>
		public static bool UpdateDbStructureOnceForEachSchemaName { get; set; }

		/// <summary>
		/// Switch "use additional sorting by id when offset fetch".
		/// </summary>
		public static bool UseAdditionalSortingByIdWhenOffsetFetch { get; set; }

		/// <summary>
		/// Switch "use app local cache for user entity operation rights".
		/// </summary>
		public static bool UseAppLocalCacheForUserEntityOperationRights { get; set; }

		/// <summary>
		/// Switch "use async package installation".
		/// </summary>
		public static bool UseAsyncPackageInstallation { get; set; }

		/// <summary>
		/// Switch "use async save schema resources installation".
		/// </summary>
		public static bool UseAsyncSaveSchemaResourcesInstallation { get; set; }

		/// <summary>
		/// Switch "use async schema captions installation".
		/// </summary>
		public static bool UseAsyncSchemaCaptionsInstallation { get; set; }

		/// <summary>
		/// Switch "use async static content generation".
		/// </summary>
		public static bool UseAsyncStaticContentGeneration { get; set; }

		/// <summary>
		/// Switch "use auth cookie id".
		/// </summary>
		public static bool UseAuthCookieId { get; set; }

		/// <summary>
		/// Switch "use background process mode".
		/// </summary>
		public static bool UseBackgroundProcessMode { get; set; }

		/// <summary>
		/// Switch "use bulk save schema resources installation".
		/// </summary>
		public static bool UseBulkSaveSchemaResourcesInstallation { get; set; }

		/// <summary>
		/// Switch "use cached client unit schema manager".
		/// </summary>
		public static bool UseCachedClientUnitSchemaManager { get; set; }

		/// <summary>
		/// Switch "use cached db meta properties".
		/// </summary>
		public static bool UseCachedDbMetaProperties { get; set; }

		/// <summary>
		/// Switch "use cached reference schemas".
		/// </summary>
		public static bool UseCachedReferenceSchemas { get; set; }

		/// <summary>
		/// Switch "use client unit schema manager refresh if items exist".
		/// </summary>
		public static bool UseClientUnitSchemaManagerRefreshIfItemsExist { get; set; }

		/// <summary>
		/// Switch "use converting empty condition to is null".
		/// </summary>
		public static bool UseConvertingEmptyConditionToIsNull { get; set; }

		/// <summary>
		/// Whether licences are verified with the core DSA provider. A licence check reads it: it is not read from
		/// the settings.
		/// </summary>
		public static bool UseCoreDsaCryptoServiceProvider { get; }

		/// <summary>
		/// Switch "use current culture entity fetch".
		/// </summary>
		public static bool UseCurrentCultureEntityFetch { get; set; }

		/// <summary>
		/// Switch "use data value type converter in sys settings engine".
		/// </summary>
		public static bool UseDataValueTypeConverterInSysSettingsEngine { get; set; }

		/// <summary>
		/// Switch "use daylight saving time support".
		/// </summary>
		public static bool UseDaylightSavingTimeSupport { get; set; }

		/// <summary>
		/// Switch "use db structure reader".
		/// </summary>
		public static bool UseDbStructureReader { get; set; }

		/// <summary>
		/// Switch "use db structure reader in comparer".
		/// </summary>
		public static bool UseDbStructureReaderInComparer { get; set; }

		/// <summary>
		/// Switch "use double check for schema use master record rights".
		/// </summary>
		public static bool UseDoubleCheckForSchemaUseMasterRecordRights { get; set; }

		/// <summary>
		/// Switch "use entity event listeners".
		/// </summary>
		public static bool UseEntityEventListeners { get; set; }

		/// <summary>
		/// Switch "use entity schema generator".
		/// </summary>
		public static bool UseEntitySchemaGenerator { get; set; }

		/// <summary>
		/// Switch "use entity schema lcz naming".
		/// </summary>
		public static bool UseEntitySchemaLczNaming { get; set; }

		/// <summary>
		/// Switch "use entity set column value equality check".
		/// </summary>
		public static bool UseEntitySetColumnValueEqualityCheck { get; set; }

		/// <summary>
		/// Switch "use extended entity saving rights log".
		/// </summary>
		public static bool UseExtendedEntitySavingRightsLog { get; set; }

		/// <summary>
		/// Switch "use inactive cultures".
		/// </summary>
		public static bool UseInactiveCultures { get; set; }

		/// <summary>
		/// Switch "use local cache in system user connection".
		/// </summary>
		public static bool UseLocalCacheInSystemUserConnection { get; set; }

		/// <summary>
		/// Switch "use local data in system user connection".
		/// </summary>
		public static bool UseLocalDataInSystemUserConnection { get; set; }

		/// <summary>
		/// Switch "use localizable fetch from db".
		/// </summary>
		public static bool UseLocalizableFetchFromDB { get; set; }

		/// <summary>
		/// Switch "use lookup not equal or null query condition".
		/// </summary>
		public static bool UseLookupNotEqualOrNullQueryCondition { get; set; }

		/// <summary>
		/// Switch "use master record rights".
		/// </summary>
		public static bool UseMasterRecordRights { get; set; } = true;

		/// <summary>
		/// Switch "use new actualize package hierarchy".
		/// </summary>
		public static bool UseNewActualizePackageHierarchy { get; set; }

		/// <summary>
		/// Switch "use new caching for ssp user".
		/// </summary>
		public static bool UseNewCachingForSSPUser { get; set; }

		/// <summary>
		/// Switch "use new hierarchical resources query".
		/// </summary>
		public static bool UseNewHierarchicalResourcesQuery { get; set; }

		/// <summary>
		/// Switch "use offset fetch paging".
		/// </summary>
		public static bool UseOffsetFetchPaging { get; set; }

		/// <summary>
		/// Switch "use org structure manager for actualize one user roles".
		/// </summary>
		public static bool UseOrgStructureManagerForActualizeOneUserRoles { get; set; }

		/// <summary>
		/// Switch "use org structure manager for actualize users roles".
		/// </summary>
		public static bool UseOrgStructureManagerForActualizeUsersRoles { get; set; }

		/// <summary>
		/// Switch "use path through authentication".
		/// </summary>
		public static bool UsePathThroughAuthentication { get; set; }

		/// <summary>
		/// Switch "use performer culture in user task".
		/// </summary>
		public static bool UsePerformerCultureInUserTask { get; set; }

		/// <summary>
		/// Switch "use portal schema allowed columns".
		/// </summary>
		public static bool UsePortalSchemaAllowedColumns { get; set; }

		/// <summary>
		/// Switch "use process remindings".
		/// </summary>
		public static bool UseProcessRemindings { get; set; }

		/// <summary>
		/// Switch "use query kinds".
		/// </summary>
		public static bool UseQueryKinds { get; set; }

		/// <summary>
		/// Switch "use query optimize".
		/// </summary>
		public static bool UseQueryOptimize { get; set; }

		/// <summary>
		/// Switch "use query optimize operator check".
		/// </summary>
		public static bool UseQueryOptimizeOperatorCheck { get; set; }

		/// <summary>
		/// Switch "use record deactivation".
		/// </summary>
		public static bool UseRecordDeactivation { get; set; }

		/// <summary>
		/// Switch "use right caches management fix".
		/// </summary>
		public static bool UseRightCachesManagementFix { get; set; }

		/// <summary>
		/// Switch "use schema manager event notifier".
		/// </summary>
		public static bool UseSchemaManagerEventNotifier { get; set; }

		/// <summary>
		/// Switch "use schema managers di".
		/// </summary>
		public static bool UseSchemaManagersDI { get; set; }

		/// <summary>
		/// Switch "use schema unique name random generator".
		/// </summary>
		public static bool UseSchemaUniqueNameRandomGenerator { get; set; }

		/// <summary>
		/// Switch "use scoped system user connection".
		/// </summary>
		public static bool UseScopedSystemUserConnection { get; set; }

		/// <summary>
		/// Switch "use separate directory to load package assemblies".
		/// </summary>
		public static bool UseSeparateDirectoryToLoadPackageAssemblies { get; set; }

		/// <summary>
		/// Switch "use single db executor if opened transaction exists".
		/// </summary>
		public static bool UseSingleDbExecutorIfOpenedTransactionExists { get; set; }

		/// <summary>
		/// Switch "use source code schema generator".
		/// </summary>
		public static bool UseSourceCodeSchemaGenerator { get; set; } = true;

		/// <summary>
		/// Switch "use static file content".
		/// </summary>
		public static bool UseStaticFileContent { get; set; }

		/// <summary>
		/// Whether the typed portal licence is used. A licence check reads it: it is not read from the settings.
		/// </summary>
		public static bool UseTypedSspLicense { get; }

		/// <summary>
		/// Setting "user entity operation rights cache expire time".
		/// </summary>
		public static int UserEntityOperationRightsCacheExpireTime { get; set; } = 5;

		/// <summary>
		/// Setting "user session timeout".
		/// </summary>
		public static int UserSessionTimeout { get; set; } = 60;

		/// <summary>
		/// Switch "web farm enabled".
		/// </summary>
		public static bool WebFarmEnabled { get; set; }

		#endregion

		#region Methods: Private

		private static string GetFeatureValue(FeaturesConfigurationSection featuresSection, string featureCode) {
			FeatureConfigurationElement feature = featuresSection?.Features?.Cast<FeatureConfigurationElement>()
				.FirstOrDefault(element => string.Equals(element.Key, featureCode, StringComparison.OrdinalIgnoreCase));
			return feature?.Value.ToString(CultureInfo.InvariantCulture);
		}

		private static object ConvertValue(string value, Type type) {
			if (type == typeof(TimeSpan)) {
				return TimeSpan.Parse(value, CultureInfo.InvariantCulture);
			}
			if (type == typeof(HashSet<string>) || type == typeof(ICollection<string>)) {
				IEnumerable<string> items = value.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
					.Select(item => item.Trim())
					.Where(item => item.Length > 0);
				return new HashSet<string>(items, StringComparer.OrdinalIgnoreCase);
			}
			return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Reads the settings from the appSettings collection and the features section of the application
		/// settings; a setting that neither gives keeps its value.
		/// </summary>
		/// <param name="appSettings">The appSettings collection.</param>
		/// <param name="appSettingsSectionGroup">Configuration section group of the application.</param>
		public static void Initialize(NameValueCollection appSettings,
				AppConfigurationSectionGroup appSettingsSectionGroup) {
			var featuresSection = appSettingsSectionGroup?.FeaturesConfigurationSection as FeaturesConfigurationSection;
			IEnumerable<PropertyInfo> properties = typeof(GlobalAppSettings)
				.GetProperties(BindingFlags.Public | BindingFlags.Static)
				.Where(property => property.CanWrite);
			foreach (PropertyInfo property in properties) {
				string value = appSettings?[property.Name];
				if (property.Name.StartsWith(FeaturePrefix, StringComparison.Ordinal)) {
					value = GetFeatureValue(featuresSection, property.Name.Substring(FeaturePrefix.Length)) ?? value;
				}
				if (value == null) {
					continue;
				}
				try {
					property.SetValue(null, ConvertValue(value.Trim(), property.PropertyType));
				} catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException) {
					throw new AppConfigurationException(
						$"The value '{value}' of the setting '{property.Name}' is not a valid {property.PropertyType.Name}.");
				}
			}
		}

		#endregion

	}

	#endregion

}
