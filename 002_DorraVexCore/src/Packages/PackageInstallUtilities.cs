/*
 * Installs package content into the current workspace's database: SQL scripts, schema data records
 * with their localizations, schema database structure, schema associated data and generated
 * sources. It also synchronizes package storages with version control and the design-mode file
 * system. Schema data enters through InstallSortedData or InstallDataInternal, which order
 * descriptors by package topology and save each row per culture through SaveData and CopyData.
 * Lookup columns are held back in PackageSchemaDataLookupValues and written by
 * InstallColumnLookupValues once every row exists. Instance caches for schemas, package ids and
 * SysSettings ids are shared by these steps and reset at the start of each data install. Outcomes
 * are raised as InstallStart, InstallSuccess, InstallError and InstallFinish events and persisted
 * as NeedInstall and LastError values in SysPackageSchemaData, SysPackageSqlScript and SysSchema.
 */
namespace DorraVex.Core.Packages
{
	using System;
	using System.Collections;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Data.Common;
	using System.Diagnostics.CodeAnalysis;
	using System.Diagnostics;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Linq.Expressions;
	using System.Reflection;
	using System.Runtime.CompilerServices;
	using System.Security;
	using System.Text;
	using System.Threading.Tasks;
	using DorraVex.Common;
	using DorraVex.Common.Hash;
	using DorraVex.Common.Culture;
	using DorraVex.Common.IO;
	using global::Common.Logging;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Packages.FileStorage;
	using DorraVex.Core.PackageHierarchy;
	using DorraVex.IO;

	/// <summary>
	/// Класс отвечает за установку пакетов.
	/// </summary>
	public class PackageInstallUtilities : IPackageInstallUtilities
	{

		#region Constants: Private

		/// <summary>
		/// Имя параметра оператора NeedInstall.
		/// </summary>
		private const string NeedInstallParameterName = "NeedInstall";

		/// <summary>
		/// Имя параметра оператора LastError.
		/// </summary>
		private const string LastErrorParameterName = "LastError";

		/// <summary>
		/// Название параметра "Uid".
		/// </summary>
		private const string UIdParameterName = "UIdParam";

		/// <summary>
		/// Название параметра "Id".
		/// </summary>
		private const string IdParameterName = "Id";

		/// <summary>
		/// Имя ресурсов.
		/// </summary>
		private const string ResourceManagerName = "DorraVex.Core";

		/// <summary>
		/// Table and column names for the SysSchema and SysPackage queries. SchemaUId, SchemaName,
		/// PackageUId, PackageName, Type and ProjectPath are also the aliases that the reader
		/// callbacks read back by name, so renaming one here changes both the select and the read.
		/// </summary>
		private const string SysSchemaSchemaName = "SysSchema";
		private const string SysPackageSchemaName = "SysPackage";
		private const string SysSchemaUIdColumnName = "SchemaUId";
		private const string SysSchemaNameColumnName = "SchemaName";
		private const string SysPackageUIdColumnName = "PackageUId";
		private const string SysPackageNameColumnName = "PackageName";
		private const string SysPackageTypeColumnName = "Type";
		private const string SysPackageProjectPathColumnName = "ProjectPath";

		#endregion

		#region Fields: Private

		/// <summary>
		/// Static, so one lock is shared by every instance in the process: GetEntitySchemaInstance
		/// holds it while loading a schema, which serializes schema loading across concurrent
		/// installs and not only within this instance.
		/// </summary>
		private static readonly object _lockObject = new object();
		private readonly UserConnection _userConnection;
		private readonly ILog _log = LogManager.GetLogger<PackageInstallUtilities>();
		private readonly ILog _debugInstallDataLog = LogManager.GetLogger("DebugInstallData");

		/// <summary>
		/// Lookup column values deferred by CopyData, keyed first by package UId and then by schema
		/// UId, with one DataLookupValues per copied row. The data install methods clear it before
		/// they start and again when they finish.
		/// </summary>
		private ConcurrentDictionary<Guid, SchemaDataLookupValues> _packageSchemaDataLookupValues;
		/// <summary>
		/// Keyed "{packageUId}_{schemaUId}", so the same schema requested for two packages is
		/// cached twice, once per package's metadata.
		/// </summary>
		private ConcurrentDictionary<string, EntitySchema> _schemasCache;
		/// <summary>
		/// Package UId to SysPackage Id for the current workspace. InitializePackageUIdToIdMap
		/// fills it at the start of a data install and it is cleared at the end, so schema loading
		/// with UseSchemaPackageUId and history saving can only find packages during an install.
		/// </summary>
		private Dictionary<Guid, Guid> _packageUIdToIdMap;
		/// <summary>
		/// SysSettings Id as carried in package data, mapped to its Code. Entries are added only
		/// for settings that already exist in the database. SaveLookupValues uses them to re-point
		/// SysSettingsValue rows at the database Id.
		/// </summary>
		private ConcurrentDictionary<Guid, string> _packageDataSysSettingsIdToCodeMap;
		/// <summary>
		/// Cleared by each data install so ExistingSysSettingsIdByCodeMap is rebuilt on its next
		/// read.
		/// </summary>
		private bool _isExistingSysSettingsIdByCodeMapInitialized;
		/// <summary>
		/// Code to Id of SysSettings currently in the database, filled by
		/// InitializeDBSysSettingsIdByCodeMap.
		/// </summary>
		private Dictionary<string, Guid> _existingSysSettingsIdByCodeMap;
		/// <summary>
		/// Schema data for this schema makes a data install call ActualizeSchemaRightPositions when
		/// the feature setting is on.
		/// </summary>
		private readonly string _schemaOperationRightsSchemaName = "SysEntitySchemaOperationRight";

		private IPackageValidator _packageValidator;
		private IPackageDataHistoryUtilities _packageDataHistoryUtilities;
		private IAppCultureProvider _appCultureProvider;
		private ISchemaRightPositionsActualizer _schemaRightPositionsActualizer;
		private IDbStructureInstaller _dbStructureInstaller;
		private IEntityBackReferencePropertiesGenerator _entityBackReferencePropertiesGenerator;
		private PackageSchemaDataUtilities _packageSchemaDataUtilities;
		/// <summary>
		/// Starts true, so GetEntitySchemaInstance loads each schema from the metadata of the
		/// descriptor's own package unless a caller sets UseSchemaPackageUId to false.
		/// </summary>
		private bool _useSchemaPackageUId = true;
		
		#endregion

		#region Properties: Internal

		/// <summary>
		/// When true and the install continues past errors, WritePackageDataLastErrors leaves rows
		/// that had no error untouched instead of flagging them NeedInstall. The initial value
		/// comes from the global setting.
		/// </summary>
		internal bool MarkOnlyErroneousSchemaDataAsNeededToBeInstalled {
			get;
			set;
		} = GlobalAppSettings.MarkOnlyErroneousSchemaDataAsNeededToBeInstalled;

		/// <summary>
		/// When true, CopyData skips non-localizable columns while it saves a non-default culture,
		/// so the localization rows receive only localizable values.
		/// </summary>
		internal bool SkipNotLocalizableColumnsInLocalizationEntity {
			get;
			set;
		} = GlobalAppSettings.SkipNotLocalizableColumnsInLocalizationEntity;

		#endregion

		#region Constructors: Public

		/// <exception cref="ArgumentNullException">userConnection is null.</exception>
		public PackageInstallUtilities(UserConnection userConnection) {
			_userConnection = userConnection
				?? throw new ArgumentNullException(nameof(userConnection));
		}

		#endregion
		
		#region Properties: Private

		/// <summary>
		/// True when any one of the three async settings is on. InstallDataInternal then opens no
		/// transaction of its own, even when continueIfError is false.
		/// </summary>
		private static bool UseAsyncInstallation {
			get {
				return GlobalAppSettings.UseAsyncPackageInstallation
					|| GlobalAppSettings.UseAsyncSchemaCaptionsInstallation
					|| GlobalAppSettings.UseAsyncSaveSchemaResourcesInstallation;
			}
		}

		private Guid WorkspaceId {
			get {
				return _userConnection.Workspace.Id;
			}
		}

		/// <summary>
		/// The cache getters below create their dictionary on first read and keep it for the
		/// instance's lifetime. The install methods clear the contents instead of replacing the
		/// object.
		/// </summary>
		private ConcurrentDictionary<Guid, SchemaDataLookupValues> PackageSchemaDataLookupValues {
			get {
				return _packageSchemaDataLookupValues ?? (
					_packageSchemaDataLookupValues = new ConcurrentDictionary<Guid, SchemaDataLookupValues>());
			}
		}

		private ConcurrentDictionary<string, EntitySchema> SchemasCache {
			get {
				return _schemasCache ?? (_schemasCache = new ConcurrentDictionary<string, EntitySchema>());
			}
		}

		private Dictionary<Guid, Guid> PackageUIdToIdMap {
			get {
				return _packageUIdToIdMap ?? (_packageUIdToIdMap = new Dictionary<Guid, Guid>());
			}
		}

		private ConcurrentDictionary<Guid, string> PackageDataSysSettingsIdToCodeMap {
			get {
				return _packageDataSysSettingsIdToCodeMap ?? (_packageDataSysSettingsIdToCodeMap =
					new ConcurrentDictionary<Guid, string>());
			}
		}

		/// <summary>
		/// The first read after an install resets the flag loads the map. It therefore reflects the
		/// settings that exist at the first SysSettingsValue lookup of that install, after the
		/// SysSettings rows of the same install are already saved.
		/// </summary>
		private Dictionary<string, Guid> ExistingSysSettingsIdByCodeMap {
			get {
				if (!this._isExistingSysSettingsIdByCodeMapInitialized) {
					InitializeDBSysSettingsIdByCodeMap();
				}
				return this._existingSysSettingsIdByCodeMap;
			}
		}

		/// <summary>
		/// Queried through AppCultureProvider on every read. SaveData, CopyData and
		/// GetNeedToCheckIsForceUpdate compare culture ids with it to tell the main record apart
		/// from localization rows.
		/// </summary>
		private Guid DefaultCultureId {
			get {
				return AppCultureProvider.GetDefaultCultureId();
			}
		}

		/// <summary>
		/// False clears the SysSettings cache after every saved lookup row. True clears it only
		/// when InstallColumnLookupValues moves on to a different schema data descriptor.
		/// </summary>
		private bool ClearSysSettingsCacheOncePerSchemaData {
			get {
				return GlobalAppSettings.ClearSysSettingsCacheOncePerSchemaData;
			}
		}
		#endregion
		
		#region Internal properties
		
		/// <summary>
		/// When true, GetEntitySchemaInstance ignores the cache and package metadata and returns a
		/// relaxed copy of the system schema built by CreateClearEntitySchema.
		/// </summary>
		internal bool UseSystemSchemas {
			get;
			set;
		}
		
		internal bool UseSchemaPackageUId {
			get {
				return _useSchemaPackageUId;
			}
			set {
				_useSchemaPackageUId = value;
			}
		}
		
		/// <summary>
		/// The service properties below share one pattern: the setter lets a caller supply an
		/// implementation, and otherwise the getter creates or resolves one on first read and keeps
		/// it.
		/// </summary>
		internal IPackageValidator PackageValidator {
			get {
				return _packageValidator ?? (_packageValidator = new PackageValidator(_userConnection));
			}
			set {
				_packageValidator = value;
			}
		}
		
		/// <summary>
		/// Resolved from the container instead of constructed. InstallPackageSchemaDataParallel
		/// resolves it before its threads start, so parallel SaveData calls find it already set.
		/// </summary>
		internal IPackageDataHistoryUtilities PackageDataHistoryUtilities {
			get {
				if (_packageDataHistoryUtilities == null) {
					InitializePackageDataHistoryUtilities();
				}
				return _packageDataHistoryUtilities;
			}
			set {
				_packageDataHistoryUtilities = value;
			}
		}
		
		internal IAppCultureProvider AppCultureProvider {
			get {
				return _appCultureProvider ?? (_appCultureProvider = new Culture.AppCultureProvider(_userConnection));
			}
			set {
				_appCultureProvider = value;
			}
		}
		
		internal ISchemaRightPositionsActualizer SchemaRightPositionsActualizer {
			get {
				return _schemaRightPositionsActualizer ?? (
					_schemaRightPositionsActualizer = DI.CoreApiContainer.Resolve<
						ISchemaRightPositionsActualizer>());
			}
			set {
				_schemaRightPositionsActualizer = value;
			}
		}
		
		internal IDbStructureInstaller DbStructureInstaller {
			get {
				return _dbStructureInstaller ?? (_dbStructureInstaller = new DB.DbStructureInstaller(_userConnection));
			}
			set {
				_dbStructureInstaller = value;
			}
		}
		
		/// <summary>
		/// Falls back to a locally constructed generator when the container returns null.
		/// </summary>
		internal IEntityBackReferencePropertiesGenerator EntityBackReferencePropertiesGenerator {
			get {
				return _entityBackReferencePropertiesGenerator ?? (_entityBackReferencePropertiesGenerator =
					DI.CoreApiContainer.Resolve<IEntityBackReferencePropertiesGenerator>()
						?? new EntityBackReferencePropertiesGenerator(_userConnection));
			}
			set {
				_entityBackReferencePropertiesGenerator = value;
			}
		}
		
		internal PackageSchemaDataUtilities PackageSchemaDataUtilities {
			get {
				return _packageSchemaDataUtilities ?? (_packageSchemaDataUtilities =
					new PackageSchemaDataUtilities(_userConnection));
			}
			set {
				_packageSchemaDataUtilities = value;
			}
		}
		
		#endregion

		#region Events: Public

		public event EventHandler<InstallStartEventArgs> InstallStart;

		private void OnInstallStart(PackageInstallOperationType operationType) {
			InstallStartEventArgs args = new InstallStartEventArgs(operationType);
			InstallStart?.Invoke(this, args);
		}

		public event EventHandler<InstallFinishEventArgs> InstallFinish;

		private void OnInstallFinish(PackageInstallOperationType operationType) {
			InstallFinishEventArgs args = new InstallFinishEventArgs(operationType);
			InstallFinish?.Invoke(this, args);
		}

		public event EventHandler<InstallErrorEventArgs> InstallError;

		internal void OnInstallError(Descriptor descriptor, Exception exception,
				PackageInstallOperationType operationType) {
			InstallErrorEventArgs args = new InstallErrorEventArgs(descriptor, exception, operationType);
			InstallError?.Invoke(this, args);
		}

		private void OnInstallError(Guid uid, string name, string packageName, Exception exception,
				PackageInstallOperationType operationType) {
			InstallErrorEventArgs args = new InstallErrorEventArgs(uid, name, packageName, exception, operationType);
			InstallError?.Invoke(this, args);
		}

		public event EventHandler<InstallSuccessEventArgs> InstallSuccess;

		private void OnInstallSuccess(Guid uid, string name, PackageInstallOperationType operationType,
				string packageName) {
			InstallSuccessEventArgs args = new InstallSuccessEventArgs(uid, name, operationType, packageName);
			InstallSuccess?.Invoke(this, args);
		}

		public event EventHandler<InstallMessageEventArgs> InstallMessage;

		private void OnInstallMessage(MessageType messageType, string message) {
			InstallMessageEventArgs args = new InstallMessageEventArgs(messageType, message);
			InstallMessage?.Invoke(this, args);
		}

		public event EventHandler<DB.SchemaDBActionsAddedEventArgs> SchemaDBActionsAdded;

		/// <summary>
		/// Returns early when nothing is subscribed, so the arguments object is only built when a
		/// handler will receive it.
		/// </summary>
		private void OnSchemaDBActionsAdded(Guid uid, string name, SchemaDBActionsAddingResult result,
				string packageName, TimeSpan duration) {
			if (SchemaDBActionsAdded == null) {
				return;
			}
			var args = new DB.SchemaDBActionsAddedEventArgs(uid, name, result, packageName, duration);
			SchemaDBActionsAdded.Invoke(this, args);
		}

		public event EventHandler<EventArgs> ExecutingDBMetaAction;

		private void OnExecutingDBMetaAction() {
			ExecutingDBMetaAction?.Invoke(this, new EventArgs());
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Deferred lookup values of one package row: column value name to value, plus the row's
		/// primary value and the descriptor it came from. SaveLookupValues fetches the database row
		/// by that primary value and writes these columns onto it.
		/// </summary>
		protected internal class DataLookupValues : Dictionary<string, object>
		{
			
			public DataLookupValues(PackageSchemaDataDescriptor dataDescriptor, Guid primaryColumnValue) {
				PackageDataDescriptor = dataDescriptor;
				PrimaryColumnValue = primaryColumnValue;
			}

			public Guid PrimaryColumnValue {
				get;
			}

			public PackageSchemaDataDescriptor PackageDataDescriptor {
				get;
			}
			
		};
		
		/// <summary>
		/// Schema UId to the deferred rows of that schema. The bags are concurrent because CopyData
		/// can add to them from parallel installs.
		/// </summary>
		private class SchemaDataLookupValues : ConcurrentDictionary<Guid, ConcurrentBag<DataLookupValues>>
		{
		};

		/// <summary>
		/// Culture name to the deserialized localization rows of one schema data item.
		/// </summary>
		private class LocalizableData : Dictionary<string, ICollection<Entity>>
		{
		}

		/// <summary>
		/// Arguments for installing a package from version control. The constructor rejects a null
		/// or empty name or version and an empty repository id. ResultMessages collects the
		/// messages written during the install.
		/// </summary>
		internal class InstallPackageData
		{

			public InstallPackageData(string name, string version, Guid repositoryId) {
				ValidateUtilities.CheckArgumentNullOrEmpty(name, nameof(name));
				ValidateUtilities.CheckArgumentNullOrEmpty(version, nameof(version));
				ValidateUtilities.CheckArgumentEmpty(repositoryId, nameof(repositoryId));
				Name = name;
				Version = version;
				RepositoryId = repositoryId;
			}

			public ResultMessageCollection ResultMessages {
				get;
			} = new ResultMessageCollection();

			public string Name {
				get;
			}

			public string Version {
				get;
			}

			public Guid RepositoryId {
				get;
			}

		}

		/// <summary>
		/// Arguments for updating an installed package from version control; only a non-empty name
		/// is required.
		/// </summary>
		internal class UpdatePackageData
		{

			public UpdatePackageData(string name) {
				ValidateUtilities.CheckArgumentNullOrEmpty(name, nameof(name));
				Name = name;
			}

			public ResultMessageCollection ResultMessages {
				get;
			} = new ResultMessageCollection();

			public string Name {
				get;
			}

		}

		/// <summary>
		/// Turns the storage's save events into info messages and its error events, including those
		/// of its install utilities, into error messages in the given collection. The handlers are
		/// never removed, so the collection keeps receiving messages for as long as the storage
		/// raises them.
		/// </summary>
		private static void AddLogHandlers(PackageDBStorage dbStorage, ResultMessageCollection log) {
			dbStorage.PackageSaved += delegate(object sender, PackageStoragePackageSavingEventArgs args) {
				log.AddInfo(string.Format(new LocalizableString(ResourceManagerName, "InstallPackage.Message.PackageSaved"),
					args.Package.Name));
			};
			dbStorage.SchemaDataSaved += delegate(object sender, PackageSchemaDataSavedEventArgs args) {
				log.AddInfo(string.Format(
					new LocalizableString(ResourceManagerName, "InstallPackage.Message.SchemaDataSaved"), args.SchemaData.Name));
			};
			dbStorage.SchemaSaved += delegate(object sender, PackageStorageSchemaSavingEventArgs args) {
				log.AddInfo(string.Format(new LocalizableString(ResourceManagerName, "InstallPackage.Message.SchemaSaved"),
					args.Schema.Name));
			};
			dbStorage.ResourceSaved += delegate(object sender, PackageStorageResourceSavingEventArgs args) {
				log.AddInfo(string.Format(
					new LocalizableString(ResourceManagerName, "InstallPackage.Message.ResourceSaved"), args.Package.Name));
			};
			dbStorage.SqlScriptSaved += delegate(object sender, PackageSqlScriptSavedEventArgs args) {
				log.AddInfo(string.Format(new LocalizableString(ResourceManagerName, "InstallPackage.Message.SqlScriptSaved"),
					args.SqlScript.Name));
			};
			dbStorage.AssemblySaved += delegate(object sender, PackageStorageAssemblySavedEventArgs args) {
				log.AddInfo(string.Format(new LocalizableString(ResourceManagerName, "InstallPackage.Message.AssemblySaved"),
					args.Assembly.Name));
			};
			dbStorage.PackageSchemaDataInstallError +=
				delegate(object sender, PackageSchemaDataInstallErrorEventArgs args) {
					log.AddError(string.Format(
						new LocalizableString(ResourceManagerName, "InstallPackage.Error.PackageSchemaDataInstallError"),
						args.PackageSchemaData.Name, args.Exception.Message));
				};
			dbStorage.AfterSave += delegate {
				log.AddInfo(new LocalizableString(ResourceManagerName, "InstallPackage.Message.AfterSave"));
			};
			dbStorage.InstallUtilities.InstallError += delegate(object sender, InstallErrorEventArgs args) {
				log.AddError(args.Exception.Message);
			};
		}

		private static void RollbackTransactionIf(bool condition, DB.DBExecutor dbExecutor) {
			if (condition) {
				dbExecutor.RollbackTransaction();
			}
		}

		/// <summary>
		/// InstallSchemasAssociatedData uses this to decide whether the client unit schema manager
		/// needs refreshing.
		/// </summary>
		private static bool ContainsClientUnitSchema(Dictionary<Guid, SchemaDescriptor> schemas) {
			return schemas.Values.Any((SchemaDescriptor s) => s.ManagerName == "ClientUnitSchemaManager");
		}

		/// <summary>
		/// Writes "--&gt; Type.Method" on entry and "&lt;-- Type.Method" on exit. The operation
		/// name is filled in automatically from the calling method, so callers pass nothing.
		/// </summary>
		[DebuggerStepThrough]
		private void LogOperationStart([CallerMemberName] string operation = "") {
			_log.InfoFormat("--> {0}.{1}", GetType().Name, operation);
		}

		[DebuggerStepThrough]
		private void LogOperationEnd([CallerMemberName] string operation = "") {
			_log.InfoFormat("<-- {0}.{1}", GetType().Name, operation);
		}

		/// <summary>
		/// Update of SysSchema.Descriptor by Id, with both parameters declared up front.
		/// ActualizeItemDescriptor sets their values and executes it.
		/// </summary>
		private DB.Update InitializeSysSchemaDescriptorUpdate() {
			var update = new DB.Update(_userConnection, SysSchemaSchemaName)
				.Set("Descriptor", new DB.QueryParameter("Descriptor", (Stream)null))
				.Where(IdParameterName).IsEqual(new DB.QueryParameter(IdParameterName, (Stream)null)) as DB.Update;
			update.InitializeParameters();
			return update;
		}

		/// <summary>
		/// Copies a system schema with every column made optional, change tracking turned off and
		/// hash text columns treated as ordinary Text. Package rows can then be written as they
		/// come, without requirement checks and with hash text values kept as plain text.
		/// </summary>
		private EntitySchema CreateClearEntitySchema(EntitySchema entitySchema) {
			var result = new EntitySchema(entitySchema) {
				ManagerItem = entitySchema.ManagerItem
			};
			foreach (EntitySchemaColumn column in result.Columns) {
				column.RequirementType = EntitySchemaColumnRequirementType.None;
				column.IsTrackChangesInDB = false;
				if (column.DataValueType is HashTextDataValueType) {
					column.DataValueType = entitySchema.DataValueTypeManager.GetInstanceByName("Text");
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the schema used to deserialize and save package data. The lock-free read serves
		/// cached schemas; on a miss the key is checked again under the static lock, so two threads
		/// that miss together load the schema only once. With UseSchemaPackageUId the package must
		/// already be in PackageUIdToIdMap, otherwise the dictionary indexer throws
		/// KeyNotFoundException.
		/// </summary>
		private EntitySchema GetEntitySchemaInstance(Guid schemaUId, Guid packageUId) {
			if (UseSystemSchemas) {
				return CreateClearEntitySchema(_userConnection.SystemEntitySchemaManager.GetInstanceByUId(schemaUId));
			}
			// Example: package UId A and schema UId B give the key "A_B".
			string cacheKey = $"{packageUId}_{schemaUId}";
			EntitySchema result;
			if (SchemasCache.TryGetValue(cacheKey, out result)) {
				return result;
			}
			lock (_lockObject) {
				if (SchemasCache.TryGetValue(cacheKey, out result)) {
					return result;
				}
				if (UseSchemaPackageUId) {
					Guid packageId = PackageUIdToIdMap[packageUId];
					result = _userConnection.EntitySchemaManager.GetInstanceFromMetaData(schemaUId, packageId, null);
				} else {
					result = _userConnection.EntitySchemaManager.GetInstanceFromMetaData(schemaUId);
				}
				SchemasCache.TryAdd(cacheKey, result);
				return result;
			}
		}

		/// <summary>
		/// For a SysSettings record that already exists, Id is marked unchanged. SaveData then puts
		/// back the database primary value, so an existing setting keeps its database Id even when
		/// the package carries a different one.
		/// </summary>
		private void PrepareSysSettingsData(Entity dbEntity, bool isDBEntityExists) {
			if (!isDBEntityExists) {
				return;
			}
			string schemaName = dbEntity.SchemaName;
			EntityColumnValueCollection entityColumnValues = dbEntity.ColumnValues;
			if (GetIsSysSettings(schemaName)) {
				entityColumnValues.FindByName("Id").IsChanged = false;
			}
		}

		private bool GetIsSysSettingsValue(string schemaName) {
			return (string.CompareOrdinal(schemaName, "SysSettingsValue") == 0);
		}

		private bool GetIsSysSettings(string schemaName) {
			return (string.CompareOrdinal(schemaName, "SysSettings") == 0);
		}

		private bool GetIsSysSettingsIdColumn(string columnName) {
			return(string.CompareOrdinal(columnName, "SysSettingsId") == 0);
		}

		/// <summary>
		/// Dispatches one schema data stream by its install type. An empty stream installs nothing,
		/// and an unknown type throws UnsupportedTypeException.
		/// </summary>
		private void InstallPackageSchemaData(PackageSchemaDataDescriptor dataDescriptor, Stream dataStream,
				Dictionary<string, Stream> schemaLocalizableData, bool isAppInstalling = false) {
			if (dataStream.Length == 0) {
				return;
			}
			SysPackageSchemaDataInstallType installType = dataDescriptor.InstallType;
			switch (installType) {
				case SysPackageSchemaDataInstallType.InstallWithoutUpdate:
					InstallSchemaData(dataDescriptor, dataStream, schemaLocalizableData, isAppInstalling);
					break;
				case SysPackageSchemaDataInstallType.Update:
					UpdateSchemaData(dataDescriptor, dataStream, schemaLocalizableData, isAppInstalling);
					break;
				case SysPackageSchemaDataInstallType.FirstInstall:
					FirstInstallSchemaData(dataDescriptor, dataStream, schemaLocalizableData, isAppInstalling);
					break;
				default:
					throw new UnsupportedTypeException(dataDescriptor.InstallType.ToString());
			}
		}

		/// <summary>
		/// Builds the set of columns used to find the matching database record, with values left
		/// null for GetSaveDataConditions to fill. SysSettings match on Code; other schemas use the
		/// descriptor's key columns, or the primary column when none is marked key. Example: key
		/// columns Name and Type give {Name: null, Type: null}.
		/// </summary>
		private Dictionary<string, object> BuildConditionsTemplate(EntitySchema schema,
				PackageSchemaDataDescriptor dataDescriptor) {
			var result = new Dictionary<string, object>();
			string schemaName = schema.Name;
			if (GetIsSysSettings(schemaName)) {
				result.Add(schema.Columns.FindByName("Code").ColumnValueName, null);
				return result;
			}
			// Для SysSetingsValue определяющим колонка является только первичная колонка
			else if (GetIsSysSettingsValue(schemaName)) {
				result.Add(schema.PrimaryColumn.ColumnValueName, null);
				return result;
			}
			foreach (PackageSchemaDataColumnDescriptor column in dataDescriptor.Columns) {
				if (column.IsKey) {
					EntitySchemaColumn schemaColumn = schema.Columns.GetByUId(column.ColumnUId);
					result.Add(schemaColumn.Name, null);
				}
			}
			if (result.IsNullOrEmpty()) {
				result.Add(schema.PrimaryColumn.Name, null);
			}
			return result;
		}

		/// <summary>
		/// Records the package Id and Code of a SysSettings row that was matched in the database by
		/// Code. SaveLookupValues later uses the pair to translate SysSettingsValue references.
		/// Only the first Code recorded for an Id is kept.
		/// </summary>
		private void ActualizeSysSettingsExist(Entity dataPackageEntity, bool isDBEntityExists) {
			if (!GetIsSysSettings(dataPackageEntity.SchemaName) || !isDBEntityExists) {
				return;
			}
			var entityId = dataPackageEntity.GetTypedColumnValue<Guid>(IdParameterName);
			var entityCode = dataPackageEntity.GetTypedColumnValue<string>("Code");
			if (!PackageDataSysSettingsIdToCodeMap.ContainsKey(entityId)) {
				PackageDataSysSettingsIdToCodeMap.TryAdd(entityId, entityCode);
			}
		}

		/// <summary>
		/// Fills each condition with the package row's value. A key whose column is not found on
		/// the row's schema stays null. The keys are copied to an array first because the
		/// dictionary is written inside the loop.
		/// </summary>
		private Dictionary<string, object> GetSaveDataConditions(EntitySchema schema,
				PackageSchemaDataDescriptor dataDescriptor, Entity dataPackageEntity) {
			Dictionary<string, object> result = BuildConditionsTemplate(schema, dataDescriptor);
			foreach (string columnName in result.Keys.ToArray()) {
				EntitySchemaColumn column = dataPackageEntity.Schema.Columns.FindByName(columnName);
				if (column != null) {
					result[columnName] = dataPackageEntity.GetColumnValue(column.ColumnValueName);
				}
			}
			return result;
		}

		/// <summary>
		/// Deserializes localization streams only for the cultures that have one. A schema without
		/// a localization schema gives an empty map, and a culture without a stream is simply
		/// absent, which SaveData treats as nothing to save for that culture.
		/// </summary>
		private LocalizableData GetSchemaLocalizableData(EntitySchema schema, IEnumerable<string> cultureNames,
				IDictionary<string, Stream> schemaLocalizableData) {
			var result = new LocalizableData();
			EntitySchema localizationSchema = schema.GetLocalizationSchema();
			if (localizationSchema == null) {
				return result;
			}
			foreach (string cultureName in cultureNames) {
				Stream streamData;
				if (schemaLocalizableData.TryGetValue(cultureName, out streamData)) {
					ICollection<Entity> deserializeCollection =
						PackageSchemaDataUtilities.Deserialize(streamData, localizationSchema);
					result.Add(cultureName, deserializeCollection);
				}
			}
			return result;
		}

		/// <summary>
		/// Linear scan that returns the first row whose column equals the value, or null when none
		/// does.
		/// </summary>
		private Entity GetLocalizableEntity(string columnName, Guid value, IEnumerable<Entity> entities) {
			foreach (Entity localizableEntity in entities) {
				if (localizableEntity.GetTypedColumnValue<Guid>(columnName) == value) {
					return localizableEntity;
				}
			}
			return null;
		}

		/// <summary>
		/// Looks up this entity's localization row in one culture by matching RecordId against the
		/// entity's primary value. Returns null when the culture has no rows or none of them
		/// matches.
		/// </summary>
		private Entity GetLocalizableEntity(string cultureName, LocalizableData localizableData,
				EntitySchemaColumn column, Entity entity) {
			Entity result = null;
			ICollection<Entity> localizationEntities;
			if (localizableData.TryGetValue(cultureName, out localizationEntities) && localizationEntities != null) {
				var primaryColumnValue = entity.GetTypedColumnValue<Guid>(column);
				result = GetLocalizableEntity("RecordId", primaryColumnValue, localizationEntities);
			}
			return result;
		}

		/// <summary>
		/// Writes the schema name and every loaded column value to the DebugInstallData logger,
		/// only when its debug level is enabled. Braces in values are written as square brackets,
		/// and null is written as the word null.
		/// </summary>
		private void LogEntityData(Entity entity) {
			if (!_debugInstallDataLog.IsDebugEnabled) {
				return;
			}
			var result = new StringBuilder();
			result.AppendLine(entity.SchemaName);
			foreach (EntityColumnValue entityColumnValue in entity.ColumnValues) {
				if (!entityColumnValue.IsLoaded) {
					continue;
				}
				string value = entityColumnValue.Value?.ToString().Replace("{", "[").Replace("}", "]") ?? "null";
				result.AppendLine("\t\"" + entityColumnValue.Name + "\":" + value);
			}
			_debugInstallDataLog.Debug(result);
		}

		/// <summary>
		/// Save loop for one schema data item. For each package row it builds match conditions,
		/// then for each culture fetches the matching database row into a new entity, lets
		/// prepareData copy values and decide whether to save, reconciles primary keys and saves.
		/// prepareData receives (record exists, package row, database entity, localization row) and
		/// returns false to skip that save.
		/// </summary>
		private void SaveData(PackageSchemaDataDescriptor descriptor, Stream dataStream, Func<bool,
				Entity, Entity, Entity, bool> prepareData, IDictionary<string, Stream> schemaLocalizableData,
				bool isAppInstalling = false) {
			EntitySchema schema = GetEntitySchemaInstance(descriptor.Schema.UId, descriptor.Package.UId);
			Dictionary<Guid, string> cultures = GetAllCultures();
			LocalizableData localizableData = GetSchemaLocalizableData(schema, cultures.Values, schemaLocalizableData);
			ICollection<Entity> dataEntities = PackageSchemaDataUtilities.Deserialize(dataStream, schema);
			foreach (Entity dataEntity in dataEntities) {
				// When re-encryption is enabled, secure SysSettingsValue values are decrypted from
				// their package form before the row is compared or saved.
				if (GlobalAppSettings.ReEncryptSecureSettingsValuesInPackageData && schema.Name == "SysSettingsValue") {
					PackageSchemaDataUtilities.DecryptSecureSysSettingValuesFromTripleDes(dataEntity);
				}
				Dictionary<string, object> conditions = GetSaveDataConditions(schema, descriptor, dataEntity);
				// Ordering by "key differs from the default culture" puts the default culture
				// first, because false sorts before true. Example: cultures {ru, en} with en as
				// default run en, then ru, so the main record is saved before any localization of
				// it.
				foreach (var item in cultures.OrderBy(item => item.Key != DefaultCultureId)) {
					// A non-localizable schema is saved in the default culture only.
					if (!schema.IsLocalizable && item.Key != DefaultCultureId) {
						continue;
					}
					Entity localizableEntity = GetLocalizableEntity(item.Value, localizableData,
						schema.PrimaryColumn, dataEntity);
					// A non-default culture is saved only when the package carries a localization
					// row for it.
					if (localizableEntity == null && item.Key != DefaultCultureId) {
						continue;
					}
					var dbEntityPrimaryColumnValue = Guid.Empty;
					Entity dbEntity = CreateSchemaEntity(schema);
					dbEntity.LocalizationCultureId = item.Key;
					bool isDBEntityExists = FetchFromDB(dbEntity, conditions);
					if (isDBEntityExists) {
						dbEntityPrimaryColumnValue = dbEntity.PrimaryColumnValue;
					}
					if (!prepareData(isDBEntityExists, dataEntity, dbEntity, localizableEntity)) {
						continue;
					}
					// If prepareData did not set the primary column, the value read from the
					// database is restored, so the save targets the record that was found.
					if (!dbEntity.ColumnValues.FindByName(dbEntity.Schema.PrimaryColumn.Name).IsChanged) {
						dbEntity.PrimaryColumnValue = dbEntityPrimaryColumnValue;
					}
					// An existing record that must take the package's primary value has its
					// localization rows under the old Id deleted and its primary key updated in
					// place before the save. Example: database Id B and package Id A delete the
					// localizations of B and turn row B into row A.
					if (isDBEntityExists && dbEntityPrimaryColumnValue != dbEntity.PrimaryColumnValue) {
						if (schema.IsLocalizable) {
							string localizationSchemaName = schema.LocalizationSchemaName;
							new DB.Delete(_userConnection)
								.From(localizationSchemaName)
								.Where("RecordId").IsEqual(DB.Column.Parameter(dbEntityPrimaryColumnValue))
								.Execute();
						}
						new DB.Update(_userConnection, schema.Name)
							.Set(schema.PrimaryColumn.Name, DB.Column.Parameter(dbEntity.PrimaryColumnValue))
							.Where(schema.PrimaryColumn.Name).IsEqual(DB.Column.Parameter(dbEntityPrimaryColumnValue))
							.Execute();
					}
					LogEntityData(dbEntity);
					try {
						// During an app install, a record that was newly created and saved in the
						// default culture is written to package data history together with its
						// package Id and schema UId.
						bool saveResult = dbEntity.Save(false, false);
						if (isAppInstalling && !isDBEntityExists && saveResult
								&& item.Key == DefaultCultureId) {
							PackageDataHistoryUtilities.SaveNewRecordHistory(
								dbEntity.PrimaryColumnValue, PackageUIdToIdMap[descriptor.Package.UId], descriptor.Schema.UId);
						}
					} catch (DbOperationException e) {
						// On a database error, the log entry gets the descriptor name, whether a
						// match was found and the conditions. For SysSettings it also fetches a
						// record by the package row's primary value and adds the Code it holds.
						// The exception is then rethrown.
						var exceptionDescription = new StringBuilder();
						exceptionDescription.Append(descriptor.Name + ": ");
						exceptionDescription.Append($"recordExists [{isDBEntityExists}] ");
						exceptionDescription.Append("conditions [" + string.Join(",", conditions) + "] ");
						if (GetIsSysSettings(schema.Name)) {
							var tempSysSettingsEntity = schema.CreateEntity(_userConnection);
							var sysSettingsValues = dataEntity.GetColumnValue(dataEntity.Schema.PrimaryColumn);
							var tempRecordExists = tempSysSettingsEntity.FetchFromDB(sysSettingsValues, true);
							string code = tempRecordExists ? tempSysSettingsEntity.GetTypedColumnValue<string>("Code") : string.Empty;
							exceptionDescription.Append($"tempRecordExists [{tempRecordExists}] ");
							exceptionDescription.Append($"code [{code}]");
						}
						PackagesLog.Logger.Error(exceptionDescription, e);
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Decides whether CopyData copies only force-update columns. In the default culture that
		/// is whether the record exists; in another culture it is whether a localization row for
		/// this record and culture already exists. localizableEntity is non-null here, because
		/// SaveData skips other cultures that have none.
		/// </summary>
		private bool GetNeedToCheckIsForceUpdate(bool isDBEntityExists, Entity dbEntity, Entity localizableEntity) {
			if (dbEntity.LocalizationCultureId == DefaultCultureId) {
				return isDBEntityExists;
			}
			int result = new DB.Select(_userConnection)
				.Column(DB.Column.Const(1))
				.From(localizableEntity.SchemaName)
				.Where("RecordId").IsEqual(DB.Column.Parameter(dbEntity.PrimaryColumnValue))
					.And("SysCultureId").IsEqual(DB.Column.Parameter(dbEntity.LocalizationCultureId))
				.ExecuteScalar<int>();
			return (result > 0);
		}

		/// <summary>
		/// Install type InstallWithoutUpdate: a missing record is created with every descriptor
		/// column, while an existing record or localization row receives only columns marked
		/// IsForceUpdate.
		/// </summary>
		private void InstallSchemaData(PackageSchemaDataDescriptor dataDescriptor, Stream dataStream,
				IDictionary<string, Stream> schemaLocalizableData, bool isAppInstalling = false) {
			SaveData(dataDescriptor, dataStream, (bool dbEntityExists, Entity dataEntity,
					Entity dbEntity, Entity localizableEntity) => {
				if (!dbEntityExists) {
					dbEntity.StoringState = DorraVex.Core.Configuration.StoringObjectState.New;
				}
				Guid packageUId = dataDescriptor.Package.UId;
				ActualizeSysSettingsExist(dataEntity, dbEntityExists);
				bool isForceUpdate = GetNeedToCheckIsForceUpdate(dbEntityExists, dbEntity, localizableEntity);
				CopyData(dataEntity, dbEntity, localizableEntity, dataDescriptor, isForceUpdate, packageUId);
				PrepareSysSettingsData(dbEntity, dbEntityExists);
				return true;
			}, schemaLocalizableData, isAppInstalling);
		}

		/// <summary>
		/// Update: records missing from the database are skipped, and existing ones receive only
		/// force-update columns.
		/// </summary>
		private void UpdateSchemaData(PackageSchemaDataDescriptor dataDescriptor, Stream dataStream,
				IDictionary<string, Stream> schemaLocalizableData, bool isAppInstalling = false) {
			SaveData(dataDescriptor, dataStream, (bool dbEntityExists, Entity dataEntity, Entity dbEntity,
					Entity localizableEntity) => {
				if (!dbEntityExists) {
					return false;
				}
				Guid packageUId = dataDescriptor.Package.UId;
				ActualizeSysSettingsExist(dataEntity, dbEntityExists);
				CopyData(dataEntity, dbEntity, localizableEntity, dataDescriptor, true, packageUId);
				PrepareSysSettingsData(dbEntity, dbEntityExists);
				return true;
			}, schemaLocalizableData, isAppInstalling);
		}

		/// <summary>
		/// FirstInstall runs only for a package flagged as new; otherwise the item is reported
		/// through InstallSuccess as skipped. New records get column defaults before copying, and
		/// every descriptor column is copied whether or not the record exists.
		/// </summary>
		private void FirstInstallSchemaData(PackageSchemaDataDescriptor dataDescriptor, Stream dataStream,
				IDictionary<string, Stream> schemaLocalizableData, bool isAppInstalling = false) {
			Guid packageUId;
			if (!dataDescriptor.Package.IsNew) {
				string packageName = dataDescriptor.Package == null ? string.Empty : dataDescriptor.Package.Name;
				OnInstallSuccess(dataDescriptor.UId, dataDescriptor.Name + " Skipped, InstallType = FirstInstall",
					PackageInstallOperationType.SchemaData, packageName);
				return;
			}
			SaveData(dataDescriptor, dataStream, (bool dbEntityExists, Entity dataEntity, Entity dbEntity,
					Entity localizableEntity) => {
				if (!dbEntityExists) {
					dbEntity.SetDefColumnValues();
					dbEntity.StoringState = DorraVex.Core.Configuration.StoringObjectState.New;
				}
				packageUId = dataDescriptor.Package.UId;
				ActualizeSysSettingsExist(dataEntity, dbEntityExists);
				CopyData(dataEntity, dbEntity, localizableEntity, dataDescriptor, false, packageUId);
				PrepareSysSettingsData(dbEntity, dbEntityExists);
				return true;
			}, schemaLocalizableData, isAppInstalling);
		}

		/// <summary>
		/// Second pass, run after all plain values are saved, that writes the deferred lookup
		/// columns schema by schema, reusing one entity object per schema. A failing row is
		/// recorded and reported; with continueIfError the pass moves on, otherwise the exception
		/// ends it. Returns pairs of descriptor UId and message.
		/// </summary>
		private IEnumerable<Tuple<Guid, string>> InstallColumnLookupValues(bool continueIfError) {
			var errors = new List<Tuple<Guid, string>>();
			_log.Info($"{nameof(InstallColumnLookupValues)}. Count (total): {PackageSchemaDataLookupValues.Count}");
			foreach (KeyValuePair<Guid, SchemaDataLookupValues> packageUIdItem in PackageSchemaDataLookupValues) {
				Guid packageUId = packageUIdItem.Key;
				_log.Info($"Count (by package [{packageUId}]): {packageUIdItem.Value.Count}");
				foreach (KeyValuePair<Guid, ConcurrentBag<DataLookupValues>> schemaUIdItem in packageUIdItem.Value) {
					Guid schemaUId = schemaUIdItem.Key;
					EntitySchema schema = GetEntitySchemaInstance(schemaUId, packageUId);
					Entity entity = schema.CreateEntity(_userConnection);
					bool isSysSettingsValue = GetIsSysSettingsValue(schema.Name);
					Guid currentPackageDataUId = Guid.Empty;
					
					_log.Info($"Count (by schema [{schema.Name}]): {schemaUIdItem.Value.Count}");
					var installedCount = 0;
					foreach (DataLookupValues dataLookupValues in schemaUIdItem.Value) {
						PackageSchemaDataDescriptor packageData = dataLookupValues.PackageDataDescriptor;
						try {
							SaveLookupValues(entity, dataLookupValues, isSysSettingsValue);
						} catch (Exception e) {
							errors.Add(Tuple.Create(packageData.UId, e.Message));
							OnInstallError(packageData, e, PackageInstallOperationType.LookupSchemaData);
							if (continueIfError) {
								continue;
							} else {
								throw;
							}
						}
						if (!ClearSysSettingsCacheOncePerSchemaData) {
							SysSettings.ClearCache(_userConnection);
						}
						installedCount++;
						// Progress is logged only for schemas with more than 1000 rows, every 100
						// rows and at the last one. Example: 1250 rows log at 100, 200 and so on
						// up to 1200, then at 1250.
						if (schemaUIdItem.Value.Count > 1000 && (installedCount % 100 == 0 || installedCount == schemaUIdItem.Value.Count)) {
							_log.Info($"Count (by schema [{schema.Name}]): {installedCount}/{schemaUIdItem.Value.Count}");
						}
						// Success is reported each time the descriptor differs from the previous
						// row's, and that is also where the once-per-descriptor cache clearing
						// happens.
						if (currentPackageDataUId != packageData.UId) {
							if (ClearSysSettingsCacheOncePerSchemaData) {
								SysSettings.ClearCache(_userConnection);
							}
							currentPackageDataUId = packageData.UId;
							OnInstallSuccess(currentPackageDataUId, packageData.Name, PackageInstallOperationType.LookupSchemaData,
								packageData.Package.Name);
						}
					}
				}
			}
			return errors;
		}

		/// <summary>
		/// Installs one schema data item. A null stream returns without raising any event. On
		/// success NeedInstall is set false and LastError cleared. On failure the error is added
		/// under a lock, because parallel callers share the list, and InstallError is raised.
		/// Localization streams are disposed in every case.
		/// </summary>
		private void InstallPackageSchemaData(IPackageDataProvider packageDataProvider, PackageSchemaDataDescriptor element, bool continueIfError,
			bool isAppInstalling, ICollection<Tuple<Guid, string>> errors) {
			Guid packageDataUId = element.UId;
			Package package = element.Package;
			using (Stream dataStream = packageDataProvider.GetPackageSchemaData(package, element)) {
				if (dataStream == null) {
					return;
				}
				// Starts as an empty map, so the finally block has nothing to dispose when
				// fetching the localizations throws.
				Dictionary<string, Stream> schemaLocalizableData = new Dictionary<string, Stream>();
				try {
					schemaLocalizableData = packageDataProvider.GetPackageSchemaDataLocalization(package, element);
					InstallPackageSchemaData(element, dataStream, schemaLocalizableData, isAppInstalling);
					ClearPackageDataLastError(packageDataUId);
				} catch (Exception e) {
					lock (errors) {
						errors.Add(Tuple.Create(packageDataUId, e.Message));
					}
					OnInstallError(element, e, PackageInstallOperationType.SchemaData);
					if (continueIfError) {
						return;
					}
					throw;
				} finally {
					foreach (KeyValuePair<string, Stream> pair in schemaLocalizableData) {
						pair.Value.Dispose();
					}
				}
				OnInstallSuccess(packageDataUId, element.Name, PackageInstallOperationType.SchemaData, package.Name);
			}
		}

		/// <summary>
		/// Installs the items one after another in the given order and returns all errors
		/// collected.
		/// </summary>
		private IEnumerable<Tuple<Guid, string>> InstallPackageSchemaData(IEnumerable<PackageSchemaDataDescriptor> elements,
				IPackageDataProvider packageDataProvider, bool continueIfError, bool isAppInstalling = false) {
			var errors = new List<Tuple<Guid, string>>();
			foreach (PackageSchemaDataDescriptor element in elements) {
				InstallPackageSchemaData(packageDataProvider, element, continueIfError, isAppInstalling, errors);
			}
			return errors;
		}

		/// <summary>
		/// Installs the items in parallel into one shared error list. The history utilities are
		/// resolved first, so the threads do not race on the lazy getter.
		/// </summary>
		private IEnumerable<Tuple<Guid, string>> InstallPackageSchemaDataParallel(IEnumerable<PackageSchemaDataDescriptor> elements,
			IPackageDataProvider packageDataProvider, bool continueIfError, bool isAppInstalling = false) {
			var errors = new List<Tuple<Guid, string>>();
			InitializePackageDataHistoryUtilities();
			Parallel.ForEach(elements, element => {
				InstallPackageSchemaData(packageDataProvider, element, continueIfError, isAppInstalling, errors);
			});
			return errors;
		}

		/// <summary>
		/// Copies descriptor columns from the package row to the database entity. Localizable
		/// columns come from the localization row when there is one. Columns missing from the
		/// schema or not loaded in the source are skipped. Lookup columns are collected into one
		/// DataLookupValues per row and queued under the package and schema UIds, for
		/// InstallColumnLookupValues to write after every row of the install is saved.
		/// </summary>
		private void CopyData(Entity sourceEntity, Entity targetEntity, Entity localizableEntity, PackageSchemaDataDescriptor dataDescriptor,
				bool checkIsForceUpdate, Guid packageUId) {
			DataLookupValues dataLookupValues = null;
			EntitySchema schema = targetEntity.Schema;
			bool isLocalizationCulture = (targetEntity.LocalizationCultureId != DefaultCultureId);
			foreach (PackageSchemaDataColumnDescriptor columnDesc in dataDescriptor.Columns) {
				if (checkIsForceUpdate && !columnDesc.IsForceUpdate) {
					continue;
				}
				EntitySchemaColumn schemaColumn = schema.Columns.FindByUId(columnDesc.ColumnUId);
				if (schemaColumn == null) {
					continue;
				}
				if (SkipNotLocalizableColumnsInLocalizationEntity && !schemaColumn.IsLocalizable && isLocalizationCulture) {
					continue;
				}
				Entity localEntity = (schemaColumn.IsLocalizable && localizableEntity != null) ? localizableEntity : sourceEntity;
				if (!localEntity.GetIsColumnValueLoaded(schemaColumn)) {
					continue;
				}
				if (schemaColumn.IsLookupType) {
					if (dataLookupValues == null) {
						dataLookupValues = new DataLookupValues(dataDescriptor, localEntity.PrimaryColumnValue);
					}
					object columnValue = localEntity.GetColumnValue(schemaColumn);
					dataLookupValues.Add(schemaColumn.ColumnValueName, columnValue);
					continue;
				}
				switch (schemaColumn.DataValueType) {
					// Binary values are copied as streams.
					case BinaryDataValueType _: {
						MemoryStream stream = localEntity.GetStreamValue(schemaColumn.ColumnValueName);
						targetEntity.SetStreamValue(schemaColumn.ColumnValueName, stream);
						break;
					}
					// In a non-default culture a null or empty text is not copied, so the stored
					// translation stays as it is. In the default culture text is always copied,
					// empty text included.
					case TextDataValueType _: {
						string localizedText = (string)localEntity.GetColumnValue(schemaColumn);
						if (isLocalizationCulture && (!isLocalizationCulture ||
								string.IsNullOrEmpty(localizedText))) {
							continue;
						}
						targetEntity.SetColumnValue(schemaColumn, localizedText);
						break;
					}
					default: {
						object value = localEntity.GetColumnValue(schemaColumn);
						targetEntity.SetColumnValue(schemaColumn, value);
						break;
					}
				}
			}
			// A row without lookup columns adds nothing to the queue.
			if (dataLookupValues == null) {
				return;
			}
			var item = PackageSchemaDataLookupValues.GetOrAdd(packageUId, (Guid arg) => new SchemaDataLookupValues());
			item.GetOrAdd(schema.UId, (Guid arg) => new ConcurrentBag<DataLookupValues>())
				.Add(dataLookupValues);
		}

		/// <summary>
		/// Runs one script's batches on the shared executor. Returns false for a null stream. A
		/// database error writes LastError with NeedInstall true and raises InstallError; with
		/// continueIfError the method then returns false, otherwise it throws
		/// PackageDBStorageSqlScriptException with the engine-formatted message. Only DbException
		/// is caught; other exceptions propagate.
		/// </summary>
		private bool ExecuteSqlScript(SqlScriptDescriptor sqlScriptDescriptor, Stream sqlScriptStream,
				DB.DBExecutor dbExecutor, bool continueIfError) {
			if (sqlScriptStream == null) {
				return false;
			}
			Guid sqlScriptDescriptorUId = sqlScriptDescriptor.UId;
			string sqlScriptName = sqlScriptDescriptor.Name;
			string sqlScriptText = StreamUtilities.GetContent(sqlScriptStream);
			try {
				dbExecutor.InternalExecuteBatches(sqlScriptText);
				ClearSqlScriptLastError(sqlScriptDescriptorUId);
				OnInstallSuccess(sqlScriptDescriptorUId, sqlScriptName, PackageInstallOperationType.SqlScript,
					sqlScriptDescriptor.Package.Name);
				return true;
			} catch (DbException e) {
				WriteSqlScriptLastError(sqlScriptDescriptorUId, e);
				OnInstallError(sqlScriptDescriptor, e, PackageInstallOperationType.SqlScript);
				if (!continueIfError) {
					string exceptionMessage = _userConnection.DBEngine.FormatException(e);
					throw new PackageDBStorageSqlScriptException(
						sqlScriptName, exceptionMessage, e);
				}
			}
			return false;
		}

		/// <summary>
		/// Base query over the workspace's schemas joined with their package, ordered by schema
		/// name. The Initialize methods below add filters and then call InitializeParameters.
		/// </summary>
		private DB.Select GetSchemasAssociatedDataSelect() {
			return new DB.Select(_userConnection)
				   .Column("VwSysSchemaInWorkspace", IdParameterName).As(IdParameterName)
				   .Column("VwSysSchemaInWorkspace", "UId").As("UId")
				   .Column("VwSysSchemaInWorkspace", "Name").As("Name")
				   .Column("VwSysSchemaInWorkspace", "ManagerName").As("ManagerName")
				   .Column("VwSysSchemaInWorkspace", SysPackageUIdColumnName).As(SysPackageUIdColumnName)
				   .Column(SysPackageSchemaName, "Name").As(SysPackageNameColumnName)
				   .Column(SysPackageSchemaName, SysPackageTypeColumnName).As(SysPackageTypeColumnName)
				   .Column(SysPackageSchemaName, SysPackageProjectPathColumnName).As(SysPackageProjectPathColumnName)
					.From("VwSysSchemaInWorkspace")
					.InnerJoin(SysPackageSchemaName).On(SysPackageSchemaName, IdParameterName)
						.IsEqual("VwSysSchemaInWorkspace", "SysPackageId")
					.Where("VwSysSchemaInWorkspace", "SysWorkspaceId").IsEqual(DB.Column.Parameter(WorkspaceId)) 
					   .OrderByAsc("VwSysSchemaInWorkspace", "Name") as DB.Select;
		}

		/// <summary>
		/// Schemas flagged NeedUpdateSourceCode, excluding those of the client unit, DCM and
		/// service schema managers.
		/// </summary>
		private DB.Select InitializeRequiredSchemasAssociatedDataSelect() {
			DB.Select select = GetSchemasAssociatedDataSelect();
			select
				.And("VwSysSchemaInWorkspace", "NeedUpdateSourceCode").IsEqual(DB.Column.Parameter(true))
				.And("VwSysSchemaInWorkspace", "ManagerName").Not().In(DB.Column.Parameters(
					"ClientUnitSchemaManager",
					"DcmSchemaManager",
					"ServiceSchemaManager"
				));
			select.InitializeParameters();
			return select;
		}

		private DB.Select InitializeModifiedSchemasSelect() {
			DB.Select select = GetSchemasAssociatedDataSelect();
			select.And("VwSysSchemaInWorkspace", "IsChanged").IsEqual(DB.Column.Parameter(true));
			select.InitializeParameters();
			return select;
		}

		private DB.Select InitializeAllSchemasSelect() {
			DB.Select select = GetSchemasAssociatedDataSelect();
			select.InitializeParameters();
			return select;
		}

		/// <summary>
		/// Refreshes the item's descriptor, writes it as JSON into memory and stores it in
		/// SysSchema.Descriptor. The writer is disposed before the stream is rewound, so its output
		/// is complete when the update reads the stream.
		/// </summary>
		private void ActualizeItemDescriptor(Guid schemaId, ISchemaManagerItem schemaManagerItem,
				ISchemaManager schemaManager) {
			schemaManager.ActualizeItemDescriptor(schemaManagerItem);
			using (var memoryStream = new MemoryStream()) {
				using (var writer = new JsonDataWriter(new JsonDataWriterSettings(), memoryStream)) {
					schemaManagerItem.Descriptor.WriteMetaData(writer);
				}
				memoryStream.Flush();
				memoryStream.Position = 0;
				DB.Update update = InitializeSysSchemaDescriptorUpdate();
				update.SetParameterValue(IdParameterName, schemaId);
				update.SetParameterValue("Descriptor", memoryStream);
				update.Execute();
			}
		}

		/// <summary>
		/// Generates sources for one schema and returns true on success. It also returns true
		/// without doing anything when the old UI setting is off and the schema's manager is in
		/// PackageStorage.SkippedManagers. Any exception makes it return false after writing
		/// LastError and raising InstallError, or rethrows without continueIfError. The item's
		/// package UId is set to the descriptor's package first.
		/// </summary>
		private bool TryGenerateSchemaSources(Guid schemaId, SchemaDescriptor schemaDescriptor, bool continueIfError = true) {
			bool success = false;
			Guid schemaUId = schemaDescriptor.UId;
			Package package = schemaDescriptor.Package;
			try {
				if (!new OldUISysSetting(_userConnection).Enabled && PackageStorage.SkippedManagers.Contains(schemaDescriptor.ManagerName)) {
					return true;
				}
				ISchemaManager schemaManager = _userConnection.GetSchemaManager(schemaDescriptor.ManagerName);
				ISchemaManagerItem schemaManagerItem = schemaManager.GetItemFromMetaData(schemaUId, _userConnection);
				schemaManagerItem.PackageUId = ((Schema)schemaManagerItem.Instance).PackageUId = package.UId;
				schemaManager.GenerateSchemaSources(schemaId, schemaManagerItem, _userConnection);
				OnInstallSuccess(schemaUId, schemaManagerItem.Name, PackageInstallOperationType.GenerateSchemaSources,
					package.Name);
			} catch (Exception exception) {
				success = true;
				WriteSchemaLastError(schemaId, exception);
				OnInstallError(schemaDescriptor, exception, PackageInstallOperationType.SchemaAssociatedData);
				if (!continueIfError) {
					throw;
				}
			}
			return (success == false);
		}

		/// <summary>
		/// Uses the same skip rule and error handling as TryGenerateSchemaSources. Sources are
		/// generated here unless the separated setting is on, in which case only the reported
		/// operation type changes. Entity schemas also get their references saved; then the
		/// descriptor is stored and LastError cleared.
		/// </summary>
		private bool InstallSchemaAssociatedData(Guid schemaId, SchemaDescriptor schemaDescriptor,
				bool continueIfError = true) {
			bool success = false;
			Guid schemaUId = schemaDescriptor.UId;
			Package package = schemaDescriptor.Package;
			try {
				if (!new OldUISysSetting(_userConnection).Enabled && PackageStorage.SkippedManagers.Contains(schemaDescriptor.ManagerName)) {
					return true;
				}
				ISchemaManager schemaManager = _userConnection.GetSchemaManager(schemaDescriptor.ManagerName);
				ISchemaManagerItem schemaManagerItem = schemaManager.GetItemFromMetaData(schemaUId, _userConnection);
				schemaManagerItem.PackageUId = ((Schema)schemaManagerItem.Instance).PackageUId = package.UId;
				PackageInstallOperationType packageInstallOperationType;
				if (!GlobalAppSettings.SeparatedInstallSchemaAssociatedDataAndGenerateSchemaSources) {
					schemaManager.GenerateSchemaSources(schemaId, schemaManagerItem, _userConnection);
					packageInstallOperationType = PackageInstallOperationType.GenerateSchemaSources;
				} else {
					packageInstallOperationType = PackageInstallOperationType.SchemaAssociatedData;
				}
				EntitySchemaManager entitySchemaManager = _userConnection.EntitySchemaManager;
				if (schemaManagerItem.ManagerName == entitySchemaManager.Name) {
					entitySchemaManager.SaveEntitySchemaReferences(schemaId,
						(EntitySchema)schemaManagerItem.Instance);
				}
				ActualizeItemDescriptor(schemaId, schemaManagerItem, schemaManager);
				ClearSchemaLastError(schemaId);
				OnInstallSuccess(schemaUId, schemaManagerItem.Name, packageInstallOperationType, package.Name);
			} catch (Exception exception) {
				success = true;
				WriteSchemaLastError(schemaId, exception);
				OnInstallError(schemaDescriptor, exception, PackageInstallOperationType.SchemaAssociatedData);
				if (!continueIfError) {
					throw;
				}
			}
			return (success == false);
		}
		
		/// <summary>
		/// Regenerates back-reference sources for the given schemas and then for every schema they
		/// reference through columns other than CreatedBy and ModifiedBy. Keys are SysSchema Ids;
		/// the first loop resolves UId and Id again from the name. An empty map returns true, and
		/// the result is false if any single generation failed.
		/// </summary>
		private bool GenerateSchemaAdditionalSources(IDictionary<Guid, string> schemas, bool continueIfError) {
			bool result = true;
			if (schemas.IsEmpty()) {
				return result;
			}
			foreach (KeyValuePair<Guid, string> item in schemas) {
				var schemaUId = _userConnection.EntitySchemaManager.GetItemByName(item.Value).UId;
				var schemaId = WorkspaceUtilities.GetSchemaIdByUId(schemaUId, _userConnection);
				result &= GenerateSchemaAdditionalSource(schemaId, schemaUId, item.Value, continueIfError);
			}
			int schemasCount = schemas.Count;
			// Keys go to the IN list in batches of 1000. Example: 2500 keys give queries for 1000,
			// 1000 and 500.
			int countBatch = 1000;
			for (int skipped = 0; skipped < schemasCount; skipped += countBatch) {
				var takenSchemaUIds = schemas.Keys.Skip(skipped).Take(countBatch);
				new DB.Select(_userConnection).Distinct()
					.Column(SysSchemaSchemaName, IdParameterName)
					.Column(SysSchemaSchemaName, "UId")
					.Column(SysSchemaSchemaName, "Name")
					.From("SysEntitySchemaReference").InnerJoin(SysSchemaSchemaName).On(
						SysSchemaSchemaName, IdParameterName).IsEqual("SysEntitySchemaReference", "ReferenceSchemaId")
						.Where("ColumnName").Not().In(DB.Column.Parameters("CreatedBy", "ModifiedBy"))
					.And("SysSchemaId").In(DB.Column.Parameters(takenSchemaUIds))
					.ExecuteReader(dr => {
						Guid schemaId = DBUtilities.GetColumnValue<Guid>(dr, IdParameterName);
						Guid schemaUId = DBUtilities.GetColumnValue<Guid>(dr, "UId");
						string schemaName = DBUtilities.GetColumnValue<string>(dr, "Name");
						result &= GenerateSchemaAdditionalSource(schemaId, schemaUId, schemaName, continueIfError);
				});
			}
			return result;
		}

		/// <summary>
		/// Deletes a schema's additional sources and saves newly generated back-reference sources.
		/// Returns false if anything throws, after writing LastError and raising InstallError, or
		/// rethrows without continueIfError.
		/// </summary>
		private bool GenerateSchemaAdditionalSource(Guid schemaId, Guid schemaUId,
				string schemaName, bool continueIfError) {
			bool success = false;
			try {
				EntitySchemaManager entitySchemaManager = _userConnection.EntitySchemaManager;
				var codeGeneratorSchemaResource = EntityBackRefPropertiesGenerationHelper.GetCodeGeneratorResource(
					entitySchemaManager.GetRuntimeInstanceFromMetadata(schemaUId), schemaId);
				entitySchemaManager.DeleteSchemaAdditionalSources(schemaId, _userConnection);
				var sources = EntityBackReferencePropertiesGenerator.GenerateSources(codeGeneratorSchemaResource);
				entitySchemaManager.SaveSchemaSources(sources);
				OnInstallSuccess(schemaUId,
					schemaName, PackageInstallOperationType.GenerateSchemaSources,
					string.Empty);
			} catch (Exception exception) {
				success = true;
				WriteSchemaLastError(schemaId, exception);
				OnInstallError(schemaUId, schemaName, string.Empty, exception, PackageInstallOperationType.GenerateSchemaSources);
				if (!continueIfError) {
					throw;
				}
			}
			return (success == false);
		}

		/// <summary>
		/// Subquery of the workspace's SysPackage Ids; the LastError updates use it so they only
		/// touch rows of this workspace's packages.
		/// </summary>
		private DB.Select InitializePackageIdSubSelect() {
			var select = (new DB.Select(_userConnection)
				.Column(IdParameterName)
				.From(SysPackageSchemaName)
					 .Where(SysPackageSchemaName, "SysWorkspaceId").IsEqual(DB.Column.Parameter(WorkspaceId)) as DB.Select);
			select.InitializeParameters();
			return select;
		}

		/// <summary>
		/// Update of NeedInstall and LastError for one script UId within the workspace. Callers set
		/// all three parameters before executing it.
		/// </summary>
		private DB.Update InitializeSqlScriptLastErrorUpdate() {
			var update = (new DB.Update(_userConnection, "SysPackageSqlScript")
				.Set(NeedInstallParameterName, new DB.QueryParameter(NeedInstallParameterName, null, "Boolean"))
				.Set(LastErrorParameterName, new DB.QueryParameter(LastErrorParameterName, null, "Text"))
					 .Where("SysPackageId").In(InitializePackageIdSubSelect())
					.And("UId").IsEqual(new DB.QueryParameter(UIdParameterName, null, "Guid")) as DB.Update);
			update.InitializeParameters();
			return update;
		}

		/// <summary>
		/// Same shape as the script update, applied to SysPackageSchemaData rows.
		/// </summary>
		private DB.Update InitializePackageDataLastErrorUpdate() {
			var update = (new DB.Update(_userConnection, "SysPackageSchemaData")
				.Set(NeedInstallParameterName, new DB.QueryParameter(NeedInstallParameterName, null, "Boolean"))
				.Set(LastErrorParameterName, new DB.QueryParameter(LastErrorParameterName, null, "Text"))
					 .Where("SysPackageId").In(InitializePackageIdSubSelect())
					.And("UId").IsEqual(new DB.QueryParameter(UIdParameterName, null, "Guid")) as DB.Update);
			update.InitializeParameters();
			return update;
		}

		/// <summary>
		/// Reads every SysSettings code with its Id, through the settings engine when that feature
		/// is on, otherwise directly from the table. Dictionary.Add throws if a code appears twice.
		/// </summary>
		private void InitializeDBSysSettingsIdByCodeMap() {
			_existingSysSettingsIdByCodeMap = new Dictionary<string, Guid>();
			if (GlobalAppSettings.FeatureUseSysSettingsEngine) {
				foreach (var sysSetting in SysSettings.GetAll(_userConnection)) {
					_existingSysSettingsIdByCodeMap.Add(sysSetting.Code, sysSetting.Id);
				}
			} else {
				new DB.Select(_userConnection)
					.Column(IdParameterName)
					.Column("Code")
					.From("SysSettings")
						.ExecuteReader(dataReader => {
							Guid sysSettingsId = DBUtilities.GetColumnValue<Guid>(dataReader, IdParameterName);
							string sysSettingCode = DBUtilities.GetColumnValue<string>(dataReader, "Code");
							_existingSysSettingsIdByCodeMap.Add(sysSettingCode, sysSettingsId);
						});
			}
			this._isExistingSysSettingsIdByCodeMapInitialized = true;
		}

		private DB.Update InitializeSchemaLastErrorByIdUpdate() {
			var update = (new DB.Update(_userConnection, "SysSchema")
				.Set(LastErrorParameterName, new DB.QueryParameter(LastErrorParameterName, null, "Text"))
					 .Where(IdParameterName).IsEqual( 
						 new DB.QueryParameter(IdParameterName, null, "Guid")) as DB.Update);
			update.InitializeParameters();
			return update;
		}

		/// <summary>
		/// Persists the outcome of a data install that collected errors. Elements with an error get
		/// NeedInstall true and the message cut to 500 characters. Elements without one get
		/// NeedInstall true and an empty LastError, unless
		/// MarkOnlyErroneousSchemaDataAsNeededToBeInstalled and continueIfError are both true, in
		/// which case they are left alone. Each element's error is found by a linear search.
		/// </summary>
		private void WritePackageDataLastErrors(IEnumerable<PackageSchemaDataDescriptor> elements,
				IEnumerable<Tuple<Guid, string>> errors, bool continueIfError) {
			DB.Update update = InitializePackageDataLastErrorUpdate();
			DB.QueryParameterCollection paramCollection = update.Parameters;
			paramCollection.GetByName(NeedInstallParameterName).Value = true;
			DB.QueryParameter uIdParameter = paramCollection.GetByName(UIdParameterName);
			DB.QueryParameter lastErrorParameter = paramCollection.GetByName(LastErrorParameterName);
			foreach (PackageSchemaDataDescriptor element in elements) {
				Guid elementUId = element.UId;
				Tuple<Guid, string> error = errors.FirstOrDefault(item => item.Item1 == elementUId);
				string message;
				if (error != null) {
					message = error.Item2;
				} else {
					// The single & evaluates both operands; for two bools the result is the same
					// as &&.
					if (MarkOnlyErroneousSchemaDataAsNeededToBeInstalled & continueIfError) {
						continue;
					} else {
						message = string.Empty;
					}
				}
				lastErrorParameter.Value = message.Truncate(500);
				uIdParameter.Value = elementUId;
				update.Execute();
			}
		}

		/// <summary>
		/// Used when the whole install threw: every element gets NeedInstall true and the same
		/// truncated message.
		/// </summary>
		private void WritePackageDataLastErrorsOnException(IEnumerable<PackageSchemaDataDescriptor> elements,
			string errorMessage) {
			DB.Update update = InitializePackageDataLastErrorUpdate();
			DB.QueryParameterCollection paramCollection = update.Parameters;
			paramCollection.GetByName(NeedInstallParameterName).Value = true;
			paramCollection.GetByName(LastErrorParameterName).Value = errorMessage.Truncate(500);
			DB.QueryParameter uIdParameter = paramCollection.GetByName(UIdParameterName);
			foreach (PackageSchemaDataDescriptor element in elements) {
				uIdParameter.Value = element.UId;
				update.Execute();
			}
		}

		/// <summary>
		/// Called after an item installs: NeedInstall false and LastError null.
		/// </summary>
		private void ClearPackageDataLastError(Guid uid) {
			DB.Update update = InitializePackageDataLastErrorUpdate();
			DB.QueryParameterCollection paramCollection = update.Parameters;
			paramCollection.GetByName(UIdParameterName).Value = uid;
			paramCollection.GetByName(NeedInstallParameterName).Value = false;
			paramCollection.GetByName(LastErrorParameterName).Value = null;
			update.Execute();
		}

		/// <summary>
		/// Stores the exception message, cut to 500 characters, on the SysSchema row with this Id.
		/// </summary>
		private void WriteSchemaLastError(Guid schemaId, Exception e) {
			DB.Update update = InitializeSchemaLastErrorByIdUpdate();
			DB.QueryParameterCollection paramCollection = update.Parameters;
			paramCollection.GetByName(IdParameterName).Value = schemaId;
			paramCollection.GetByName(LastErrorParameterName).Value = e.Message.Truncate(500);
			update.Execute();
		}

		private void ClearSchemaLastError(Guid schemaId) {
			DB.Update update = InitializeSchemaLastErrorByIdUpdate();
			DB.QueryParameterCollection paramCollection = update.Parameters;
			paramCollection.GetByName(IdParameterName).Value = schemaId;
			paramCollection.GetByName(LastErrorParameterName).Value = null;
			update.Execute();
		}

		private void InstallSqlScriptErrors(IEnumerable<SqlScriptDescriptor> sqlScripts, Exception exception) {
			foreach (SqlScriptDescriptor sqlScript in sqlScripts) {
				OnInstallError(sqlScript, exception, PackageInstallOperationType.SqlScript);
			}
		}

		/// <summary>
		/// Keeps scripts of the given install type whose UId was requested, in the order of
		/// sqlScriptsOrdered. The UIds are turned into a list once, so Contains does not enumerate
		/// a lazy sequence again for every script.
		/// </summary>
		private IList<SqlScriptDescriptor> GetSqlScripts(IEnumerable<SqlScriptDescriptor> sqlScriptsOrdered,
				IEnumerable<Guid> sqlScriptUIds, SysPackageSqlScriptInstallType installType) {
			var result = new List<SqlScriptDescriptor>();
			var schemaUIdList = sqlScriptUIds as IList<Guid> ?? sqlScriptUIds.ToList();
			foreach (SqlScriptDescriptor sqlScriptDescriptor in sqlScriptsOrdered) {
				if (sqlScriptDescriptor.InstallType == installType && schemaUIdList.Contains(sqlScriptDescriptor.UId)) {
					result.Add(sqlScriptDescriptor);
				}
			}
			return result;
		}

		/// <summary>
		/// Clears and reloads the map from the workspace's SysPackage rows; a repeated UId keeps
		/// the last Id read.
		/// </summary>
		private void InitializePackageUIdToIdMap() {
			PackageUIdToIdMap.Clear();
			new DB.Select(_userConnection)
				.Column(IdParameterName)
				.Column("UId")
				.From(SysPackageSchemaName)
					.Where("SysWorkspaceId").IsEqual(DB.Column.Parameter(WorkspaceId))
					.ExecuteReader(dataReader => {
						var packageUId = DBUtilities.GetColumnValue<Guid>(dataReader, "UId");
						var packageId = DBUtilities.GetColumnValue<Guid>(dataReader, IdParameterName);
						PackageUIdToIdMap[packageUId] = packageId;
					});
		}

		/// <summary>
		/// Adds each loaded package to the storage before loading dependencies for the storage's
		/// package collection.
		/// </summary>
		private void LoadPackages(PackageDBStorage packageDBStorage) {
			IList<Package> packages = packageDBStorage.LoadPackages();
			foreach (Package package in packages) {
				packageDBStorage.Add(package, true);
			}
			packageDBStorage.LoadPackagesDependencies(packageDBStorage.Packages);
		}

		/// <summary>
		/// Both rights checks require the CanManageSolution operation and otherwise throw
		/// SecurityException with a localized message.
		/// </summary>
		private void CheckInstallSqlScriptsRights() {
			if (!_userConnection.DBSecurityEngine.GetCanExecuteOperation("CanManageSolution")) {
				throw new SecurityException(new LocalizableString(ResourceManagerName,
						"PackageInstallUtilities.Exception.NotEnoughRightsToInstallSqlScripts"));
			}
		}

		private void CheckInstallPackageSchemaDataRights() {
			if (!_userConnection.DBSecurityEngine.GetCanExecuteOperation("CanManageSolution")) {
				throw new SecurityException(new LocalizableString(
						ResourceManagerName, "PackageInstallUtilities.Exception.NotEnoughRightsToInstallPackageSchemaData"));
			}
		}

		/// <summary>
		/// Changes the descriptors' column flags in place, so they stay forced after the install.
		/// </summary>
		private void SetIsForceUpdate(IEnumerable<PackageSchemaDataDescriptor> descriptors, bool isForceUpdate) {
			foreach (PackageSchemaDataDescriptor packageSchemaDataDescriptor in descriptors) {
				foreach (PackageSchemaDataColumnDescriptor columnDescriptor in packageSchemaDataDescriptor.Columns) {
					columnDescriptor.IsForceUpdate = isForceUpdate;
				}
			}
		}

		/// <summary>
		/// Composes the target storage from the source with the comparer, saves the target using
		/// the source's content provider, and gathers item errors from both storages into the
		/// result.
		/// </summary>
		private SynchronizationResult SynchronizeStorages(PackageStorage sourceStorage, PackageStorage targetStorage,
				AppConnection appConnection, ComposeOptions composeOptions) {
			IDescriptorComparer descriptorComparer = CreateDescriptorComparer(appConnection);
			CreatePackageStorageComposer(descriptorComparer).Compose(sourceStorage, targetStorage, composeOptions);
			IPackageContentProvider packageContentProvider = sourceStorage.GetPackageContentProvider();
			targetStorage.Save(packageContentProvider, out var packageStorageChangeCollection);
			IPackageStorageItemErrors errors = new PackageStorageItemErrors(new[] { sourceStorage, targetStorage });
			return new SynchronizationResult(packageStorageChangeCollection, errors);
		}

		private IEditablePackageDeterminer GetDeterminer(AppConnection appConnection) {
			var editablePackageDeterminerFactory = new EditablePackageDeterminerFactory(appConnection.SystemUserConnection);
			return editablePackageDeterminerFactory.GetDeterminer();
		}

		/// <summary>
		/// Validates the package hierarchy only. Every hierarchy failure is collected through the
		/// validator's event and all of them are thrown together as an AggregateException.
		/// </summary>
		private void CheckIfStoragesAreValid(PackageStorage sourceStorage, PackageStorage targetStorage) {
			var validationOptions = new PackageValidationOptions() {
				ValidateHierarchy = true,
				ValidateSchemaData = false,
				ValidateSchemas = false,
				ValidateSqlScripts = false
			};
			var validationExceptions = new List<Exception>();
			PackageValidator.HierarchyValidationFail += delegate (object sender, HierarchyValidationFailEventArgs args) {
				validationExceptions.Add(args.Exception);
			};
			if (!PackageValidator.Validate(sourceStorage, targetStorage, validationOptions)) {
				throw new AggregateException(validationExceptions);
			}
		}
		
		/// <summary>
		/// Culture Id to culture name. ToDictionary throws if the provider returns the same Id
		/// twice.
		/// </summary>
		private Dictionary<Guid, string> GetAllCultures() {
			return AppCultureProvider.GetAllCultures().ToDictionary(appCultureInfo => appCultureInfo.Id,
				appCultureInfo => appCultureInfo.CultureInfo.Name);
		}
		
		/// <summary>
		/// For each schema with duplicated right positions, posts an info message naming the
		/// schema, or its UId when the item is not found, and then actualizes its positions.
		/// </summary>
		private void ActualizeSchemaRightPositions() {
			SchemaRightPositionsActualizer.GetDuplicatedRightPositionsSchemaUIds().ForEach(schemaUId => {
				string operationText = new LocalizableString(ResourceManagerName,
					"InstallPackage.Message.SchemaRightPositionsActualized");
				ISchemaManagerItem<EntitySchema> schemaManagerItem =
					_userConnection.EntitySchemaManager.FindItemByUId(schemaUId);
				OnInstallMessage(MessageType.Info, string.Format(operationText, schemaManagerItem?.Name ?? schemaUId.ToString()));
				SchemaRightPositionsActualizer.ActualizePositions(schemaUId);
			});
		}
		
		/// <summary>
		/// Relays the structure installer's events through this instance's events for the duration
		/// of one operation. The handlers are removed in finally, so repeated calls do not
		/// accumulate subscriptions even when the operation throws.
		/// </summary>
		private bool WrapDbStructureOperation(Func<bool> operation) {
			EventHandler<DB.SchemaDBActionsAddedEventArgs> handleSchemaDBActionsAdded =
					(sender, args) => OnSchemaDBActionsAdded(args.UId, args.Name, args.Result, args.PackageName,
						args.Duration);
			EventHandler<InstallErrorEventArgs> handleInstallError =
					(sender, args) => OnInstallError(args.UId, args.Name, args.PackageName, args.Exception, args.OperationType);
			EventHandler<InstallStartEventArgs> handleInstallStart =
					(sender, args) => OnInstallStart(args.OperationType);
			EventHandler<InstallSuccessEventArgs> handleInstallSuccess =
					(sender, args) => OnInstallSuccess(args.UId, args.Name, args.OperationType, args.PackageName);
			EventHandler<EventArgs> handleExecutingDBMetaAction = (a, b) => OnExecutingDBMetaAction();

			try {
				DbStructureInstaller.InstallError += handleInstallError;
				DbStructureInstaller.InstallStart += handleInstallStart;
				DbStructureInstaller.InstallSuccess += handleInstallSuccess;
				DbStructureInstaller.SchemaDbActionsAdded += handleSchemaDBActionsAdded;
				DbStructureInstaller.ExecutingDBMetaAction += handleExecutingDBMetaAction;
				return operation();
			} finally {
				DbStructureInstaller.InstallError -= handleInstallError;
				DbStructureInstaller.InstallStart -= handleInstallStart;
				DbStructureInstaller.InstallSuccess -= handleInstallSuccess;
				DbStructureInstaller.SchemaDbActionsAdded -= handleSchemaDBActionsAdded;
				DbStructureInstaller.ExecutingDBMetaAction -= handleExecutingDBMetaAction;
			}
		}

		/// <summary>
		/// &amp;= keeps the result false once any schema fails, while the remaining schemas are
		/// still processed.
		/// </summary>
		private bool TryInstallData(Dictionary<Guid, SchemaDescriptor> schemas, bool continueIfError = true) {
			bool result = true;
			foreach (KeyValuePair<Guid, SchemaDescriptor> schema in schemas) {
				result &= InstallSchemaAssociatedData(schema.Key, schema.Value, continueIfError);
			}
			return result;
		}

		/// <summary>
		/// Threads only ever write false, so the result is false if any schema failed.
		/// </summary>
		private bool TryInstallDataParallel(Dictionary<Guid, SchemaDescriptor> schemas, bool continueIfError = true) {
			bool result = true;
			Parallel.ForEach(schemas, schema => {
				if (!InstallSchemaAssociatedData(schema.Key, schema.Value, continueIfError)) {
					result = false;
				}
			});
			return result;
		}

		/// <summary>
		/// Parallel when UseAsyncPackageInstallation is on, sequential otherwise.
		/// </summary>
		private bool TryInstallAssociatedData(Dictionary<Guid, SchemaDescriptor> schemas, bool continueIfError = true) {
			bool result;
			if (GlobalAppSettings.UseAsyncPackageInstallation) {
				result = TryInstallDataParallel(schemas, continueIfError);
			} else {
				result = TryInstallData(schemas, continueIfError);
			}
			return result;
		}

		private bool TryGenerateSchemaSourcesSequentially(Dictionary<Guid, SchemaDescriptor> schemas, bool continueIfError = true) {
			bool result = true;
			foreach (KeyValuePair<Guid, SchemaDescriptor> schema in schemas) {
				result &= TryGenerateSchemaSources(schema.Key, schema.Value, continueIfError);
			}
			return result;
		}

		private bool TryGenerateSchemaSourcesParallel(Dictionary<Guid, SchemaDescriptor> schemas, bool continueIfError = true) {
			bool result = true;
			Parallel.ForEach(schemas, schema => {
				if (!TryGenerateSchemaSources(schema.Key, schema.Value, continueIfError)) {
					result = false;
				}
			});
			return result;
		}

		private bool TryGenerateSchemaSources(Dictionary<Guid, SchemaDescriptor> schemas, bool continueIfError = true) {
			bool result;
			if (GlobalAppSettings.UseAsyncPackageInstallation) {
				result = TryGenerateSchemaSourcesParallel(schemas, continueIfError);
			} else {
				result = TryGenerateSchemaSourcesSequentially(schemas, continueIfError);
			}
			return result;
		}

		/// <summary>
		/// Resolves from the container only when no implementation has been set.
		/// </summary>
		private void InitializePackageDataHistoryUtilities() {
			if (_packageDataHistoryUtilities != null) {
				return;
			}
			_packageDataHistoryUtilities = DI.CoreApiContainer.Resolve<IPackageDataHistoryUtilities>();
		}
		
		/// <summary>
		/// Writes one row's deferred lookup columns in the default culture; a row no longer in the
		/// database is skipped. For SysSettingsValue, SysSettingsId goes from package Id to Code
		/// and then to the database Id, keeping the package Id when either step finds nothing.
		/// Example: setting "X" with package Id A and database Id B is written as B.
		/// </summary>
		protected virtual void SaveLookupValues(Entity entity, DataLookupValues dataLookupValues, bool isSysSettingsValue) {
			entity.LocalizationCultureId = DefaultCultureId;
			if (!entity.FetchPrimaryColumnFromDB(dataLookupValues.PrimaryColumnValue)) {
				return;
			}
			foreach (KeyValuePair<string, object> columnItem in dataLookupValues) {
				if (isSysSettingsValue && GetIsSysSettingsIdColumn(columnItem.Key)) {
					var sourceSysSettingsId = (Guid)columnItem.Value;
					if (PackageDataSysSettingsIdToCodeMap.ContainsKey(sourceSysSettingsId)) {
						string code = PackageDataSysSettingsIdToCodeMap[sourceSysSettingsId];
						Guid targetSysSettingsId = ExistingSysSettingsIdByCodeMap.ContainsKey(code)
							? ExistingSysSettingsIdByCodeMap[code]
							: sourceSysSettingsId;
						entity.SetColumnValue(columnItem.Key, targetSysSettingsId);
					} else {
						entity.SetColumnValue(columnItem.Key, columnItem.Value);
					}
				} else {
					entity.SetColumnValue(columnItem.Key, columnItem.Value);
				}
			}
			entity.Save(false, true);
		}

		#endregion

		#region Methods: Internal
		/// <summary>
		/// Builds descriptors carrying UId, name and package for the requested schema UIds found in
		/// the workspace. UIds that are not found are left out, and empty input returns without
		/// querying.
		/// </summary>
		internal static IEnumerable<SchemaDescriptor> CreateSchemaDescriptors(IEnumerable<Guid> schemaUIds,
				UserConnection userConnection) {
			if (!schemaUIds.Any()) {
				return Enumerable.Empty<SchemaDescriptor>();
			}
			var schemaDescriptors = new Collection<SchemaDescriptor>();
			new DB.Select(userConnection)
				.Column(SysSchemaSchemaName, "UId").As(SysSchemaUIdColumnName)
				.Column(SysSchemaSchemaName, "Name").As(SysSchemaNameColumnName)
				.Column(SysPackageSchemaName, "UId").As(SysPackageUIdColumnName)
				.Column(SysPackageSchemaName, "Name").As(SysPackageNameColumnName)
				.From(SysSchemaSchemaName)
				.InnerJoin(SysPackageSchemaName).On(SysSchemaSchemaName, "SysPackageId").IsEqual(SysPackageSchemaName, IdParameterName)
				.Where(SysPackageSchemaName, "SysWorkspaceId").IsEqual(DB.Column.Parameter(userConnection.Workspace.Id))
				.And(SysSchemaSchemaName, "UId").In(DB.Column.Parameters(schemaUIds))
					.ExecuteReader(dataReader => {
						var schemaUId = DBUtilities.GetColumnValue<Guid>(dataReader, SysSchemaUIdColumnName);
						var schemaName = DBUtilities.GetColumnValue<string>(dataReader, SysSchemaNameColumnName);
						var packageUId = DBUtilities.GetColumnValue<Guid>(dataReader, SysPackageUIdColumnName);
						var packageName = DBUtilities.GetColumnValue<string>(dataReader, SysPackageNameColumnName);
						var schemaDescriptor = new SchemaDescriptor {
							UId = schemaUId,
							Name = schemaName,
							Package = new Package(new Guid(packageUId.ToString()), packageName)
						};
						schemaDescriptors.Add(schemaDescriptor);
					});
			return schemaDescriptors;
		}

        /// <summary>
        /// Repository content is not loaded, and the workspace's other packages are kept. Packages
        /// left in Merged state are reset to Normal before saving.
        /// </summary>
        internal SynchronizationResult InternalInstallPackage(string rootPackageName, string packageVersion, Guid repositoryId,
				ref ResultMessageCollection resultMessages) {
			ValidateUtilities.CheckArgumentNullOrEmpty(rootPackageName, nameof(rootPackageName));
			ValidateUtilities.CheckArgumentNull(resultMessages, nameof(resultMessages));
			AppConnection appConnection = _userConnection.AppConnection;
			ISourceControlManager sourceControlManager = SourceControlUtilities.CreateSourceControlManager(_userConnection);
			var dbStorage = new PackageDBStorage(appConnection) {
				LoadRepositoryContent = false
			};
			// The database storage is loaded first because the version control storage is
			// constructed with its package list.
			dbStorage.Load();
			ISourceControlAuthManager sourceControlAuthManager =
					SourceControlUtilities.CreateSourceControlAuthManager(_userConnection);
			var versionControlStorage = new PackageSourceControlStorage(rootPackageName, packageVersion, repositoryId,
				sourceControlManager, sourceControlAuthManager, appConnection.Workspace.PackageCopyPath, dbStorage.Packages);
			versionControlStorage.Load();
			// Handlers are attached after both loads, so only messages from composing and saving
			// reach resultMessages.
			AddLogHandlers(dbStorage, resultMessages);
			try {
				IDescriptorComparer descriptorComparer = SourceControlUtilities.CreateDescriptorComparer(appConnection);
				CreatePackageStorageComposer(descriptorComparer)
					.Compose(versionControlStorage, dbStorage, new ComposeOptions {
						LoadBeforeCompose = false,
						MarkMissingPackagesAsDeleted = false
					});
				foreach (Package package in dbStorage.Packages) {
					if (package.State == PackageStorageObjectState.Merged) {
						package.State = PackageStorageObjectState.Normal;
					}
				}
				IPackageContentProvider packageContentProvider = versionControlStorage.GetPackageContentProvider();
				dbStorage.Save(packageContentProvider, out var packageStorageChangeCollection);
				IPackageStorageItemErrors errors = new PackageStorageItemErrors(
					new PackageStorage[] { versionControlStorage, dbStorage });
				return new SynchronizationResult(packageStorageChangeCollection, errors);
			} catch (Exception exception) {
				resultMessages.AddError(string.Format(
					new LocalizableString(ResourceManagerName, "InstallPackage.Exception.GeneralError"),
					exception.Message));
				throw;
			}
		}

		internal SynchronizationResult UpdatePackage(string rootPackageName, ref ResultMessageCollection resultMessages) {
			return UpdatePackage(rootPackageName, ref resultMessages, true);
		}

		/// <summary>
		/// Pushes packages from the design-mode file system into the database. Both storages are
		/// loaded and their hierarchy validated, then the database is composed with its own changes
		/// overwritten and missing packages not marked deleted. packageNames, when given, limits
		/// which packages are composed.
		/// </summary>
		internal SynchronizationResult LoadPackagesToDB(IList<string> packageNames = null, PackageInstallOptions packageInstallOptions = null) {
			LogOperationStart();
			AppConnection appConnection = _userConnection.AppConnection;
			var packageFileDesignModeStorage = CreatePackageFileDesignModeStorage(appConnection);
			var packageFileDesignModeDBStorage = CreatePackageFileDesignModeDBStorage(appConnection);
			packageFileDesignModeDBStorage.PackageInstallOptions = packageInstallOptions;
			packageFileDesignModeStorage.Load();
			packageFileDesignModeDBStorage.Load();
			CheckIfStoragesAreValid(packageFileDesignModeStorage, packageFileDesignModeDBStorage);
			var composeOptions = new ComposeOptions() {
				MarkMissingPackagesAsDeleted = false,
				OverwriteTargetStorageChanges = true,
				PackageNames = packageNames
			};
			SynchronizationResult result = SynchronizeStorages(packageFileDesignModeStorage, packageFileDesignModeDBStorage,
				appConnection, composeOptions);
			LogOperationEnd();
			return result;
		}

		internal SynchronizationResult LoadPackagesToFileSystem(IList<string> packageNames = null,
				bool skipFileSystemEnabledSchemaManagers = true) {
			LogOperationStart();
			AppConnection appConnection = _userConnection.AppConnection;
			PackageFileDesignModeDBStorage packageFileDesignModeDBStorage = CreatePackageFileDesignModeDBStorage(appConnection);
			PackageFileDesignModeStorage packageFileDesignModeStorage = CreatePackageFileDesignModeStorage(appConnection);
			var composeOptions = new ComposeOptions() {
				LoadBeforeCompose = true,
				MarkMissingPackagesAsDeleted = false,
				OverwriteTargetStorageChanges = true,
				PackageNames = packageNames
			};
			if (skipFileSystemEnabledSchemaManagers) {
				composeOptions.SkippedSchemaManagerNames = new string[]
					{ "ClientUnitSchemaManager", "SourceCodeSchemaManager" };
			}
			SynchronizationResult result = SynchronizeStorages(packageFileDesignModeDBStorage,
				packageFileDesignModeStorage, appConnection, composeOptions);
			if (result.Changes.Any()) {
				UpdatePackagesAutogeneratedContent(appConnection);
			}
			LogOperationEnd();
			return result;
		}

		/// <exception cref="ArgumentNullException">rootPackageName is null.</exception>
		/// <exception cref="ArgumentException">rootPackageName is empty.</exception>
		/// <exception cref="ArgumentNullException">resultMessages is null.</exception>
		/// <exception cref="ItemNotFoundException">Package not found.</exception>
		/// <exception cref="InvalidObjectStateException">
		/// Repository package with name '{0}' can't be updated from source control.
		/// Specify another version and create new repository package.
		/// </exception>
		/// <exception cref="InvalidObjectStateException">
		/// Package with name '{0}' is neither repository package nor has stored link to repository in current workspace.
		/// </exception>
		internal SynchronizationResult UpdatePackage(string rootPackageName, ref ResultMessageCollection resultMessages,
				bool loadPackagesDependencies) {
			// The root package is found by exact name. Repository-installed packages and packages
			// without a RepositoryId are rejected before any storage is loaded. The repository URI
			// is then built from the stored link and package version, and its accessibility
			// checked.
			ValidateUtilities.CheckArgumentNullOrEmpty(rootPackageName, nameof(rootPackageName));
			ValidateUtilities.CheckArgumentNull(resultMessages, nameof(resultMessages));
			PackageStorageChangeCollection packageStorageChangeCollection;
			AppConnection appConnection = _userConnection.AppConnection;
			SysWorkspace workspace = appConnection.Workspace;
			PackageDBStorage dbStorage = CreatePackageDBStorage(appConnection, workspace.Id);
			IList<Package> packages = dbStorage.LoadPackages();
			Package rootPackage = packages.Find(item => item.Name == rootPackageName);
			if (rootPackage == null) {
				throw new ItemNotFoundException(rootPackageName);
			}
			if (rootPackage.InstallType == SysPackageInstallType.Repository) {
				throw new InvalidObjectStateException(string.Format(new LocalizableString(ResourceManagerName,
						"InstallPackage.Exception.CantUpdateRepositoryPackageFromSourceControl"), rootPackageName));
			}
			if (rootPackage.RepositoryId.IsEmpty()) {
				throw new InvalidObjectStateException(string.Format(new LocalizableString(ResourceManagerName,
						"InstallPackage.Exception.PackageWithoutSourceControlStorages"), rootPackageName));
			}
			BasePackageUriGenerator uriGenerator = PackageUriGeneratorFactory.CreateInstance();
			ISourceControlAuthManager sourceControlAuthManager = CreateSourceControlAuthManager();
			var repositoryUrl = sourceControlAuthManager.GetUriById(rootPackage.RepositoryId, rootPackage.Name);
			Uri connectionString =
				uriGenerator.GetPackageUri(repositoryUrl, rootPackage.Name, rootPackage.PackageVersion);
			ISourceControlManager sourceControlManager = CreateSourceControlManager();
			sourceControlManager.ValidateAccessibility(connectionString);
			var sourceControlStorage = CreatePackageSourceControlStorage(rootPackageName, rootPackage.PackageVersion,
				rootPackage.RepositoryId, sourceControlManager, sourceControlAuthManager, workspace.PackageCopyPath, packages);
			sourceControlStorage.LoadOptions.LoadPackagesDependencies = loadPackagesDependencies;
			AddLogHandlers(dbStorage, resultMessages);
			try {
				IDescriptorComparer descriptorComparer = SourceControlUtilities.CreateDescriptorComparer(appConnection);
				PackageStorageComposer packageStorageComposer =
					CreatePackageStorageComposer(descriptorComparer);
				// Loading happens inside the try, so load failures are also added to
				// resultMessages before being rethrown.
				dbStorage.Load();
				sourceControlStorage.Load();
				// Changes in the database storage are not overwritten, conflicts are not marked, and
				// the workspace's other packages are kept. Conflict paths from the manager are passed
				// on to Save.
				packageStorageComposer.Compose(sourceControlStorage, dbStorage,
					new ComposeOptions() {
						LoadBeforeCompose = false,
						OverwriteTargetStorageChanges = false,
						MarkConflicts = false,
						MarkMissingPackagesAsDeleted = false
					});
				// Packages left Merged by the composition are set back to Normal before saving.
				PackageUtilities.SetPackageStateByCondition(dbStorage, PackageStorageObjectState.Normal,
					delegate(Package package) { return package.State == PackageStorageObjectState.Merged; });
				dbStorage.Save(sourceControlStorage.GetPackageContentProvider(),
					out packageStorageChangeCollection, sourceControlManager.ConflictPaths);
			} catch (Exception exception) {
				resultMessages.AddError(string.Format(
					new LocalizableString(ResourceManagerName, "InstallPackage.Exception.GeneralError"),
					exception.Message));
				throw;
			}
			IPackageStorageItemErrors errors = new PackageStorageItemErrors(new PackageStorage[] {
				sourceControlStorage, dbStorage
			});
			return new SynchronizationResult(packageStorageChangeCollection, errors);
		}

		/// <summary>
		/// Flags the script NeedInstall and stores its message cut to 500 characters.
		/// </summary>
		internal void WriteSqlScriptLastError(Guid uid, Exception e) {
			DB.Update update = InitializeSqlScriptLastErrorUpdate();
			DB.QueryParameterCollection paramCollection = update.Parameters;
			paramCollection.GetByName(UIdParameterName).Value = uid;
			paramCollection.GetByName(NeedInstallParameterName).Value = true;
			paramCollection.GetByName(LastErrorParameterName).Value = e.Message.Truncate(500);
			update.Execute();
		}

		/// <summary>
		/// Raises InstallError and writes LastError for each script in turn.
		/// </summary>
		internal void WriteSqlScriptsLastError(IEnumerable<SqlScriptDescriptor> sqlScripts, Exception e) {
			foreach (SqlScriptDescriptor sqlScript in sqlScripts) {
				OnInstallError(sqlScript, e, PackageInstallOperationType.SqlScript);
				WriteSqlScriptLastError(sqlScript.UId, e);
			}
		}

		internal void ClearSqlScriptLastError(Guid uid) {
			DB.Update update = InitializeSqlScriptLastErrorUpdate();
			DB.QueryParameterCollection paramCollection = update.Parameters;
			paramCollection.GetByName(UIdParameterName).Value = uid;
			paramCollection.GetByName(NeedInstallParameterName).Value = false;
			paramCollection.GetByName(LastErrorParameterName).Value = null;
			update.Execute();
		}

		/// <summary>
		/// The virtual Create methods are the single places where dependent objects are built, so a
		/// subclass can replace any of them.
		/// </summary>
		internal virtual ISourceControlManager CreateSourceControlManager() {
			return SourceControlUtilities.CreateSourceControlManager(_userConnection);
		}

		internal virtual PackageDBStorage CreatePackageDBStorage(AppConnection appConnection, Guid workspaceId) {
			return new PackageDBStorage(appConnection, workspaceId);
		}

		internal virtual PackageFileStorage CreatePackageFileStorage(string storageDirectoryPath) {
			return new PackageFileStorage(storageDirectoryPath);
		}

		/// <summary>
		/// Database storage whose checksums come from system-user queries and the directory-based
		/// hash provider.
		/// </summary>
		internal virtual PackageFileDesignModeDBStorage CreatePackageFileDesignModeDBStorage(AppConnection appConnection) {
			UserConnection systemUserConnection = appConnection.SystemUserConnection;
			DB.QueryExecutor queryExecutor = new DB.QueryExecutor(systemUserConnection);
			var hashProvider = new HashProvider(CreateDirectoryWrapper());
			var checksumGenerator = new ChecksumGenerator(queryExecutor, hashProvider);
			var schemaContentProvider = new Core.DesignMode.DBSchemaContentProvider(systemUserConnection,
				appConnection.WorkspaceId);
			return new PackageFileDesignModeDBStorage(appConnection, null,
				schemaContentProvider, checksumGenerator);
		}

		internal virtual PackageFileDesignModeStorage CreatePackageFileDesignModeStorage(AppConnection appConnection) {
			var workspaceUtilities = new WorkspaceUtilities(appConnection);
			UserConnection systemUserConnection = appConnection.SystemUserConnection;
			var packageElementUtilities = new PackageElementUtilities(systemUserConnection);
			var editablePackageDeterminerFactory = new EditablePackageDeterminerFactory(systemUserConnection);
			IEditablePackageDeterminer determiner = editablePackageDeterminerFactory.GetDeterminer();
			var packageValidator = new PackageValidator(systemUserConnection);
			return new PackageFileDesignModeStorage(appConnection.Workspace, workspaceUtilities,
				packageElementUtilities, determiner, packageValidator);
		}

		internal virtual PackageStorageComposer CreatePackageStorageComposer(IDescriptorComparer comparer) {
			return new PackageStorageComposer(comparer);
		}

		internal virtual IDescriptorComparer CreateDescriptorComparer(AppConnection appConnection) {
			return SourceControlUtilities.CreateDescriptorComparer(appConnection);
		}

		internal virtual PackageSourceControlStorage CreatePackageSourceControlStorage(string rootPackageName, string rootPackageVersion,
				Guid packageStorageId, ISourceControlManager sourceControlManager, ISourceControlAuthManager authManager,
				string workingCopyPath, IEnumerable<Package> packages) {
			return new PackageSourceControlStorage(rootPackageName, rootPackageVersion, packageStorageId, sourceControlManager,
				authManager, workingCopyPath, packages);
		}

		internal virtual ISourceControlAuthManager CreateSourceControlAuthManager() {
			return SourceControlUtilities.CreateSourceControlAuthManager(_userConnection);
		}

		internal virtual IDirectory CreateDirectoryWrapper() {
			return IOFactory.Instance.GetDirectoryWrapper();
		}

		internal virtual IFile CreateFileWrapper() {
			return new FileWrapper();
		}

		internal virtual ClientUnitSchemaContentDBDownloader CreateClientUnitSchemaContentDBDownloader(AppConnection appConnection) {
			IEditablePackageDeterminer determiner = GetDeterminer(appConnection);
			return new ClientUnitSchemaContentDBDownloader(appConnection, determiner);
		}

		internal virtual IFileStorage CreateWorkspaceModuleStorage() {
			return DI.CoreApiContainer.Resolve<IFileStorage>();
		}

		internal virtual Compilation.FileSystemWorkspaceBuilder CreateFileSystemWorkspaceBuilder(AppConnection appConnection,
				IFileStorage fileStorage) {
			return new Compilation.FileSystemWorkspaceBuilder(appConnection, fileStorage);
		}

		internal virtual Entity CreateSchemaEntity(EntitySchema schema) {
			return schema.CreateEntity(_userConnection);
		}

		internal virtual bool FetchFromDB(Entity entity, Dictionary<string, object> conditions) {
			return entity.FetchFromDB(conditions, false);
		}

		/// <summary>
		/// Runs the scripts in the given order on one connection. Empty input returns true with no
		/// rights check and no events. A script that fails under continueIfError marks the result
		/// false while the loop continues. The SysSettings cache is cleared afterwards.
		/// </summary>
		internal virtual bool InstallSqlScripts(IEnumerable<SqlScriptDescriptor> elements, IPackageContentProvider contentProvider,
				bool continueIfError = true) {
			if (elements.IsNullOrEmpty()) {
				return true;
			}
			CheckInstallSqlScriptsRights();
			bool isContainsErrors = false;
			OnInstallStart(PackageInstallOperationType.SqlScript);
			using (DB.DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				foreach (SqlScriptDescriptor sqlScriptDescriptor in elements) {
					using (Stream sqlScriptStream = contentProvider.GetSqlScript(
						sqlScriptDescriptor.Package, sqlScriptDescriptor)) {
						if (!ExecuteSqlScript(sqlScriptDescriptor, sqlScriptStream, dbExecutor, continueIfError)) {
							isContainsErrors = true;
						}
					}
				}
			}
			SysSettings.ClearCache(_userConnection);
			OnInstallFinish(PackageInstallOperationType.SqlScript);
			return !isContainsErrors;
		}

		/// <summary>
		/// Collects the UIds of workspace scripts flagged NeedInstall for the current database
		/// engine type, then hands them to the UId overload, which orders them itself.
		/// </summary>
		internal bool InstallRequiredSqlScripts(bool continueIfError = true) {
			CheckInstallSqlScriptsRights();
			var selectQuery = (new DB.Select(_userConnection)
					.Column("SysPackageSqlScript", "UId").As("UId")
					.From("SysPackageSqlScript").InnerJoin(SysPackageSchemaName)
						.On(SysPackageSchemaName, IdParameterName).IsEqual("SysPackageSqlScript", "SysPackageId")
					.Where(SysPackageSchemaName, "SysWorkspaceId").IsEqual(DB.Column.Parameter(WorkspaceId))
					.And("SysPackageSqlScript", NeedInstallParameterName).IsEqual(DB.Column.Parameter(true))
					.And("SysPackageSqlScript", "DBEngineType")
						.IsEqual(DB.Column.Parameter((int)_userConnection.DBEngine.DBEngineType)) 
						 .OrderByAsc("SysPackageSqlScript", "Name") as DB.Select);
			var sqlScriptsUIds = new Collection<Guid>();
			selectQuery.ExecuteReader(dr => { sqlScriptsUIds.Add(DBUtilities.GetColumnValue<Guid>(dr, "UId")); });
			return InstallSqlScripts(sqlScriptsUIds, continueIfError);
		}

		/// <summary>
		/// Loads the workspace's packages and scripts. A single UId runs directly, with no ordering
		/// or install-type filter. Several are ordered for install; if ordering throws, every
		/// requested script gets an InstallError. Then three passes run: OnFirstInstall,
		/// OnAnyInstall and Uninstall, each even if an earlier one failed. Scripts of any other
		/// install type are not run.
		/// </summary>
		internal bool InstallSqlScripts(IEnumerable<Guid> sqlScriptsUIds, bool continueIfError = true) {
			if (sqlScriptsUIds.IsNullOrEmpty()) {
				return true;
			}
			CheckInstallSqlScriptsRights();
			PackageDBStorage packageDBStorage = CreatePackageDBStorage(_userConnection.AppConnection, WorkspaceId);
			foreach (Package package in packageDBStorage.LoadPackages()) {
				packageDBStorage.Add(package, true);
			}
			packageDBStorage.LoadPackagesSqlScripts(packageDBStorage.Packages);
			if (sqlScriptsUIds.Count() == 1) {
				var sqlScriptDescriptors = new List<SqlScriptDescriptor> {
					SqlScriptUtilities.FindSqlScriptByUId(packageDBStorage.Packages, sqlScriptsUIds.First())
				};
				return InstallSqlScripts(sqlScriptDescriptors, packageDBStorage.GetPackageContentProvider(),
					continueIfError);
			}
			IList<SqlScriptDescriptor> sqlScripts = packageDBStorage.GetAllSqlScripts();
			IEnumerable<SqlScriptDescriptor> sqlScriptsOrdered;
			try {
				sqlScriptsOrdered = SqlScriptUtilities.OrderForInstall(sqlScripts);
			} catch (Exception e) {
				IEnumerable<SqlScriptDescriptor> descriptors = sqlScripts.Where(
					desc => sqlScriptsUIds.Contains(desc.UId));
				InstallSqlScriptErrors(descriptors, e);
				if (continueIfError) {
					return false;
				} else {
					throw;
				}
			}
			sqlScripts = GetSqlScripts(sqlScriptsOrdered, sqlScriptsUIds, SysPackageSqlScriptInstallType.OnFirstInstall);
			bool result0 = InstallSqlScripts(sqlScripts, packageDBStorage.GetPackageContentProvider(), continueIfError);
			sqlScripts = GetSqlScripts(sqlScriptsOrdered, sqlScriptsUIds, SysPackageSqlScriptInstallType.OnAnyInstall);
			bool result1 = InstallSqlScripts(sqlScripts, packageDBStorage.GetPackageContentProvider(), continueIfError);
			sqlScripts = GetSqlScripts(sqlScriptsOrdered, sqlScriptsUIds, SysPackageSqlScriptInstallType.Uninstall);
			bool result2 = InstallSqlScripts(sqlScripts, packageDBStorage.GetPackageContentProvider(), continueIfError);
			return result0 && result1 && result2;
		}

		/// <summary>
		/// Main data install. Resets the lookup queue and SysSettings maps and reloads package ids.
		/// With continueIfError false and no async setting, everything runs in one transaction
		/// committed only when no errors were collected. Non-SysSettingsValue items go first, then
		/// SysSettingsValue items, then deferred lookups, so SysSettings Id-to-Code pairs exist
		/// before references are translated. Returns false on any error.
		/// </summary>
		internal virtual bool InstallDataInternal(IEnumerable<PackageSchemaDataDescriptor> elements, IPackageContentProvider contentProvider,
				bool continueIfError = true, bool isForceUpdateAllColumns = false, bool isAppInstalling = false) {
			CheckInstallPackageSchemaDataRights();
			var isContainsErrors = false;
			OnInstallStart(PackageInstallOperationType.SchemaData);
			PackageSchemaDataLookupValues.Clear();
			PackageDataSysSettingsIdToCodeMap.Clear();
			InitializePackageUIdToIdMap();
			_isExistingSysSettingsIdByCodeMapInitialized = false;
			using (DB.DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				if (!continueIfError && !UseAsyncInstallation) {
					dbExecutor.StartTransaction();
				}
				try {
					var errors = new List<Tuple<Guid, string>>();
					IEnumerable<PackageSchemaDataDescriptor> parsedElements;
					// Where is deferred, so the filter runs when the items are enumerated.
					parsedElements = elements.Where(element => !GetIsSysSettingsValue(element.Schema.Name));
					if (isForceUpdateAllColumns) {
						SetIsForceUpdate(parsedElements, true);
					}
					IEnumerable<Tuple<Guid, string>> result = 
						InstallPackageSchemaData(parsedElements, contentProvider, continueIfError, isAppInstalling);
					errors.AddRange(result);
					parsedElements = elements.Where(element => GetIsSysSettingsValue(element.Schema.Name));
					result = InstallPackageSchemaData(parsedElements, contentProvider, continueIfError, isAppInstalling);
					errors.AddRange(result);
					result = InstallColumnLookupValues(continueIfError);
					errors.AddRange(result);
					if (GlobalAppSettings.FeatureActualizeSchemaRightPositions &&
							elements.Any(a => a.Schema.Name == _schemaOperationRightsSchemaName)) {
						ActualizeSchemaRightPositions();
					}
					// Collected errors roll back the transaction when not continuing and are
					// persisted per element; an exception instead marks every element with its
					// message.
					if (errors.IsNotEmpty()) {
						RollbackTransactionIf(!continueIfError, dbExecutor);
						isContainsErrors = true;
						WritePackageDataLastErrors(elements, errors, continueIfError);
					} else if (!continueIfError && !UseAsyncInstallation) {
						dbExecutor.CommitTransaction();
					}
				}
				catch (Exception ex) {
					RollbackTransactionIf(!continueIfError, dbExecutor);
					WritePackageDataLastErrorsOnException(elements, ex.Message);
					isContainsErrors = true;
					if (!continueIfError) {
						throw;
					}
				}
			}
			PackageSchemaDataLookupValues.Clear();
			PackageUIdToIdMap.Clear();
			SysSettings.ClearCache(_userConnection);
			OnInstallFinish(PackageInstallOperationType.SchemaData);
			return (isContainsErrors == false);
		}

		/// <summary>
		/// Same sequence as InstallDataInternal, but per package in the dictionary's order, with no
		/// transaction, each package's items installed in parallel and deferred lookups written
		/// after each package.
		/// </summary>
		internal virtual bool InstallDataInternalParallel(Dictionary<Package, IEnumerable<PackageSchemaDataDescriptor>> packageSchemaDataDescriptors,
				IPackageContentProvider contentProvider, bool continueIfError = true, bool isForceUpdateAllColumns = false,
				bool isAppInstalling = false) {
			CheckInstallPackageSchemaDataRights();
			var isContainsErrors = false;
			OnInstallStart(PackageInstallOperationType.SchemaData);
			PackageSchemaDataLookupValues.Clear();
			PackageDataSysSettingsIdToCodeMap.Clear();
			InitializePackageUIdToIdMap();
			_isExistingSysSettingsIdByCodeMapInitialized = false;
			foreach (IEnumerable<PackageSchemaDataDescriptor> descriptors in packageSchemaDataDescriptors.Values) {
				try {
					var errors = new List<Tuple<Guid, string>>();
					IEnumerable<PackageSchemaDataDescriptor> parsedElements;
					parsedElements = descriptors.Where(element => !GetIsSysSettingsValue(element.Schema.Name));
					if (isForceUpdateAllColumns) {
						SetIsForceUpdate(parsedElements, true);
					}
					IEnumerable<Tuple<Guid, string>> result = 
						InstallPackageSchemaDataParallel(parsedElements, contentProvider, continueIfError, isAppInstalling);
					errors.AddRange(result);
					parsedElements = descriptors.Where(element => GetIsSysSettingsValue(element.Schema.Name));
					result = InstallPackageSchemaDataParallel(parsedElements, contentProvider, continueIfError, isAppInstalling);
					errors.AddRange(result);
					result = InstallColumnLookupValues(continueIfError);
					errors.AddRange(result);
					if (GlobalAppSettings.FeatureActualizeSchemaRightPositions &&
							descriptors.Any(a => a.Schema.Name == _schemaOperationRightsSchemaName)) {
						ActualizeSchemaRightPositions();
					}
					if (errors.IsNotEmpty()) {
						isContainsErrors = true;
						WritePackageDataLastErrors(descriptors, errors, continueIfError);
					}
				} catch (Exception ex) {
					WritePackageDataLastErrorsOnException(descriptors, ex.Message);
					isContainsErrors = true;
					if (!continueIfError) {
						throw;
					}
				}
			}
			PackageSchemaDataLookupValues.Clear();
			PackageUIdToIdMap.Clear();
			SysSettings.ClearCache(_userConnection);
			OnInstallFinish(PackageInstallOperationType.SchemaData);
			return (isContainsErrors == false);
		}

		/// <summary>
		/// Loads packages and their data, then returns the descriptors whose UId was requested, in
		/// reversed topological package order and, within a package, in that package's own order.
		/// Requested UIds that are not found are left out.
		/// </summary>
		internal virtual IEnumerable<PackageSchemaDataDescriptor> GetSortedDataDescriptors(
				PackageDBStorage packageDBStorage, IEnumerable<Guid> packageSchemaDataUIds) {
			var sortedDataDescriptors = new Collection<PackageSchemaDataDescriptor>();
			LoadPackages(packageDBStorage);
			packageDBStorage.LoadPackagesData(packageDBStorage.Packages);
			foreach (Package package in packageDBStorage.GetPackagesOrderByTopology().Reverse()) {
				foreach (PackageSchemaDataDescriptor packageSchemaData in package.PackageData) {
					if (packageSchemaDataUIds.Contains(packageSchemaData.UId)) {
						sortedDataDescriptors.Add(packageSchemaData);
					}
				}
			}
			return sortedDataDescriptors;
		}

		/// <summary>
		/// Orders the given descriptors by matching their package UId against the loaded packages
		/// in reversed topological order. Descriptors whose package is not loaded are left out.
		/// </summary>
		internal virtual IEnumerable<PackageSchemaDataDescriptor> GetSortedDataDescriptors(
				PackageDBStorage packageDBStorage, IEnumerable<PackageSchemaDataDescriptor> packageSchemaDatas) {
			var sortedDataDescriptors = new Collection<PackageSchemaDataDescriptor>();
			LoadPackages(packageDBStorage);
			foreach (Package package in packageDBStorage.GetPackagesOrderByTopology().Reverse()) {
				foreach (PackageSchemaDataDescriptor packageSchemaData in packageSchemaDatas) {
					if (packageSchemaData.Package.UId == package.UId) {
						sortedDataDescriptors.Add(packageSchemaData);
					}
				}
			}
			return sortedDataDescriptors;
		}

		/// <summary>
		/// Groups descriptors by package in reversed topological order and omits packages with no
		/// items. Each value is a deferred Where query that is evaluated again every time it is
		/// enumerated.
		/// </summary>
		internal virtual Dictionary<Package, IEnumerable<PackageSchemaDataDescriptor>> GetSortedDataDescriptorsParallel(
				IEnumerable<PackageSchemaDataDescriptor> packageSchemaDatas) {
			var sortedDataDescriptors = new Dictionary<Package, IEnumerable<PackageSchemaDataDescriptor>>();
			PackageDBStorage packageDBStorage = CreatePackageDBStorage(_userConnection.AppConnection, WorkspaceId);
			LoadPackages(packageDBStorage);
			foreach (Package package in packageDBStorage.GetPackagesOrderByTopology().Reverse()) {
				IEnumerable<PackageSchemaDataDescriptor> packageDataDescriptors = packageSchemaDatas.Where(
					dataDescriptor => dataDescriptor.Package.UId == package.UId);
				if (packageDataDescriptors.Any()) {
					sortedDataDescriptors.Add(package, packageDataDescriptors);
				}
			}
			return sortedDataDescriptors;
		}

		/// <summary>
		/// Falls back to the given order when sorting yields nothing, for example when none of the
		/// descriptors' packages is in the workspace.
		/// </summary>
		internal virtual bool InstallSortedData(IEnumerable<PackageSchemaDataDescriptor> elements, IPackageContentProvider contentProvider,
				bool continueIfError = true, bool isForceUpdateAllColumns = false, bool isAppInstalling = false) {
			CheckInstallPackageSchemaDataRights();
			PackageDBStorage packageDBStorage = CreatePackageDBStorage(_userConnection.AppConnection, WorkspaceId);
			IEnumerable<PackageSchemaDataDescriptor> sortedElements = GetSortedDataDescriptors(packageDBStorage, elements);
			if (sortedElements.IsNullOrEmpty()) {
				sortedElements = elements;
			}
			return InstallDataInternal(sortedElements, contentProvider, continueIfError, isForceUpdateAllColumns, isAppInstalling);
		}

		internal virtual bool InstallSortedDataParallel(IEnumerable<PackageSchemaDataDescriptor> elements, IPackageContentProvider contentProvider,
				bool continueIfError = true, bool isForceUpdateAllColumns = false, bool isAppInstalling = false) {
			CheckInstallPackageSchemaDataRights();
			Dictionary<Package, IEnumerable<PackageSchemaDataDescriptor>> sortedElements = GetSortedDataDescriptorsParallel(elements);
			return InstallDataInternalParallel(sortedElements, contentProvider, continueIfError, isForceUpdateAllColumns, isAppInstalling);
		}

		/// <summary>
		/// System schema structure install wrapped with start and finish events and relayed
		/// installer events.
		/// </summary>
		internal bool InstallSystemSchemasDBStructure(bool continueIfError = true) {
			OnInstallStart(PackageInstallOperationType.SchemaDBStructure);
			bool result = WrapDbStructureOperation(() =>
				DbStructureInstaller.InstallSystemSchemas(continueIfError));
			OnInstallFinish(PackageInstallOperationType.SchemaDBStructure);
			return result;
		}

		internal virtual bool InstallSchemasDBStructure(IEnumerable<SchemaDescriptor> schemaDescriptors,
			DB.ActionsConfig actionsConfig, bool continueIfError = true, bool batchExecute = true,
			bool forceUpdateStructure = false) {
			OnInstallStart(PackageInstallOperationType.SchemaDBStructure);
			bool result = WrapDbStructureOperation(() =>
				DbStructureInstaller.InstallSchemas(schemaDescriptors, actionsConfig, continueIfError,
					batchExecute, forceUpdateStructure));
			OnInstallFinish(PackageInstallOperationType.SchemaDBStructure);
			return result;
		}

		/// <summary>
		/// Unlike the other structure methods, this one raises no start or finish events of its
		/// own.
		/// </summary>
		internal bool InstallRequiredSchemasDBStructure(bool continueIfError = true) {
			return WrapDbStructureOperation(() => DbStructureInstaller.InstallRequiredSchemas(continueIfError));
		}

		internal bool CreateLocalizationSchemasInDBStructure(DB.ActionsConfig actionsConfig) {
			return WrapDbStructureOperation(() => DbStructureInstaller.CreateLocalizationSchemas(actionsConfig));
		}

		/// <summary>
		/// Runs the select and installs associated data for each row inside the reader callback, so
		/// every install happens while the reader is open. With the OData back-reference feature
		/// on, entity schemas are collected by Id and their additional sources generated after the
		/// reader finishes.
		/// </summary>
		internal bool InstallSchemasAssociatedDataFromSelect(DB.Select select, bool continueIfError) {
			var result = true;
			OnInstallStart(PackageInstallOperationType.SchemaAssociatedData);
			var modifiedSchemas = new Dictionary<Guid, string>();
			select.ExecuteReader(dr => {
				Guid schemaId = DBUtilities.GetColumnValue<Guid>(dr, IdParameterName);
				Guid schemaUId = DBUtilities.GetColumnValue<Guid>(dr, "UId");
				string schemaName = DBUtilities.GetColumnValue<string>(dr, "Name");
				string schemaManagerName = DBUtilities.GetColumnValue<string>(dr, "ManagerName");
				Guid packageUId = DBUtilities.GetColumnValue<Guid>(dr, SysPackageUIdColumnName);
				string packageName = DBUtilities.GetColumnValue<string>(dr, SysPackageNameColumnName);
				var schemaDescriptor = new SchemaDescriptor {
					Name = schemaName,
					UId = schemaUId,
					ManagerName = schemaManagerName,
					Package = new Package(new Guid(packageUId.ToString()), packageName)
				};
				if (GlobalAppSettings.FeatureUseODataV4BackRefProperties && schemaManagerName ==
						_userConnection.EntitySchemaManager.Name) {
					modifiedSchemas[schemaId] = schemaName;
				}
				schemaDescriptor.Package.PackageType = DBUtilities.GetColumnValue<PackageType>(dr,
					SysPackageTypeColumnName);
				result &= InstallSchemaAssociatedData(schemaId, schemaDescriptor, continueIfError);
			});
			if (GlobalAppSettings.FeatureUseODataV4BackRefProperties) {
				result &= GenerateSchemaAdditionalSources(modifiedSchemas, continueIfError);
			}
			OnInstallFinish(PackageInstallOperationType.SchemaAssociatedData);
			return result;
		}

		/// <summary>
		/// Same columns and join as the base query, filtered to the given UIds and not ordered.
		/// </summary>
		internal bool InstallSchemasAssociatedData(ICollection<Guid> schemaUIds, bool continueIfError = true) {
			var selectQuery = (new DB.Select(_userConnection)
				.Column("VwSysSchemaInWorkspace", IdParameterName).As(IdParameterName)
				.Column("VwSysSchemaInWorkspace", "UId").As("UId")
				.Column("VwSysSchemaInWorkspace", "Name").As("Name")
				.Column("VwSysSchemaInWorkspace", "ManagerName").As("ManagerName")
				.Column("VwSysSchemaInWorkspace", SysPackageUIdColumnName).As(SysPackageUIdColumnName)
				.Column(SysPackageSchemaName, "Name").As(SysPackageNameColumnName)
				.Column(SysPackageSchemaName, SysPackageTypeColumnName).As(SysPackageTypeColumnName)
				.Column(SysPackageSchemaName, SysPackageProjectPathColumnName).As(SysPackageProjectPathColumnName)
					.From("VwSysSchemaInWorkspace")
					.InnerJoin(SysPackageSchemaName).On(SysPackageSchemaName, IdParameterName)
						.IsEqual("VwSysSchemaInWorkspace", "SysPackageId") 
					.Where("VwSysSchemaInWorkspace", "SysWorkspaceId").IsEqual(DB.Column.Parameter(WorkspaceId))
					.And("VwSysSchemaInWorkspace", "UId").In(DB.Column.Parameters(schemaUIds)) as DB.Select);
			return InstallSchemasAssociatedDataFromSelect(selectQuery, continueIfError);
		}
		
		internal bool InstallRequiredSchemasAssociatedData(bool continueIfError = true) {
			DB.Select selectQuery = InitializeRequiredSchemasAssociatedDataSelect();
			return InstallSchemasAssociatedDataFromSelect(selectQuery, continueIfError);
		}

		internal bool InstallModifiedSchemasAssociatedData(bool continueIfError = true) {
			DB.Select selectQuery = InitializeModifiedSchemasSelect();
			return InstallSchemasAssociatedDataFromSelect(selectQuery, continueIfError);
		}

		internal bool InstallAllSchemasAssociatedData(bool continueIfError = true) {
			DB.Select selectQuery = InitializeAllSchemasSelect();
			return InstallSchemasAssociatedDataFromSelect(selectQuery, continueIfError);
		}

		/// <summary>
		/// Installs associated data, then optionally generates sources separately and
		/// back-reference sources for entity schemas. The client unit manager is refreshed when
		/// both refresh settings are on and a client unit schema is included.
		/// </summary>
		internal virtual bool InstallSchemasAssociatedData(Dictionary<Guid, SchemaDescriptor> schemas, bool continueIfError = true) {
			OnInstallStart(PackageInstallOperationType.SchemaAssociatedData);
			var result = true;
			result = TryInstallAssociatedData(schemas, continueIfError);
			if (GlobalAppSettings.SeparatedInstallSchemaAssociatedDataAndGenerateSchemaSources) {
				result &= TryGenerateSchemaSources(schemas, continueIfError);
			}
			if (GlobalAppSettings.FeatureUseODataV4BackRefProperties) {
				var entitySchemaDescriptors = schemas.Where(schema => schema.Value.ManagerName ==
					_userConnection.EntitySchemaManager.Name).ToDictionary(schema => schema.Key, schema => schema.Value.Name);
				result &= GenerateSchemaAdditionalSources(entitySchemaDescriptors, continueIfError);
			}
			if (GlobalAppSettings.RefreshManagersOnInstall &&
					GlobalAppSettings.UseClientUnitSchemaManagerRefreshIfItemsExist &&
					ContainsClientUnitSchema(schemas)) {
				_userConnection.ClientUnitSchemaManager.RefreshItems();
			}
			OnInstallFinish(PackageInstallOperationType.SchemaAssociatedData);
			return result;
		}

		/// <summary>
		/// Each key is passed as the schema Id and each value as the schema UId. With the feature
		/// off, only the start and finish events are raised.
		/// </summary>
		internal virtual bool GenerateSchemaAdditionalSources(Dictionary<Guid, Guid> schemas, bool continueIfError = true) {
			OnInstallStart(PackageInstallOperationType.SchemaAssociatedData);
			var result = true;
			if (GlobalAppSettings.FeatureUseODataV4BackRefProperties) {
				foreach (KeyValuePair<Guid, Guid> item in schemas) {
					result &= GenerateSchemaAdditionalSource(item.Key, item.Value, string.Empty, continueIfError);
				}
			}
			OnInstallFinish(PackageInstallOperationType.SchemaAssociatedData);
			return result;
		}
		
		#endregion
		
		#region Methods: Public

		/// <summary>
		/// Kept as wrappers that forward to PackageHierarchyManager.
		/// </summary>
		[Obsolete("UpdatePackageHierarchy is deprecated, use PackageHierarchyManager.UpdatePackageHierarchy instead.")]
		public static void UpdatePackageHierarchy(UserConnection userConnection, Guid workspaceId,
				DB.DBExecutor dbExecutor = null) {
			var packageHierarchyManager = new PackageHierarchyManager(userConnection, workspaceId);
			packageHierarchyManager.UpdatePackageHierarchy(dbExecutor);
		}

		[Obsolete("ClearPackageHierarchy is deprecated, use PackageHierarchyManager.ClearPackageHierarchy instead.")]
		public static void ClearPackageHierarchy(UserConnection userConnection, Guid workspaceId) {
			var packageHierarchyManager = new PackageHierarchyManager(userConnection, workspaceId);
			packageHierarchyManager.ClearPackageHierarchy();
		}

		/// <summary>
		/// Deletes dependency and hierarchy rows whose DependOnPackageId is any package of the
		/// workspace, and SysProcessData rows for every schema of those packages. The package Id
		/// subquery is shared by the first two deletes.
		/// </summary>
		public static void ClearPackageDependencies(UserConnection userConnection, Guid workspaceId) {
			DB.Query packageIds = new DB.Select(userConnection)
				.Column(IdParameterName)
				.From(SysPackageSchemaName)
				.Where("SysWorkspaceId").IsEqual(DB.Column.Parameter(workspaceId));
			((new DB.Delete(userConnection)
				.From("SysPackageDependency")
					  .Where("DependOnPackageId").In(packageIds) as DB.Delete)).Execute();
			((new DB.Delete(userConnection)
				.From("SysPackageHierarchy")
					  .Where("DependOnPackageId").In(packageIds) as DB.Delete)).Execute();
			((new DB.Delete(userConnection)
				.From("SysProcessData")
					  .Where("SysSchemaId").In(new DB.Select(userConnection)
						.Column("SysSchema", IdParameterName)
						.From("SysSchema")
							.InnerJoin(SysPackageSchemaName).On(SysPackageSchemaName, IdParameterName).IsEqual(
								"SysSchema", "SysPackageId")
							.Where(SysPackageSchemaName, "SysWorkspaceId")
							.IsEqual(DB.Column.Parameter(workspaceId))) as DB.Delete)).Execute();
		}

		/// <summary>
		/// The static entry points create a new instance per call and return only the change
		/// collection.
		/// </summary>
		public static PackageStorageChangeCollection InstallPackage(UserConnection userConnection, string rootPackageName,
				string packageVersion, Guid packageStorageId, ref ResultMessageCollection resultMessages) {
			var packageInstallUtilities = new PackageInstallUtilities(userConnection);
			return packageInstallUtilities.InternalInstallPackage(rootPackageName, packageVersion, packageStorageId,
				ref resultMessages).Changes;
		}

		public static PackageStorageChangeCollection UpdatePackage(UserConnection userConnection, string rootPackageName,
				ref ResultMessageCollection resultMessages) {
			var packageInstallUtilities = new PackageInstallUtilities(userConnection);
			return packageInstallUtilities.UpdatePackage(rootPackageName, ref resultMessages, true).Changes;
		}

		/// <summary>
		/// Builds descriptors from the UIds, dropping unknown ones, and installs their structure
		/// with the default action config, batch execution and no forced update.
		/// </summary>
		public bool SaveSchemaDBStructure(IEnumerable<Guid> schemaUIds, bool continueIfError) {
			OnInstallStart(PackageInstallOperationType.SchemaDBStructure);
			IEnumerable<SchemaDescriptor> schemaDescriptors = CreateSchemaDescriptors(schemaUIds, _userConnection);
			bool result = WrapDbStructureOperation(() => DbStructureInstaller.InstallSchemas(schemaDescriptors,
				DB.ActionsConfig.Default, continueIfError, true, false));
			OnInstallFinish(PackageInstallOperationType.SchemaDBStructure);
			return result;
		}

		/// <summary>
		/// Loads descriptors and content from the workspace's database storage, then installs them
		/// in sorted order.
		/// </summary>
		public bool InstallSortedData(IEnumerable<Guid> packageSchemaDataUIds, bool continueIfError = true,
				bool isForceUpdateAllColumns = false, bool isAppInstalling = false) {
			CheckInstallPackageSchemaDataRights();
			PackageDBStorage packageDBStorage = CreatePackageDBStorage(_userConnection.AppConnection, WorkspaceId);
			IEnumerable<PackageSchemaDataDescriptor> descriptors = GetSortedDataDescriptors(packageDBStorage, packageSchemaDataUIds);
			return InstallDataInternal(descriptors, packageDBStorage.GetPackageContentProvider(), continueIfError,
				isForceUpdateAllColumns, isAppInstalling);
		}

		/// <summary>
		/// Downloads client unit content into the workspace and then rebuilds the workspace
		/// solution.
		/// </summary>
		public void UpdatePackagesAutogeneratedContent(AppConnection appConnection) {
			LogOperationStart();
			ClientUnitSchemaContentDBDownloader activator = CreateClientUnitSchemaContentDBDownloader(appConnection);
			activator.Download(appConnection.Workspace.Id);
			UpdateWorkspaceSolution(appConnection);
			LogOperationEnd();
		}

		public void UpdateWorkspaceSolution(AppConnection appConnection) {
			LogOperationStart();
			IFileStorage worksaceModuleStorage = CreateWorkspaceModuleStorage();
			CreateFileSystemWorkspaceBuilder(appConnection, worksaceModuleStorage).UpdateWorkspaceSolution();
			LogOperationEnd();
		}
		
		/// <summary>
		/// The explicit interface members forward to the internal methods with the same arguments.
		/// </summary>
		IEnumerable<SchemaDescriptor> IPackageInstallUtilities.CreateSchemaDescriptors(IEnumerable<Guid> schemaUIds) {
			return CreateSchemaDescriptors(schemaUIds, _userConnection);
		}

		bool IPackageInstallUtilities.InstallRequiredSqlScripts(bool continueIfError) {
			return InstallRequiredSqlScripts(continueIfError);
		}

		bool IPackageInstallUtilities.InstallSqlScripts(IEnumerable<Guid> sqlScriptsUIds, bool continueIfError) {
			return InstallSqlScripts(sqlScriptsUIds, continueIfError);
		}

		bool IPackageInstallUtilities.InstallSchemasDBStructure(IEnumerable<SchemaDescriptor> schemaDescriptors,
				DB.ActionsConfig actionsConfig, bool continueIfError, bool batchExecute, bool forceUpdateStructure) {
			return InstallSchemasDBStructure(schemaDescriptors, actionsConfig, continueIfError, batchExecute,
				forceUpdateStructure);
		}

		bool IPackageInstallUtilities.InstallRequiredSchemasDBStructure(bool continueIfError) {
			return InstallRequiredSchemasDBStructure(continueIfError);
		}

		bool IPackageInstallUtilities.InstallSchemasAssociatedData(ICollection<Guid> schemaUIds, bool continueIfError) {
			return InstallSchemasAssociatedData(schemaUIds, continueIfError);
		}

		bool IPackageInstallUtilities.InstallModifiedSchemasAssociatedData(bool continueIfError) {
			return InstallModifiedSchemasAssociatedData(continueIfError);
		}

		bool IPackageInstallUtilities.InstallRequiredSchemasAssociatedData(bool continueIfError) {
			return InstallRequiredSchemasAssociatedData(continueIfError);
		}

		bool IPackageInstallUtilities.InstallAllSchemasAssociatedData(bool continueIfError) {
			return InstallAllSchemasAssociatedData(continueIfError);
		}

		/// <summary>
		/// ResultMessages is passed by reference, so messages written during the install land in
		/// the collection the caller supplied.
		/// </summary>
		SynchronizationResult IPackageInstallUtilities.InstallFromVersionControlSystem(InstallPackageData installPackageData) {
			ResultMessageCollection resultMessages = installPackageData.ResultMessages;
			return InternalInstallPackage(installPackageData.Name, installPackageData.Version,
				installPackageData.RepositoryId, ref resultMessages);
		}

		SynchronizationResult IPackageInstallUtilities.UpdateFromVersionControlSystem(UpdatePackageData updatePackageData) {
			ResultMessageCollection resultMessages = updatePackageData.ResultMessages;
			return UpdatePackage(updatePackageData.Name, ref resultMessages, true);
		}

		SynchronizationResult IPackageInstallUtilities.LoadPackagesToFileSystem(IList<string> packageNames,
				bool skipFileSystemEnabledSchemaManagers) {
			return LoadPackagesToFileSystem(packageNames, skipFileSystemEnabledSchemaManagers);
		}

		/// <summary>
		/// packageInstallOptions is read directly, so it must not be null.
		/// </summary>
		bool IPackageInstallUtilities.InstallData(IEnumerable<PackageSchemaDataDescriptor> elements,
				IPackageContentProvider contentProvider, PackageInstallOptions packageInstallOptions) {
			return InstallSortedData(elements, contentProvider, packageInstallOptions.ContinueIfError,
				packageInstallOptions.IsForceUpdateAllColumns, packageInstallOptions.IsAppInstalling);
		}

		public bool InstallData(IEnumerable<Guid> dataBindingsIds, bool continueIfError) {
			return InstallSortedData(dataBindingsIds, continueIfError);
		}

		/// <summary>
		/// Finds every schema data item flagged NeedInstall in the workspace and installs them in
		/// sorted order.
		/// </summary>
		public bool InstallRequiredData(bool continueIfError = true) {
			CheckInstallPackageSchemaDataRights();
			var packageSchemaDataUIds = new Collection<Guid>();
			new DB.Select(_userConnection)
				.Column("SysPackageSchemaData", "UId")
				.From("SysPackageSchemaData")
				.InnerJoin(SysPackageSchemaName).On(SysPackageSchemaName, IdParameterName).IsEqual(
					"SysPackageSchemaData", "SysPackageId")
				.Where("SysPackageSchemaData", NeedInstallParameterName).IsEqual(DB.Column.Parameter(true)).And(
					SysPackageSchemaName, "SysWorkspaceId").IsEqual(DB.Column.Parameter(WorkspaceId))
					.ExecuteReader(dr => {
						packageSchemaDataUIds.Add(DBUtilities.GetColumnValue<Guid>(dr, "UId"));
					});
			return InstallSortedData(packageSchemaDataUIds, continueIfError);
		}
		#endregion
	}
}
