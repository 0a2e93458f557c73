/*
 * Reads package content stored in database tables for a single workspace: schema metadata and
 * descriptors, package schema data with its filters and localizations, localizable resources,
 * schema sources, reference assemblies, SQL scripts and schema properties. Most reads go through
 * one cached parameterized Select per kind of content. Each Select is built lazily on first use,
 * with the workspace id fixed as a constant parameter. Each call locks that Select, writes its
 * placeholder parameters, executes it and maps the rows. Resource reads collect
 * SysLocalizableValue rows and serialize them to XML bytes per culture. File structure and C#, JS
 * and LESS schema content are handed to the injected file content provider and schema content
 * reader.
 */
namespace DorraVex.Core.Packages
{
	using DorraVex.Common;
	using DorraVex.Common.Culture;
	using DorraVex.Common.IO;
	using DorraVex.Core;
	using DorraVex.Core.CodeGeneration;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;
	using DorraVex.Core.Culture;
	using DorraVex.Core.DesignMode;
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.IO;
	using System.Linq;

	/// <summary>
	/// Every cached Select joins SysPackage and restricts SysPackage.SysWorkspaceId to WorkspaceId,
	/// so a package UId stored in another workspace never matches.
	/// </summary>
	internal class PackageContentDBProvider : IPackageContentProvider, IPackageDataProvider,
		IPackageResourceProvider, IFileContentProvider
	{
		/// <summary>
		/// Column and parameter names used by the queries; several serve as both.
		/// SysPackageIdParameter is also the foreign key column joined to SysPackage.Id.
		/// ManagerNameParameter and ResourceManagerParameter are both a column name and a
		/// placeholder name.
		/// </summary>
		private const string SchemaMetaDataColumnName = "MetaData";
		private const string SchemaDescriptorColumnName = "Descriptor";
		private const string SchemaSourceNameColumnName = "Name";
		private const string SchemaSourceSchemaUIdColumnName = "SchemaUId";
		private const string SchemaSourceSourceColumnName = "Source";
		private const string PackageRefAssemblyDataColumnName = "Data";
		private const string PackageSqlScriptBodyColumnName = "Body";
		private const string SysSchemaUIdParameter = "SysSchemaUId";
		private const string SysSchemaDataUIdParameter = "SysSchemaDataUId";
		private const string SysPackageRefAssemblyUIdParameter = "SysPackageRefAssemblyUId";
		private const string SysPackageSqlScriptUIdParameter = "SysPackageSqlScriptUId";
		private const string SysPackageUIdParameter = "SysPackageUId";
		private const string SysPackageIdParameter = "SysPackageId";
		private const string ResourceManagerParameter = "ResourceManager";
		private const string SchemaPropertyNameColumnName = "Name";
		private const string SchemaPropertyValueColumnName = "Value";
		private const string PackageSchemaDataColumnName = "Data";
		private const string PackageSchemaDataFilterColumnName = "FilterData";
		private const string PackageSchemaCultureIdColumnName = "SysCultureId";
		private const string ClientUnitSchemaManagerName = "ClientUnitSchemaManager";
		private const string GuidTypeName = "Guid";
		private const string ShortTextName = "ShortText";
		private const string SysSchemaNameParameter = "SchemaName";
		private const string SysPackageNameParameter = "PackageName";
		private const string SysCultureNameParameter = "CultureName";
		private const string ManagerNameParameter = "ManagerName";

		/// <summary>
		/// Serves GetFileContentStructure; the public constructor points it at the workspace
		/// packages path.
		/// </summary>
		private readonly IFileContentProvider _fileContentProvider;

		/// <summary>
		/// Cached queries, each built on first read of its property and reused for the life of the
		/// instance; each Select object also serves as the lock that guards its parameter values
		/// while it executes.
		/// </summary>
		private Select _metaDataSelect;
		private Select _packageSchemaDataSelect;
		private Select _packageSchemaDataFilterSelect;
		private Select _packageSchemaDataLocalizationSelect;
		private Select _schemaResourceSelect;
		private Select _coreResourceSelect;
		private Select _sourcesSelect;
		private Select _refAssemblyDataSelect;
		private Select _sqlScriptBodySelect;
		private Select _propertiesSelect;
		private Select _schemaStreamValuesSelect;

		/// <summary>
		/// Both are created lazily when absent; _schemaContentReader may arrive null from the
		/// internal constructor.
		/// </summary>
		private IAppCultureProvider _appCultureProvider;
		private ISchemaContentReader _schemaContentReader;

		/// <summary>
		/// Rejects a null connection, an empty workspace id and a null file provider, but accepts a
		/// null schema content reader, which SchemaContentReader replaces with a
		/// DBSchemaContentProvider on first use.
		/// </summary>
		internal PackageContentDBProvider(UserConnection userConnection, Guid workspaceId, ISchemaContentReader schemaContentReader, IFileContentProvider fileContentProvider)
		{
			ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
			ValidateUtilities.CheckArgumentEmpty(workspaceId, "workspaceId");
			ValidateUtilities.CheckArgumentNull(fileContentProvider, "fileContentProvider");
			UserConnection = userConnection;
			WorkspaceId = workspaceId;
			_schemaContentReader = schemaContentReader;
			_fileContentProvider = fileContentProvider;
		}

		/// <summary>
		/// Passes no schema content reader, so C#, JS and LESS schema content comes from the
		/// database provider, and file structure is read under the workspace packages path.
		/// </summary>
		public PackageContentDBProvider(UserConnection userConnection, Guid workspaceId)
			: this(userConnection, workspaceId, null, new FileContentProvider(FileDesignModePathBuilder.GetWorkspacePackagesPath(), new DirectoryInfoFactory()))
		{
		}

		#region Properties

		/// <summary>
		/// Each getter of this kind builds its query on the first read and returns the same
		/// instance afterwards, which the lock statements in the read methods rely on to serialize
		/// use of the shared parameters.
		/// </summary>
		private Select MetaDataSelect {
			get {
				if (_metaDataSelect == null) {
					InitializeMetaDataSelect();
				}
				return _metaDataSelect;
			}
		}

		private Select PackageSchemaDataSelect {
			get {
				if (_packageSchemaDataSelect == null) {
					InitializePackageSchemaDataSelect();
				}
				return _packageSchemaDataSelect;
			}
		}

		private Select PackageSchemaDataFilterSelect {
			get {
				if (_packageSchemaDataFilterSelect == null) {
					InitializePackageSchemaDataFilterSelect();
				}
				return _packageSchemaDataFilterSelect;
			}
		}

		private Select PackageSchemaDataLocalizationSelect {
			get {
				if (_packageSchemaDataLocalizationSelect == null) {
					InitializePackageSchemaDataLocalizationSelect();
				}
				return _packageSchemaDataLocalizationSelect;
			}
		}

		private Select SchemaResourceSelect {
			get {
				if (_schemaResourceSelect == null) {
					InitializeSchemaResourceSelect();
				}
				return _schemaResourceSelect;
			}
		}

		private Select CoreResourceSelect {
			get {
				if (_coreResourceSelect == null) {
					InitializeCoreResourceSelect();
				}
				return _coreResourceSelect;
			}
		}

		private Select SourcesSelect {
			get {
				if (_sourcesSelect == null) {
					InitializeSourcesSelect();
				}
				return _sourcesSelect;
			}
		}

		private Select RefAssemblyDataSelect {
			get {
				if (_refAssemblyDataSelect == null) {
					InitializeRefAssemblyDataSelect();
				}
				return _refAssemblyDataSelect;
			}
		}

		private Select SqlScriptBodySelect {
			get {
				if (_sqlScriptBodySelect == null) {
					InitializeSqlScriptBodySelect();
				}
				return _sqlScriptBodySelect;
			}
		}

		private Select PropertiesSelect {
			get {
				if (_propertiesSelect == null) {
					InitializePropertiesSelect();
				}
				return _propertiesSelect;
			}
		}

		private Select SchemaStreamValuesSelect	{
			get {
				if (_schemaStreamValuesSelect == null) {
					InitializeSchemaStreamValuesSelect();
				}
				return _schemaStreamValuesSelect;
			}
		}

		private IAppCultureProvider AppCultureProvider {
			get {
				// Built from the same connection on first use; only GetAllCultures reads it.
				return _appCultureProvider ?? (_appCultureProvider = new AppCultureProvider(UserConnection));
			}
		}

		protected UserConnection UserConnection { get; }

		protected Guid WorkspaceId { get; }

		internal ISchemaContentReader SchemaContentReader {
			get {
				// Default reader used by GetSchemaCs, GetSchemaJs and GetSchemaLess when none was
				// injected.
				return _schemaContentReader ?? (_schemaContentReader = new DBSchemaContentProvider(UserConnection, WorkspaceId));
			}
		}

		#endregion

		#region Methods: Initialize parametrized queries

		/// <summary>
		/// SysSchemaUId and SysPackageUId start as null placeholders that GetSchemaMetaData fills
		/// before each run; the workspace is bound once as a constant parameter.
		/// </summary>
		private void InitializeMetaDataSelect()
		{
			_metaDataSelect = new Select(UserConnection)
				.Column("SysSchema", SchemaMetaDataColumnName)
				.From("SysSchema")
					.InnerJoin("SysPackage").On("SysSchema", SysPackageIdParameter).IsEqual("SysPackage", "Id")
				.Where("SysSchema", "UId").IsEqual(new QueryParameter(SysSchemaUIdParameter, null))
				.And("SysPackage", "UId").IsEqual(new QueryParameter(SysPackageUIdParameter, null))
					.And("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(WorkspaceId))
				as Select;
			// Runs once here, so the per-call methods only overwrite values of the placeholders by
			// name.
			_metaDataSelect.InitializeParameters();
		}

		private void InitializePackageSchemaDataSelect()
		{
			// Same shape as the metadata query, but keyed by the schema-data UId; it returns the
			// Data column read by GetPackageSchemaData.
			_packageSchemaDataSelect = new Select(UserConnection)
				.Column("SysPackageSchemaData", "Data")
				.From("SysPackageSchemaData")
					.InnerJoin("SysPackage").On("SysPackageSchemaData", SysPackageIdParameter).IsEqual("SysPackage", "Id")
				.Where("SysPackageSchemaData", "UId").IsEqual(new QueryParameter(SysSchemaDataUIdParameter, null))
				.And("SysPackage", "UId").IsEqual(new QueryParameter(SysPackageUIdParameter, null))
					.And("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(WorkspaceId))
				as Select;
			_packageSchemaDataSelect.InitializeParameters();
		}

		private void InitializePackageSchemaDataFilterSelect()
		{
			// Identical to the schema-data query except that it returns FilterData; both are keyed
			// by SysSchemaDataUId plus package UId.
			_packageSchemaDataFilterSelect = new Select(UserConnection)
				.Column("SysPackageSchemaData", PackageSchemaDataFilterColumnName)
				.From("SysPackageSchemaData")
					.InnerJoin("SysPackage").On("SysPackageSchemaData", SysPackageIdParameter).IsEqual("SysPackage", "Id")
				.Where("SysPackageSchemaData", "UId").IsEqual(new QueryParameter(SysSchemaDataUIdParameter, null))
				.And("SysPackage", "UId").IsEqual(new QueryParameter(SysPackageUIdParameter, null))
					.And("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(WorkspaceId))
				as Select;
			_packageSchemaDataFilterSelect.InitializeParameters();
		}

		/// <summary>
		/// Runs an already parameterized resource query, loads each row into a SysLocalizableValue
		/// and serializes the whole list as XML for the given culture. Returns null rather than an
		/// empty document when no rows come back, so callers store null for cultures without
		/// values. Callers hold the lock on the Select they pass in.
		/// </summary>
		private byte[] GetPackageResource(Select select, string cultureName) {
			var resources = new List<SysLocalizableValue>();
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
					while (reader.Read()) {
						var localizableValue = new SysLocalizableValue(UserConnection);
						localizableValue.Load(reader);
						resources.Add(localizableValue);
					}
				}
			}
			if (resources.Count <= 0) {
				return null;
			}
			using (Stream stream = new MemoryStream()) {
				var serializer = new PackageResourceXmlSerializer(UserConnection);
				serializer.Serialize(stream, resources, cultureName);
				// Serialize leaves the position after the written data; rewinding lets the
				// conversion read it from the start.
				stream.Position = 0L;
				return PackageResourceXmlSerializer.StreamToByteArray(stream);
			}
		}

		private void InitializePackageSchemaDataLocalizationSelect()
		{
			// Joins localized rows through their SysPackageSchemaData parent to SysPackage and
			// returns Data together with SysCultureId, so the caller can key results by culture
			// name.
			_packageSchemaDataLocalizationSelect = new Select(UserConnection)
				.Column("SysPackageDataLcz", "Data")
				.Column("SysPackageDataLcz", PackageSchemaCultureIdColumnName)
				.From("SysPackageDataLcz")
					.InnerJoin("SysPackageSchemaData").On("SysPackageDataLcz", "SysPackageSchemaDataId").IsEqual("SysPackageSchemaData", "Id")
						.InnerJoin("SysPackage").On("SysPackageSchemaData", SysPackageIdParameter).IsEqual("SysPackage", "Id")
				.Where("SysPackageSchemaData", "UId").IsEqual(new QueryParameter(SysSchemaDataUIdParameter, null))
				.And("SysPackage", "UId").IsEqual(new QueryParameter(SysPackageUIdParameter, null))
					.And("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(WorkspaceId))
				as Select;
			_packageSchemaDataLocalizationSelect.InitializeParameters();
		}

		private void InitializeSchemaResourceSelect()
		{
			// Finds one schema's localizable values by names rather than UIds: schema name,
			// manager name, package name and culture name, all typed ShortText. Rows are sorted by
			// the upper-cased key, so their order ignores letter case.
			_schemaResourceSelect = new Select(UserConnection)
				.Column("SysLocalizableValue", "Key")
				.Column("SysLocalizableValue", SchemaPropertyValueColumnName)
				.Column("SysLocalizableValue", "ResourceType")
                .Column("SysLocalizableValue", "ImageData")
				.From("SysLocalizableValue")
					.InnerJoin("SysSchema").On("SysLocalizableValue", "SysSchemaId").IsEqual("SysSchema", "Id")
						.InnerJoin("SysPackage").On("SysLocalizableValue", SysPackageIdParameter).IsEqual("SysPackage", "Id")
							.InnerJoin("SysCulture").On("SysLocalizableValue", PackageSchemaCultureIdColumnName).IsEqual("SysCulture", "Id")
				.Where("SysSchema", "Name").IsEqual(new QueryParameter(SysSchemaNameParameter, null, ShortTextName))
				.And("SysSchema", ManagerNameParameter).IsEqual(new QueryParameter(ManagerNameParameter, null, ShortTextName))
				.And("SysPackage", "Name").IsEqual(new QueryParameter(SysPackageNameParameter, null, ShortTextName))
				.And("SysCulture", "Name").IsEqual(new QueryParameter(SysCultureNameParameter, null, ShortTextName))
				.And("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(WorkspaceId))
				.OrderByAsc(Func.Upper("Key")) as Select;
			_schemaResourceSelect.InitializeParameters();
		}

		private void InitializeCoreResourceSelect()
		{
			// Like the schema resource query, but for values tied to a resource manager instead of
			// a schema, so it has no SysSchema join; keys are sorted as stored, not upper-cased.
			_coreResourceSelect = new Select(UserConnection)
				.Column("SysLocalizableValue", "Key")
				.Column("SysLocalizableValue", SchemaPropertyValueColumnName)
				.Column("SysLocalizableValue", "ResourceType")
				.Column("SysLocalizableValue", "ImageData")
				.From("SysLocalizableValue")
					.InnerJoin("SysPackage").On("SysLocalizableValue", SysPackageIdParameter).IsEqual("SysPackage", "Id")
						.InnerJoin("SysCulture").On("SysLocalizableValue", PackageSchemaCultureIdColumnName).IsEqual("SysCulture", "Id")
				.Where("SysLocalizableValue", ResourceManagerParameter).IsEqual(new QueryParameter(ResourceManagerParameter, null, ShortTextName))
				.And("SysPackage", "Name").IsEqual(new QueryParameter(SysPackageNameParameter, null, ShortTextName))
				.And("SysCulture", "Name").IsEqual(new QueryParameter(SysCultureNameParameter, null, ShortTextName))
				.And("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(WorkspaceId))
				.OrderByAsc("Key") as Select;
			_coreResourceSelect.InitializeParameters();
		}

		private void InitializeSourcesSelect()
		{
			// The schema UId is aliased as SchemaUId so GetSchemasSources can read it apart from
			// the source's own Name column.
			_sourcesSelect = (Select)new Select(UserConnection)
				.Column("SysSchemaSource", SchemaSourceSourceColumnName)
				.Column("SysSchemaSource", SchemaSourceNameColumnName)
				.Column("SysSchema", "UId").As(SchemaSourceSchemaUIdColumnName)
				.From("SysSchemaSource")
					.InnerJoin("SysSchema").On("SysSchemaSource", "SysSchemaId").IsEqual("SysSchema", "Id")
						.InnerJoin("SysPackage").On("SysSchema", SysPackageIdParameter).IsEqual("SysPackage", "Id")
				.Where("SysPackage", "UId").IsEqual(new QueryParameter(SysPackageUIdParameter, null))
				.And("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(WorkspaceId));
			// The setting is read only when the query is first built. With it on, only schemas
			// flagged IsNetStandard or managed by EntitySchemaManager are returned. A later change
			// of the setting has no effect on this instance.
			if (GlobalAppSettings.NetStandardCompatibilityMode) {
				_sourcesSelect = (Select)_sourcesSelect.And().OpenBlock("SysSchema", "IsNetStandard").IsEqual(Column.Const(true))
					.Or("SysSchema", ManagerNameParameter).IsEqual(Column.Parameter("EntitySchemaManager"))
				.CloseBlock();
			}
			_sourcesSelect.InitializeParameters();
		}

		private void InitializeRefAssemblyDataSelect()
		{
			// Returns the binary Data of one reference assembly, keyed by its UId and the package
			// UId.
			_refAssemblyDataSelect = new Select(UserConnection)
				.Column("SysPackageReferenceAssembly", PackageRefAssemblyDataColumnName)
				.From("SysPackageReferenceAssembly")
					.InnerJoin("SysPackage").On("SysPackageReferenceAssembly", SysPackageIdParameter).IsEqual("SysPackage", "Id")
				.Where("SysPackageReferenceAssembly", "UId").IsEqual(new QueryParameter(SysPackageRefAssemblyUIdParameter, null))
				.And("SysPackage", "UId").IsEqual(new QueryParameter(SysPackageUIdParameter, null))
				.And("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(WorkspaceId))
				as Select;
			_refAssemblyDataSelect.InitializeParameters();
		}

		private void InitializeSqlScriptBodySelect()
		{
			// Returns the Body of one package SQL script, keyed by script UId and package UId.
			_sqlScriptBodySelect = new Select(UserConnection)
				.Column("SysPackageSqlScript", PackageSqlScriptBodyColumnName)
				.From("SysPackageSqlScript")
					.InnerJoin("SysPackage").On("SysPackageSqlScript", SysPackageIdParameter).IsEqual("SysPackage", "Id")
				.Where("SysPackageSqlScript", "UId").IsEqual(new QueryParameter(SysPackageSqlScriptUIdParameter, null))
				.And("SysPackage", "UId").IsEqual(new QueryParameter(SysPackageUIdParameter, null))
				.And("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(WorkspaceId))
				as Select;
			_sqlScriptBodySelect.InitializeParameters();
		}

		private void InitializePropertiesSelect()
		{
			// Can return many rows per schema, and GetSchemaProperties reads all of them.
			_propertiesSelect = new Select(UserConnection)
				.Column("SysSchemaProperty", "Name")
				.Column("SysSchemaProperty", SchemaPropertyValueColumnName)
				.From("SysSchemaProperty")
					.InnerJoin("SysSchema").On("SysSchemaProperty", "SysSchemaId").IsEqual("SysSchema", "Id")
						.InnerJoin("SysPackage").On("SysSchema", SysPackageIdParameter).IsEqual("SysPackage", "Id")
				.Where("SysSchema", "UId").IsEqual(new QueryParameter(SysSchemaUIdParameter, null))
				.And("SysPackage", "UId").IsEqual(new QueryParameter(SysPackageUIdParameter, null))
				.And("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(WorkspaceId))
				as Select;
			_propertiesSelect.InitializeParameters();
		}

		private void InitializeSchemaStreamValuesSelect()
		{
			// These placeholders are declared with the Guid type, unlike the untyped ones in the
			// other UId queries; metadata and descriptor come back together in one row.
			_schemaStreamValuesSelect = new Select(UserConnection)
				.Column("SysSchema", SchemaMetaDataColumnName)
				.Column("SysSchema", SchemaDescriptorColumnName)
				.From("SysSchema")
					.InnerJoin("SysPackage").On("SysSchema", SysPackageIdParameter).IsEqual("SysPackage", "Id")
				.Where("SysSchema", "UId").IsEqual(new QueryParameter(SysSchemaUIdParameter, null, GuidTypeName))
				.And("SysPackage", "UId").IsEqual(new QueryParameter(SysPackageUIdParameter, null, GuidTypeName))
					.And("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(WorkspaceId))
				as Select;
			_schemaStreamValuesSelect.InitializeParameters();
		}

		#endregion

		/// <summary>
		/// Maps each application culture id to its culture name, for example en-US; ToDictionary
		/// throws if the provider reports the same id twice.
		/// </summary>
		private Dictionary<Guid, string> GetAllCultures() {
			return AppCultureProvider.GetAllCultures().ToDictionary(appCultureInfo => appCultureInfo.Id, appCultureInfo => appCultureInfo.CultureInfo.Name);
		}

		/// <summary>
		/// Returns the MetaData stream of the first matching row, or null when the schema is not
		/// stored in this package and workspace. The lock stops another thread from overwriting the
		/// shared parameters between assignment and execution.
		/// </summary>
		public Stream GetSchemaMetaData(Package package, SchemaDescriptor schema) {
			lock (MetaDataSelect) {
				QueryParameterCollection queryParameters = MetaDataSelect.Parameters;
				queryParameters.GetByName(SysSchemaUIdParameter).Value = schema.UId;
				queryParameters.GetByName(SysPackageUIdParameter).Value = package.UId;
				using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
					using (IDataReader reader = MetaDataSelect.ExecuteReader(dbExecutor)) {
						if (reader.Read()) {
							return reader.GetStreamValue(SchemaMetaDataColumnName);
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns an empty dictionary when no row matches; otherwise it holds exactly two entries,
		/// keyed MetaData and Descriptor.
		/// </summary>
		public IDictionary<string, Stream> GetSchemaStreamValues(Package package, SchemaDescriptor schema) {
			lock (SchemaStreamValuesSelect) {
				QueryParameterCollection queryParameters = SchemaStreamValuesSelect.Parameters;
				queryParameters.GetByName(SysSchemaUIdParameter).Value = schema.UId;
				queryParameters.GetByName(SysPackageUIdParameter).Value = package.UId;
				var result = new Dictionary<string, Stream>();
				using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
					using (IDataReader reader = SchemaStreamValuesSelect.ExecuteReader(dbExecutor)) {
						if (reader.Read()) {
							result.Add(SchemaMetaDataColumnName, reader.GetStreamValue(SchemaMetaDataColumnName));
							result.Add(SchemaDescriptorColumnName, reader.GetStreamValue(SchemaDescriptorColumnName));
						}
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Returns null when no row for this data UId exists in the package within the workspace.
		/// </summary>
		public Stream GetPackageSchemaData(Package package, PackageSchemaDataDescriptor dataDescriptor) {
			lock (PackageSchemaDataSelect) {
				QueryParameterCollection queryParameters = PackageSchemaDataSelect.Parameters;
				queryParameters.GetByName(SysSchemaDataUIdParameter).Value = dataDescriptor.UId;
				queryParameters.GetByName(SysPackageUIdParameter).Value = package.UId;
				using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
					using (IDataReader reader = PackageSchemaDataSelect.ExecuteReader(dbExecutor)) {
						if (reader.Read()) {
							return reader.GetStreamValue(PackageSchemaDataColumnName);
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Same flow as GetPackageSchemaData, but reads FilterData instead of Data.
		/// </summary>
		public Stream GetPackageSchemaDataFilter(Package package, PackageSchemaDataDescriptor dataDescriptor) {
			lock (PackageSchemaDataFilterSelect) {
				QueryParameterCollection queryParameters = PackageSchemaDataFilterSelect.Parameters;
				queryParameters.GetByName(SysSchemaDataUIdParameter).Value = dataDescriptor.UId;
				queryParameters.GetByName(SysPackageUIdParameter).Value = package.UId;
				using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
					using (IDataReader reader = PackageSchemaDataFilterSelect.ExecuteReader(dbExecutor)) {
						if (reader.Read()) {
							return reader.GetStreamValue(PackageSchemaDataFilterColumnName);
						}
					}
				}
			}
			return null;
		}

		public virtual Dictionary<string, Stream> GetPackageSchemaDataLocalization(Package package, PackageSchemaDataDescriptor dataDescriptor)
		{
			var result = new Dictionary<string, Stream>();
			// The culture map is fetched before the lock is taken, so its query runs without
			// holding the shared Select.
			Dictionary<Guid, string> cultures = GetAllCultures();
			lock (PackageSchemaDataLocalizationSelect) {
				PackageSchemaDataLocalizationSelect.SetParameterValue(SysSchemaDataUIdParameter, dataDescriptor.UId);
				PackageSchemaDataLocalizationSelect.SetParameterValue(SysPackageUIdParameter, package.UId);
				PackageSchemaDataLocalizationSelect.ExecuteReader(dataReader => {
					Guid cultureId = DBUtilities.GetColumnValue<Guid>(dataReader, PackageSchemaCultureIdColumnName);
					// Rows whose culture id is not among the application cultures are skipped, so
					// a row for a culture that is not configured yields no entry. Add throws if
					// two rows map to the same culture name.
					if (cultures.TryGetValue(cultureId, out string cultureName)) {
						Stream stream = dataReader.GetStreamValue(PackageSchemaDataColumnName);
						result.Add(cultureName, stream);
					}
				});
			}
			return result;
		}

		/// <summary>
		/// For each distinct non-empty resource manager in the package, builds a map from every
		/// system culture name to serialized resource bytes, with null where that culture has no
		/// values. This per-call query finds the package by its database id, resolved from the UId,
		/// and has no workspace filter of its own. GetCoreResource then looks the package up by
		/// name within the workspace.
		/// </summary>
		public IDictionary<string, IDictionary<string, byte[]>> GetCoreResources(Package package) {
			var result = new Dictionary<string, IDictionary<string, byte[]>>();
			var packageId = WorkspaceUtilities.GetPackageIdByUId(package.UId, UserConnection);
			var query = new Select(UserConnection)
				.Distinct().Column("SysLocalizableValue", ResourceManagerParameter)
				.From("SysLocalizableValue")
				.Where("SysLocalizableValue", SysPackageIdParameter).IsEqual(new QueryParameter(SysPackageIdParameter, packageId, GuidTypeName))
					.And("SysLocalizableValue", ResourceManagerParameter).IsNotEqual(Column.Parameter(string.Empty))
				as Select;
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader reader = query.ExecuteReader(dbExecutor)) {
					while (reader.Read()) {
						string managerName = DBUtilities.GetColumnValue<string>(reader, ResourceManagerParameter);
						IDictionary<string, byte[]> cultures;
						if (!result.TryGetValue(managerName, out cultures)) {
							cultures = new Dictionary<string, byte[]>();
							result.Add(managerName, cultures);
						}
						// Every system culture gets an entry, so a manager with values in one of
						// three cultures yields three keys, two of them null.
						foreach (KeyValuePair<Guid, string> sysCulture in SysCulture.GetSysCultures(UserConnection)) {
							cultures[sysCulture.Value] = GetCoreResource(package, managerName, sysCulture.Value);
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Groups schema resources by schema name. The distinct query yields one row per schema id
		/// that has localizable values in the package, and each row fills one inner map keyed by
		/// culture name. If two schemas share a name, the later row overwrites the earlier one's
		/// culture entries in the same inner map.
		/// </summary>
		public IDictionary<string, IDictionary<string, byte[]>> GetPackageResources(Package package) {
			var result = new Dictionary<string, IDictionary<string, byte[]>>();
			var packageId = WorkspaceUtilities.GetPackageIdByUId(package.UId, UserConnection);
			var query = new Select(UserConnection)
				.Distinct().Column("SysLczValue", "SysSchemaId")
				.Column("Schema", "Name").Column("Schema", ManagerNameParameter)
				.From("SysLocalizableValue").As("SysLczValue")
					.InnerJoin("SysSchema").As("Schema").On("SysLczValue", "SysSchemaId").IsEqual("Schema", "Id")
				.Where("SysLczValue", SysPackageIdParameter).IsEqual(new QueryParameter(SysPackageIdParameter, packageId, GuidTypeName))
				as Select;
			query.InitializeParameters();
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader reader = query.ExecuteReader(dbExecutor)) {
					while (reader.Read()) {
						string schemaName = DBUtilities.GetColumnValue<string>(reader, "Name");
						string schemaManagerName = DBUtilities.GetColumnValue<string>(reader, ManagerNameParameter);
						IDictionary<string, byte[]> cultures;
						if (!result.TryGetValue(schemaName, out cultures)) {
							cultures = new Dictionary<string, byte[]>();
							result.Add(schemaName, cultures);
						}
						foreach (KeyValuePair<Guid, string> sysCulture in SysCulture.GetSysCultures(UserConnection)) {
							byte[] schemaCultureSource = GetSchemaResource(package.Name, schemaName, sysCulture.Value, schemaManagerName);
							cultures[sysCulture.Value] = schemaCultureSource;
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Sets all four name placeholders and serializes the matching rows for cultureName under
		/// the query's lock; returns null when nothing matches.
		/// </summary>
		public byte[] GetSchemaResource(string packageName, string schemaName, string cultureName, string managerName) {
			lock (SchemaResourceSelect) {
				SchemaResourceSelect.SetParameterValue(SysSchemaNameParameter, schemaName);
				SchemaResourceSelect.SetParameterValue(SysPackageNameParameter, packageName);
				SchemaResourceSelect.SetParameterValue(SysCultureNameParameter, cultureName);
				SchemaResourceSelect.SetParameterValue(ManagerNameParameter, managerName);
				return GetPackageResource(SchemaResourceSelect, cultureName);
			}
		}

		/// <summary>
		/// Matches the package by name rather than UId, together with the manager and culture
		/// names, inside this workspace.
		/// </summary>
		public byte[] GetCoreResource(Package package, string managerName, string cultureName) {
			lock (CoreResourceSelect) {
				CoreResourceSelect.SetParameterValue(ResourceManagerParameter, managerName);
				CoreResourceSelect.SetParameterValue(SysPackageNameParameter, package.Name);
				CoreResourceSelect.SetParameterValue(SysCultureNameParameter, cultureName);
				return GetPackageResource(CoreResourceSelect, cultureName);
			}
		}

		/// <summary>
		/// This is an iterator: the body runs only as the caller enumerates, so the lock,
		/// connection and reader stay open until enumeration ends or the enumerator is disposed.
		/// Each yielded pair is the source row's name and its text after SchemaCodeParser
		/// processing.
		/// </summary>
		public virtual IEnumerable<KeyValuePair<string, string>> GetSchemasSources(Package package)	{
			lock (SourcesSelect) {
				SourcesSelect.Parameters.GetByName(SysPackageUIdParameter).Value = package.UId;
				using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
					using (IDataReader dataReader = SourcesSelect.ExecuteReader(dbExecutor)) {
						while (dataReader.Read()) {
							string name = DBUtilities.GetColumnValue<string>(dataReader, SchemaSourceNameColumnName);
							var uId = DBUtilities.GetColumnValue<Guid>(dataReader, SchemaSourceSchemaUIdColumnName);
							SchemaDescriptor schemaDescriptor = package.FindSchemaByUId(uId);
							// Rows whose schema UId is absent from the package descriptor, or
							// whose schema belongs to ClientUnitSchemaManager, produce nothing.
							if (schemaDescriptor == null || schemaDescriptor.ManagerName == ClientUnitSchemaManagerName) {
								continue;
							}
							// The raw stream is disposed once the consumer asks for the next item
							// or stops enumerating.
							using (Stream source = dataReader.GetStreamValue(SchemaSourceSourceColumnName)) {
								string handledSourceStream = SchemaCodeParser.Parse(UserConnection, schemaDescriptor, source);
								yield return new KeyValuePair<string, string>(name, handledSourceStream);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns null when no assembly with this UId is stored for the package in this workspace.
		/// </summary>
		public Stream GetReferenceAssembly(Package package, AssemblyDescriptor assembly)	{
			lock (RefAssemblyDataSelect) {
				QueryParameterCollection queryParameters = RefAssemblyDataSelect.Parameters;
				queryParameters.GetByName(SysPackageRefAssemblyUIdParameter).Value = assembly.UId;
				queryParameters.GetByName(SysPackageUIdParameter).Value = package.UId;
				using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
					using (IDataReader reader = RefAssemblyDataSelect.ExecuteReader(dbExecutor)) {
						if (reader.Read()) {
							return reader.GetStreamValue(PackageRefAssemblyDataColumnName);
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns null when no script with this UId is stored for the package in this workspace.
		/// </summary>
		public Stream GetSqlScript(Package package, SqlScriptDescriptor sqlScript)	{
			lock (SqlScriptBodySelect) {
				QueryParameterCollection queryParameters = SqlScriptBodySelect.Parameters;
				queryParameters.GetByName(SysPackageSqlScriptUIdParameter).Value = sqlScript.UId;
				queryParameters.GetByName(SysPackageUIdParameter).Value = package.UId;
				using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
					using (IDataReader reader = SqlScriptBodySelect.ExecuteReader(dbExecutor)) {
						if (reader.Read()) {
							return reader.GetStreamValue(PackageSqlScriptBodyColumnName);
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// The indexer allows repeated property names, and the last row read wins; a schema without
		/// properties gives an empty dictionary.
		/// </summary>
		public IDictionary<string, string> GetSchemaProperties(Package package, SchemaDescriptor schema) {
			lock (PropertiesSelect) {
				QueryParameterCollection queryParameters = PropertiesSelect.Parameters;
				queryParameters.GetByName(SysSchemaUIdParameter).Value = schema.UId;
				queryParameters.GetByName(SysPackageUIdParameter).Value = package.UId;
				var result = new Dictionary<string, string>();
				using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
					using (IDataReader reader = PropertiesSelect.ExecuteReader(dbExecutor)) {
						while (reader.Read()) {
							string key = DBUtilities.GetColumnValue<string>(reader, SchemaPropertyNameColumnName);
							string value = DBUtilities.GetColumnValue<string>(reader, SchemaPropertyValueColumnName);
							result[key] = value;
						}
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Not read from the database; the call is passed to the file content provider.
		/// </summary>
		public IEnumerable<string> GetFileContentStructure(string packageName) {
			return _fileContentProvider.GetFileContentStructure(packageName);
		}

		/// <summary>
		/// Builds an item descriptor from the schema and the package name, then reads the C#
		/// content through SchemaContentReader, which defaults to the database provider.
		/// </summary>
		public Stream GetSchemaCs(Package package, SchemaDescriptor schema) {
			ValidateUtilities.CheckArgumentNull(package, "package");
			ValidateUtilities.CheckArgumentNull(schema, "schema");
			var itemDescriptor = ItemDescriptor.GetFromSchemaDescriptor(schema, package.Name);
			return SchemaContentReader.ReadCs(itemDescriptor);
		}

		/// <summary>
		/// Same steps as GetSchemaCs, reading the JS content instead.
		/// </summary>
		public Stream GetSchemaJs(Package package, SchemaDescriptor schema) {
			ValidateUtilities.CheckArgumentNull(package, "package");
			ValidateUtilities.CheckArgumentNull(schema, "schema");
			var itemDescriptor = ItemDescriptor.GetFromSchemaDescriptor(schema, package.Name);
			return SchemaContentReader.ReadJs(itemDescriptor);
		}

		/// <summary>
		/// Same steps as GetSchemaCs, reading the LESS content instead.
		/// </summary>
		public Stream GetSchemaLess(Package package, SchemaDescriptor schema) {
			ValidateUtilities.CheckArgumentNull(package, "package");
			ValidateUtilities.CheckArgumentNull(schema, "schema");
			var itemDescriptor = ItemDescriptor.GetFromSchemaDescriptor(schema, package.Name);
			return SchemaContentReader.ReadLess(itemDescriptor);
		}
   }
}
