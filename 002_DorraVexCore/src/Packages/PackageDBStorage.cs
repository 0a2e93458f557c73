/*
 * Package storage kept in the tables of one workspace. Every query joins SysPackage and filters by
 * the workspace id. LoadInternal rebuilds the in-memory packages: first the package rows, then, as
 * LoadOptions allow, dependencies, schemas, assemblies, SQL scripts, schema data and resources,
 * with each row matched to a loaded package by its UId. Save runs in one transaction and moves in
 * a fixed order: clear element links, clear the hierarchy if needed, write each changed package
 * and its elements through SaveElement, then re-link and rebuild the hierarchy. Two UId-to-Id
 * caches, for packages and schemas, are shared across these steps and kept in step with every
 * insert and delete.
 */
namespace DorraVex.Core.Packages
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.IO;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core.DB;
	using DorraVex.Core.DesignMode;
	using DorraVex.Core.PackageHierarchy;

	#region Class: PackageDBStorage

	/// <summary>
	/// Package storage in the database of a workspace: packages (SysPackage), their dependencies
	/// (SysPackageDependency), schemas (SysSchema), reference assemblies (SysPackageReferenceAssembly),
	/// SQL scripts (SysPackageSqlScript, SysSqlScriptDependency), schema data (SysPackageSchemaData,
	/// SysPackageSchemaDataColumn) and resources (SysLocalizableValue).
	/// </summary>
	public class PackageDBStorage : PackageStorage
	{

		#region Fields: Private

		/// <summary>
		/// Source of the system user connection that every query of this class runs under, through
		/// the UserConnection property.
		/// </summary>
		private readonly AppConnection _appConnection;
		/// <summary>
		/// Every select filters SysPackage.SysWorkspaceId by this id, and each inserted SysPackage
		/// row gets it.
		/// </summary>
		private readonly Guid _workspaceId;
		/// <summary>
		/// When null, SaveSchemaContent returns at once and no C#, JS or LESS content of a schema
		/// is saved.
		/// </summary>
		private readonly ISchemaContentSaver _schemaContentSaver;
		/// <summary>
		/// When null, package file content is neither loaded in LoadInternal nor saved in
		/// SavePackage.
		/// </summary>
		private readonly IFileContentStorage _fileContentStorage;
		/// <summary>
		/// Cache of package UId to SysPackage.Id. CreatePackage and inserts fill it and deletes
		/// remove entries. On a miss, GetPackageId reloads the whole map from the database.
		/// </summary>
		private readonly Dictionary<Guid, Guid> _packageUIdToIdMap = new Dictionary<Guid, Guid>();
		/// <summary>
		/// Null unless passed in; the InstallUtilities property creates it on first use.
		/// </summary>
		private PackageInstallUtilities _installUtilities;
		/// <summary>
		/// Null until first read; the PackageInstallOptions getter creates a default from the app
		/// connection, and the setter may replace it.
		/// </summary>
		private PackageInstallOptions _packageInstallOptions;
		/// <summary>
		/// Cached content provider. LoadInternal and a completed Save reset it, so the next
		/// GetPackageContentProvider call builds a fresh one that sees the current rows.
		/// </summary>
		private IPackageContentProvider _packageContentProvider;
		/// <summary>
		/// Null until SchemaUIdToIdMap is first read, and reset by LoadInternal. During a save,
		/// SaveSchemas adds and removes entries so that the later steps of the same save find the
		/// new schema ids.
		/// </summary>
		private Dictionary<Guid, Guid> _schemaUIdToIdMap;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Creates the storage of the current workspace of <paramref name="appConnection"/>.
		/// </summary>
		public PackageDBStorage(AppConnection appConnection) : this(appConnection, appConnection.WorkspaceId) {
		}

		/// <summary>
		/// Creates the storage of the workspace <paramref name="workspaceId"/>.
		/// </summary>
		public PackageDBStorage(AppConnection appConnection, Guid workspaceId)
				: this(appConnection, workspaceId, null, null, null) {
		}

		#endregion

		#region Constructors: Internal

		/// <summary>
		/// Creates the storage with the given installer, schema content saver and file content storage.
		/// </summary>
		internal PackageDBStorage(AppConnection appConnection, Guid workspaceId, PackageInstallUtilities installUtilities,
				ISchemaContentSaver schemaContentSaver, IFileContentStorage fileContentStorage) {
			// Only the connection is checked. A null installer is created lazily, while a null
			// content saver or file storage turns that feature off.
			ValidateUtilities.CheckArgumentNull(appConnection, nameof(appConnection));
			_appConnection = appConnection;
			_workspaceId = workspaceId;
			_installUtilities = installUtilities;
			_schemaContentSaver = schemaContentSaver;
			_fileContentStorage = fileContentStorage;
		}

		#endregion

		#region Properties: Protected

		/// <summary>
		/// Connection of the system user.
		/// </summary>
		protected UserConnection UserConnection => _appConnection.SystemUserConnection;

		/// <summary>
		/// Workspace identifier.
		/// </summary>
		protected Guid WorkspaceId => _workspaceId;

		#endregion

		#region Properties: Internal

		/// <summary>
		/// Map of schema unique identifiers to identifiers in the workspace.
		/// </summary>
		internal Dictionary<Guid, Guid> SchemaUIdToIdMap =>
			_schemaUIdToIdMap ?? (_schemaUIdToIdMap = PackageDBStorageUtilities.GetSchemaUIdToIdMap(UserConnection, WorkspaceId));

		/// <summary>
		/// Schemas saved by the last save, by identifier.
		/// </summary>
		internal Dictionary<Guid, SchemaDescriptor> ModifiedSchemas { get; } = new Dictionary<Guid, SchemaDescriptor>();

		/// <summary>
		/// Schemas that deleted schemas referred to, identifier to unique identifier.
		/// </summary>
		internal Dictionary<Guid, Guid> DeletedSchemaReferences { get; } = new Dictionary<Guid, Guid>();

		#endregion

		#region Properties: Public

		/// <summary>
		/// Installer of the saved items.
		/// </summary>
		public PackageInstallUtilities InstallUtilities =>
			_installUtilities ?? (_installUtilities = new PackageInstallUtilities(UserConnection));

		/// <summary>
		/// Options of the save.
		/// </summary>
		public PackageInstallOptions PackageInstallOptions {
			// The ?? assignment creates the default only once; after that, every read returns the
			// same instance until the setter replaces it.
			get => _packageInstallOptions ?? (_packageInstallOptions = new PackageInstallOptions(_appConnection));
			set => _packageInstallOptions = value;
		}

		/// <summary>
		/// Load the elements of the packages, not only the packages.
		/// </summary>
		public bool LoadRepositoryContent { get; set; } = true;

		#endregion

		#region Events: Public

		/// <summary>
		/// Occurs when package schema data fails to save.
		/// </summary>
		public event EventHandler<PackageSchemaDataInstallErrorEventArgs> PackageSchemaDataInstallError;

		/// <summary>
		/// Occurs after the storage is saved.
		/// </summary>
		public event EventHandler<PackageDBStorageEventArgs> AfterSave;

		#endregion

		#region Methods: Private

		/// <summary>
		/// The stream is disposed even when it is read completely. A null stream gives null, which
		/// callers then store as the column value.
		/// </summary>
		private static byte[] ReadBytes(Stream stream) {
			using (stream) {
				return stream?.ReadAllBytes();
			}
		}

		/// <summary>
		/// A null stream means the content is skipped. The stream is disposed right after save
		/// returns, so save must not keep it.
		/// </summary>
		private static void SaveContent(Stream content, Action<Stream> save) {
			using (content) {
				if (content != null) {
					save(content);
				}
			}
		}

		/// <summary>
		/// An empty id list builds no query at all, so no IN clause with nothing in it is ever
		/// executed.
		/// </summary>
		private static void ExecuteIfAny(QueryParameter[] ids, Func<QueryParameter[], Query> createQuery) {
			if (ids.Any()) {
				createQuery(ids).Execute();
			}
		}

		/// <summary>
		/// Base select for element tables that carry a SysPackageId column. It returns the
		/// element's Id, UId and Name plus the UId of its package as PackageUId, for the workspace
		/// only. Callers add columns or filters to it.
		/// </summary>
		private Select CreateWorkspaceSelect(string tableName) {
			return (Select)new Select(UserConnection)
				.Column(tableName, "Id").As("Id")
				.Column(tableName, "UId").As("UId")
				.Column(tableName, "Name").As("Name")
				.Column("SysPackage", "UId").As("PackageUId")
				.From(tableName)
				.InnerJoin("SysPackage").On("SysPackage", "Id").IsEqual(tableName, "SysPackageId")
				.Where("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(WorkspaceId));
		}

		/// <summary>
		/// Keyed by package UId. When two packages share a UId, the later one in the sequence wins.
		/// </summary>
		private Dictionary<Guid, Package> GetPackagesMap(IEnumerable<Package> packages) {
			var map = new Dictionary<Guid, Package>();
			packages.ForEach(package => map[package.UId] = package);
			return map;
		}

		/// <summary>
		/// Returns null when the row's package is not among the packages being loaded, and callers
		/// then skip the row.
		/// </summary>
		private static Package FindPackage(Dictionary<Guid, Package> packages, IDataReader dataReader) {
			packages.TryGetValue(dataReader.GetColumnValue<Guid>("PackageUId"), out Package package);
			return package;
		}

		/// <summary>
		/// Reads the columns of CreatePackagesSelect, which FindPackageDescriptorBySchemaUId also
		/// aliases. It also caches the row Id, so later saves of this package need no lookup query.
		/// </summary>
		private Package CreatePackage(IDataReader dataReader) {
			var package = new Package(dataReader.GetColumnValue<Guid>("UId"), dataReader.GetColumnValue<string>("Name")) {
				Maintainer = dataReader.GetColumnValue<string>("Maintainer"),
				InstallType = dataReader.GetColumnValue<SysPackageInstallType>("InstallType"),
				PackageVersion = dataReader.GetColumnValue<string>("Version"),
				RepositoryId = dataReader.GetColumnValue<Guid>("SysRepositoryId"),
				RepositoryRevisionNumber = dataReader.GetColumnValue<int>("RepositoryRevisionNumber")
			};
			_packageUIdToIdMap[package.UId] = dataReader.GetColumnValue<Guid>("Id");
			return package;
		}

		/// <summary>
		/// Selects all packages of the workspace; the FindPackageDescriptorBy methods narrow it
		/// with an extra And condition.
		/// </summary>
		private Select CreatePackagesSelect() {
			return (Select)new Select(UserConnection)
				.Column("Id").Column("UId").Column("Name").Column("Maintainer").Column("InstallType")
				.Column("Version").Column("SysRepositoryId").Column("RepositoryRevisionNumber")
				.From("SysPackage")
				.Where("SysWorkspaceId").IsEqual(Column.Parameter(WorkspaceId));
		}

		/// <summary>
		/// The ?? makes only the first row create a package, and later rows leave it unchanged. A
		/// select with no rows returns null.
		/// </summary>
		private Package FindPackageDescriptor(Select select) {
			Package package = null;
			select.ExecuteReader(dataReader => package = package ?? CreatePackage(dataReader));
			return package;
		}

		/// <summary>
		/// Parents are linked only after all rows are read, because a parent row may come later in
		/// the result or belong to another loaded package.
		/// </summary>
		private void LoadPackagesSchemas(IEnumerable<Package> packages) {
			Dictionary<Guid, Package> packagesMap = GetPackagesMap(packages);
			var childSchemaInfos = new Dictionary<SchemaDescriptor, Guid>();
			Select select = CreateSchemasSelect();
			AddLoadPackagesSchemasExtraFilters(select);
			select.ExecuteReader(dataReader => {
				Package package = FindPackage(packagesMap, dataReader);
				if (package == null) {
					return;
				}
				SchemaDescriptor schema = CreateSchemaDescriptor(dataReader);
				package.AddSchema(schema);
				// Schemas whose parent UId reads as empty have no parent and are not recorded.
				Guid parentUId = dataReader.GetColumnValue<Guid>("ParentUId");
				if (parentUId.IsNotEmpty()) {
					childSchemaInfos[schema] = parentUId;
				}
			});
			// The schemas' own descriptors serve as parents, so the links point at objects of this
			// storage.
			if (childSchemaInfos.Any()) {
				SpecifyParentSchemas(packages, childSchemaInfos);
			}
		}

		private void LoadPackagesAssemblies(IEnumerable<Package> packages) {
			Dictionary<Guid, Package> packagesMap = GetPackagesMap(packages);
			Select select = CreateWorkspaceSelect("SysPackageReferenceAssembly");
			AddLoadPackagesAssembliesExtraFilters(select);
			select.ExecuteReader(dataReader => {
				// The ?. drops rows whose package is not being loaded.
				FindPackage(packagesMap, dataReader)?.AddReferenceAssembly(new AssemblyDescriptor(
					dataReader.GetColumnValue<Guid>("UId"), dataReader.GetColumnValue<string>("Name")));
			});
		}

		/// <summary>
		/// Distinct collapses repeated combinations of package, resource manager, schema and
		/// culture, so each combination gives one descriptor.
		/// </summary>
		private void LoadPackagesResources(IEnumerable<Package> packages) {
			Dictionary<Guid, Package> packagesMap = GetPackagesMap(packages);
			var select = (Select)new Select(UserConnection).Distinct()
				.Column("SysPackage", "UId").As("PackageUId")
				.Column("SysLocalizableValue", "ResourceManager").As("ResourceManager")
				.Column("SysSchema", "Name").As("SchemaName")
				.Column("SysSchema", "ManagerName").As("ManagerName")
				.Column("SysCulture", "Name").As("CultureName")
				.From("SysLocalizableValue")
				.InnerJoin("SysPackage").On("SysPackage", "Id").IsEqual("SysLocalizableValue", "SysPackageId")
				.InnerJoin("SysCulture").On("SysCulture", "Id").IsEqual("SysLocalizableValue", "SysCultureId")
				.LeftOuterJoin("SysSchema").On("SysSchema", "Id").IsEqual("SysLocalizableValue", "SysSchemaId")
				.Where("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(WorkspaceId));
			select.ExecuteReader(dataReader => {
				Package package = FindPackage(packagesMap, dataReader);
				if (package == null) {
					return;
				}
				string schemaName = dataReader.GetColumnValue<string>("SchemaName");
				string cultureName = dataReader.GetColumnValue<string>("CultureName");
				// The left join leaves the schema name empty for values without a schema; those
				// rows become core resources named by ResourceManager, and all others become
				// schema resources.
				if (string.IsNullOrEmpty(schemaName)) {
					package.AddCoreResource(new CoreResourceDescriptor {
						Name = dataReader.GetColumnValue<string>("ResourceManager"),
						CultureName = cultureName,
						Package = package
					});
				} else {
					package.AddSchemaResource(new SchemaResourceDescriptor {
						Name = schemaName,
						ManagerName = dataReader.GetColumnValue<string>("ManagerName"),
						CultureName = cultureName,
						Package = package
					});
				}
			});
		}

		/// <summary>
		/// Scripts are keyed by UId, and the first one wins for duplicates. A dependency row is
		/// linked only when both of its scripts were loaded.
		/// </summary>
		private void LoadPackagesSqlScriptsDependencies(IEnumerable<Package> packages) {
			Dictionary<Guid, SqlScriptDescriptor> scripts = packages.SelectMany(package => package.SqlScripts)
				.GroupBy(script => script.UId).ToDictionary(group => group.Key, group => group.First());
			new Select(UserConnection)
				.Column("Script", "UId").As("ScriptUId")
				.Column("DependOnScript", "UId").As("DependOnScriptUId")
				.From("SysSqlScriptDependency")
				.InnerJoin("SysPackageSqlScript").As("Script")
					.On("Script", "Id").IsEqual("SysSqlScriptDependency", "SysSqlScriptId")
				.InnerJoin("SysPackageSqlScript").As("DependOnScript")
					.On("DependOnScript", "Id").IsEqual("SysSqlScriptDependency", "DependOnSqlScriptId")
				.InnerJoin("SysPackage").On("SysPackage", "Id").IsEqual("Script", "SysPackageId")
				.Where("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(WorkspaceId))
				.ExecuteReader(dataReader => {
					if (scripts.TryGetValue(dataReader.GetColumnValue<Guid>("ScriptUId"), out SqlScriptDescriptor script) &&
							scripts.TryGetValue(dataReader.GetColumnValue<Guid>("DependOnScriptUId"),
								out SqlScriptDescriptor dependOnScript)) {
						script.AddDependency(dependOnScript);
					}
				});
		}

		/// <summary>
		/// When no data was loaded, no column query is run.
		/// </summary>
		private void LoadPackagesDataColumns(Dictionary<Guid, PackageSchemaDataDescriptor> data) {
			if (!data.Any()) {
				return;
			}
			new Select(UserConnection)
				.Column("SysPackageSchemaData", "UId").As("DataUId")
				.Column("SysPackageSchemaDataColumn", "PackageSchemaColumnUId").As("ColumnUId")
				.Column("SysPackageSchemaDataColumn", "IsForceUpdate").As("IsForceUpdate")
				.Column("SysPackageSchemaDataColumn", "IsKey").As("IsKey")
				.From("SysPackageSchemaDataColumn")
				.InnerJoin("SysPackageSchemaData").On("SysPackageSchemaData", "Id")
					.IsEqual("SysPackageSchemaDataColumn", "SysPackageSchemaDataId")
				.InnerJoin("SysPackage").On("SysPackage", "Id").IsEqual("SysPackageSchemaData", "SysPackageId")
				.Where("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(WorkspaceId))
				.ExecuteReader(dataReader => {
					// Column rows of data that is not in the map, for example data left out by
					// AddLoadPackagesDataExtraFilters, are dropped.
					if (data.TryGetValue(dataReader.GetColumnValue<Guid>("DataUId"), out PackageSchemaDataDescriptor descriptor)) {
						descriptor.AddColumn(new PackageSchemaDataColumnDescriptor(
							dataReader.GetColumnValue<Guid>("ColumnUId"), dataReader.GetColumnValue<bool>("IsForceUpdate"),
							dataReader.GetColumnValue<bool>("IsKey")));
					}
				});
		}

		/// <summary>
		/// On a cache miss, the full map is reloaded. A package with no row yields Guid.Empty and
		/// is not cached, so the next call queries again.
		/// </summary>
		private Guid GetPackageId(Package package) {
			if (!_packageUIdToIdMap.TryGetValue(package.UId, out Guid packageId)) {
				packageId = PackageDBStorageUtilities.GetPackageUIdToIdMap(UserConnection, WorkspaceId)
					.TryGetValue(package.UId, out Guid id) ? id : Guid.Empty;
				if (packageId.IsNotEmpty()) {
					_packageUIdToIdMap[package.UId] = packageId;
				}
			}
			return packageId;
		}

		/// <summary>
		/// The lookup is by UId within one package, so the same UId in another package is a
		/// different row. It runs on dbExecutor, so it sees rows written earlier in the open
		/// transaction. Returns Guid.Empty when no row matches.
		/// </summary>
		private Guid FindElementId(DBExecutor dbExecutor, string tableName, Guid packageId, Guid uid) {
			var select = (Select)new Select(UserConnection)
				.Column("Id")
				.From(tableName)
				.Where("UId").IsEqual(Column.Parameter(uid))
				.And("SysPackageId").IsEqual(Column.Parameter(packageId));
			Guid id = Guid.Empty;
			using (IDataReader dataReader = select.ExecuteReader(dbExecutor)) {
				if (dataReader.Read()) {
					id = dataReader.GetColumnValue<Guid>("Id");
				}
			}
			return id;
		}

		/// <summary>
		/// Deletes the element row of a deleted descriptor, or inserts or updates it with <paramref name="values"/>.
		/// Returns the identifier of the row.
		/// </summary>
		private Guid SaveElement(DBExecutor dbExecutor, string tableName, Guid packageId, Descriptor descriptor,
				IDictionary<string, object> values) {
			// For a deleted descriptor, the row is removed if it exists. The returned id is that
			// of the removed row, or empty if there was none.
			Guid id = FindElementId(dbExecutor, tableName, packageId, descriptor.UId);
			if (descriptor.State == PackageStorageObjectState.Deleted) {
				if (id.IsNotEmpty()) {
					new Delete(UserConnection).From(tableName).Where("Id").IsEqual(Column.Parameter(id)).Execute(dbExecutor);
				}
				return id;
			}
			// Name and ModifiedOn are written on every insert and update and override any entries
			// under those keys. The caller's dictionary is changed.
			values["Name"] = descriptor.Name;
			values["ModifiedOn"] = DateTime.UtcNow;
			if (id.IsEmpty()) {
				// Example: a new schema with no row gets a fresh Id here. The insert then sets Id,
				// UId, SysPackageId, Name, ModifiedOn and each caller value such as MetaData.
				id = Guid.NewGuid();
				var insert = new Insert(UserConnection).Into(tableName)
					.Set("Id", Column.Parameter(id))
					.Set("UId", Column.Parameter(descriptor.UId))
					.Set("SysPackageId", Column.Parameter(packageId));
				values.ForEach(value => insert.Set(value.Key, Column.Parameter(value.Value)));
				insert.Execute(dbExecutor);
			} else {
				// The update leaves UId and SysPackageId as they were and sets only Name,
				// ModifiedOn and the caller values.
				var update = new Update(UserConnection, tableName);
				values.ForEach(value => update.Set(value.Key, Column.Parameter(value.Value)));
				update.Where("Id").IsEqual(Column.Parameter(id)).Execute(dbExecutor);
			}
			return id;
		}

		/// <summary>
		/// Inserts, updates or deletes the SysPackage row and keeps _packageUIdToIdMap in step.
		/// Returns the package id, which is empty for a deleted package that had no row.
		/// </summary>
		private Guid SavePackageRow(DBExecutor dbExecutor, Package package) {
			Guid packageId = GetPackageId(package);
			if (package.State == PackageStorageObjectState.Deleted) {
				if (packageId.IsNotEmpty()) {
					new Delete(UserConnection).From("SysPackage").Where("Id").IsEqual(Column.Parameter(packageId))
						.Execute(dbExecutor);
					// The cache entry goes with the row, so a later GetPackageId for this UId
					// queries the database again.
					_packageUIdToIdMap.Remove(package.UId);
				}
				return packageId;
			}
			// An unset repository id is written as SQL NULL, while a null maintainer or version is
			// written as an empty string.
			QueryColumnExpression repositoryId = package.RepositoryId.IsEmpty()
				? Column.Const(null)
				: Column.Parameter(package.RepositoryId);
			// Only the insert sets UId and SysWorkspaceId; an update never moves a package to
			// another workspace.
			if (packageId.IsEmpty()) {
				packageId = Guid.NewGuid();
				new Insert(UserConnection).Into("SysPackage")
					.Set("Id", Column.Parameter(packageId))
					.Set("UId", Column.Parameter(package.UId))
					.Set("Name", Column.Parameter(package.Name))
					.Set("Maintainer", Column.Parameter(package.Maintainer ?? string.Empty))
					.Set("InstallType", Column.Parameter((int)package.InstallType))
					.Set("Version", Column.Parameter(package.PackageVersion ?? string.Empty))
					.Set("SysRepositoryId", repositoryId)
					.Set("RepositoryRevisionNumber", Column.Parameter(package.RepositoryRevisionNumber))
					.Set("SysWorkspaceId", Column.Parameter(WorkspaceId))
					.Execute(dbExecutor);
				_packageUIdToIdMap[package.UId] = packageId;
			} else {
				new Update(UserConnection, "SysPackage")
					.Set("Name", Column.Parameter(package.Name))
					.Set("Maintainer", Column.Parameter(package.Maintainer ?? string.Empty))
					.Set("InstallType", Column.Parameter((int)package.InstallType))
					.Set("Version", Column.Parameter(package.PackageVersion ?? string.Empty))
					.Set("SysRepositoryId", repositoryId)
					.Set("RepositoryRevisionNumber", Column.Parameter(package.RepositoryRevisionNumber))
					.Where("Id").IsEqual(Column.Parameter(packageId))
					.Execute(dbExecutor);
			}
			return packageId;
		}

		/// <summary>
		/// Changed schemas are copied to a list before the loop, and each one is saved through its
		/// own SafeItemOperation call.
		/// </summary>
		private void SaveSchemas(DBExecutor dbExecutor, Package package, Guid packageId,
				IPackageContentProvider contentProvider) {
			foreach (SchemaDescriptor schema in package.Schemas.Where(item => item.IsChanged).ToList()) {
				SafeItemOperation(schema, () => {
					OnSchemaSaving(package, schema);
					var values = new Dictionary<string, object> {
						{ "ManagerName", schema.ManagerName },
						{ "ExtendParent", schema.ExtendParent },
						{ "Checksum", schema.Checksum ?? string.Empty }
					};
					// Metadata is read only for schemas that are kept. For a deleted schema whose
					// parent has a known id, the parent is recorded in DeletedSchemaReferences,
					// keyed by id.
					if (schema.State != PackageStorageObjectState.Deleted) {
						values["MetaData"] = ReadBytes(contentProvider.GetSchemaMetaData(package, schema));
					} else if (schema.Parent != null && SchemaUIdToIdMap.TryGetValue(schema.Parent.UId, out Guid parentId)) {
						DeletedSchemaReferences[parentId] = schema.Parent.UId;
					}
					Guid schemaId = SaveElement(dbExecutor, "SysSchema", packageId, schema, values);
					// Keeping SchemaUIdToIdMap in step lets SaveSchemasParent and SavePackageData,
					// later in the same save, find new schemas and stop finding deleted ones.
					if (schema.State == PackageStorageObjectState.Deleted) {
						SchemaUIdToIdMap.Remove(schema.UId);
					} else {
						SchemaUIdToIdMap[schema.UId] = schemaId;
						ModifiedSchemas[schemaId] = schema;
						// Only kept schemas reach ModifiedSchemas, which Save later passes to
						// InstallSchemasAssociatedData.
						SaveSchemaContent(package, schema, contentProvider);
					}
					OnSchemaSaved(package, schema);
				});
			}
		}

		/// <summary>
		/// Each of the three content kinds is saved only when the provider returns a stream for it.
		/// </summary>
		private void SaveSchemaContent(Package package, SchemaDescriptor schema, IPackageContentProvider contentProvider) {
			if (_schemaContentSaver == null) {
				return;
			}
			ItemDescriptor itemDescriptor = ItemDescriptor.GetFromSchemaDescriptor(schema, package.Name);
			SaveContent(contentProvider.GetSchemaCs(package, schema),
				content => _schemaContentSaver.SaveCs(itemDescriptor, content));
			SaveContent(contentProvider.GetSchemaJs(package, schema),
				content => _schemaContentSaver.SaveJs(itemDescriptor, content));
			SaveContent(contentProvider.GetSchemaLess(package, schema),
				content => _schemaContentSaver.SaveLess(itemDescriptor, content));
		}

		private void SaveAssemblies(DBExecutor dbExecutor, Package package, Guid packageId,
				IPackageContentProvider contentProvider) {
			// Changed assemblies are snapshotted into a list. A null content stream stores null
			// Data, and a deleted assembly carries no Data at all.
			foreach (AssemblyDescriptor assembly in package.ReferenceAssemblies.Where(item => item.IsChanged).ToList()) {
				SafeItemOperation(assembly, () => {
					OnAssemblySaving(package, assembly);
					var values = new Dictionary<string, object>();
					if (assembly.State != PackageStorageObjectState.Deleted) {
						values["Data"] = ReadBytes(contentProvider.GetReferenceAssembly(package, assembly));
					}
					SaveElement(dbExecutor, "SysPackageReferenceAssembly", packageId, assembly, values);
					OnAssemblySaved(package, assembly);
				});
			}
		}

		private void SaveSqlScripts(DBExecutor dbExecutor, Package package, Guid packageId,
				IPackageContentProvider contentProvider) {
			foreach (SqlScriptDescriptor sqlScript in package.SqlScripts.Where(item => item.IsChanged).ToList()) {
				// Unlike the other element kinds, script errors are caught here and wrapped with
				// the script name before they are handled.
				try {
					OnSqlScriptSaving(package, sqlScript);
					var values = new Dictionary<string, object> {
						{ "DBEngineType", (int)sqlScript.DBEngineType },
						{ "InstallType", (int)sqlScript.InstallType }
					};
					if (sqlScript.State != PackageStorageObjectState.Deleted) {
						using (Stream body = contentProvider.GetSqlScript(package, sqlScript)) {
							// A missing body is stored as an empty byte array, not as null.
							values["Body"] = body == null ? Array.Empty<byte>() : body.ReadAllBytes();
						}
					}
					SaveElement(dbExecutor, "SysPackageSqlScript", packageId, sqlScript, values);
					OnSqlScriptSaved(package, sqlScript);
				} catch (Exception exception) {
					HandleItemOperationException(sqlScript,
						new PackageDBStorageSqlScriptException(sqlScript.Name, exception.Message, exception));
				}
			}
		}

		private void SavePackageData(DBExecutor dbExecutor, Package package, Guid packageId,
				IPackageContentProvider contentProvider) {
			// A provider that is not an IPackageDataProvider still saves the data row and its
			// columns, but without Data.
			var dataProvider = contentProvider as IPackageDataProvider;
			foreach (PackageSchemaDataDescriptor data in package.PackageData.Where(item => item.IsChanged).ToList()) {
				try {
					OnSchemaDataSaving(package, data);
					var values = new Dictionary<string, object> {
						{ "InstallType", (int)data.InstallType }
					};
					// SysSchemaId is set only when the schema's id is already known, including
					// schemas saved earlier by SaveSchemas in this package.
					if (data.Schema != null && SchemaUIdToIdMap.TryGetValue(data.Schema.UId, out Guid schemaId)) {
						values["SysSchemaId"] = schemaId;
					}
					if (data.State != PackageStorageObjectState.Deleted && dataProvider != null) {
						values["Data"] = ReadBytes(dataProvider.GetPackageSchemaData(package, data));
					}
					Guid dataId = SaveElement(dbExecutor, "SysPackageSchemaData", packageId, data, values);
					// Column rows are replaced as a whole: all old ones are deleted, then the
					// current ones are inserted. For deleted data, the id of the removed row still
					// comes back, so its column rows are deleted too.
					if (dataId.IsNotEmpty()) {
						new Delete(UserConnection).From("SysPackageSchemaDataColumn")
							.Where("SysPackageSchemaDataId").IsEqual(Column.Parameter(dataId)).Execute(dbExecutor);
					}
					if (data.State != PackageStorageObjectState.Deleted) {
						foreach (PackageSchemaDataColumnDescriptor column in data.Columns) {
							new Insert(UserConnection).Into("SysPackageSchemaDataColumn")
								.Set("SysPackageSchemaDataId", Column.Parameter(dataId))
								.Set("PackageSchemaColumnUId", Column.Parameter(column.ColumnUId))
								.Set("IsForceUpdate", Column.Parameter(column.IsForceUpdate))
								.Set("IsKey", Column.Parameter(column.IsKey))
								.Execute(dbExecutor);
						}
					}
					OnSchemaDataSaved(package, data);
				} catch (Exception exception) {
					HandleItemOperationException(data, exception);
					// The error is recorded first and then raised to subscribers with the data
					// descriptor.
					PackageSchemaDataInstallError?.Invoke(this, new PackageSchemaDataInstallErrorEventArgs(data, exception));
				}
			}
		}

		/// <summary>
		/// Nothing is written unless saving schema resources is enabled and the package has changed
		/// resources.
		/// </summary>
		private void SaveResources(Package package, Guid packageId, IPackageContentProvider contentProvider) {
			if (!PackageInstallOptions.SaveSchemaResources || !GetIsChangedPackageResources(package)) {
				return;
			}
			SafeItemOperation(package, () => {
				new PackageDBResourcesStorage(UserConnection, packageId, package, contentProvider,
					new PackageResourceXmlSerializer(UserConnection)).Save();
				OnResourceSaved(package);
			});
		}

		/// <summary>
		/// The package row is written first, because every element row needs its id. Elements and
		/// file content are saved only for packages that are kept.
		/// </summary>
		private void SavePackage(DBExecutor dbExecutor, Package package, IPackageContentProvider contentProvider) {
			OnPackageSaving(package);
			Guid packageId = SavePackageRow(dbExecutor, package);
			if (package.State != PackageStorageObjectState.Deleted) {
				SaveSchemas(dbExecutor, package, packageId, contentProvider);
				SaveAssemblies(dbExecutor, package, packageId, contentProvider);
				SaveSqlScripts(dbExecutor, package, packageId, contentProvider);
				SavePackageData(dbExecutor, package, packageId, contentProvider);
				SaveResources(package, packageId, contentProvider);
				if (_fileContentStorage != null) {
					SaveFileContent(package, contentProvider, _fileContentStorage);
				}
			}
			OnPackageSaved(package);
		}

		/// <summary>
		/// Returns the identifiers of the changed (or, with <paramref name="deleted"/>, the deleted)
		/// elements of the changed packages.
		/// </summary>
		private QueryParameter[] GetChangedElementsIds(Func<Package, IEnumerable<Descriptor>> elementsSelector,
				IDictionary<Guid, Guid> uidToIdMap, bool deleted) {
			// Example: a changed package has schema A (changed, kept, id 1), B (changed, deleted,
			// id 2) and C (unchanged). deleted=false gives [1] and deleted=true gives [2]. A
			// changed element without a map entry is dropped.
			return Packages.Where(package => package.IsChanged)
				.SelectMany(elementsSelector)
				.Where(element => element.IsChanged && element.IsDeleted == deleted)
				.Select(element => uidToIdMap.TryGetValue(element.UId, out Guid id) ? id : Guid.Empty)
				.Where(id => id.IsNotEmpty())
				.Select(id => new QueryParameter(id))
				.ToArray();
		}

		/// <summary>
		/// Replaces every dependency row of the package. A dependency on a package that has no row
		/// is skipped.
		/// </summary>
		private void SavePackageDependencies(Package package) {
			Guid packageId = GetPackageId(package);
			new Delete(UserConnection).From("SysPackageDependency")
				.Where("SysPackageId").IsEqual(Column.Parameter(packageId)).Execute();
			foreach (Package dependOnPackage in package.DependsOn) {
				Guid dependOnPackageId = GetPackageId(dependOnPackage);
				if (dependOnPackageId.IsNotEmpty()) {
					new Insert(UserConnection).Into("SysPackageDependency")
						.Set("Id", Column.Parameter(Guid.NewGuid()))
						.Set("SysPackageId", Column.Parameter(packageId))
						.Set("DependOnPackageId", Column.Parameter(dependOnPackageId))
						.Execute();
				}
			}
			OnPackageDependenciesSaved(package);
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Creates the select of the schemas of the workspace.
		/// </summary>
		protected Select CreateSchemasSelect() {
			// The second SysSchema join, aliased Parent, supplies the parent's UId for
			// LoadPackagesSchemas.
			return (Select)new Select(UserConnection)
				.Column("SysSchema", "Id").As("Id")
				.Column("SysSchema", "UId").As("UId")
				.Column("SysSchema", "Name").As("Name")
				.Column("SysSchema", "ManagerName").As("ManagerName")
				.Column("SysSchema", "ExtendParent").As("ExtendParent")
				.Column("SysSchema", "Checksum").As("Checksum")
				.Column("SysSchema", "ModifiedOn").As("ModifiedOn")
				.Column("SysPackage", "UId").As("PackageUId")
				.Column("Parent", "UId").As("ParentUId")
				.From("SysSchema")
				.InnerJoin("SysPackage").On("SysPackage", "Id").IsEqual("SysSchema", "SysPackageId")
				.LeftOuterJoin("SysSchema").As("Parent").On("Parent", "Id").IsEqual("SysSchema", "ParentId")
				.Where("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(WorkspaceId));
		}

		/// <summary>
		/// Creates the schema descriptor from a row of <see cref="CreateSchemasSelect"/>.
		/// </summary>
		protected SchemaDescriptor CreateSchemaDescriptor(IDataReader dataReader) {
			return new SchemaDescriptor(dataReader.GetColumnValue<Guid>("UId"), dataReader.GetColumnValue<string>("Name")) {
				ManagerName = dataReader.GetColumnValue<string>("ManagerName"),
				ExtendParent = dataReader.GetColumnValue<bool>("ExtendParent"),
				Checksum = dataReader.GetColumnValue<string>("Checksum"),
				ModifiedOnUtc = DateTime.SpecifyKind(dataReader.GetColumnValue<DateTime>("ModifiedOn"), DateTimeKind.Utc)
			};
		}

		/// <summary>
		/// Adds extra filters to the select of the schemas.
		/// </summary>
		protected virtual void AddLoadPackagesSchemasExtraFilters(Select select) {
		}

		/// <summary>
		/// Adds extra filters to the select of the package schema data.
		/// </summary>
		protected virtual void AddLoadPackagesDataExtraFilters(Select select) {
		}

		/// <summary>
		/// Adds extra filters to the select of the reference assemblies.
		/// </summary>
		protected virtual void AddLoadPackagesAssembliesExtraFilters(Select select) {
		}

		/// <summary>
		/// Adds the loaded packages to the storage.
		/// </summary>
		protected virtual void AddPackages(IEnumerable<Package> packages) {
			// Each package goes through the base Add method one at a time.
			packages.ForEach(package => Add(package));
		}

		/// <summary>
		/// Saves the dependencies of the changed packages and of their elements.
		/// </summary>
		protected virtual void SaveDependencies() {
			// Runs after all packages are saved, so the id maps include elements inserted in this
			// save. Deleted packages are skipped.
			foreach (Package package in Packages.Where(item => item.IsChanged && !item.IsDeleted)) {
				if (LoadOptions.LoadPackagesDependencies) {
					SavePackageDependencies(package);
				}
				SaveSqlScriptsDependencies(package);
				SaveSchemasParent(package);
				LinkSchemasDataToSchemas(package);
			}
		}

		/// <summary>
		/// Clears the dependencies of the elements of the packages before the elements are saved.
		/// </summary>
		protected virtual void DeleteDependencies() {
			// Must run before the elements are saved. It reads the ids of deleted schemas from
			// SchemaUIdToIdMap, and SaveSchemas removes them from it.
			ClearPackagesSchemasParent();
			DeleteSqlScriptDependencies();
			ClearPackagesSchemasDataToSchemasLinks();
		}

		/// <summary>
		/// Deletes the package hierarchy of the workspace.
		/// </summary>
		protected virtual void DeletePackageHierarchy() {
			new PackageHierarchyManager(UserConnection, WorkspaceId).ClearPackageHierarchy();
		}

		/// <summary>
		/// Rebuilds the package hierarchy of the workspace.
		/// </summary>
		protected virtual void UpdatePackageHierarchy(DBExecutor db) {
			// Runs on the save's executor, after the package rows and their dependencies are
			// written.
			new PackageHierarchyManager(UserConnection, WorkspaceId).UpdatePackageHierarchy(db);
			OnPackageHierarchySaved();
		}

		/// <summary>
		/// Saves the dependencies of the SQL scripts of <paramref name="package"/>.
		/// </summary>
		protected void SaveSqlScriptsDependencies(Package package) {
			// The map is reloaded from the database on each call, so it includes scripts inserted
			// by this save.
			Dictionary<Guid, Guid> sqlScriptUIdToIdMap = PackageDBStorageUtilities.GetSqlScriptUIdToIdMap(UserConnection,
				WorkspaceId);
			foreach (SqlScriptDescriptor sqlScript in package.SqlScripts.Where(item => item.IsChanged && !item.IsDeleted)) {
				// A script without a row is skipped. For each remaining script, its old dependency
				// rows are replaced by the current ones, and a dependency target without a row is
				// left out.
				if (!sqlScriptUIdToIdMap.TryGetValue(sqlScript.UId, out Guid scriptId)) {
					continue;
				}
				new Delete(UserConnection).From("SysSqlScriptDependency")
					.Where("SysSqlScriptId").IsEqual(Column.Parameter(scriptId)).Execute();
				foreach (SqlScriptDescriptor dependOnScript in sqlScript.DependsOnScripts) {
					if (sqlScriptUIdToIdMap.TryGetValue(dependOnScript.UId, out Guid dependOnScriptId)) {
						new Insert(UserConnection).Into("SysSqlScriptDependency")
							.Set("SysSqlScriptId", Column.Parameter(scriptId))
							.Set("DependOnSqlScriptId", Column.Parameter(dependOnScriptId))
							.Execute();
					}
				}
			}
		}

		/// <summary>
		/// Saves the parents of the schemas of <paramref name="package"/>.
		/// </summary>
		protected void SaveSchemasParent(Package package) {
			// A ParentId is written only when both the schema and its parent have known ids;
			// ClearPackagesSchemasParent had set it to NULL beforehand.
			foreach (SchemaDescriptor schema in package.Schemas.Where(item => item.IsChanged && !item.IsDeleted && item.Parent != null)) {
				if (SchemaUIdToIdMap.TryGetValue(schema.UId, out Guid schemaId) &&
						SchemaUIdToIdMap.TryGetValue(schema.Parent.UId, out Guid parentId)) {
					new Update(UserConnection, "SysSchema")
						.Set("ParentId", Column.Parameter(parentId))
						.Where("Id").IsEqual(Column.Parameter(schemaId))
						.Execute();
				}
			}
		}

		/// <summary>
		/// Links the schema data of <paramref name="package"/> to their schemas.
		/// </summary>
		protected void LinkSchemasDataToSchemas(Package package) {
			// The data map is reloaded for each package, so data inserted in this save is found.
			Dictionary<Guid, Guid> dataUIdToIdMap = PackageDBStorageUtilities.GetSchemaDataUIdToIdMap(UserConnection,
				WorkspaceId);
			foreach (PackageSchemaDataDescriptor data in package.PackageData.Where(item => item.IsChanged && !item.IsDeleted)) {
				if (data.Schema != null && dataUIdToIdMap.TryGetValue(data.UId, out Guid dataId) &&
						SchemaUIdToIdMap.TryGetValue(data.Schema.UId, out Guid schemaId)) {
					new Update(UserConnection, "SysPackageSchemaData")
						.Set("SysSchemaId", Column.Parameter(schemaId))
						.Where("Id").IsEqual(Column.Parameter(dataId))
						.Execute();
				}
			}
		}

		/// <summary>
		/// Clears the parents of the changed schemas and the links of schemas to the deleted schemas.
		/// </summary>
		protected void ClearPackagesSchemasParent() {
			// Changed schemas lose their own ParentId, which SaveSchemasParent restores. Children
			// of deleted schemas lose the link to the deleted parent.
			QueryParameter[] changedIds = GetChangedElementsIds(package => package.Schemas, SchemaUIdToIdMap, false);
			QueryParameter[] deletedIds = GetChangedElementsIds(package => package.Schemas, SchemaUIdToIdMap, true);
			ExecuteIfAny(changedIds,
				ids => new Update(UserConnection, "SysSchema").Set("ParentId", Column.Const(null)).Where("Id").In(ids));
			ExecuteIfAny(deletedIds,
				ids => new Update(UserConnection, "SysSchema").Set("ParentId", Column.Const(null)).Where("ParentId").In(ids));
		}

		/// <summary>
		/// Deletes the dependencies of the changed SQL scripts and the dependencies on the deleted ones.
		/// </summary>
		protected void DeleteSqlScriptDependencies() {
			Dictionary<Guid, Guid> sqlScriptUIdToIdMap = PackageDBStorageUtilities.GetSqlScriptUIdToIdMap(UserConnection,
				WorkspaceId);
			// The first delete drops the dependencies of changed scripts, which are rewritten
			// later. The second drops any dependency on a deleted script.
			QueryParameter[] changedIds = GetChangedElementsIds(package => package.SqlScripts, sqlScriptUIdToIdMap, false);
			QueryParameter[] deletedIds = GetChangedElementsIds(package => package.SqlScripts, sqlScriptUIdToIdMap, true);
			ExecuteIfAny(changedIds,
				ids => new Delete(UserConnection).From("SysSqlScriptDependency").Where("SysSqlScriptId").In(ids));
			ExecuteIfAny(deletedIds,
				ids => new Delete(UserConnection).From("SysSqlScriptDependency").Where("DependOnSqlScriptId").In(ids));
		}

		/// <summary>
		/// Clears the links of the schema data to the deleted schemas.
		/// </summary>
		protected void ClearPackagesSchemasDataToSchemasLinks() {
			// Data rows that pointed at a deleted schema are unlinked before that schema's row is
			// removed.
			ExecuteIfAny(GetChangedElementsIds(package => package.Schemas, SchemaUIdToIdMap, true),
				ids => new Update(UserConnection, "SysPackageSchemaData").Set("SysSchemaId", Column.Const(null))
					.Where("SysSchemaId").In(ids));
		}

		/// <summary>
		/// Loads the storage from the database.
		/// </summary>
		protected override void LoadInternal() {
			// Both caches are reset so that the reload reads fresh rows and ids.
			_packageContentProvider = null;
			_schemaUIdToIdMap = null;
			AddPackages(LoadPackages());
			// Package dependencies are loaded even when LoadRepositoryContent is off, since they
			// belong to the packages and not to their elements.
			if (LoadOptions.LoadPackagesDependencies) {
				LoadPackagesDependencies(Packages);
			}
			if (LoadRepositoryContent) {
				if (LoadOptions.LoadSchemas) {
					LoadPackagesSchemas(Packages);
				}
				if (LoadOptions.LoadReferenceAssemblies) {
					LoadPackagesAssemblies(Packages);
				}
				if (LoadOptions.LoadSqlScripts) {
					LoadPackagesSqlScripts(Packages);
				}
				if (LoadOptions.LoadPackageData) {
					LoadPackagesData(Packages);
				}
				if (LoadOptions.LoadResources) {
					LoadPackagesResources(Packages);
				}
				if (_fileContentStorage != null) {
					LoadFileContent(_fileContentStorage, Packages);
				}
			}
			SpecifyDependencies();
			SpecifyPackageSchemaData();
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Creates the storage of the package file content in the workspace packages folder.
		/// </summary>
		internal static IFileContentStorage CreateFileContentStorage() {
			// Both hash objects share the same directory wrapper instance as the storage.
			var directoryWrapper = new DorraVex.Common.IO.DirectoryWrapper();
			var fileWrapper = new DorraVex.Common.IO.FileWrapper();
			var hashProvider = new DorraVex.Common.Hash.HashProvider(directoryWrapper);
			var hashCombiner = new DorraVex.Common.Hash.HashCombiner(hashProvider);
			return new FileContentStorage(FileDesignModePathBuilder.GetWorkspacePackagesPath(), hashProvider,
				hashCombiner, directoryWrapper, fileWrapper);
		}

		/// <summary>
		/// Sets the parents of the schemas <paramref name="childSchemaInfos"/> (schema to parent unique
		/// identifier) from the schemas of <paramref name="source"/>.
		/// </summary>
		internal virtual void SpecifyParentSchemas(IEnumerable<Package> source,
				IDictionary<SchemaDescriptor, Guid> childSchemaInfos) {
			// Parents are looked up by UId among the schemas of source, and the first wins for
			// duplicates. A child whose parent is not found keeps its current Parent.
			Dictionary<Guid, SchemaDescriptor> schemas = source.SelectMany(package => package.Schemas)
				.GroupBy(schema => schema.UId).ToDictionary(group => group.Key, group => group.First());
			foreach (KeyValuePair<SchemaDescriptor, Guid> childSchemaInfo in childSchemaInfos) {
				if (schemas.TryGetValue(childSchemaInfo.Value, out SchemaDescriptor parent)) {
					childSchemaInfo.Key.Parent = parent;
				}
			}
		}

		/// <summary>
		/// Returns the SQL scripts of all packages of the storage.
		/// </summary>
		internal IList<SqlScriptDescriptor> GetAllSqlScripts() {
			return Packages.SelectMany(package => package.SqlScripts).ToList();
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Loads the packages of the workspace, without adding them to the storage.
		/// </summary>
		public IList<Package> LoadPackages() {
			// Each row also fills _packageUIdToIdMap through CreatePackage, even though the
			// packages are not added to the storage.
			var packages = new List<Package>();
			CreatePackagesSelect().ExecuteReader(dataReader => packages.Add(CreatePackage(dataReader)));
			return packages;
		}

		/// <summary>
		/// Links <paramref name="packages"/> to the packages they depend on.
		/// </summary>
		public void LoadPackagesDependencies(IEnumerable<Package> packages) {
			// A depended-on package that is not among the given packages is linked as a new
			// Package that holds only its UId and name.
			Dictionary<Guid, Package> packagesMap = GetPackagesMap(packages);
			new Select(UserConnection)
				.Column("SysPackage", "UId").As("PackageUId")
				.Column("DependOnPackage", "UId").As("DependOnPackageUId")
				.Column("DependOnPackage", "Name").As("DependOnPackageName")
				.From("SysPackageDependency")
				.InnerJoin("SysPackage").On("SysPackage", "Id").IsEqual("SysPackageDependency", "SysPackageId")
				.InnerJoin("SysPackage").As("DependOnPackage")
					.On("DependOnPackage", "Id").IsEqual("SysPackageDependency", "DependOnPackageId")
				.Where("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(WorkspaceId))
				.ExecuteReader(dataReader => {
					Package package = FindPackage(packagesMap, dataReader);
					if (package == null) {
						return;
					}
					Guid dependOnPackageUId = dataReader.GetColumnValue<Guid>("DependOnPackageUId");
					if (!packagesMap.TryGetValue(dependOnPackageUId, out Package dependOnPackage)) {
						dependOnPackage = new Package(dependOnPackageUId,
							dataReader.GetColumnValue<string>("DependOnPackageName"));
					}
					package.AddDependency(dependOnPackage);
				});
		}

		/// <summary>
		/// Loads the SQL scripts of <paramref name="packages"/> with their dependencies.
		/// </summary>
		public void LoadPackagesSqlScripts(IEnumerable<Package> packages) {
			// The engine type and install type columns are added on top of the base workspace
			// select. Their dependencies are loaded afterwards, once all scripts exist.
			Dictionary<Guid, Package> packagesMap = GetPackagesMap(packages);
			Select select = CreateWorkspaceSelect("SysPackageSqlScript")
				.Column("SysPackageSqlScript", "DBEngineType").As("DBEngineType")
				.Column("SysPackageSqlScript", "InstallType").As("InstallType");
			select.ExecuteReader(dataReader => {
				FindPackage(packagesMap, dataReader)?.AddSqlScript(new SqlScriptDescriptor(
						dataReader.GetColumnValue<Guid>("UId"), dataReader.GetColumnValue<string>("Name")) {
					DBEngineType = dataReader.GetColumnValue<DBEngineType>("DBEngineType"),
					InstallType = dataReader.GetColumnValue<SysPackageSqlScriptInstallType>("InstallType")
				});
			});
			LoadPackagesSqlScriptsDependencies(packages);
		}

		/// <summary>
		/// Loads the schema data of <paramref name="packages"/> with their columns.
		/// </summary>
		public void LoadPackagesData(IEnumerable<Package> packages) {
			// Schema is set on every descriptor from the left-joined columns, so data without a
			// linked schema gets a descriptor built from whatever those missing columns read as.
			Dictionary<Guid, Package> packagesMap = GetPackagesMap(packages);
			var data = new Dictionary<Guid, PackageSchemaDataDescriptor>();
			var select = (Select)new Select(UserConnection)
				.Column("SysPackageSchemaData", "UId").As("UId")
				.Column("SysPackageSchemaData", "Name").As("Name")
				.Column("SysPackageSchemaData", "InstallType").As("InstallType")
				.Column("SysPackage", "UId").As("PackageUId")
				.Column("SysSchema", "UId").As("SchemaUId")
				.Column("SysSchema", "Name").As("SchemaName")
				.From("SysPackageSchemaData")
				.InnerJoin("SysPackage").On("SysPackage", "Id").IsEqual("SysPackageSchemaData", "SysPackageId")
				.LeftOuterJoin("SysSchema").On("SysSchema", "Id").IsEqual("SysPackageSchemaData", "SysSchemaId")
				.Where("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(WorkspaceId));
			AddLoadPackagesDataExtraFilters(select);
			select.ExecuteReader(dataReader => {
				Package package = FindPackage(packagesMap, dataReader);
				if (package == null) {
					return;
				}
				var descriptor = new PackageSchemaDataDescriptor(dataReader.GetColumnValue<Guid>("UId"),
						dataReader.GetColumnValue<string>("Name")) {
					InstallType = dataReader.GetColumnValue<SysPackageSchemaDataInstallType>("InstallType"),
					Schema = new SchemaDescriptor(dataReader.GetColumnValue<Guid>("SchemaUId"),
						dataReader.GetColumnValue<string>("SchemaName"))
				};
				package.AddPackageSchemaData(descriptor);
				data[descriptor.UId] = descriptor;
			});
			LoadPackagesDataColumns(data);
		}

		/// <summary>
		/// Finds the package with the unique identifier <paramref name="packageUId"/> in the database.
		/// </summary>
		public Package FindPackageDescriptorByUId(Guid packageUId) {
			// The package select gains an extra UId condition, and the first matching row is
			// returned.
			return FindPackageDescriptor(CreatePackagesSelect().And("UId").IsEqual(Column.Parameter(packageUId)) as Select);
		}

		/// <summary>
		/// Finds the package with the identifier <paramref name="packageId"/> in the database.
		/// </summary>
		public Package FindPackageDescriptorById(Guid packageId) {
			return FindPackageDescriptor(CreatePackagesSelect().And("Id").IsEqual(Column.Parameter(packageId)) as Select);
		}

		/// <summary>
		/// Finds the package of the schema with the unique identifier <paramref name="schemaUId"/> in the database.
		/// </summary>
		public Package FindPackageDescriptorBySchemaUId(Guid schemaUId) {
			// The inner join yields one row per matching schema, and FindPackageDescriptor keeps
			// the first. It returns null when no schema of the workspace has this UId.
			var select = (Select)new Select(UserConnection)
				.Column("SysPackage", "Id").As("Id")
				.Column("SysPackage", "UId").As("UId")
				.Column("SysPackage", "Name").As("Name")
				.Column("SysPackage", "Maintainer").As("Maintainer")
				.Column("SysPackage", "InstallType").As("InstallType")
				.Column("SysPackage", "Version").As("Version")
				.Column("SysPackage", "SysRepositoryId").As("SysRepositoryId")
				.Column("SysPackage", "RepositoryRevisionNumber").As("RepositoryRevisionNumber")
				.From("SysPackage")
				.InnerJoin("SysSchema").On("SysSchema", "SysPackageId").IsEqual("SysPackage", "Id")
				.Where("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(WorkspaceId))
				.And("SysSchema", "UId").IsEqual(Column.Parameter(schemaUId));
			return FindPackageDescriptor(select);
		}

		/// <inheritdoc />
		public override IPackageContentProvider GetPackageContentProvider() {
			// The provider is created once and kept until LoadInternal or Save resets it.
			return _packageContentProvider ?? (_packageContentProvider = new PackageContentDBProvider(UserConnection, WorkspaceId));
		}

		/// <inheritdoc />
		public override bool Save(IPackageContentProvider packageContentProvider) {
			LogInfoOperationStart();
			// Both collections are refilled by this save alone.
			ModifiedSchemas.Clear();
			DeletedSchemaReferences.Clear();
			// Success is judged by whether the error count grows past this baseline, so errors
			// from earlier operations do not fail this save.
			int itemErrorsCount = ItemErrors.Count;
			bool continueIfError = PackageInstallOptions.ContinueIfError;
			// Packages come in the order of PackagesProcessingOrderFunction, and only changed ones
			// are kept.
			List<Package> changedPackages = PackagesProcessingOrderFunction(Packages)
				.Where(package => package.IsChanged).ToList();
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				dbExecutor.StartTransaction();
				try {
					// Links are cleared before any element is written, while the id maps still
					// hold the elements that are about to be deleted.
					DeleteDependencies();
					// The hierarchy rows refer to the packages' rows, so they go before a deleted package's row.
					bool isHierarchyChanged = changedPackages.Any(package => package.IsNew || package.IsDeleted
						|| package.IsPackageDescriptorChanged);
					// The hierarchy is cleared only when a package is new, deleted or has a
					// changed descriptor. The same flag decides whether it is rebuilt after the
					// dependencies are saved.
					if (isHierarchyChanged) {
						DeletePackageHierarchy();
					}
					foreach (Package package in changedPackages) {
						SafeItemOperation(package, () => SavePackage(dbExecutor, package, packageContentProvider));
					}
					// When ContinueIfError is off, any new item error rolls back the whole
					// transaction and returns false, with no AfterSave and no schema regeneration.
					if (!continueIfError && ItemErrors.Count > itemErrorsCount) {
						dbExecutor.RollbackTransaction();
						return false;
					}
					// Dependencies are written after every package, so links between packages
					// saved in this call resolve.
					SaveDependencies();
					if (isHierarchyChanged) {
						UpdatePackageHierarchy(dbExecutor);
					}
					dbExecutor.CommitTransaction();
				} catch {
					// Any exception undoes all writes of this save and is rethrown.
					dbExecutor.RollbackTransaction();
					throw;
				}
			}
			// Dropped so that the next provider reads the committed rows.
			_packageContentProvider = null;
			AfterSave?.Invoke(this, new PackageDBStorageEventArgs(this));
			// Associated data is installed only after the commit, and only for schemas saved in
			// this call.
			if (PackageInstallOptions.RegenerateSchemaSources && ModifiedSchemas.Any()) {
				InstallUtilities.InstallSchemasAssociatedData(ModifiedSchemas, continueIfError);
			}
			LogInfoOperationEnd();
			// Returns true only when no item error was added during this save.
			return ItemErrors.Count == itemErrorsCount;
		}

		#endregion

	}

	#endregion

}
