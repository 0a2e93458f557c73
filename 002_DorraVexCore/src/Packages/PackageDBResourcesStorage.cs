/*
 * Writes one package's localizable resources into the SysLocalizableValue table and keeps a
 * checksum per resource and culture in SysPackageResourceChecksum. Save handles core resources
 * first, then schema resources. Each descriptor's State picks one of three actions: delete,
 * diff-and-merge, or plain insert. Non-Included states then update, insert or delete their
 * checksum row. Included and Changed resources are diffed against the copy that
 * ContentDBResourceProvider returns, so only differing keys are written. Schema ids come from a
 * lazily loaded name-and-manager map with a per-schema query as fallback, and culture ids come
 * from a culture list cached across all steps.
 */
namespace DorraVex.Core.Packages
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Data;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Threading.Tasks;
	using global::Common.Logging;
	using DorraVex.Common;
	using DorraVex.Common.Culture;
	using DorraVex.Common.Hash;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.Culture;
	using DorraVex.Core.DB;

	/// <summary>
	/// Each instance serves one package. Every insert, update and delete built here sets or filters
	/// SysPackageId with _sysPackageId, so the per-key statements only reach rows of that package.
	/// The selects join SysPackage on the current workspace id instead.
	/// </summary>
	internal class PackageDBResourcesStorage : PackageResourcesStorage
	{

		#region Fields: Private

		/// <summary>
		/// Type names passed to QueryParameter, so a parameter created with a null value still
		/// carries its column type. Most builders below create their parameters as null and bind
		/// the real values later through SetParameterValue.
		/// </summary>
		private const string GuidTypeName = "Guid";
		private const string StringTypeName = "ShortText";
		private const string MaxSizeTextTypeName = "MaxSizeText";
		private const string BinaryTypeName = "Binary";

		/// <summary>
		/// These names serve both as column names and as parameter names. A builder uses the same
		/// constant in Set or Where and as the QueryParameter name, and SetParameterValue later
		/// finds the parameter by that name.
		/// </summary>
		private const string SysSchemaNameParameter = "Name";
		private const string ManagerNameParameter = "ManagerName";
		private const string KeyNameParameter = "Key";
		private const string ResourceTypeParameter = "ResourceType";
		private const string SysSchemaIdParameter = "SysSchemaId";
		private const string SysPackageIdParameter = "SysPackageId";
		private const string SysCultureIdParameter = "SysCultureId";
		private const string LocalizableValueParameter = "Value";
		private const string ImageDataParameter = "ImageData";
		private const string ResourceManagerParameter = "ResourceManager";
		private const string ChecksumParameter = "Checksum";
		private const string ModifiedOnParameter = "ModifiedOn";
		private const string ModifiedByIdParameter = "ModifiedById";
		private const string CreatedByIdParameter = "CreatedById";

		/// <summary>
		/// Batch size handed to BulkExecute on the bulk path for schema resources; only used when
		/// UseBulkSaveSchemaResourcesInstallation is on.
		/// </summary>
		private const int MaxBulkInsertSysLocalizableValueCount = 200;

		private readonly UserConnection _userConnection;
		private readonly Package _package;
		private readonly Guid _sysPackageId;
		private readonly IPackageContentProvider _contentProvider;
		private readonly IPackageResourceSerializer _serializer;
		/// <summary>
		/// Built on first read of SchemasId, so the SysSchema query runs only when a schema
		/// resource is actually resolved. The Lazy is created with just a factory, which gives the
		/// default ExecutionAndPublication mode, so the factory runs once even when several
		/// Parallel.ForEach workers read it at the same time.
		/// </summary>
		private readonly Lazy<Dictionary<string, Guid>> _schemasIdLazy;
		/// <summary>
		/// Culture cache filled by GetCultureIdByName; it is fetched again whenever it is null or
		/// empty.
		/// </summary>
		private IEnumerable<AppCultureInfo> _allCultures;
		/// <summary>
		/// These back the internal properties below. Each stays null until first read and then
		/// holds a default implementation, unless a setter assigned one earlier.
		/// </summary>
		private IPackageResourceComparer _packageResourceComparer;
		private IPackageResourceProvider _contentDBResourceProvider;
		private IAppCultureProvider _appCultureProvider;
		private IDateTimeProvider _dateTimeProvider;

		private readonly ILog _log = LogManager.GetLogger<PackageDBResourcesStorage>();

		#endregion

		#region Constructors: Public

		public PackageDBResourcesStorage(UserConnection userConnection, Guid sysPackageId, Package package, IPackageContentProvider contentProvider,
			IPackageResourceSerializer serializer)

		{
			_userConnection = userConnection;
			_package = package;
			_sysPackageId = sysPackageId;
			_contentProvider = contentProvider;
			_serializer = serializer;
			// Only wraps the query; nothing reaches the database here.
			_schemasIdLazy = new Lazy<Dictionary<string, Guid>>(() => {
				return GetSchemasId(_userConnection, _package);
			});
		}

		#endregion

		#region Properties: Private

		private Dictionary<string, Guid> SchemasId => _schemasIdLazy.Value;

		#endregion

		#region Properties: Protected

		/// <summary>
		/// Every statement and every EnsureDBConnection call in the class runs on this connection,
		/// which is the one passed to the constructor.
		/// </summary>
		protected UserConnection SystemUserConnection {
			get {
				return _userConnection;
			}
		}

		#endregion

		#region Properties: Internal

		/// <summary>
		/// Splits incoming and stored values into deleted, changed and new sets during a merge. A
		/// PackageResourceComparer is created on first read unless one was assigned.
		/// </summary>
		internal IPackageResourceComparer PackageResourceComparer {
			get {
				return _packageResourceComparer ?? (_packageResourceComparer = new PackageResourceComparer());
			}
			set {
				_packageResourceComparer = value;
			}
		}

		/// <summary>
		/// Supplies the stored copy that incoming resources are diffed against. The getter is
		/// private, so outside code can only replace the provider. The default one is bound to the
		/// connection's current workspace id.
		/// </summary>
		internal IPackageResourceProvider ContentDBResourceProvider {
			private get {
				return _contentDBResourceProvider ?? (_contentDBResourceProvider =
					new PackageContentDBProvider(SystemUserConnection, SystemUserConnection.Workspace.Id));
			}
			set {
				_contentDBResourceProvider = value;
			}
		}

		/// <summary>
		/// Source of the culture list read by GetCultureIdByName. It is virtual, so a subclass can
		/// override it as well as assign it.
		/// </summary>
		internal virtual IAppCultureProvider AppCultureProvider {
			get {
				return _appCultureProvider ?? (_appCultureProvider = new AppCultureProvider(SystemUserConnection));
			}
			set {
				_appCultureProvider = value;
			}
		}

		/// <summary>
		/// Clock for ModifiedOn in schema value updates, read as UtcNow. Checksum rows take their
		/// time from the current user's GetCurrentDateTime instead.
		/// </summary>
		internal IDateTimeProvider DateTimeProvider {
			get {
				return _dateTimeProvider ?? (_dateTimeProvider = new DateTimeProvider());
			}
			set {
				_dateTimeProvider = value;
			}
		}

		#endregion

		#region Methods: Private
		
		/// <summary>
		/// With overwriteChangedValues false, appends IsChanged = false so rows flagged IsChanged
		/// are left alone. With true, no extra condition is added and those rows are rewritten or
		/// removed like any other.
		/// </summary>
		private static void AddNotChangedValuesExpressionIfNecessary(Query query, bool overwriteChangedValues) {
			if (!overwriteChangedValues) {
				query.And("IsChanged").IsEqual(Column.Parameter(false));
			}
		}

		/// <summary>
		/// Builds one id per name_manager key for every schema named in the package's resources. A
		/// key seen twice is removed and remembered, so a later row cannot bring it back. Rows
		/// (A,M,id1), (A,M,id2), (A,M,id3) add id1, then remove it and record A_M, then skip id3,
		/// leaving no A_M entry. GetSchemaId then queries that schema by itself and throws on the
		/// duplicate.
		/// </summary>
		private static Dictionary<string, Guid> GetSchemasId(UserConnection userConnection, Package package) {
			var result = new Dictionary<string, Guid>();
			var duplicateKeys = new List<string>();
			var select = InitializeSysSchemasIdSelect(userConnection, package);
			using (DBExecutor reader = userConnection.EnsureDBConnection()) {
				using (IDataReader dataReader = select.ExecuteReader(reader)) {
					while (dataReader.Read()) {
						var id = dataReader.GetColumnValue<Guid>("Id");
						var schemaName = dataReader.GetColumnValue<string>(SysSchemaNameParameter);
						var managerName = dataReader.GetColumnValue<string>(ManagerNameParameter);
						string key = GetSchemaKey(schemaName, managerName);
						if (result.ContainsKey(key)) {
							duplicateKeys.Add(key);
							result.Remove(key);
						}
						if (!duplicateKeys.Contains(key)) {
							result.Add(key, id);
						}
					}
				}
			}
			return result;
		}

		private static Select InitializeSysSchemasIdSelect(UserConnection userConnection, Package package) {
			// Distinct names only. The manager is not part of the filter, so rows of every manager
			// with a matching name come back and are told apart by the key built from both.
			IEnumerable<string> schemaNames = package.SchemaResources.Select(a => a.Name).Distinct();
			var result = (Select)new Select(userConnection)
				.Column("SysSchema", "Id")
				.Column("SysSchema", SysSchemaNameParameter)
				.Column("SysSchema", ManagerNameParameter)
				.From("SysSchema")
				.InnerJoin("SysPackage").On("SysPackage", "Id").IsEqual("SysSchema", SysPackageIdParameter)
					.And("SysPackage", "SysWorkspaceId").IsEqual(new QueryParameter(userConnection.Workspace.Id))
				.Where("SysSchema", "ExtendParent").IsEqual(Column.Parameter(false))
					.And("SysSchema", SysSchemaNameParameter).In(Column.Parameters(schemaNames));
			result.InitializeParameters();
			return result;
		}

		/// <summary>
		/// Key for SchemasId. For example, name Contact and manager EntitySchemaManager give
		/// Contact_EntitySchemaManager.
		/// </summary>
		private static string GetSchemaKey(string name, string managerName) {
			return name + "_" + managerName;
		}

		#region Methods: Private; Logs

		/// <summary>
		/// CallerMemberName fills operation with the caller's name, so Save writes "--&gt;
		/// PackageDBResourcesStorage.Save" here. GetType() returns the runtime type, so a subclass
		/// logs its own name.
		/// </summary>
		[DebuggerStepThrough]
		private void LogOperationStart([System.Runtime.CompilerServices.CallerMemberName] string operation = "") {
			_log.DebugFormat("--> {0}.{1}", GetType().Name, operation);
		}

		[DebuggerStepThrough]
		private void LogOperationEnd([System.Runtime.CompilerServices.CallerMemberName] string operation = "") {
			_log.DebugFormat("<-- {0}.{1}", GetType().Name, operation);
		}

		#endregion

		/// <summary>
		/// Matches on exact CultureInfo.Name, such as en-US. An unknown name yields Guid.Empty from
		/// FirstOrDefault, and every caller takes that as a reason to skip the resource.
		/// </summary>
		private Guid GetCultureIdByName(string cultureName) {
			if (_allCultures.IsNullOrEmpty()) {
				_allCultures = AppCultureProvider.GetAllCultures();
			}
			return _allCultures.Where(appCultureInfo => appCultureInfo.CultureInfo.Name == cultureName).Select(appCultureInfo => appCultureInfo.Id)
				.FirstOrDefault();
		}

		/// <summary>
		/// Finds one schema by name and manager inside the current workspace, ignoring rows with
		/// ExtendParent set. GetSchemaId and SavePackageSchemaResources bind the name and manager
		/// on each call.
		/// </summary>
		private Select InitializeSysSchemaIdSelect() {
			var result = new Select(SystemUserConnection)
				.Column("SysSchema", "Id")
				.From("SysSchema")
				.InnerJoin("SysPackage").On("SysPackage", "Id").IsEqual("SysSchema", SysPackageIdParameter)
					.And("SysPackage", "SysWorkspaceId").IsEqual(new QueryParameter(SystemUserConnection.Workspace.Id))
				.Where("SysSchema", SysSchemaNameParameter).IsEqual(new QueryParameter(SysSchemaNameParameter, null, StringTypeName))
					.And("SysSchema", "ExtendParent").IsEqual(Column.Parameter(false))
					.And("SysSchema", ManagerNameParameter).IsEqual(new QueryParameter(ManagerNameParameter, null, StringTypeName)) as Select;
			result.InitializeParameters();
			return result;
		}

		/// <summary>
		/// Text insert for schema values. Only SysPackageId has a value up front; callers bind the
		/// rest before Execute. SaveCoreResources also uses it and binds SysSchemaId to null.
		/// </summary>
		private Insert InitializeSysLocalizableValueInsert() {
			var result = new Insert(SystemUserConnection).Into("SysLocalizableValue")
				.Set(KeyNameParameter, new QueryParameter(KeyNameParameter, null, StringTypeName))
				.Set(ResourceTypeParameter, new QueryParameter(ResourceTypeParameter, null))
				.Set(SysSchemaIdParameter, new QueryParameter(SysSchemaIdParameter, null, GuidTypeName))
				.Set(ResourceManagerParameter, new QueryParameter(ResourceManagerParameter, null, StringTypeName))
				.Set(SysPackageIdParameter, new QueryParameter(SysPackageIdParameter, _sysPackageId, GuidTypeName))
				.Set(SysCultureIdParameter, new QueryParameter(SysCultureIdParameter, null, GuidTypeName))
				.Set(LocalizableValueParameter, new QueryParameter(LocalizableValueParameter, null, MaxSizeTextTypeName));
			result.InitializeParameters();
			return result;
		}

		/// <summary>
		/// Image counterpart of the text insert: same columns, with ImageData as Binary in place of
		/// Value.
		/// </summary>
		private Insert InitializeSysLocalizableValueImageInsert() {
			var result = new Insert(SystemUserConnection).Into("SysLocalizableValue")
				.Set(KeyNameParameter, new QueryParameter(KeyNameParameter, null, StringTypeName))
				.Set(ResourceTypeParameter, new QueryParameter(ResourceTypeParameter, null))
				.Set(SysSchemaIdParameter, new QueryParameter(SysSchemaIdParameter, null, GuidTypeName))
				.Set(ResourceManagerParameter, new QueryParameter(ResourceManagerParameter, null, StringTypeName))
				.Set(SysPackageIdParameter, new QueryParameter(SysPackageIdParameter, _sysPackageId, GuidTypeName))
				.Set(SysCultureIdParameter, new QueryParameter(SysCultureIdParameter, null, GuidTypeName))
				.Set(ImageDataParameter, new QueryParameter(ImageDataParameter, null, BinaryTypeName));
			result.InitializeParameters();
			return result;
		}

		/// <summary>
		/// Core variant without a SysSchemaId column. The row is identified by ResourceManager
		/// instead, which receives the core resource name.
		/// </summary>
		private Insert InitializeCoreSysLocalizableValueInsert() {
			var result = new Insert(SystemUserConnection).Into("SysLocalizableValue")
				.Set(KeyNameParameter, new QueryParameter(KeyNameParameter, null, StringTypeName))
				.Set(ResourceTypeParameter, new QueryParameter(ResourceTypeParameter, null))
				.Set(ResourceManagerParameter, new QueryParameter(ResourceManagerParameter, null, StringTypeName))
				.Set(SysPackageIdParameter, new QueryParameter(SysPackageIdParameter, _sysPackageId, GuidTypeName))
				.Set(SysCultureIdParameter, new QueryParameter(SysCultureIdParameter, null, GuidTypeName))
				.Set(LocalizableValueParameter, new QueryParameter(LocalizableValueParameter, null, MaxSizeTextTypeName));
			result.InitializeParameters();
			return result;
		}

		private Insert InitializeCoreSysLocalizableValueImageInsert() {
			var result = new Insert(SystemUserConnection).Into("SysLocalizableValue")
				.Set(KeyNameParameter, new QueryParameter(KeyNameParameter, null, StringTypeName))
				.Set(ResourceTypeParameter, new QueryParameter(ResourceTypeParameter, null))
				.Set(ResourceManagerParameter, new QueryParameter(ResourceManagerParameter, null, StringTypeName))
				.Set(SysPackageIdParameter, new QueryParameter(SysPackageIdParameter, _sysPackageId, GuidTypeName))
				.Set(SysCultureIdParameter, new QueryParameter(SysCultureIdParameter, null, GuidTypeName))
				.Set(ImageDataParameter, new QueryParameter(ImageDataParameter, null, BinaryTypeName));
			result.InitializeParameters();
			return result;
		}

		/// <summary>
		/// Deletes one key of one schema and culture. DeleteLocalizableValues builds this once and
		/// rebinds schema, culture and key for each value.
		/// </summary>
		private Delete CreateSysLocalizableValueDelete(bool overwriteChangedValues) {
			var result = (Delete)new Delete(SystemUserConnection)
				.From("SysLocalizableValue")
					.Where(SysPackageIdParameter).IsEqual(new QueryParameter(SysPackageIdParameter, _sysPackageId, GuidTypeName))
					.And(SysSchemaIdParameter).IsEqual(new QueryParameter(SysSchemaIdParameter, null, GuidTypeName))
					.And(SysCultureIdParameter).IsEqual(new QueryParameter(SysCultureIdParameter, null, GuidTypeName))
					.And(KeyNameParameter).IsEqual(new QueryParameter(KeyNameParameter, null, StringTypeName));
			AddNotChangedValuesExpressionIfNecessary(result, overwriteChangedValues);
			result.InitializeParameters();
			return result;
		}

		/// <summary>
		/// The core delete always keeps rows flagged IsChanged, unlike the schema delete, where
		/// that guard depends on overwriteChangedValues.
		/// </summary>
		private Delete InitializeCoreSysLocalizableValueDelete() {
			var result = new Delete(SystemUserConnection).From("SysLocalizableValue")
				.Where(SysPackageIdParameter).IsEqual(new QueryParameter(SysPackageIdParameter, _sysPackageId, GuidTypeName))
				.And(ResourceManagerParameter).IsEqual(new QueryParameter(ResourceManagerParameter, null, StringTypeName))
				.And(SysCultureIdParameter).IsEqual(new QueryParameter(SysCultureIdParameter, null, GuidTypeName))
				.And(KeyNameParameter).IsEqual(new QueryParameter(KeyNameParameter, null, StringTypeName))
				.And("IsChanged").IsEqual(Column.Parameter(false)) as Delete;
			result.InitializeParameters();
			return result;
		}

		/// <summary>
		/// Rewrites the value, type and ModifiedOn of one key, matched by key, package, culture and
		/// schema.
		/// </summary>
		private Update CreateSysLocalizableValueUpdate(bool overwriteChangedValues) {
			var result = (Update)new Update(SystemUserConnection, "SysLocalizableValue")
				.Set(ResourceTypeParameter, new QueryParameter(ResourceTypeParameter, null))
				.Set(LocalizableValueParameter, new QueryParameter(LocalizableValueParameter, null, MaxSizeTextTypeName))
				.Set(ModifiedOnParameter, new QueryParameter(ModifiedOnParameter, null))
				.Where(KeyNameParameter).IsEqual(new QueryParameter(KeyNameParameter, null, StringTypeName))
					.And(SysPackageIdParameter).IsEqual(new QueryParameter(SysPackageIdParameter, _sysPackageId, GuidTypeName))
					.And(SysCultureIdParameter).IsEqual(new QueryParameter(SysCultureIdParameter, null, GuidTypeName))
					.And(SysSchemaIdParameter).IsEqual(new QueryParameter(SysSchemaIdParameter, null, GuidTypeName));
			AddNotChangedValuesExpressionIfNecessary(result, overwriteChangedValues);
			result.InitializeParameters();
			return result;
		}

		/// <summary>
		/// Same match as the text update, but it writes ImageData.
		/// </summary>
		private Update CreateSysLocalizableValueImageUpdate(bool overwriteChangedValues) {
			var result = (Update)new Update(SystemUserConnection, "SysLocalizableValue")
				.Set(ResourceTypeParameter, new QueryParameter(ResourceTypeParameter, null))
				.Set(ImageDataParameter, new QueryParameter(ImageDataParameter, null, BinaryTypeName))
				.Set(ModifiedOnParameter, new QueryParameter(ModifiedOnParameter, null))
				.Where(KeyNameParameter).IsEqual(new QueryParameter(KeyNameParameter, null, StringTypeName))
					.And(SysPackageIdParameter).IsEqual(new QueryParameter(SysPackageIdParameter, _sysPackageId, GuidTypeName))
					.And(SysCultureIdParameter).IsEqual(new QueryParameter(SysCultureIdParameter, null, GuidTypeName))
					.And(SysSchemaIdParameter).IsEqual(new QueryParameter(SysSchemaIdParameter, null, GuidTypeName));
			AddNotChangedValuesExpressionIfNecessary(result, overwriteChangedValues);
			result.InitializeParameters();
			return result;
		}

		/// <summary>
		/// Core updates match by ResourceManager instead of schema. They always skip rows flagged
		/// IsChanged and leave ModifiedOn as it is.
		/// </summary>
		private Update InitializeCoreSysLocalizableValueUpdate() {
			var result = (Update)new Update(SystemUserConnection, "SysLocalizableValue")
				.Set(ResourceTypeParameter, new QueryParameter(ResourceTypeParameter, null))
				.Set(LocalizableValueParameter, new QueryParameter(LocalizableValueParameter, null, MaxSizeTextTypeName))
				.Where(KeyNameParameter).IsEqual(new QueryParameter(KeyNameParameter, null, StringTypeName))
				.And(SysPackageIdParameter).IsEqual(new QueryParameter(SysPackageIdParameter, _sysPackageId, GuidTypeName))
				.And(SysCultureIdParameter).IsEqual(new QueryParameter(SysCultureIdParameter, null, GuidTypeName))
				.And(ResourceManagerParameter).IsEqual(new QueryParameter(ResourceManagerParameter, null, StringTypeName))
				.And("IsChanged").IsEqual(Column.Parameter(false));
			result.InitializeParameters();
			return result;
		}

		private Update InitializeCoreSysLocalizableValueImageUpdate() {
			var result = (Update)new Update(SystemUserConnection, "SysLocalizableValue")
				.Set(ResourceTypeParameter, new QueryParameter(ResourceTypeParameter, null))
				.Set(ImageDataParameter, new QueryParameter(ImageDataParameter, null, BinaryTypeName))
				.Where(KeyNameParameter).IsEqual(new QueryParameter(KeyNameParameter, null, StringTypeName))
				.And(SysPackageIdParameter).IsEqual(new QueryParameter(SysPackageIdParameter, _sysPackageId, GuidTypeName))
				.And(SysCultureIdParameter).IsEqual(new QueryParameter(SysCultureIdParameter, null, GuidTypeName))
				.And(ResourceManagerParameter).IsEqual(new QueryParameter(ResourceManagerParameter, null, StringTypeName))
				.And("IsChanged").IsEqual(Column.Parameter(false));
			result.InitializeParameters();
			return result;
		}

		/// <summary>
		/// A schema checksum row is identified by package, schema and culture.
		/// </summary>
		private Delete InitializeSchemaResourceChecksumDelete() {
			var result = new Delete(SystemUserConnection)
				.From("SysPackageResourceChecksum")
				.Where(SysPackageIdParameter).IsEqual(new QueryParameter(SysPackageIdParameter, _sysPackageId, GuidTypeName))
				.And(SysSchemaIdParameter).IsEqual(new QueryParameter(SysSchemaIdParameter, null, GuidTypeName))
				.And(SysCultureIdParameter).IsEqual(new QueryParameter(SysCultureIdParameter, null, GuidTypeName)) as Delete;
			result.InitializeParameters();
			return result;
		}

		/// <summary>
		/// Core checksum rows have a null SysSchemaId and are told apart by ResourceManager, which
		/// holds the core resource name.
		/// </summary>
		private Delete InitializeCoreResourceChecksumDelete() {
			var result = new Delete(SystemUserConnection)
				.From("SysPackageResourceChecksum")
					.Where(SysPackageIdParameter).IsEqual(new QueryParameter(SysPackageIdParameter, _sysPackageId, GuidTypeName))
					.And(SysSchemaIdParameter).IsNull()
					.And(SysCultureIdParameter).IsEqual(new QueryParameter(SysCultureIdParameter, null, GuidTypeName))
					.And(ResourceManagerParameter).IsEqual(new QueryParameter(ResourceManagerParameter, null, StringTypeName)) as Delete;
			result.InitializeParameters();
			return result;
		}

		/// <summary>
		/// Sets checksum and audit columns on the schema row. It is the first half of the upsert in
		/// UpdateResourceChecksum.
		/// </summary>
		private Update InitializeSchemaResourceChecksumUpdate() {
			var result = (Update)new Update(SystemUserConnection, "SysPackageResourceChecksum")
				.Set(ChecksumParameter, new QueryParameter(ChecksumParameter, null, StringTypeName))
				.Set(ModifiedOnParameter, new QueryParameter(ModifiedOnParameter, null))
				.Set(ModifiedByIdParameter, new QueryParameter(ModifiedByIdParameter, null))
				.Where(SysPackageIdParameter).IsEqual(new QueryParameter(SysPackageIdParameter, _sysPackageId, GuidTypeName))
					.And(SysSchemaIdParameter).IsEqual(new QueryParameter(SysSchemaIdParameter, null, GuidTypeName))
					.And(SysCultureIdParameter).IsEqual(new QueryParameter(SysCultureIdParameter, null, GuidTypeName));
			result.InitializeParameters();
			return result;
		}

		/// <summary>
		/// Core counterpart, matched by culture and ResourceManager with SysSchemaId null.
		/// </summary>
		private Update InitializeCoreResourceChecksumUpdate() {
			var result = (Update)new Update(SystemUserConnection, "SysPackageResourceChecksum")
				.Set(ChecksumParameter, new QueryParameter(ChecksumParameter, null, StringTypeName))
				.Set(ModifiedOnParameter, new QueryParameter(ModifiedOnParameter, null))
				.Set(ModifiedByIdParameter, new QueryParameter(ModifiedByIdParameter, null))
				.Where(SysPackageIdParameter).IsEqual(new QueryParameter(SysPackageIdParameter, _sysPackageId, GuidTypeName))
				.And(SysSchemaIdParameter).IsNull()
				.And(SysCultureIdParameter).IsEqual(new QueryParameter(SysCultureIdParameter, null, GuidTypeName))
				.And(ResourceManagerParameter).IsEqual(new QueryParameter(ResourceManagerParameter, null, StringTypeName));
			result.InitializeParameters();
			return result;
		}

		/// <summary>
		/// Shared by schema and core checksums. Schema rows pass an id and an empty manager; core
		/// rows pass null and the resource name.
		/// </summary>
		private Insert InitializeSysPackageResourceChecksumInsert() {
			var result = new Insert(SystemUserConnection).Into("SysPackageResourceChecksum")
				.Set(SysPackageIdParameter, new QueryParameter(SysPackageIdParameter, _sysPackageId, GuidTypeName))
				.Set(CreatedByIdParameter, new QueryParameter(CreatedByIdParameter, null))
				.Set(SysSchemaIdParameter, new QueryParameter(SysSchemaIdParameter, null, GuidTypeName))
				.Set(SysCultureIdParameter, new QueryParameter(SysCultureIdParameter, null, GuidTypeName))
				.Set(ResourceManagerParameter, new QueryParameter(ResourceManagerParameter, null, StringTypeName))
				.Set(ChecksumParameter, new QueryParameter(ChecksumParameter, null, StringTypeName));
			result.InitializeParameters();
			return result;
		}

		/// <summary>
		/// Inserts one core value through the schema builders, with SysSchemaId forced to null.
		/// Image data is read fully with ReadAllBytes before it is bound.
		/// </summary>
		private void SaveCoreResources(string managerName, SysLocalizableValue sysLocalizableValue, Guid sysCultureId) {
			var key = sysLocalizableValue.Key;
			LocalizableResourceType resourceType = sysLocalizableValue.ResourceType;
			Insert insert;
			if (resourceType == LocalizableResourceType.Text) {
				insert = InitializeSysLocalizableValueInsert();
				insert.SetParameterValue(LocalizableValueParameter, sysLocalizableValue.Value);
			} else {
				insert = InitializeSysLocalizableValueImageInsert();
				insert.SetParameterValue(ImageDataParameter, sysLocalizableValue.ImageData.ReadAllBytes());
			}
			insert.SetParameterValue(KeyNameParameter, key);
			insert.SetParameterValue(ResourceTypeParameter, resourceType);
			insert.SetParameterValue(SysSchemaIdParameter, null);
			insert.SetParameterValue(ResourceManagerParameter, managerName);
			insert.SetParameterValue(SysCultureIdParameter, sysCultureId);
			insert.Execute();
		}

		/// <summary>
		/// Merges one core resource. The incoming values are compared with the copy that
		/// ContentDBResourceProvider returns for the same package, name and culture, and only the
		/// differences are written. When that copy is null, the target list is empty and the
		/// comparer has nothing stored to compare against.
		/// </summary>
		private void UpdateCoreLocalizableValues(CoreResourceDescriptor descriptor, IEnumerable<SysLocalizableValue> sourceEntities, 
			string cultureName, string managerName, Guid sysCultureId) {
			var resourceFromContentDB = ContentDBResourceProvider.GetCoreResource(_package, descriptor.Name, cultureName);
			IEnumerable<SysLocalizableValue> targetEntities;
			if (resourceFromContentDB == null) {
				targetEntities = new List<SysLocalizableValue>();
			} else {
				using (var stream = new MemoryStream(resourceFromContentDB)) {
					targetEntities = _serializer.Deserialize(stream, cultureName);
				}
			}
			var deleted = PackageResourceComparer.GetDeleted(sourceEntities, targetEntities);
			var changed = PackageResourceComparer.GetChanged(sourceEntities, targetEntities);
			var added = PackageResourceComparer.GetNew(sourceEntities, targetEntities);
			// All three steps use managerName as ResourceManager. Delete and update skip rows
			// flagged IsChanged; the insert has no such guard.
			DeleteCoreLocalizableValues(deleted, managerName, sysCultureId);
			UpdateCoreLocalizableValues(changed, managerName, sysCultureId);
			InsertCoreLocalizableValues(added, managerName, sysCultureId);
		}

		/// <summary>
		/// Used for Added core resources: every deserialized value is inserted with no diff.
		/// </summary>
		private void InsertSysLocalizableValues(IEnumerable<SysLocalizableValue> sourceEntities, string managerName, Guid sysCultureId) {
			foreach (SysLocalizableValue sysLocalizableValue in sourceEntities) {
				SaveCoreResources(managerName, sysLocalizableValue, sysCultureId);
			}
		}

		/// <summary>
		/// Handles core resources in GetOrderMap order: Deleted, None, Registered, Included,
		/// Changed, Added. A resource is skipped with no checksum change when its state is None,
		/// its name is empty, its culture is unknown, or the content provider returns no bytes. The
		/// byte check runs before the switch, so it applies to Deleted as well.
		/// </summary>
		private void SavePackageCoreResourcesWithChecksum() {
			IEnumerable<CoreResourceDescriptor> coreResources = _package.CoreResources;
			if (coreResources.IsNullOrEmpty()) {
				return;
			}
			IDictionary<PackageStorageObjectState, int> orderMap = GetOrderMap();
			// A state missing from the map makes the sort throw KeyNotFoundException when the
			// sequence is enumerated.
			coreResources = coreResources.OrderBy(resource => orderMap[resource.State]);
			foreach (CoreResourceDescriptor coreResource in coreResources) {
				PackageStorageObjectState state = coreResource.State;
				var recourceName = coreResource.Name;
				if (state == PackageStorageObjectState.None || string.IsNullOrEmpty(recourceName)) {
					continue;
				}
				var cultureName = coreResource.CultureName;
				Guid sysCultureId = GetCultureIdByName(cultureName);
				if (sysCultureId.IsEmpty()) {
					continue;
				}
				string checksum = coreResource.Checksum;
				var contentData = _contentProvider.GetCoreResource(_package, recourceName, cultureName);
				if (contentData.IsNullOrEmpty()) {
					continue;
				}
				// The resource name acts as the manager name in every branch. Registered falls to
				// default and skips the checksum step.
				switch (state) {
					case PackageStorageObjectState.Deleted:
						DeletePackageCoreResource(recourceName, sysCultureId);
						break;
					case PackageStorageObjectState.Included:
					case PackageStorageObjectState.Changed: {
						IEnumerable<SysLocalizableValue> coreResDescriptor;
						using (Stream resoruceStream = new MemoryStream(contentData)) {
							coreResDescriptor = _serializer.Deserialize(resoruceStream, cultureName);
						}
						UpdateCoreLocalizableValues(coreResource, coreResDescriptor, cultureName, recourceName, sysCultureId);
						break;
					}
					case PackageStorageObjectState.Added: {
						IEnumerable<SysLocalizableValue> coreResDescriptor;
						using (Stream resoruceStream = new MemoryStream(contentData)) {
							coreResDescriptor = _serializer.Deserialize(resoruceStream, cultureName);
						}
						InsertSysLocalizableValues(coreResDescriptor, recourceName, sysCultureId);
						break;
					}
					default:
						continue;
				}
				// Reached for Deleted, Included, Changed and Added; UpdateCoreResourceChecksum
				// itself returns early for Included.
				UpdateCoreResourceChecksum(sysCultureId, recourceName, checksum, state);
			}
		}

		/// <summary>
		/// Tries the preloaded map first, then falls back to a query by name and manager. The
		/// fallback throws MismatchItemsCountException as soon as a second row appears. With no
		/// rows it returns Guid.Empty, because the failed TryGetValue left sysSchemaId at its
		/// default.
		/// </summary>
		private Guid GetSchemaId(string schemaName, string managerName) {
			var key = GetSchemaKey(schemaName, managerName);
			if (SchemasId.TryGetValue(key, out Guid sysSchemaId)) {
				return sysSchemaId;
			}
			var rowCount = 0;
			var schemaIdSelect = InitializeSysSchemaIdSelect();
			schemaIdSelect.SetParameterValue(SysSchemaNameParameter, schemaName);
			schemaIdSelect.SetParameterValue(ManagerNameParameter, managerName);
			using (DBExecutor reader = SystemUserConnection.EnsureDBConnection()) {
				using (IDataReader dataReader = schemaIdSelect.ExecuteReader(reader)) {
					while (dataReader.Read()) {
						rowCount++;
						if (rowCount > 1) {
							throw new MismatchItemsCountException(string.Format(
								(string)new LocalizableString("DorraVex.Core", "PackageDBStorage.Exception.SchemaIdsCount"),
								schemaName, managerName));
						}
						sysSchemaId = dataReader.GetColumnValue<Guid>("Id");
					}
				}
			}
			return sysSchemaId;
		}

		/// <summary>
		/// CreatedById is the current user. schemaId is null for core rows, so the nullable
		/// parameter lets both kinds share this insert.
		/// </summary>
		private void InsertPackageResourceChecksum(Guid? schemaId, Guid cultureId, string managerName, string checksum) {
			Guid currentUserId = _userConnection.CurrentUser.Id;
			Insert insert = InitializeSysPackageResourceChecksumInsert();
			insert.SetParameterValue(SysSchemaIdParameter, schemaId);
			insert.SetParameterValue(SysCultureIdParameter, cultureId);
			insert.SetParameterValue(CreatedByIdParameter, currentUserId);
			insert.SetParameterValue(ResourceManagerParameter, managerName);
			insert.SetParameterValue(ChecksumParameter, checksum);
			insert.Execute();
		}

		/// <summary>
		/// Included leaves the checksum untouched, and Deleted removes the row. Every other state
		/// upserts: it updates first and inserts with an empty manager when the update matched
		/// nothing. A first save of an Added resource updates 0 rows, so the insert creates the
		/// row.
		/// </summary>
		private void UpdateResourceChecksum(Guid schemaId, Guid cultureId, string checksum, PackageStorageObjectState state) {
			if (state == PackageStorageObjectState.Included) {
				return;
			}
			if (state == PackageStorageObjectState.Deleted) {
				Delete delete = InitializeSchemaResourceChecksumDelete();
				delete.SetParameterValue(SysSchemaIdParameter, schemaId);
				delete.SetParameterValue(SysCultureIdParameter, cultureId);
				delete.Execute();
				return;
			}
			DateTime emodifiedOn = _userConnection.CurrentUser.GetCurrentDateTime();
			Guid modifiedById = _userConnection.CurrentUser.Id;
			Update update = InitializeSchemaResourceChecksumUpdate();
			update.SetParameterValue(ChecksumParameter, checksum);
			update.SetParameterValue(ModifiedOnParameter, emodifiedOn);
			update.SetParameterValue(ModifiedByIdParameter, modifiedById);
			update.SetParameterValue(SysSchemaIdParameter, schemaId);
			update.SetParameterValue(SysCultureIdParameter, cultureId);
			int rowsAffected = update.Execute();
			if (rowsAffected == 0) {
				InsertPackageResourceChecksum(schemaId, cultureId, string.Empty, checksum);
			}
		}

		/// <summary>
		/// Same rules as UpdateResourceChecksum, keyed by culture and ResourceManager with a null
		/// schema id. A missing row is inserted with the resource name as manager.
		/// </summary>
		private void UpdateCoreResourceChecksum(Guid cultureId, string managerName, string checksum, PackageStorageObjectState state) {
			if (state == PackageStorageObjectState.Included) {
				return;
			}
			if (state == PackageStorageObjectState.Deleted) {
				Delete delete = InitializeCoreResourceChecksumDelete();
				delete.SetParameterValue(SysCultureIdParameter, cultureId);
				delete.SetParameterValue(ResourceManagerParameter, managerName);
				delete.Execute();
				return;
			}
			DateTime emodifiedOn = _userConnection.CurrentUser.GetCurrentDateTime();
			Guid modifiedById = _userConnection.CurrentUser.Id;
			Update update = InitializeCoreResourceChecksumUpdate();
			update.SetParameterValue(ChecksumParameter, checksum);
			update.SetParameterValue(ModifiedOnParameter, emodifiedOn);
			update.SetParameterValue(ModifiedByIdParameter, modifiedById);
			update.SetParameterValue(SysCultureIdParameter, cultureId);
			update.SetParameterValue(ResourceManagerParameter, managerName);
			int rowsAffected = update.Execute();
			if (rowsAffected == 0) {
				InsertPackageResourceChecksum(null, cultureId, managerName, checksum);
			}
		}

		/// <summary>
		/// Resolves the manager from the package's own schema list, ignoring deleted descriptors.
		/// More than one match throws MismatchItemsCountException, and none throws
		/// ItemNotFoundException, so the caller never continues with an empty manager.
		/// </summary>
		private string GetManagerNameFromPackageSchema(string schemaName) {
			var schemas = _package.Schemas.Where(schema => schema.Name == schemaName && schema.State != PackageStorageObjectState.Deleted)
				.ToList();
			if (schemas.Count > 1) {
				throw new MismatchItemsCountException(string.Format(
					(string)new LocalizableString("DorraVex.Core", "PackageDBStorage.Exception.MoreThenOneSchema"), schemaName,
						_package.Name));
			}
			SchemaDescriptor schemaDescriptor = schemas.FirstOrDefault();
			if (schemaDescriptor == null) {
				throw new ItemNotFoundException(string.Format(
					(string)new LocalizableString("DorraVex.Core", "PackageDBStorage.Exception.NotSetManagerName"), schemaName,
						_package.Name), MessageType.Error);
			}
			return schemaDescriptor.ManagerName;
		}

		/// <summary>
		/// Lower numbers sort first. A package holding Added X and Deleted Y therefore handles Y
		/// before X. A new dictionary is built on each call.
		/// </summary>
		private IDictionary<PackageStorageObjectState, int> GetOrderMap() {
			return new Dictionary<PackageStorageObjectState, int> {
				{ PackageStorageObjectState.Deleted, 0 }, { PackageStorageObjectState.None, 1 }, { PackageStorageObjectState.Registered, 2 },
				{ PackageStorageObjectState.Included, 3 }, { PackageStorageObjectState.Changed, 4 }, { PackageStorageObjectState.Added, 5 }
			};
		}

		/// <summary>
		/// One Delete is built and rebound for each value. schemaId and cultureId are set again on
		/// every pass even though they stay the same.
		/// </summary>
		private void DeleteLocalizableValues(IEnumerable<SysLocalizableValue> deletedEntities, Guid schemaId, Guid cultureId, bool overwriteChangedValues) 
		{
			Delete baseDelete = CreateSysLocalizableValueDelete(overwriteChangedValues);
			foreach (SysLocalizableValue deletedEntity in deletedEntities) {
				baseDelete.SetParameterValue(SysSchemaIdParameter, schemaId);
				baseDelete.SetParameterValue(SysCultureIdParameter, cultureId);
				baseDelete.SetParameterValue(KeyNameParameter, deletedEntity.Key);
				baseDelete.Execute();
			}
		}

		/// <summary>
		/// A fresh Delete is built per value. The variable name notwithstanding, it removes one
		/// core key whose row is not flagged IsChanged.
		/// </summary>
		private void DeleteCoreLocalizableValues(IEnumerable<SysLocalizableValue> deletedEntities, string managerName, Guid cultureId) {
			foreach (SysLocalizableValue deletedEntity in deletedEntities) {
				Delete insert = InitializeCoreSysLocalizableValueDelete();
				insert.SetParameterValue(ResourceManagerParameter, managerName);
				insert.SetParameterValue(SysCultureIdParameter, cultureId);
				insert.SetParameterValue(KeyNameParameter, deletedEntity.Key);
				insert.Execute();
			}
		}

		/// <summary>
		/// Chooses the text or image update for each value. ImageData is bound as the value holds
		/// it, while the insert paths call ReadAllBytes.
		/// </summary>
		private void UpdateLocalizableValues(IEnumerable<SysLocalizableValue> updatedEntities, Guid schemaId, Guid cultureId,
			bool overwriteChangedValues) {
			foreach (SysLocalizableValue updatedEntity in updatedEntities) {
				Update update;
				if (updatedEntity.ResourceType == LocalizableResourceType.Text) {
					update = CreateSysLocalizableValueUpdate(overwriteChangedValues);
					update.SetParameterValue(LocalizableValueParameter, updatedEntity.Value);
				} else {
					update = CreateSysLocalizableValueImageUpdate(overwriteChangedValues);
					update.SetParameterValue(ImageDataParameter, updatedEntity.ImageData);
				}
				// ModifiedOn is UTC from DateTimeProvider, so a test can pin the time by assigning
				// the property.
				update.SetParameterValue(ModifiedOnParameter, DateTimeProvider.UtcNow);
				update.SetParameterValue(SysSchemaIdParameter, schemaId);
				update.SetParameterValue(SysCultureIdParameter, cultureId);
				update.SetParameterValue(KeyNameParameter, updatedEntity.Key);
				update.SetParameterValue(ResourceTypeParameter, updatedEntity.ResourceType);
				update.Execute();
			}
		}

		/// <summary>
		/// Core counterpart, matched by ResourceManager; rows flagged IsChanged are always skipped.
		/// </summary>
		private void UpdateCoreLocalizableValues(IEnumerable<SysLocalizableValue> updatedEntities, string managerName, Guid cultureId) {
			foreach (SysLocalizableValue updatedEntity in updatedEntities) {
				Update update;
				if (updatedEntity.ResourceType == LocalizableResourceType.Text) {
					update = InitializeCoreSysLocalizableValueUpdate();
					update.SetParameterValue(LocalizableValueParameter, updatedEntity.Value);
				} else {
					update = InitializeCoreSysLocalizableValueImageUpdate();
					update.SetParameterValue(ImageDataParameter, updatedEntity.ImageData);
				}
				update.SetParameterValue(ResourceManagerParameter, managerName);
				update.SetParameterValue(SysCultureIdParameter, cultureId);
				update.SetParameterValue(KeyNameParameter, updatedEntity.Key);
				update.SetParameterValue(ResourceTypeParameter, updatedEntity.ResourceType);
				update.Execute();
			}
		}

		/// <summary>
		/// Inserts have no IsChanged guard. The ResourceManager parameter is never bound here, so
		/// it keeps the null it was created with.
		/// </summary>
		private void InsertLocalizableValues(IEnumerable<SysLocalizableValue> addedEntities, Guid schemaId, Guid cultureId) {
			foreach (SysLocalizableValue addedEntity in addedEntities) {
				Insert insert;
				if (addedEntity.ResourceType == LocalizableResourceType.Text) {
					insert = InitializeSysLocalizableValueInsert();
					insert.SetParameterValue(LocalizableValueParameter, addedEntity.Value);
				} else {
					insert = InitializeSysLocalizableValueImageInsert();
					insert.SetParameterValue(ImageDataParameter, addedEntity.ImageData.ReadAllBytes());
				}
				insert.SetParameterValue(SysSchemaIdParameter, schemaId);
				insert.SetParameterValue(SysCultureIdParameter, cultureId);
				insert.SetParameterValue(KeyNameParameter, addedEntity.Key);
				insert.SetParameterValue(ResourceTypeParameter, addedEntity.ResourceType);
				insert.Execute();
			}
		}

		/// <summary>
		/// Core inserts use the builders without a SysSchemaId column and bind the manager name as
		/// ResourceManager.
		/// </summary>
		private void InsertCoreLocalizableValues(IEnumerable<SysLocalizableValue> addedEntities, string managerName, Guid cultureId) {
			foreach (SysLocalizableValue addedEntity in addedEntities) {
				Insert insert;
				if (addedEntity.ResourceType == LocalizableResourceType.Text) {
					insert = InitializeCoreSysLocalizableValueInsert();
					insert.SetParameterValue(LocalizableValueParameter, addedEntity.Value);
				} else {
					insert = InitializeCoreSysLocalizableValueImageInsert();
					insert.SetParameterValue(ImageDataParameter, addedEntity.ImageData);
				}
				insert.SetParameterValue(SysCultureIdParameter, cultureId);
				insert.SetParameterValue(KeyNameParameter, addedEntity.Key);
				insert.SetParameterValue(ResourceTypeParameter, addedEntity.ResourceType);
				insert.SetParameterValue(ResourceManagerParameter, managerName);
				insert.Execute();
			}
		}

		#region Methods: Private; Package resources with checksum

		/// <summary>
		/// With no schema resource descriptors, falls back to the checksum-free
		/// SavePackageSchemaResources. Otherwise each descriptor is saved on its own. A failure is
		/// wrapped and collected while the rest still run, and all failures surface together as one
		/// AggregateException.
		/// </summary>
		private void SavePackageSchemaResourcesWithChecksum() {
			IEnumerable<SchemaResourceDescriptor> allSchemaResources = _package.SchemaResources;
			if (!allSchemaResources.Any()) {
				SavePackageSchemaResources();
				return;
			}
			IDictionary<PackageStorageObjectState, int> orderMap = GetOrderMap();
			allSchemaResources = allSchemaResources.OrderBy(resource => orderMap[resource.State]);
			var exceptions = new ConcurrentBag<Exception>();
			// Parallel.ForEach does not keep the sorted order, so the Deleted-first ordering holds
			// only in the sequential branch.
			if (GlobalAppSettings.UseAsyncSaveSchemaResourcesInstallation) {
				Parallel.ForEach(allSchemaResources, descriptor => {
					SafelySavePackageSchemaResourceWithChecksum(descriptor, exceptions);
				});
			} else {
				foreach (SchemaResourceDescriptor resourceDescriptor in allSchemaResources) {
					SafelySavePackageSchemaResourceWithChecksum(resourceDescriptor, exceptions);
				}
			}
			if (exceptions.Count > 0) {
				throw new AggregateException(exceptions);
			}
		}

		/// <summary>
		/// Adds the schema, package and culture names to the message and keeps the original as
		/// InnerException. Collecting the failure here, rather than throwing it, lets the other
		/// descriptors finish.
		/// </summary>
		private void SafelySavePackageSchemaResourceWithChecksum(SchemaResourceDescriptor descriptor, ConcurrentBag<Exception> exceptions) {
			try {
				SavePackageSchemaResourceWithChecksum(descriptor);
			} catch (Exception exception) {
				Exception newException = new Exception($"Error occured while saving resources for schema '{descriptor.Name}' in " +
					$"'{_package.Name}' package for '{descriptor.CultureName}' culture", exception);
				exceptions.Add(newException);
			}
		}

		/// <summary>
		/// Resolves the manager, schema id and culture, then acts on State. A missing schema or
		/// culture is logged and returns without writing values or checksum, and so does None.
		/// </summary>
		private void SavePackageSchemaResourceWithChecksum(SchemaResourceDescriptor descriptor) {
			PackageStorageObjectState state = descriptor.State;
			if (state == PackageStorageObjectState.None) {
				return;
			}
			var schemaName = descriptor.Name;
			var managerName = descriptor.ManagerName;
			if (string.IsNullOrEmpty(managerName)) {
				managerName = GetManagerNameFromPackageSchema(schemaName);
			}
			var sysSchemaId = GetSchemaId(schemaName, managerName);
			if (sysSchemaId.IsEmpty()) {
				_log.InfoFormat("Schema '{0}' not found in {1}", schemaName, managerName);
				return;
			}
			var cultureName = descriptor.CultureName;
			Guid sysCultureId = GetCultureIdByName(cultureName);
			if (sysCultureId.IsEmpty()) {
				_log.InfoFormat("Culture {0} not found for resources of schema '{1}'", cultureName, schemaName);
				return;
			}
			var resources = _contentProvider.GetSchemaResource(_package.Name, schemaName, cultureName, descriptor.ManagerName);
			switch (state) {
				case PackageStorageObjectState.Deleted:
					DeletePackageSchemaResource(sysSchemaId, sysCultureId);
					_log.InfoFormat("Deleted - resource {1} for schema '{0}'", schemaName, cultureName);
					break;
				case PackageStorageObjectState.Included:
				case PackageStorageObjectState.Changed:
					// Changed lets the delete and update steps touch rows flagged IsChanged;
					// Included leaves them as they are.
					var overwriteChangedValues = state == PackageStorageObjectState.Changed;
					List<SysLocalizableValue> sourceEntities;

					var targetEntities = new List<SysLocalizableValue>();
					string resourceName;
					// A read or deserialization failure goes to HandleItemOperationException and
					// returns before any write, so the checksum row stays as it was.
					try {
						using (Stream stream = new MemoryStream(resources)) {
							sourceEntities = _serializer.Deserialize(stream, cultureName).ToList();
						}

						// When this is null, targetEntities stays the empty list created above.
						var targetResource = ContentDBResourceProvider.GetSchemaResource(_package.Name, schemaName, cultureName, managerName);
						if (targetResource != null) {
							using (Stream stream = new MemoryStream(targetResource)) {
								targetEntities = _serializer.Deserialize(stream, cultureName).ToList();
							}
						}
					} catch (Exception e) {
						HandleItemOperationException(descriptor, e);
						return;
					}

					// ToList lets each set be enumerated once for the write and again for the
					// logged count.
					var deleted = PackageResourceComparer.GetDeleted(sourceEntities, targetEntities).ToList();
					var changed = PackageResourceComparer.GetChanged(sourceEntities, targetEntities).ToList();
					var added = PackageResourceComparer.GetNew(sourceEntities, targetEntities).ToList();
					DeleteLocalizableValues(deleted, sysSchemaId, sysCultureId, overwriteChangedValues);
					UpdateLocalizableValues(changed, sysSchemaId, sysCultureId, overwriteChangedValues);
					InsertLocalizableValues(added, sysSchemaId, sysCultureId);
					resourceName = $"{cultureName} resource values for schema '{schemaName}'";
					_log.Info($"Deleted - {deleted.Count} {resourceName}");
					_log.Info($"Changed - {changed.Count} {resourceName}'");
					_log.Info($"Added - {added.Count} {resourceName}'");
					break;
				case PackageStorageObjectState.Added:
					// Added skips the diff and inserts every value for this culture.
					InsertPackageSchemaResourceByCulture(sysSchemaId, resources, cultureName, sysCultureId, schemaName);
					break;
				// Registered ends here with no checksum change.
				default:
					return;
			}
			// Reached for Deleted, Included, Changed and Added. UpdateResourceChecksum returns at
			// once for Included.
			UpdateResourceChecksum(sysSchemaId, sysCultureId, descriptor.Checksum, state);
		}

		#endregion

		#region Methods: Private; Package resources with checksum (regenerating)

		/// <summary>
		/// Hashes each schema resource's raw bytes with MD5 and inserts a checksum row. Descriptors
		/// with an unknown culture, an empty BaseSchemaId or no content get no row. BaseSchemaId
		/// goes in directly as SysSchemaId, with no SysSchema lookup.
		/// </summary>
		private void RegenerateSchemaResourceChecksums(IHashProvider hashProvider) {
			foreach (SchemaResourceDescriptor resourceDescriptor in _package.SchemaResources) {
				var recourceName = resourceDescriptor.Name;
				var cultureName = resourceDescriptor.CultureName;
				var managerName = resourceDescriptor.ManagerName;
				Guid baseSchemaId = resourceDescriptor.BaseSchemaId;
				Guid sysCultureId = GetCultureIdByName(cultureName);
				if (!sysCultureId.IsEmpty() && !baseSchemaId.IsEmpty()) {
					var key = _contentProvider.GetSchemaResource(_package.Name, recourceName, cultureName, managerName);
					if (key != null) {
						string checksum = hashProvider.GetMD5HashByByteArray(key);
						InsertPackageResourceChecksum(baseSchemaId, sysCultureId, string.Empty, checksum);
					}
				}
			}
		}

		/// <summary>
		/// Core counterpart: the resource name becomes ResourceManager and SysSchemaId stays null.
		/// A resource with no content gets no row.
		/// </summary>
		private void RegenerateCoreResourceChecksums(IHashProvider hashProvider) {
			foreach (CoreResourceDescriptor resourceDescriptor in _package.CoreResources) {
				var resourceName = resourceDescriptor.Name;
				var cultureName = resourceDescriptor.CultureName;
				Guid sysCultureId = GetCultureIdByName(cultureName);
				if (!sysCultureId.IsEmpty()) {
					var key = _contentProvider.GetCoreResource(_package, resourceName, cultureName);
					if (key != null) {
						string checksum = hashProvider.GetMD5HashByByteArray(key);
						InsertPackageResourceChecksum(null, sysCultureId, resourceName, checksum);
					}
				}
			}
		}

		#endregion

		#region Methods: Private; Package resources without checksum

		/// <summary>
		/// Removes every checksum row of this package, schema and core alike.
		/// </summary>
		private void DeletePackageResourceChecksum() {
			(new Delete(SystemUserConnection)
				.From("SysPackageResourceChecksum")
				.Where(SysPackageIdParameter).IsEqual(Column.Parameter(_sysPackageId)) as Delete).Execute();
		}

		/// <summary>
		/// Checksum-free path that rewrites every value of each changed schema. The content map is
		/// keyed first by schema name and then by culture name. Schemas missing from the package,
		/// deleted, or not IsChanged are skipped. Two live descriptors, or two matching SysSchema
		/// rows, throw.
		/// </summary>
		private void SavePackageSchemaResources() {
			IDictionary<string, IDictionary<string, byte[]>> schemaResources = _contentProvider.GetPackageResources(_package);
			if (schemaResources == null) {
				return;
			}
			IEnumerable<SchemaDescriptor> schemas = _package.Schemas;
			foreach (var schemaName in schemaResources.Keys) {
				List<SchemaDescriptor> schemaDescriptorList = schemas
					.Where(schema => schema.Name == schemaName && schema.State != PackageStorageObjectState.Deleted).ToList();
				if (schemaDescriptorList.Count > 1) {
					throw new Exception($"There are more then one schema with name \"{schemaName}\" in package \"{_package.Name}\"");
				}
				SchemaDescriptor sd = schemaDescriptorList.FirstOrDefault();
				if (sd == null || !sd.IsChanged) {
					continue;
				}
				var managerName = sd.ManagerName;
				var selectSysSchemaId = InitializeSysSchemaIdSelect();
				selectSysSchemaId.SetParameterValue(SysSchemaNameParameter, schemaName);
				selectSysSchemaId.SetParameterValue(ManagerNameParameter, managerName);
				var schemaIds = new List<Guid>();
				// The callback runs once per row. Counting the ids before use turns a duplicate
				// into an exception instead of a silent pick.
				selectSysSchemaId.ExecuteReader(dataReader => {
					Guid sysSchemaId = dataReader.GetColumnValue<Guid>("Id");
					schemaIds.Add(sysSchemaId);
				});
				if (schemaIds.Count > 1) {
					throw new Exception($"There are more then one schema with name \"{schemaName}\" and manager name \"{managerName}\"");
				}
				Guid schemaId = schemaIds.FirstOrDefault();
				if (schemaId.IsNotEmpty()) {
					SavePackageSchemaResources(schemaId, schemaResources[schemaName]);
				}
			}
		}

		/// <summary>
		/// For each culture, deletes every existing row of the schema, package and culture,
		/// IsChanged ones included, then inserts the deserialized values one by one. Empty culture
		/// keys and unknown cultures are skipped.
		/// </summary>
		private void SavePackageSchemaResources(Guid sysSchemaId, IDictionary<string, byte[]> resources) {
			if (resources == null) {
				return;
			}
			foreach (KeyValuePair<string, byte[]> resource in resources) {
				if (string.IsNullOrEmpty(resource.Key)) {
					continue;
				}
				var cultureName = resource.Key;
				Guid sysCultureId = GetCultureIdByName(cultureName);
				if (sysCultureId.IsEmpty()) {
					continue;
				}
				IEnumerable<SysLocalizableValue> sysLocalizableValues;
				using (Stream resoruceStream = new MemoryStream(resource.Value)) {
					sysLocalizableValues = _serializer.Deserialize(resoruceStream, cultureName);
				}
				(new Delete(SystemUserConnection).From("SysLocalizableValue")
					.Where("SysLocalizableValue", SysSchemaIdParameter).IsEqual(new QueryParameter(sysSchemaId))
					.And("SysLocalizableValue", SysPackageIdParameter).IsEqual(new QueryParameter(_sysPackageId))
					.And("SysLocalizableValue", SysCultureIdParameter).IsEqual(new QueryParameter(sysCultureId)) as Delete).Execute();
				foreach (SysLocalizableValue sysLocalizableValue in sysLocalizableValues) {
					var key = sysLocalizableValue.Key;
					LocalizableResourceType resourceType = sysLocalizableValue.ResourceType;
					// Built per value, with the values bound at creation rather than through the
					// shared builders. ResourceManager is not set.
					var insert = new Insert(SystemUserConnection).Into("SysLocalizableValue")
						.Set(KeyNameParameter, new QueryParameter(KeyNameParameter, key))
						.Set(ResourceTypeParameter, new QueryParameter(ResourceTypeParameter, resourceType))
						.Set(SysSchemaIdParameter, new QueryParameter(SysSchemaIdParameter, sysSchemaId, GuidTypeName))
						.Set(SysPackageIdParameter, new QueryParameter(SysPackageIdParameter, _sysPackageId, GuidTypeName))
						.Set(SysCultureIdParameter, new QueryParameter(SysCultureIdParameter, sysCultureId, GuidTypeName));
					if (resourceType != LocalizableResourceType.Text) {
						insert.Set(ImageDataParameter, new QueryParameter(ImageDataParameter, sysLocalizableValue.ImageData.ReadAllBytes()));
					} else {
						insert.Set(LocalizableValueParameter, new QueryParameter(LocalizableValueParameter, sysLocalizableValue.Value));
					}
					insert.Execute();
				}
			}
		}

		/// <summary>
		/// Clears the schema's values for one culture in this package, whatever their IsChanged
		/// flag.
		/// </summary>
		private void DeletePackageSchemaResource(Guid sysSchemaId, Guid cultureId) {
			(new Delete(SystemUserConnection).From("SysLocalizableValue")
				.Where("SysLocalizableValue", SysSchemaIdParameter).IsEqual(new QueryParameter(sysSchemaId))
				.And("SysLocalizableValue", SysPackageIdParameter).IsEqual(new QueryParameter(_sysPackageId))
				.And("SysLocalizableValue", SysCultureIdParameter).IsEqual(new QueryParameter(cultureId)) as Delete).Execute();
		}

		/// <summary>
		/// Core counterpart: matches by ResourceManager, which holds the core resource name.
		/// </summary>
		private void DeletePackageCoreResource(string managerName, Guid cultureId) {
			(new Delete(SystemUserConnection).From("SysLocalizableValue")
				.Where("SysLocalizableValue", ResourceManagerParameter).IsEqual(new QueryParameter(managerName))
				.And("SysLocalizableValue", SysPackageIdParameter).IsEqual(new QueryParameter(_sysPackageId))
				.And("SysLocalizableValue", SysCultureIdParameter).IsEqual(new QueryParameter(cultureId)) as Delete).Execute();
		}

		/// <summary>
		/// Empty bytes or an empty culture name end the call before anything is read. Otherwise the
		/// values go in through the bulk or per-row path, chosen by the global setting; both paths
		/// write an empty ResourceManager.
		/// </summary>
		private void InsertPackageSchemaResourceByCulture(Guid sysSchemaId, byte[] resources, string cultureName, Guid cultureId,
			string schemaName) {
			if (resources.IsNullOrEmpty()) {
				return;
			}
			if (cultureName.IsNullOrEmpty()) {
				return;
			}
			List<SysLocalizableValue> sysLocalizableValues;
			using (Stream resourceStream = new MemoryStream(resources)) {
				sysLocalizableValues = _serializer.Deserialize(resourceStream, cultureName).ToList();
			}
			if (GlobalAppSettings.UseBulkSaveSchemaResourcesInstallation) {
				BulkInsertPackageSchemaResourceByCulture(sysLocalizableValues, sysSchemaId, cultureId);
			} else {
				InsertPackageSchemaResourceByCulture(sysLocalizableValues, sysSchemaId, cultureId);
			}
			_log.Info($"Added - {sysLocalizableValues.Count} {cultureName} resource values for schema '{schemaName}'");
		}

		/// <summary>
		/// Every row sets both Value and ImageData, one of them as a typed null, so every row
		/// carries the same columns whatever its resource type.
		/// </summary>
		private void BulkInsertPackageSchemaResourceByCulture(IEnumerable<SysLocalizableValue> entities, Guid sysSchemaId, Guid cultureId) {
			new Insert(SystemUserConnection).Into("SysLocalizableValue")
				.BulkExecute(entities, MaxBulkInsertSysLocalizableValueCount, (insert, sysLocalizableValue) => {
					LocalizableResourceType resourceType = sysLocalizableValue.ResourceType;
					insert.Set(KeyNameParameter, Column.Parameter(sysLocalizableValue.Key));
					insert.Set(ResourceTypeParameter, Column.Parameter(resourceType));
					insert.Set(SysSchemaIdParameter, Column.Parameter(sysSchemaId));
					insert.Set(ResourceManagerParameter, Column.Parameter(string.Empty));
					insert.Set(SysPackageIdParameter, Column.Parameter(_sysPackageId));
					insert.Set(SysCultureIdParameter, Column.Parameter(cultureId));
					if (resourceType == LocalizableResourceType.Text) {
						insert.Set(LocalizableValueParameter, Column.Parameter(sysLocalizableValue.Value));
						insert.Set(ImageDataParameter, Column.Parameter(null, BinaryTypeName));
					} else {
						insert.Set(LocalizableValueParameter, Column.Parameter(null, MaxSizeTextTypeName));
						insert.Set(ImageDataParameter, Column.Parameter(sysLocalizableValue.ImageData.ReadAllBytes(), BinaryTypeName));
					}
				});
		}

		/// <summary>
		/// Row-by-row fallback using the shared builders; each value is one Execute.
		/// </summary>
		private void InsertPackageSchemaResourceByCulture(IEnumerable<SysLocalizableValue> entities, Guid sysSchemaId, Guid cultureId) {
			foreach (SysLocalizableValue sysLocalizableValue in entities) {
				var key = sysLocalizableValue.Key;
				LocalizableResourceType resourceType = sysLocalizableValue.ResourceType;
				Insert insert;
				if (resourceType == LocalizableResourceType.Text) {
					insert = InitializeSysLocalizableValueInsert();
					insert.SetParameterValue(LocalizableValueParameter, sysLocalizableValue.Value);
				} else {
					insert = InitializeSysLocalizableValueImageInsert();
					insert.SetParameterValue(ImageDataParameter, sysLocalizableValue.ImageData.ReadAllBytes());
				}
				insert.SetParameterValue(KeyNameParameter, key);
				insert.SetParameterValue(ResourceTypeParameter, resourceType);
				insert.SetParameterValue(SysSchemaIdParameter, sysSchemaId);
				insert.SetParameterValue(ResourceManagerParameter, string.Empty);
				insert.SetParameterValue(SysCultureIdParameter, cultureId);
				insert.Execute();
			}
		}

		#endregion

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Rebuilds checksums from the current content. It first deletes every checksum row of the
		/// package, then inserts fresh schema rows and core rows, so no old row survives beside a
		/// new one.
		/// </summary>
		internal void RegeneratePackageResourceChecksums(IHashProvider hashProvider) {
			DeletePackageResourceChecksum();
			RegenerateSchemaResourceChecksums(hashProvider);
			RegenerateCoreResourceChecksums(hashProvider);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Core resources are saved before schema resources. An exception from the core step
		/// propagates and stops the schema step from running.
		/// </summary>
		public override void Save() {
			LogOperationStart();
			SavePackageCoreResourcesWithChecksum();
			SavePackageSchemaResourcesWithChecksum();
			LogOperationEnd();
		}

		#endregion

	}

}
