/*
 * Keeps package and element records in the database consistent for one workspace: lock and change
 * flags, dependencies, checksums, workspace copies and clean-up against source control. Lock and
 * change flags on SysPackage and on the element tables (SysSchema, SysPackageSchemaData,
 * SysPackageSqlScript, SysPackageReferenceAssembly) are set through parameterized Update and
 * Insert objects. Each is built on first use, cached in a field, and refilled by parameter name
 * before every run. Static helpers map Ids to UIds and back, walk the package dependency graph,
 * and create the custom and current package settings on demand. Instance methods chain these
 * pieces, for example CleanUpDBWorkspace composes storages, saves, unlocks in source control,
 * clears flags and only then regenerates sources. Cached queries that filter by workspace read
 * WorkspaceId once, when they are built, so that value stays fixed for the life of the instance.
 */
namespace DorraVex.Core.Packages {
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Data;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Text.RegularExpressions;
	using DorraVex.Common;
	using DorraVex.Common.Culture;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;
	using DorraVex.Core.DesignMode;
	using DorraVex.Core.Entities;
	using DorraVex.Core.PackageHierarchy;
	using global::Common.Logging;


	/// <summary>
	/// One instance is bound to a single AppConnection and runs its cached queries on that
	/// connection's system user connection. The public static helpers take their own UserConnection
	/// and share no instance state except the static regex and the reference-schema GUID.
	/// </summary>
	public class WorkspaceUtilities: ISourceControlDBSynchronizer, IDBLockerManager,  IPackageNameResolver {


		#region Fields: Private

		/// <summary>
		/// Written to only by the two schema checksum update methods, which log a failure and then
		/// rethrow it.
		/// </summary>
		private static readonly ILog _log = LogManager.GetLogger(typeof(WorkspaceUtilities));
		/// <summary>
		/// Each constant is used both as a column name in Set and Where clauses and as the name of
		/// a QueryParameter that later code finds with Parameters.GetByName. Renaming one changes
		/// both the column referenced and the key callers look up. SysPackageIdParameterName, for
		/// example, is the SysPackageId column of every element table and also the parameter that
		/// ExecutePackageUpdate fills.
		/// </summary>
		private const string SysSchemaIdParameterName = "SysSchemaId";
		private const string SysSchemaNameParameterName = "SysSchemaName";
		private const string SysSchemaUIdParameterName = "SysSchemaUId";
		private const string SysSchemaChecksumParameterName = "SysSchemaChecksum";
		private const string SysSchemaIsLockedParameterName = "SysSchemaIsLocked";
		private const string SysPackageIdParameterName = "SysPackageId";
		private const string SysPackageNameParameterName = "SysPackageName";
		private const string SysPackageUIdParameterName = "SysPackageUId";
		private const string ModifiedOnParameterName = "ModifiedOn";
		private const string ModifiedByIdParameterName = "ModifiedById";
		private const string SysWorkspaceIdParameterName = "SysWorkspaceId";
		private const string PackageElementNameParameterName = "PackageElementName";
		private const string SysPackageRefAssemblyIdParameterName = "SysPackageReferenceAssemblyId";
		private const string SysPackageRefAssemblyIsLockedParameterName = "SysPackageReferenceAssemblyIsLocked";
		private const string SysPackageSqlScriptIdParameterName = "SysPackageSqlScriptId";
		private const string SysPackageSqlScriptIsLockedParameterName = "SysPackageSqlScriptIsLocked";
		private const string SysPackageSchemaDataIdParameterName = "SysPackageSchemaDataId";
		private const string SysPackageSchemaDataIsLockedParameterName = "SysPackageSchemaDataIsLocked";
		/// <summary>
		/// Refers to the ManagerName column of SysSchema and to the parameter of the same name in
		/// GetSchemaIdSelect, which SaveChangedResourceChecksumInDb fills from the change's manager
		/// name.
		/// </summary>
		private const string SchemaManagerNameParameterName = "ManagerName";
		/// <summary>
		/// Column holding the resource manager name in SysLocalizableValue and
		/// SysPackageResourceChecksum. For core resources it is filled from the change's ItemName.
		/// </summary>
		private const string ResourceManagerNameParameterName = "ResourceManager";
		private const string ChecksumParameterName = "Checksum";
		private const string CultureIdParameterName = "CultureId";
		private const string IsLockedParameterName = "IsLocked";
		/// <summary>
		/// These lowercase names must match the parameter names of the select returned by
		/// EntitySchemaManager.InitializeSchemaIdSelect, because the three-argument
		/// FindSchemaIdByUId fills that select by these names. They also serve as argument names in
		/// validation exceptions.
		/// </summary>
		private const string SchemaUIdParameterName = "schemaUId";
		private const string WorkspaceIdParameterName = "workspaceId";
		/// <summary>
		/// Code of the SysSettings record holding the package that is treated as current.
		/// ForceGetCurrentPackageUId creates the record when it is missing.
		/// </summary>
		private const string CurrentPackageIdSettingsCode = "CurrentPackageId";
		/// <summary>
		/// Name given to the package that ForceGetCustomPackageUId inserts when no package with the
		/// configured UId exists in the workspace.
		/// </summary>
		public const string CustomPackageName = "Custom";
		private readonly AppConnection _appConnection;
		/// <summary>
		/// Set only by the obsolete two-argument constructor. When it stays empty, WorkspaceId
		/// falls back to the connection's current workspace.
		/// </summary>
		private readonly Guid _workspaceId;
		/// <summary>
		/// Cached queries, each built by its Initialize method on first access through the matching
		/// private property. Their parameter values are overwritten on every call, so a query holds
		/// whatever values the last caller set.
		/// </summary>
		private Update _packageSchemaDatasIsLockedUpdate;
		private Update _packageSqlScriptsIsLockedUpdate;
		private Update _packageAssembliesIsLockedUpdate;
		private Update _packageSchemasIsLockedUpdate;
		private Update _packageIsLockedUpdate;
		private Update _packageSchemaDatasIsNotLockedUpdate;
		private Update _packageSqlScriptsIsNotLockedUpdate;
		private Update _packageAssembliesIsNotLockedUpdate;
		private Update _packageSchemasIsNotLockedUpdate;
		private Update _packageIsNotLockedUpdate;
		private Update _packageSchemaDatasIsNotChangedUpdate;
		private Update _workspaceSchemaDatasIsNotChangedUpdate;
		private Update _workspaceSchemaDatasIsNotLockedUpdate;
		private Update _packageSqlScriptsIsNotChangedUpdate;
		private Update _workspaceSqlScriptsIsNotChangedUpdate;
		private Update _workspaceSqlScriptsIsNotLockedUpdate;
		private Update _packageAssembliesIsNotChangedUpdate;
		private Update _workspaceAssembliesIsNotChangedUpdate;
		private Update _workspaceAssembliesIsNotLockedUpdate;
		private Update _packageSchemasIsNotChangedUpdate;
		private Update _workspaceSchemasIsNotChangedUpdate;
		private Update _workspaceSchemasIsNotLockedUpdate;
		private Update _packageIsNotChangedUpdate;
		private Update _packageResourceChecksumIsNotChangedUpdate;
		private Update _sysLocalizableValueIsNotChangedUpdate;
		private Update _workspacePackagesIsNotChangedUpdate;
		private Update _workspacePackagesIsNotLockedUpdate;
		private Update _schemaIsLockedUpdate;
		private Update _schemaIsNotChangedUpdate;
		private Update _assemblyIsLockedUpdate;
		private Update _assemblyIsNotChangedUpdate;
		private Update _sqlScriptIsLockedUpdate;
		private Update _sqlScriptIsNotChangedUpdate;
		private Update _schemaDataIsLockedUpdate;
		private Update _schemaDataIsNotChangedUpdate;
		/// <summary>
		/// Built lazily by the PackageStorageComposer property with a descriptor comparer created
		/// from _appConnection.
		/// </summary>
		private PackageStorageComposer _packageStorageComposer;
		/// <summary>
		/// Update and Insert pairs used as an upsert of resource checksums:
		/// SaveChangedResourceChecksumInDb runs the update and falls back to the insert when no row
		/// was affected.
		/// </summary>
		private Update _coreResourceChecksumUpdate;
		private Insert _coreResourceChecksumInsert;
		private Update _schemaResourceChecksumUpdate;
		private Insert _schemaResourceChecksumInsert;
		/// <summary>
		/// Backing field of AppCultureProvider. Null until first read, unless a value was assigned
		/// through the internal setter.
		/// </summary>
		private IAppCultureProvider _appCultureProvider;
		/// <summary>
		/// Used as ReferenceSchemaUId of the lookup settings created for the custom package and the
		/// current package.
		/// </summary>
		private static readonly Guid _sysPackagesSchemaUId = new Guid("95C5A559-0F91-4D4F-B0B3-62D226875916");
		/// <summary>
		/// Extracts the package part of a file name shaped as name.package.extension, with an
		/// optional trailing underscore segment. "Contact.MyPkg.cs" gives "MyPkg".
		/// "Contact.MyPkg_Extra.cs" also gives "MyPkg", because the first alternative backtracks to
		/// the last underscore. Since \w includes the underscore, "Contact.My_Pkg_X.cs" gives
		/// "My_Pkg".
		/// </summary>
		private static readonly Regex _regexPackageName = new Regex("^\\w+\\.(((?<package>.*)_\\w+)|(?<package>.*))\\.\\w+$");

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Only validates and stores the connection. Nothing is read from the database here, and
		/// every cached query is built on its first use.
		/// </summary>
		public WorkspaceUtilities(AppConnection appConnection) {
			ValidateUtilities.CheckArgumentNull(appConnection, "appConnection");
			_appConnection = appConnection;
		}

		/// <summary>
		/// Chains to the main constructor, then rejects an empty workspace id. A non-empty id
		/// overrides the connection's workspace everywhere WorkspaceId is read.
		/// </summary>
		[Obsolete("7.16.1 | Constructor is not in use and will be removed in upcoming builds. Use WorkspaceUtilities(AppConnection) instead.")]
		public WorkspaceUtilities(AppConnection appConnection, Guid workspaceId) : this(appConnection) {
			ValidateUtilities.CheckArgumentEmpty(workspaceId, WorkspaceIdParameterName);
			_workspaceId = workspaceId;
		}

		#endregion

		#region Properties: Private

		/// <summary>
		/// Read from the connection on every access, so a workspace switch on the connection is
		/// seen by later calls. Queries already cached keep the id they captured.
		/// </summary>
		private SysWorkspace Workspace {
			get {
				return _appConnection.Workspace;
			}
		}

		/// <summary>
		/// Prefers the id passed to the obsolete constructor; otherwise returns the id of the
		/// connection's current workspace.
		/// </summary>
		private Guid WorkspaceId {
			get {
				return !GuidUtilities.IsEmpty(_workspaceId) ? _workspaceId : Workspace.Id;
			}
		}

		/// <summary>
		/// Every cached query and every instance-level query in this class is built on this
		/// connection, not on a caller's UserConnection.
		/// </summary>
		private UserConnection SystemUserConnection {
			get {
				return _appConnection.SystemUserConnection;
			}
		}

		/// <summary>
		/// All the Update and Insert properties follow the same lazy pattern: build and initialize
		/// the query once per instance when the field is null, then return the cached object.
		/// </summary>
		private Update PackageSchemaDatasIsLockedUpdate {
			get {
				if (_packageSchemaDatasIsLockedUpdate == null) {
					InitializePackageSchemaDatasIsLockedUpdate();
				}
				return _packageSchemaDatasIsLockedUpdate;
			}
		}

		private Update PackageSqlScriptsIsLockedUpdate {
			get {
				if (_packageSqlScriptsIsLockedUpdate == null) {
					InitializePackageSqlScriptsIsLockedUpdate();
				}
				return _packageSqlScriptsIsLockedUpdate;
			}
		}

		private Update PackageAssembliesIsLockedUpdate {
			get {
				if (_packageAssembliesIsLockedUpdate == null) {
					InitializePackageAssembliesIsLockedUpdate();
				}
				return _packageAssembliesIsLockedUpdate;
			}
		}

		private Update PackageSchemasIsLockedUpdate {
			get {
				if (_packageSchemasIsLockedUpdate == null) {
					InitializePackageSchemasIsLockedUpdate();
				}
				return _packageSchemasIsLockedUpdate;
			}
		}

		private Update PackageIsLockedUpdate {
			get {
				if (_packageIsLockedUpdate == null) {
					InitializePackageIsLockedUpdate();
				}
				return _packageIsLockedUpdate;
			}
		}

		private Update PackageSchemaDatasIsNotLockedUpdate {
			get {
				if (_packageSchemaDatasIsNotLockedUpdate == null) {
					InitializePackageSchemaDatasIsNotLockedUpdate();
				}
				return _packageSchemaDatasIsNotLockedUpdate;
			}
		}

		private Update PackageSqlScriptsIsNotLockedUpdate {
			get {
				if (_packageSqlScriptsIsNotLockedUpdate == null) {
					InitializePackageSqlScriptsIsNotLockedUpdate();
				}
				return _packageSqlScriptsIsNotLockedUpdate;
			}
		}

		private Update PackageAssembliesIsNotLockedUpdate {
			get {
				if (_packageAssembliesIsNotLockedUpdate == null) {
					InitializePackageAssembliesIsNotLockedUpdate();
				}
				return _packageAssembliesIsNotLockedUpdate;
			}
		}

		private Update PackageSchemasIsNotLockedUpdate {
			get {
				if (_packageSchemasIsNotLockedUpdate == null) {
					InitializePackageSchemasIsNotLockedUpdate();
				}
				return _packageSchemasIsNotLockedUpdate;
			}
		}

		private Update PackageIsNotLockedUpdate {
			get {
				if (_packageIsNotLockedUpdate == null) {
					InitializePackageIsNotLockedUpdate();
				}
				return _packageIsNotLockedUpdate;
			}
		}

		/// <summary>
		/// The Package... queries filter by a SysPackageId parameter that ExecutePackageUpdate sets
		/// per call. The Workspace... queries instead cover every package of WorkspaceId through an
		/// EXISTS subquery and need no parameters.
		/// </summary>
		private Update PackageSchemaDatasIsNotChangedUpdate {
			get {
				if (_packageSchemaDatasIsNotChangedUpdate == null) {
					InitializePackageSchemaDatasIsNotChangedUpdate();
				}
				return _packageSchemaDatasIsNotChangedUpdate;
			}
		}

		private Update WorkspaceSchemaDatasIsNotChangedUpdate {
			get {
				if (_workspaceSchemaDatasIsNotChangedUpdate == null) {
					InitializeWorkspaceSchemaDatasIsNotChangedUpdate();
				}
				return _workspaceSchemaDatasIsNotChangedUpdate;
			}
		}

		private Update WorkspaceSchemaDatasIsNotLockedUpdate {
			get {
				if (_workspaceSchemaDatasIsNotLockedUpdate == null) {
					InitializeWorkspaceSchemaDatasIsNotLockedUpdate();
				}
				return _workspaceSchemaDatasIsNotLockedUpdate;
			}
		}

		private Update PackageSqlScriptsIsNotChangedUpdate {
			get {
				if (_packageSqlScriptsIsNotChangedUpdate == null) {
					InitializePackageSqlScriptsIsNotChangedUpdate();
				}
				return _packageSqlScriptsIsNotChangedUpdate;
			}
		}

		private Update WorkspaceSqlScriptsIsNotChangedUpdate {
			get {
				if (_workspaceSqlScriptsIsNotChangedUpdate == null) {
					InitializeWorkspaceSqlScriptsIsNotChangedUpdate();
				}
				return _workspaceSqlScriptsIsNotChangedUpdate;
			}
		}

		private Update WorkspaceSqlScriptsIsNotLockedUpdate {
			get {
				if (_workspaceSqlScriptsIsNotLockedUpdate == null) {
					InitializeWorkspaceSqlScriptsIsNotLockedUpdate();
				}
				return _workspaceSqlScriptsIsNotLockedUpdate;
			}
		}

		private Update PackageAssembliesIsNotChangedUpdate {
			get {
				if (_packageAssembliesIsNotChangedUpdate == null) {
					InitializePackageAssembliesIsNotChangedUpdate();
				}
				return _packageAssembliesIsNotChangedUpdate;
			}
		}

		private Update WorkspaceAssembliesIsNotChangedUpdate {
			get {
				if (_workspaceAssembliesIsNotChangedUpdate == null) {
					InitializeWorkspaceAssembliesIsNotChangedUpdate();
				}
				return _workspaceAssembliesIsNotChangedUpdate;
			}
		}

		private Update WorkspaceAssembliesIsNotLockedUpdate {
			get {
				if (_workspaceAssembliesIsNotLockedUpdate == null) {
					InitializeWorkspaceAssembliesIsNotLockedUpdate();
				}
				return _workspaceAssembliesIsNotLockedUpdate;
			}
		}

		private Update PackageSchemasIsNotChangedUpdate {
			get {
				if (_packageSchemasIsNotChangedUpdate == null) {
					InitializePackageSchemasIsNotChangedUpdate();
				}
				return _packageSchemasIsNotChangedUpdate;
			}
		}

		private Update WorkspaceSchemasIsNotChangedUpdate {
			get {
				if (_workspaceSchemasIsNotChangedUpdate == null) {
					InitializeWorkspaceSchemasIsNotChangedUpdate();
				}
				return _workspaceSchemasIsNotChangedUpdate;
			}
		}

		private Update WorkspaceSchemasIsNotLockedUpdate {
			get {
				if (_workspaceSchemasIsNotLockedUpdate == null) {
					InitializeWorkspaceSchemasIsNotLockedUpdate();
				}
				return _workspaceSchemasIsNotLockedUpdate;
			}
		}

		private Update PackageIsNotChangedUpdate {
			get {
				if (_packageIsNotChangedUpdate == null) {
					InitializePackageIsNotChangedUpdate();
				}
				return _packageIsNotChangedUpdate;
			}
		}

		/// <summary>
		/// Clears IsChanged on every SysPackageResourceChecksum row of one package. It is used only
		/// by InternalClearIsChangedStatus, not by the workspace-wide ClearIsChangedStatus.
		/// </summary>
		private Update PackageResourceChecksumIsNotChangedUpdate {
			get {
				if (_packageResourceChecksumIsNotChangedUpdate == null) {
					InitializePackageResourceChecksumIsNotChangedUpdate();
				}
				return _packageResourceChecksumIsNotChangedUpdate;
			}
		}

		private Update SysLocalizableValueIsNotChangedUpdate {
			get {
				if (_sysLocalizableValueIsNotChangedUpdate == null) {
					InitializeSysLocalizableValueIsNotChangedUpdate();
				}
				return _sysLocalizableValueIsNotChangedUpdate;
			}
		}

		private Update WorkspacePackagesIsNotChangedUpdate {
			get {
				if (_workspacePackagesIsNotChangedUpdate == null) {
					InitializeWorkspacePackagesIsNotChangedUpdate();
				}
				return _workspacePackagesIsNotChangedUpdate;
			}
		}

		private Update WorkspacePackagesIsNotLockedUpdate {
			get {
				if (_workspacePackagesIsNotLockedUpdate == null) {
					InitializeWorkspacePackagesIsNotLockedUpdate();
				}
				return _workspacePackagesIsNotLockedUpdate;
			}
		}

		/// <summary>
		/// Single-row lock updates: both the IsLocked value and the row Id are parameters, with
		/// parameter names specific to each table.
		/// </summary>
		private Update SchemaIsLockedUpdate {
			get {
				if (_schemaIsLockedUpdate == null) {
					InitializeSchemaIsLockedUpdate();
				}
				return _schemaIsLockedUpdate;
			}
		}

		private Update SchemaIsNotChangedUpdate {
			get {
				if (_schemaIsNotChangedUpdate == null) {
					InitializeSchemaIsNotChangedUpdate();
				}
				return _schemaIsNotChangedUpdate;
			}
		}

		private Update AssemblyIsLockedUpdate {
			get {
				if (_assemblyIsLockedUpdate == null) {
					InitializeAssemblyIsLockedUpdate();
				}
				return _assemblyIsLockedUpdate;
			}
		}

		private Update AssemblyIsNotChangedUpdate {
			get {
				if (_assemblyIsNotChangedUpdate == null) {
					InitializeAssemblyIsNotChangedUpdate();
				}
				return _assemblyIsNotChangedUpdate;
			}
		}

		private Update SqlScriptIsLockedUpdate {
			get {
				if (_sqlScriptIsLockedUpdate == null) {
					InitializeSqlScriptIsLockedUpdate();
				}
				return _sqlScriptIsLockedUpdate;
			}
		}

		private Update SqlScriptIsNotChangedUpdate {
			get {
				if (_sqlScriptIsNotChangedUpdate == null) {
					InitializeSqlScriptIsNotChangedUpdate();
				}
				return _sqlScriptIsNotChangedUpdate;
			}
		}

		private Update SchemaDataIsLockedUpdate {
			get {
				if (_schemaDataIsLockedUpdate == null) {
					InitializeSchemaDataIsLockedUpdate();
				}
				return _schemaDataIsLockedUpdate;
			}
		}

		private Update SchemaDataIsNotChangedUpdate {
			get {
				if (_schemaDataIsNotChangedUpdate == null) {
					InitializeSchemaDataIsNotChangedUpdate();
				}
				return _schemaDataIsNotChangedUpdate;
			}
		}

		/// <summary>
		/// The composer is created once per instance and reused by CopyWorkspace and
		/// ComposeStorages.
		/// </summary>
		private PackageStorageComposer PackageStorageComposer {
			get {
				if (_packageStorageComposer == null) {
					IDescriptorComparer descriptorComparer = SourceControlUtilities.CreateDescriptorComparer(_appConnection);
					_packageStorageComposer = new PackageStorageComposer(descriptorComparer);
				}
				return _packageStorageComposer;
			}
		}
		
		/// <summary>
		/// The core variant matches rows by package, culture and resource manager. The schema
		/// variant below matches by package, culture and schema id instead.
		/// </summary>
		private Update CoreResourceChecksumUpdate {
			get {
				if (_coreResourceChecksumUpdate == null) {
					InitializeCoreResourceChecksumUpdate();
				}
				return _coreResourceChecksumUpdate;
			}
		}
		
		private Insert CoreResourceChecksumInsert {
			get {
				if (_coreResourceChecksumInsert == null) {
					InitializeCoreResourceChecksumInsert();
				}
				return _coreResourceChecksumInsert;
			}
		}
		
		private Update SchemaResourceChecksumUpdate {
			get {
				if (_schemaResourceChecksumUpdate == null) {
					InitializeSchemaResourceChecksumUpdate();
				}
				return _schemaResourceChecksumUpdate;
			}
		}
		
		private Insert SchemaResourceChecksumInsert {
			get {
				if (_schemaResourceChecksumInsert == null) {
					InitializeSchemaResourceChecksumInsert();
				}
				return _schemaResourceChecksumInsert;
			}
		}

		#endregion

		#region Properties: Internal

		/// <exclude/>
		internal IAppCultureProvider AppCultureProvider {
			get {
				// Created on first read with the system user connection unless something was
				// assigned before. SaveChangedResourceChecksumInDb uses it to turn a culture name
				// into an id.
				return _appCultureProvider ?? (_appCultureProvider = new DorraVex.Core.Culture.AppCultureProvider(SystemUserConnection));
			}
			set {
				_appCultureProvider = value;
			}
		}
		
		#endregion

		#region Events

		/// <summary>
		/// Raised through OnSchemaUpdating, which skips creating event args when nobody subscribed.
		/// </summary>
		public event EventHandler<WorkspaceUtilitiesSchemaUpdatingEventArgs> SchemaUpdating;

		protected void OnSchemaUpdating(string packageName, string schemaName) {
			if (SchemaUpdating == null)
				return;
			SchemaUpdating(this, new WorkspaceUtilitiesSchemaUpdatingEventArgs(packageName, schemaName));
		}

		/// <summary>
		/// Raised once per entity schema in SaveSystemEntitySchemasStructureInDB, before that
		/// schema's actions are added. The package name passed is always null.
		/// </summary>
		public event EventHandler<WorkspaceUtilitiesSchemaUpdatingEventArgs> SchemaActionsCreating;

		protected void OnSchemaActionsCreating(string schemaName) {
			if (SchemaActionsCreating == null)
				return;
			SchemaActionsCreating(this, new WorkspaceUtilitiesSchemaUpdatingEventArgs(null, schemaName));
		}

		/// <summary>
		/// Raised once, after every schema's actions are collected and before the transaction that
		/// executes them is opened.
		/// </summary>
		public event EventHandler<EventArgs> SchemasStructureSaving;

		protected void OnSchemasStructureSaving() {
			if (SchemasStructureSaving == null)
				return;
			SchemasStructureSaving(this, new EventArgs());
		}

		#endregion

		#region Methods: Private

		#region Methods: Static

		/// <summary>
		/// Loads only package-level data for the connection's workspace. GetCanAddPackageDependency
		/// calls this on every check, so each candidate dependency triggers a fresh load.
		/// </summary>
		private static PackageDBStorage LoadPackageDBStorage(UserConnection userConnection) {
			PackageDBStorage dbStorage = new PackageDBStorage(userConnection.AppConnection, userConnection.Workspace.Id);
			dbStorage.LoadOptions.SetLoadOnlyPackagesOptions();
			dbStorage.Load();
			return dbStorage;
		}

		/// <summary>
		/// Returns the Ids of packages in the same workspace that the given package may
		/// additionally depend on: every package except itself and those it already depends on.
		/// Each candidate must pass the validator, and a validation message ends the whole scan
		/// with a ValidateException.
		/// </summary>
		private static IEnumerable<Guid> GetDependOnPackageIds(UserConnection userConnection, Guid packageUId) {
			Guid workspaceId = userConnection.Workspace.Id;
			// Lists the UIds of packages the given package already depends on, with both ends
			// limited to the workspace. The outer query uses this list to exclude them.
			Select simpleLockedPackagesSelect = new Select(userConnection)
				.Column("PackageDependOn", "UId")
				.From("SysPackageDependency").As("Dependency")
					.InnerJoin("SysPackage").As("Package")
						.On("Package", "Id").IsEqual("Dependency", SysPackageIdParameterName)
					.InnerJoin("SysPackage").As("PackageDependOn")
						.On("PackageDependOn", "Id").IsEqual("Dependency", "DependOnPackageId")
				.Where("Package", SysWorkspaceIdParameterName).IsEqual(Column.Parameter(workspaceId))
					.And("PackageDependOn", SysWorkspaceIdParameterName).IsEqual(Column.Parameter(workspaceId))
					.And("Package", "UId").IsEqual(Column.Parameter(packageUId)) as Select;
			// Candidate rows: packages of the workspace that are not already dependencies and are
			// not the package itself. For example, with packages A, B and C where Custom already
			// depends on A, the candidates are B and C.
			Select dependOnPackageIds = new Select(userConnection)
				.Column("Id")
				.Column("UId")
				.From("SysPackage")
				.Where(SysWorkspaceIdParameterName).IsEqual(Column.Parameter(workspaceId))
				.And("UId").Not().In(simpleLockedPackagesSelect)
				.And("UId").IsNotEqual(Column.Parameter(packageUId)) as Select;
			var dependOnPackageIdsCollection = new Collection<Guid>();
			var validationMessages = new Collection<ItemValidationMessage>();
			var packageValidator = new PackageValidator(userConnection);
			// Each row is validated separately and only approved candidates are collected. The
			// messages collection is shared, so a message from any candidate throws out of the
			// reader callback.
			dependOnPackageIds.ExecuteReader(dr => {
				Guid uId = dr.GetColumnValue<Guid>("UId");
				if (GetCanAddPackageDependency(packageValidator, packageUId, uId, validationMessages, userConnection)) {
					dependOnPackageIdsCollection.Add(dr.GetColumnValue<Guid>("Id"));
				}
			});
			return dependOnPackageIdsCollection;
		}

		/// <summary>
		/// Inserts one SysPackageDependency row per id inside a single transaction and rolls back
		/// and rethrows if any save fails. An empty sequence commits an empty transaction.
		/// </summary>
		private static void SetPackageDependencies(UserConnection userConnection, Guid packageId,
				IEnumerable<Guid> dependOnPackageIds) {
			using (DBExecutor dbExecutor = userConnection.EnsureDBConnection()) {
				dbExecutor.StartTransaction();
				try {
					foreach (Guid dependOnPackageId in dependOnPackageIds) {
						var packageDependency = new SysPackageDependency(userConnection);
						packageDependency.SetDefColumnValues();
						packageDependency.Id = Guid.NewGuid();
						packageDependency.SysPackageId = packageId;
						packageDependency.DependOnPackageId = dependOnPackageId;
						packageDependency.Save();
					}
					dbExecutor.CommitTransaction();
				} catch {
					dbExecutor.RollbackTransaction();
					throw;
				}
			}
		}

		/// <summary>
		/// For every disabled change, sets the matching element of the package back to NotChanged
		/// so later processing treats it as untouched. Enabled changes are left as they are.
		/// </summary>
		private static void SpecifyPassedElements(Package package, IEnumerable<PackageStorageChange> changes) {
			foreach (PackageStorageChange change in changes) {
				if (!change.IsEnabled) {
					package.GetElementByName(change.ItemName, change.ItemType).State = PackageStorageObjectState.NotChanged;
				}
			}
		}

		/// <summary>
		/// Correlated subquery that refers to an outer table aliased "Package". It only works
		/// inside a query that gives SysPackage that alias, as CheckPackageChangedElementsExist
		/// does.
		/// </summary>
		private static Select GetChangedPackageElementSelect(UserConnection userConnection,
			string tableName) {
			Select select = new Select(userConnection)
				.Column(tableName, "Id")
				.From(tableName)
				.Where(tableName, SysPackageIdParameterName).IsEqual("Package", "Id")
				.And(tableName, "IsChanged").IsEqual(Column.Parameter(true)) as Select;
			return select;
		}

		/// <summary>
		/// Correlated subquery that refers to the outer table by the name "SysPackage". The
		/// QueryCase built from it must be placed in a query over SysPackage that is not aliased.
		/// </summary>
		private static Select CreateSelectForSysPackageQueryCondition(UserConnection userConnection, string schemaName) {
			var select = new Select(userConnection)
				.Column("Id")
				.From(schemaName)
				.Where(schemaName, "IsChanged").IsEqual(Column.Parameter(true))
					.And(schemaName, SysPackageIdParameterName).IsEqual("SysPackage", "Id") as Select;
			return select;
		}

		/// <summary>
		/// Adds a WHEN EXISTS(changed element) THEN true branch to the case for one element table
		/// and returns the condition.
		/// </summary>
		private static QueryCondition AddQueryConditionToSysPackageQueryCase(UserConnection userConnection, QueryCase queryCase,
				string schemaName) {
			var isPackageElementChangedCondition = new QueryCondition(QueryConditionType.Exist);
			var isPackageElementChangedColumnSelect = CreateSelectForSysPackageQueryCondition(userConnection, schemaName);
			isPackageElementChangedCondition.RightExpressions.Add(new QueryColumnExpression(isPackageElementChangedColumnSelect));
			queryCase.AddWhenItem(isPackageElementChangedCondition, Column.Parameter(true));
			return isPackageElementChangedCondition;
		}

		/// <summary>
		/// Breadth-first walk from packageId over the dependency map, collecting the start id and
		/// everything it depends on directly or indirectly. For example, with A depending on B and
		/// C and B depending on C, the walk from A returns {A, B, C}, and C is queued only once.
		/// </summary>
		private static ICollection<Guid> GetPackageHierarchyIds(Guid packageId, IDictionary<Guid, IList<Guid>> packageDependencies) {
			var hierarchyIds = new HashSet<Guid>();
			var addedToProcessingIds = new HashSet<Guid> { packageId };
			var idsForProcessing = new Queue<Guid>();
			idsForProcessing.Enqueue(packageId);
			while (idsForProcessing.Count > 0) {
				Guid id = idsForProcessing.Dequeue();
				hierarchyIds.Add(id);
				// Packages with no dependency entry are leaves: they are collected but add nothing
				// to the queue.
				if (!packageDependencies.TryGetValue(id, out var childPackageIds)) {
					continue;
				}
				foreach (Guid childPackageId in childPackageIds) {
					// HashSet.Add returns false for ids already queued, which stops both
					// duplicates and endless loops in cyclic dependencies.
					if (addedToProcessingIds.Add(childPackageId)) {
						idsForProcessing.Enqueue(childPackageId);
					}
				}
			}
			return hierarchyIds;
		}

		private static PackageDBProvider CreatePackageProvider(UserConnection userConnection) {
			return new PackageDBProvider(userConnection);
	}

		/// <summary>
		/// Creates the CustomPackageUId lookup setting if no record with that code exists. It sets
		/// no default value; callers store the value afterwards. Unlike the current-package
		/// setting, it is marked cacheable.
		/// </summary>
		private static void CreateCustomPackageUIdSettingsIfNeed(UserConnection userConnection) {
			var customPackageUIdSetting = new SysSettings(userConnection);
			if (!customPackageUIdSetting.FetchFromDB("Code", "CustomPackageUId")) {
				customPackageUIdSetting.SetDefColumnValues();
				customPackageUIdSetting.Id = Guid.NewGuid();
				customPackageUIdSetting.Code = "CustomPackageUId";
				customPackageUIdSetting.SetColumnValue("Name", new LocalizableString("DorraVex.Core", "WorkspaceUtilities.CustomPackageSysSetting.Name"));
				customPackageUIdSetting.ValueTypeName = "Lookup";
				customPackageUIdSetting.IsPersonal = false;
				customPackageUIdSetting.IsCacheable = true;
				customPackageUIdSetting.ReferenceSchemaUId = _sysPackagesSchemaUId;
				customPackageUIdSetting.Save();
			}
		}

		/// <summary>
		/// Counterpart for the CurrentPackageId setting. It also creates only the definition, and
		/// it is marked not cacheable.
		/// </summary>
		private static void CreateCurrentPackageIdSettingsIfNeed(UserConnection userConnection) {
			var currentPackageIdSetting = new SysSettings(userConnection);
			if (!currentPackageIdSetting.FetchFromDB($"{nameof(SysSettings.Code)}", CurrentPackageIdSettingsCode)) {
				currentPackageIdSetting.SetDefColumnValues();
				currentPackageIdSetting.Id = Guid.NewGuid();
				currentPackageIdSetting.Code = CurrentPackageIdSettingsCode;
				currentPackageIdSetting.SetColumnValue($"{nameof(SysSettings.Name)}",
					new LocalizableString("DorraVex.Core", "LocalizedStrings.CurrentPackageIdSettingName"));
				currentPackageIdSetting.ValueTypeName = "Lookup";
				currentPackageIdSetting.IsPersonal = false;
				currentPackageIdSetting.IsCacheable = false;
				currentPackageIdSetting.ReferenceSchemaUId = _sysPackagesSchemaUId;
				currentPackageIdSetting.Save();
			}
		}

		/// <summary>
		/// A package counts as available only if it is in the connection's workspace, has the
		/// connection's Maintainer and has the Development install type, as filtered by
		/// GetAvailablePackages.
		/// </summary>
		private static bool IsPackageAvailable(UserConnection userConnection, Guid packageUId) {
			Dictionary<Guid, string> availablePackages = GetAvailablePackages(userConnection);
			return availablePackages.ContainsKey(packageUId);
		}

		/// <summary>
		/// Throws a ValidateException that joins all validator messages line by line when any were
		/// produced. Otherwise it returns the validator's verdict, so false comes back only when
		/// the validator refused without a message.
		/// </summary>
		private static bool GetCanAddPackageDependency(IPackageValidator packageValidator, Guid packageUId,
				Guid dependOnPackageUId, Collection<ItemValidationMessage> validationMessages, UserConnection userConnection) {
			PackageDBStorage dbStorage = LoadPackageDBStorage(userConnection);
			bool result = packageValidator.GetCanAddPackageDependency(dbStorage, packageUId, dependOnPackageUId, validationMessages);
			if (validationMessages.IsNotEmpty()) {
				var messageBuilder = new StringBuilder();
				foreach (ItemValidationMessage message in validationMessages) {
					messageBuilder.AppendLine(message.Message.Message);
				}
				throw new ValidateException(messageBuilder.ToString());
			}
			return result;
		}

		/// <summary>
		/// Sets IsLocked on one SysPackage row, chosen by the SysPackageId parameter filled before
		/// each run.
		/// </summary>
		private Update CreatePackageIsLockedStatusUpdate(bool isLockedValue) {
			var update = new Update(SystemUserConnection, "SysPackage")
				.Set(IsLockedParameterName, Column.Parameter(isLockedValue))
				.Where("Id").IsEqual(new QueryParameter(SysPackageIdParameterName, null)) as Update;
			return update;
		}

		/// <summary>
		/// Locks every row of a package in one element table, whatever each row's current state.
		/// </summary>
		private Update CreatePackageElementIsLockedUpdate(string tableName) {
			var update = new Update(SystemUserConnection, tableName)
				.Set(IsLockedParameterName, Column.Parameter(true))
				.Where(SysPackageIdParameterName).IsEqual(new QueryParameter(SysPackageIdParameterName, null)) as Update;
			return update;
		}

		/// <summary>
		/// Unlocks a package's rows in one element table, but only those currently locked, so rows
		/// already unlocked are not rewritten.
		/// </summary>
		private Update CreatePackageElementIsNotLockedUpdate(string tableName) {
			var update = new Update(SystemUserConnection, tableName)
				.Set(IsLockedParameterName, Column.Parameter(false))
				.Where(SysPackageIdParameterName).IsEqual(new QueryParameter(SysPackageIdParameterName, null))
					.And(IsLockedParameterName).IsEqual(Column.Parameter(true)) as Update;
			return update;
		}

		/// <summary>
		/// Each Initialize method builds its query and calls InitializeParameters before caching
		/// it. Callers then find the parameters in Parameters by name and fill them.
		/// </summary>
		private void InitializePackageIsLockedUpdate() {
			_packageIsLockedUpdate = CreatePackageIsLockedStatusUpdate(true);
			_packageIsLockedUpdate.InitializeParameters();
		}

		private void InitializePackageSchemaDatasIsLockedUpdate() {
			_packageSchemaDatasIsLockedUpdate = CreatePackageElementIsLockedUpdate("SysPackageSchemaData");
			_packageSchemaDatasIsLockedUpdate.InitializeParameters();
		}

		private void InitializePackageSqlScriptsIsLockedUpdate() {
			_packageSqlScriptsIsLockedUpdate = CreatePackageElementIsLockedUpdate("SysPackageSqlScript");
			_packageSqlScriptsIsLockedUpdate.InitializeParameters();
		}

		private void InitializePackageAssembliesIsLockedUpdate() {
			_packageAssembliesIsLockedUpdate = CreatePackageElementIsLockedUpdate("SysPackageReferenceAssembly");
			_packageAssembliesIsLockedUpdate.InitializeParameters();
		}

		private void InitializePackageSchemasIsLockedUpdate() {
			_packageSchemasIsLockedUpdate = CreatePackageElementIsLockedUpdate("SysSchema");
			_packageSchemasIsLockedUpdate.InitializeParameters();
		}

		private void InitializePackageIsNotLockedUpdate() {
			_packageIsNotLockedUpdate = CreatePackageIsLockedStatusUpdate(false);
			_packageIsNotLockedUpdate.InitializeParameters();
		}

		private void InitializePackageSchemaDatasIsNotLockedUpdate() {
			_packageSchemaDatasIsNotLockedUpdate = CreatePackageElementIsNotLockedUpdate("SysPackageSchemaData");
			_packageSchemaDatasIsNotLockedUpdate.InitializeParameters();
		}

		private void InitializePackageSqlScriptsIsNotLockedUpdate() {
			_packageSqlScriptsIsNotLockedUpdate = CreatePackageElementIsNotLockedUpdate("SysPackageSqlScript");
			_packageSqlScriptsIsNotLockedUpdate.InitializeParameters();
		}

		private void InitializePackageAssembliesIsNotLockedUpdate() {
			_packageAssembliesIsNotLockedUpdate = CreatePackageElementIsNotLockedUpdate("SysPackageReferenceAssembly");
			_packageAssembliesIsNotLockedUpdate.InitializeParameters();
		}

		private void InitializePackageSchemasIsNotLockedUpdate() {
			_packageSchemasIsNotLockedUpdate = CreatePackageElementIsNotLockedUpdate("SysSchema");
			_packageSchemasIsNotLockedUpdate.InitializeParameters();
		}

		/// <summary>
		/// Package-scoped variant: sets the column to false for rows of the package given by the
		/// SysPackageId parameter that currently hold true.
		/// </summary>
		private Update CreatePackageElementColumnSetFalseValueUpdate_New(string tableName, string columnName) {
			var update = new Update(SystemUserConnection, tableName)
				.Set(columnName, Column.Parameter(false))
				.Where(tableName, SysPackageIdParameterName).IsEqual(new QueryParameter(SysPackageIdParameterName, null))
					.And(tableName, columnName).IsEqual(Column.Parameter(true)) as Update;
			return update;
		}

		/// <summary>
		/// Workspace-scoped variant: sets the column to false on rows of any package in
		/// WorkspaceId. The EXISTS subquery ties each row to a package of that workspace and keeps
		/// only rows whose column is true.
		/// </summary>
		private Update CreatePackageElementColumnSetFalseValueUpdate(string tableName, string columnName) {
			var update = new Update(SystemUserConnection, tableName)
				.Set(columnName, Column.Parameter(false))
				.Where().Exists(new Select(SystemUserConnection)
					.Column(Column.Asterisk()).From("SysPackage")
					.Where("SysPackage", SysWorkspaceIdParameterName).IsEqual(Column.Parameter(WorkspaceId))
						.And("SysPackage", "Id").IsEqual(tableName, SysPackageIdParameterName)
						.And(tableName, columnName).IsEqual(Column.Parameter(true))) as Update;
			return update;
		}

		private void InitializePackageSchemaDatasIsNotChangedUpdate() {
			_packageSchemaDatasIsNotChangedUpdate = CreatePackageElementColumnSetFalseValueUpdate_New("SysPackageSchemaData", "IsChanged");
			_packageSchemaDatasIsNotChangedUpdate.InitializeParameters();
		}

		private void InitializeWorkspaceSchemaDatasIsNotChangedUpdate() {
			_workspaceSchemaDatasIsNotChangedUpdate = CreatePackageElementColumnSetFalseValueUpdate("SysPackageSchemaData", "IsChanged");
			_workspaceSchemaDatasIsNotChangedUpdate.InitializeParameters();
		}

		private void InitializeWorkspaceSchemaDatasIsNotLockedUpdate() {
			_workspaceSchemaDatasIsNotLockedUpdate = CreatePackageElementColumnSetFalseValueUpdate("SysPackageSchemaData", IsLockedParameterName);
			_workspaceSchemaDatasIsNotLockedUpdate.InitializeParameters();
		}

		private void InitializePackageSqlScriptsIsNotChangedUpdate() {
			_packageSqlScriptsIsNotChangedUpdate = CreatePackageElementColumnSetFalseValueUpdate_New("SysPackageSqlScript", "IsChanged");
			_packageSqlScriptsIsNotChangedUpdate.InitializeParameters();
		}

		private void InitializeWorkspaceSqlScriptsIsNotChangedUpdate() {
			_workspaceSqlScriptsIsNotChangedUpdate = CreatePackageElementColumnSetFalseValueUpdate("SysPackageSqlScript", "IsChanged");
			_workspaceSqlScriptsIsNotChangedUpdate.InitializeParameters();
		}

		private void InitializeWorkspaceSqlScriptsIsNotLockedUpdate() {
			_workspaceSqlScriptsIsNotLockedUpdate = CreatePackageElementColumnSetFalseValueUpdate("SysPackageSqlScript", IsLockedParameterName);
			_workspaceSqlScriptsIsNotLockedUpdate.InitializeParameters();
		}

		private void InitializePackageAssembliesIsNotChangedUpdate() {
			_packageAssembliesIsNotChangedUpdate = CreatePackageElementColumnSetFalseValueUpdate_New("SysPackageReferenceAssembly", "IsChanged");
			_packageAssembliesIsNotChangedUpdate.InitializeParameters();
		}

		private void InitializeWorkspaceAssembliesIsNotChangedUpdate() {
			_workspaceAssembliesIsNotChangedUpdate = CreatePackageElementColumnSetFalseValueUpdate("SysPackageReferenceAssembly", "IsChanged");
			_workspaceAssembliesIsNotChangedUpdate.InitializeParameters();
		}

		private void InitializeWorkspaceAssembliesIsNotLockedUpdate() {
			_workspaceAssembliesIsNotLockedUpdate = CreatePackageElementColumnSetFalseValueUpdate("SysPackageReferenceAssembly", IsLockedParameterName);
			_workspaceAssembliesIsNotLockedUpdate.InitializeParameters();
		}

		private void InitializePackageSchemasIsNotChangedUpdate() {
			_packageSchemasIsNotChangedUpdate = CreatePackageElementColumnSetFalseValueUpdate_New("SysSchema", "IsChanged");
			_packageSchemasIsNotChangedUpdate.InitializeParameters();
		}

		private void InitializeWorkspaceSchemasIsNotChangedUpdate() {
			_workspaceSchemasIsNotChangedUpdate = CreatePackageElementColumnSetFalseValueUpdate("SysSchema", "IsChanged");
			_workspaceSchemasIsNotChangedUpdate.InitializeParameters();
		}

		private void InitializeWorkspaceSchemasIsNotLockedUpdate() {
			_workspaceSchemasIsNotLockedUpdate = CreatePackageElementColumnSetFalseValueUpdate("SysSchema", IsLockedParameterName);
			_workspaceSchemasIsNotLockedUpdate.InitializeParameters();
		}

		/// <summary>
		/// Clears one flag column on a single SysPackage row given by the SysPackageId parameter,
		/// only when that flag is true.
		/// </summary>
		private Update CreatePackageColumnSetFalseValueUpdate_New(string columnName) {
			Update update = new Update(SystemUserConnection, "SysPackage")
				.Set(columnName, Column.Parameter(false))
				.Where("SysPackage", "Id").IsEqual(new QueryParameter(SysPackageIdParameterName, null))
					.And("SysPackage", columnName).IsEqual(Column.Parameter(true)) as Update;
			return update;
		}

		/// <summary>
		/// Clears one flag column on all SysPackage rows of WorkspaceId, again only where it is
		/// true. The workspace id is fixed when the query is built.
		/// </summary>
		private Update CreatePackageColumnSetFalseValueUpdate(string columnName) {
			var update = new Update(SystemUserConnection, "SysPackage")
				.Set(columnName, Column.Parameter(false))
				.Where("SysPackage", SysWorkspaceIdParameterName).IsEqual(Column.Parameter(WorkspaceId))
					.And("SysPackage", columnName).IsEqual(Column.Parameter(true)) as Update;
			return update;
		}

		private void InitializePackageIsNotChangedUpdate() {
			_packageIsNotChangedUpdate = CreatePackageColumnSetFalseValueUpdate_New("IsChanged");
			_packageIsNotChangedUpdate.InitializeParameters();
		}

		/// <summary>
		/// Clears IsChanged on all checksum rows of one package with no condition on their current
		/// value.
		/// </summary>
		private void InitializePackageResourceChecksumIsNotChangedUpdate() {
			_packageResourceChecksumIsNotChangedUpdate = new Update(SystemUserConnection, "SysPackageResourceChecksum")
				.Set("IsChanged", Column.Parameter(false))
				.Where(SysPackageIdParameterName).IsEqual(new QueryParameter(SysPackageIdParameterName, null)) as Update;
			_packageResourceChecksumIsNotChangedUpdate.InitializeParameters();
		}

		/// <summary>
		/// Same for SysLocalizableValue rows of one package.
		/// </summary>
		private void InitializeSysLocalizableValueIsNotChangedUpdate() {
			_sysLocalizableValueIsNotChangedUpdate = new Update(SystemUserConnection, "SysLocalizableValue")
				.Set("IsChanged", Column.Parameter(false))
				.Where(SysPackageIdParameterName).IsEqual(new QueryParameter(SysPackageIdParameterName, null)) as Update;
			_sysLocalizableValueIsNotChangedUpdate.InitializeParameters();
		}

		private void InitializeWorkspacePackagesIsNotChangedUpdate() {
			_workspacePackagesIsNotChangedUpdate = CreatePackageColumnSetFalseValueUpdate("IsChanged");
			_workspacePackagesIsNotChangedUpdate.InitializeParameters();
		}

		private void InitializeWorkspacePackagesIsNotLockedUpdate() {
			_workspacePackagesIsNotLockedUpdate = CreatePackageColumnSetFalseValueUpdate(IsLockedParameterName);
			_workspacePackagesIsNotLockedUpdate.InitializeParameters();
		}

		/// <summary>
		/// Uses the three-argument overload, so both the lock value and the schema Id come from
		/// parameters set in SetSchemaIsLockedStatus.
		/// </summary>
		private void InitializeSchemaIsLockedUpdate() {
			_schemaIsLockedUpdate = CreatePackageElementIsLockedUpdate("SysSchema",
				SysSchemaIsLockedParameterName, SysSchemaIdParameterName);
			_schemaIsLockedUpdate.InitializeParameters();
		}

		/// <summary>
		/// Clears IsChanged on one element picked by package name and element name instead of Id.
		/// The EXISTS subquery joins the element to its package in WorkspaceId and keeps only rows
		/// where IsChanged is true.
		/// </summary>
		private Update BuildPackageElementIsNotChangedUpdate(string packageElementTableName) {
			Query subSelect = new Select(SystemUserConnection).Column(Column.Const(null))
				.From("SysPackage")
				.Where("SysPackage", SysWorkspaceIdParameterName).IsEqual(Column.Parameter(WorkspaceId))
					.And("SysPackage", "Id").IsEqual(packageElementTableName, SysPackageIdParameterName)
					.And(packageElementTableName, "IsChanged").IsEqual(Column.Parameter(true))
					.And("SysPackage", "Name").IsEqual(new QueryParameter(SysPackageNameParameterName, null))
					.And(packageElementTableName, "Name").IsEqual(new QueryParameter(PackageElementNameParameterName, null));
			var update = new Update(SystemUserConnection, packageElementTableName)
				.Set("IsChanged", Column.Parameter(false))
				.Where().Exists(subSelect) as Update;
			return update;
		}

		private void InitializeSchemaIsNotChangedUpdate() {
			_schemaIsNotChangedUpdate = BuildPackageElementIsNotChangedUpdate("SysSchema");
			_schemaIsNotChangedUpdate.InitializeParameters();
		}

		private void InitializeAssemblyIsNotChangedUpdate() {
			_assemblyIsNotChangedUpdate = BuildPackageElementIsNotChangedUpdate("SysPackageReferenceAssembly");
			_assemblyIsNotChangedUpdate.InitializeParameters();
		}

		private void InitializeSqlScriptIsNotChangedUpdate() {
			_sqlScriptIsNotChangedUpdate = BuildPackageElementIsNotChangedUpdate("SysPackageSqlScript");
			_sqlScriptIsNotChangedUpdate.InitializeParameters();
		}

		private void InitializeSchemaDataIsNotChangedUpdate() {
			_schemaDataIsNotChangedUpdate = BuildPackageElementIsNotChangedUpdate("SysPackageSchemaData");
			_schemaDataIsNotChangedUpdate.InitializeParameters();
		}

		/// <summary>
		/// Always passes true as the last argument of AddEntitySchemaSavingActions. When asked to
		/// check, it throws if the collection holds any validate actions; the count covers the
		/// whole collection, including actions from earlier schemas.
		/// </summary>
		private void AddEntitySchemasSavingActions(DBMetaActionCollection actions, EntitySchema schema, bool checkValidationActions = false) {
			actions.UserConnection.DBMetaScript.AddEntitySchemaSavingActions(actions, schema, true);
			if (checkValidationActions && actions.ValidateActions.Count > 0) {
				throw new DBMetaActionValidationException(string.Format(
					new LocalizableString("DorraVex.Core", "WorkspaceUtilities.Exception.EntitySchemaStructureCannotBeSavedInDB"), schema.Name));
			}
		}

		private void InitializeAssemblyIsLockedUpdate() {
			_assemblyIsLockedUpdate = CreatePackageElementIsLockedUpdate("SysPackageReferenceAssembly",
				SysPackageRefAssemblyIsLockedParameterName, SysPackageRefAssemblyIdParameterName);
			_assemblyIsLockedUpdate.InitializeParameters();
		}

		private void InitializeSqlScriptIsLockedUpdate() {
			_sqlScriptIsLockedUpdate = CreatePackageElementIsLockedUpdate("SysPackageSqlScript",
				SysPackageSqlScriptIsLockedParameterName, SysPackageSqlScriptIdParameterName);
			_sqlScriptIsLockedUpdate.InitializeParameters();
		}

		private void InitializeSchemaDataIsLockedUpdate() {
			_schemaDataIsLockedUpdate = CreatePackageElementIsLockedUpdate("SysPackageSchemaData",
				SysPackageSchemaDataIsLockedParameterName, SysPackageSchemaDataIdParameterName);
			_schemaDataIsLockedUpdate.InitializeParameters();
		}

		/// <summary>
		/// Generic single-row update: the lock value and the row Id are both parameters, named by
		/// the caller so each table gets its own pair.
		/// </summary>
		private Update CreatePackageElementIsLockedUpdate(string tableName, string packageElementIsLockedParameterName,
				string packageElementIdParameterName) {
			var update = new Update(SystemUserConnection, tableName)
				.Set(IsLockedParameterName, new QueryParameter(packageElementIsLockedParameterName, null))
				.Where("Id").IsEqual(new QueryParameter(packageElementIdParameterName, null)) as Update;
			return update;
		}

		/// <summary>
		/// Built anew on every call because the IN list holds the given ids as parameters.
		/// SetElementsIsLockedStatus returns before this when the list is null or empty.
		/// </summary>
		private Update CreatePackageElementsIsLockedStatusUpdate(string tableName, 
			IEnumerable<Guid> packageElementIds, bool isLocked) {
			Update update = new Update(SystemUserConnection, tableName)
				.Set(IsLockedParameterName, Column.Parameter(isLocked))
				.Where("Id").In(Column.Parameters(packageElementIds)) as Update;
			return update;
		}

		#endregion

		/// <summary>
		/// Locks the four element tables of the package first and the package row last, all in one
		/// transaction that is committed only after the fifth update runs.
		/// </summary>
		private void SetPackageLocked(Guid packageId) {
			using (DBExecutor dbExecutor = SystemUserConnection.EnsureDBConnection()) {
				dbExecutor.StartTransaction();
				PackageSchemaDatasIsLockedUpdate.Parameters.GetByName(SysPackageIdParameterName).Value = packageId;
				PackageSchemaDatasIsLockedUpdate.Execute(dbExecutor);
				PackageSqlScriptsIsLockedUpdate.Parameters.GetByName(SysPackageIdParameterName).Value = packageId;
				PackageSqlScriptsIsLockedUpdate.Execute(dbExecutor);
				PackageAssembliesIsLockedUpdate.Parameters.GetByName(SysPackageIdParameterName).Value = packageId;
				PackageAssembliesIsLockedUpdate.Execute(dbExecutor);
				PackageSchemasIsLockedUpdate.Parameters.GetByName(SysPackageIdParameterName).Value = packageId;
				PackageSchemasIsLockedUpdate.Execute(dbExecutor);
				PackageIsLockedUpdate.Parameters.GetByName(SysPackageIdParameterName).Value = packageId;
				PackageIsLockedUpdate.Execute(dbExecutor);
				dbExecutor.CommitTransaction();
			}
		}

		/// <summary>
		/// Unlock counterpart in the same order. Each element update touches only rows that are
		/// currently locked.
		/// </summary>
		private void SetPackageUnlocked(Guid packageId) {
			using (DBExecutor dbExecutor = SystemUserConnection.EnsureDBConnection()) {
				dbExecutor.StartTransaction();
				PackageSchemaDatasIsNotLockedUpdate.Parameters.GetByName(SysPackageIdParameterName).Value = packageId;
				PackageSchemaDatasIsNotLockedUpdate.Execute(dbExecutor);
				PackageSqlScriptsIsNotLockedUpdate.Parameters.GetByName(SysPackageIdParameterName).Value = packageId;
				PackageSqlScriptsIsNotLockedUpdate.Execute(dbExecutor);
				PackageAssembliesIsNotLockedUpdate.Parameters.GetByName(SysPackageIdParameterName).Value = packageId;
				PackageAssembliesIsNotLockedUpdate.Execute(dbExecutor);
				PackageSchemasIsNotLockedUpdate.Parameters.GetByName(SysPackageIdParameterName).Value = packageId;
				PackageSchemasIsNotLockedUpdate.Execute(dbExecutor);
				PackageIsNotLockedUpdate.Parameters.GetByName(SysPackageIdParameterName).Value = packageId;
				PackageIsNotLockedUpdate.Execute(dbExecutor);
				dbExecutor.CommitTransaction();
			}
		}

		/// <summary>
		/// Runs the by-name IsChanged update once per element in one transaction. The same two
		/// parameter objects are overwritten on each iteration.
		/// </summary>
		private void ClearPackageElementsIsChangedStatus(IEnumerable<PackageElementInfo> packageSqlScriptsInfo, Update update) {
			using (DBExecutor dbExecutor = SystemUserConnection.EnsureDBConnection()) {
				dbExecutor.StartTransaction();
				QueryParameterCollection queryParameters = update.Parameters;
				QueryParameter packageNameParameter = queryParameters.GetByName(SysPackageNameParameterName);
				QueryParameter packageElementNameParameter = queryParameters.GetByName(PackageElementNameParameterName);
				foreach (PackageElementInfo packageSqlScriptInfo in packageSqlScriptsInfo) {
					packageNameParameter.Value = packageSqlScriptInfo.PackageName;
					packageElementNameParameter.Value = packageSqlScriptInfo.ElementName;
					update.Execute(dbExecutor);
				}
				dbExecutor.CommitTransaction();
			}
		}

		/// <summary>
		/// Finds the package that owns an element in the connection's workspace and loads it as an
		/// entity. It throws ItemNotFoundException when no row matches.
		/// </summary>
		private SysPackage GetPackageByElementUId(UserConnection userConnection, Guid uid, PackageStorageObjectType elementType) {
			string tableName = GetTableNameByObjectType(elementType);
			Guid packageId = Guid.Empty;
			Select select = new Select(userConnection)
				.Column("SysPackage", "Id")
				.From("SysPackage")
				.Where("SysPackage", SysWorkspaceIdParameterName).IsEqual(new QueryParameter(Workspace.Id))
					.And(tableName, "UId").IsEqual(new QueryParameter(uid)) as Select;
			// For package and localizable-string types the table is SysPackage itself, so the UId
			// filter applies to the package and no join is added.
			if (tableName != "SysPackage") {
				select.InnerJoin(tableName).On(tableName, SysPackageIdParameterName).IsEqual("SysPackage", "Id");
			}
			// If several rows match, the last one read wins, since each row overwrites packageId.
			select.ExecuteReader(reader => {
					packageId = reader.GetColumnValue<Guid>("Id");
				});
			if (GuidUtilities.IsEmpty(packageId)) {
				throw new ItemNotFoundException(
					new LocalizableString("DorraVex.Core", "WorkspaceUtilities.Exception.PackageByItemUIdNotFound"), uid.ToString());
			}
			var package = new SysPackage(userConnection);
			package.FetchFromDB(packageId);
			return package;
		}

		/// <summary>
		/// Localizable strings have no table of their own here and resolve to SysPackage, so
		/// lookups for them are made against package UIds. Other types throw
		/// UnsupportedTypeException.
		/// </summary>
		private string GetTableNameByObjectType(PackageStorageObjectType elementType) {
			switch (elementType) {
				case PackageStorageObjectType.Package:
				case PackageStorageObjectType.CoreLocalizableString:
				case PackageStorageObjectType.SchemaLocalizableString:
					return "SysPackage";
				case PackageStorageObjectType.Assembly:
					return "SysPackageReferenceAssembly";
				case PackageStorageObjectType.Schema:
					return "SysSchema";
				case PackageStorageObjectType.SchemaData:
					return "SysPackageSchemaData";
				case PackageStorageObjectType.SqlScript:
					return "SysPackageSqlScript";
				default:
					throw new UnsupportedTypeException(elementType.ToString());
			}
		}

		/// <summary>
		/// Copies schema source rows into the target workspace by matching schemas on UId. Inner
		/// joins mean only schemas present in both workspaces are copied.
		/// </summary>
		private void CopyWorkspaceSchemaSources(Guid sourceWorkspaceId, Guid targetWorkspaceId) {
			new InsertSelect(SystemUserConnection)
				.Into("SysSchemaSource")
				.Set("Name", "Source", SysSchemaIdParameterName)
				.FromSelect(new Select(SystemUserConnection).Column("SourceSysSchemaSource", "Name")
						.Column("SourceSysSchemaSource", "Source")
						.Column("TargetSchema", "Id")
					.From("SysSchemaSource").As("SourceSysSchemaSource")
						.InnerJoin("VwSysSchemaInWorkspace").As("SourceSchema")
							.On("SourceSchema", "Id").IsEqual("SourceSysSchemaSource", SysSchemaIdParameterName)
						.InnerJoin("VwSysSchemaInWorkspace").As("TargetSchema")
							.On("TargetSchema", "UId").IsEqual("SourceSchema", "UId")
					.Where("SourceSchema", SysWorkspaceIdParameterName).IsEqual(Column.Parameter(sourceWorkspaceId))
						.And("TargetSchema", SysWorkspaceIdParameterName).IsEqual(Column.Parameter(targetWorkspaceId)))
				.Execute();
		}

		/// <summary>
		/// Copies entity reference rows. Both the referencing schema and the referenced schema are
		/// mapped to their target copies by UId, and a row is dropped if either is missing in the
		/// target workspace.
		/// </summary>
		private void CopyWorkspaceSchemaReferences(Guid sourceWorkspaceId, Guid targetWorkspaceId) {
			new InsertSelect(SystemUserConnection)
				.Into("SysEntitySchemaReference")
				.Set("ColumnUId", "ColumnName", "ColumnCaption", "UsageType", SysSchemaIdParameterName, "ReferenceSchemaId")
				.FromSelect(new Select(SystemUserConnection).Column("SrcSysEntitySchemaReference", "ColumnUId")
						.Column("SrcSysEntitySchemaReference", "ColumnName")
						.Column("SrcSysEntitySchemaReference", "ColumnCaption")
						.Column("SrcSysEntitySchemaReference", "UsageType")
						.Column("TargetSchema", "Id").As(SysSchemaIdParameterName)
						.Column("TargetReferenceSchema", "Id").As("ReferenceSchemaId")
					.From("SysEntitySchemaReference").As("SrcSysEntitySchemaReference")
						.InnerJoin("VwSysSchemaInWorkspace").As("SourceSchema")
							.On("SourceSchema", "Id").IsEqual("SrcSysEntitySchemaReference", SysSchemaIdParameterName)
						.InnerJoin("VwSysSchemaInWorkspace").As("TargetSchema")
							.On("TargetSchema", "UId").IsEqual("SourceSchema", "UId")
						.InnerJoin("VwSysSchemaInWorkspace").As("SourceReferenceSchema")
							.On("SourceReferenceSchema", "Id").IsEqual("SrcSysEntitySchemaReference", "ReferenceSchemaId")
						.InnerJoin("VwSysSchemaInWorkspace").As("TargetReferenceSchema")
							.On("TargetReferenceSchema", "UId").IsEqual("SourceReferenceSchema", "UId")
					.Where("SourceSchema", SysWorkspaceIdParameterName).IsEqual(Column.Parameter(sourceWorkspaceId))
						.And("TargetSchema", SysWorkspaceIdParameterName).IsEqual(Column.Parameter(targetWorkspaceId))
						.And("TargetReferenceSchema", SysWorkspaceIdParameterName).IsEqual(Column.Parameter(targetWorkspaceId)))
				.Execute();
		}

		/// <summary>
		/// Returns true only when the system entity schema is localizable and the named column is
		/// localizable too.
		/// </summary>
		private bool GetIsSystemSchemaColumnLocalizable(string schemaName, string columnName) {
			EntitySchema sourceSchema = SystemUserConnection.SystemEntitySchemaManager.GetInstanceByName(schemaName);
			if (!sourceSchema.IsLocalizable) {
				return false;
			}
			EntitySchemaColumn localizableColumn = sourceSchema.GetSchemaColumnByPath(columnName);
			return localizableColumn.IsLocalizable;
		}

		/// <summary>
		/// Skips copying when SysSchema.Caption is not localizable. Otherwise it copies every
		/// culture's caption to the target schema with the same UId.
		/// </summary>
		private void CopyWorkspaceSchemaLocalization(Guid sourceWorkspaceId, Guid targetWorkspaceId) {
			if (!GetIsSystemSchemaColumnLocalizable("SysSchema", "Caption")) {
				return;
			}
			new InsertSelect(SystemUserConnection)
				.Into("SysSchemaLcz")
				.Set("RecordId", "SysCultureId", "Caption")
				.FromSelect(new Select(SystemUserConnection).Column("TargetSchema", "Id").As("RecordId")
						.Column("SourceSchemaLcz", "SysCultureId")
						.Column("SourceSchemaLcz", "Caption")
					.From("VwSysSchemaInWorkspace").As("SourceSchema")
						.InnerJoin("VwSysSchemaInWorkspace").As("TargetSchema")
							.On("TargetSchema", "UId").IsEqual("SourceSchema", "UId")
						.InnerJoin("SysSchemaLcz").As("SourceSchemaLcz")
							.On("SourceSchemaLcz", "RecordId").IsEqual("SourceSchema", "Id")
					.Where("SourceSchema", SysWorkspaceIdParameterName).IsEqual(Column.Parameter(sourceWorkspaceId))
						.And("TargetSchema", SysWorkspaceIdParameterName).IsEqual(Column.Parameter(targetWorkspaceId)))
				.Execute();
		}

		/// <summary>
		/// Finds the target reference row with the same ColumnUId, target schema and target
		/// referenced schema, then copies the source row's caption in every culture onto it.
		/// </summary>
		private void CopyWorkspaceSchemaReferencesLocalization(Guid sourceWorkspaceId, Guid targetWorkspaceId) {
			if (!GetIsSystemSchemaColumnLocalizable("SysEntitySchemaReference", "ColumnCaption")) {
				return;
			}
			new InsertSelect(SystemUserConnection)
				.Into("SysEntitySchemaReferenceLcz")
				.Set("RecordId", "SysCultureId", "ColumnCaption")
				.FromSelect(new Select(SystemUserConnection).Column("TargetSysEntitySchemaReference", "Id").As("RecordId")
						.Column("SrcSysEntitySchemaReferenceLcz", "SysCultureId")
						.Column("SrcSysEntitySchemaReferenceLcz", "ColumnCaption")
					.From("SysEntitySchemaReference").As("SrcSysEntitySchemaReference")
						.InnerJoin("VwSysSchemaInWorkspace").As("SourceSchema")
							.On("SourceSchema", "Id").IsEqual("SrcSysEntitySchemaReference", SysSchemaIdParameterName)
						.InnerJoin("VwSysSchemaInWorkspace").As("SourceReferenceSchema")
							.On("SourceReferenceSchema", "Id").IsEqual("SrcSysEntitySchemaReference", "ReferenceSchemaId")
						.InnerJoin("VwSysSchemaInWorkspace").As("TargetSchema")
							.On("TargetSchema", "UId").IsEqual("SourceSchema", "UId")
						.InnerJoin("VwSysSchemaInWorkspace").As("TargetReferenceSchema")
							.On("TargetReferenceSchema", "UId").IsEqual("SourceReferenceSchema", "UId")
						.InnerJoin("SysEntitySchemaReference").As("TargetSysEntitySchemaReference")
							.On("TargetSysEntitySchemaReference", "ReferenceSchemaId").IsEqual("TargetReferenceSchema", "Id")
							.And("TargetSysEntitySchemaReference", SysSchemaIdParameterName).IsEqual("TargetSchema", "Id")
							.And("TargetSysEntitySchemaReference", "ColumnUId").IsEqual("SrcSysEntitySchemaReference", "ColumnUId")
						.InnerJoin("SysEntitySchemaReferenceLcz").As("SrcSysEntitySchemaReferenceLcz")
							.On("SrcSysEntitySchemaReferenceLcz", "RecordId").IsEqual("SrcSysEntitySchemaReference", "Id")
					.Where("SourceSchema", SysWorkspaceIdParameterName).IsEqual(Column.Parameter(sourceWorkspaceId))
						.And("TargetSchema", SysWorkspaceIdParameterName).IsEqual(Column.Parameter(targetWorkspaceId))
						.And("TargetReferenceSchema", SysWorkspaceIdParameterName).IsEqual(Column.Parameter(targetWorkspaceId)))
				.Execute();
		}

		/// <summary>
		/// Copies localizable values, joining SysSchema and SysPackage directly rather than the
		/// workspace view. The last condition requires the target schema to belong to the target
		/// package with the source package's UId.
		/// </summary>
		private void CopyWorkspaceSchemaResources(Guid sourceWorkspaceId, Guid targetWorkspaceId) {
			new InsertSelect(SystemUserConnection)
				.Into("SysLocalizableValue")
				.Set(SysPackageIdParameterName, SysSchemaIdParameterName, ResourceManagerNameParameterName, "SysCultureId",
					"ResourceType", "IsChanged", "Key", "Value", "ImageData")
				.FromSelect(new Select(SystemUserConnection).Column("TargetPackage", "Id")
						.Column("TargetSchema", "Id")
						.Column("SourceLocalizableValue", ResourceManagerNameParameterName)
						.Column("SourceLocalizableValue", "SysCultureId")
						.Column("SourceLocalizableValue", "ResourceType")
						.Column("SourceLocalizableValue", "IsChanged")
						.Column("SourceLocalizableValue", "Key")
						.Column("SourceLocalizableValue", "Value")
						.Column("SourceLocalizableValue", "ImageData")
					.From("SysLocalizableValue").As("SourceLocalizableValue")
						.InnerJoin("SysSchema").As("SourceSchema").On("SourceSchema", "Id")
							.IsEqual("SourceLocalizableValue", SysSchemaIdParameterName)
						.InnerJoin("SysSchema").As("TargetSchema").On("TargetSchema", "UId").IsEqual("SourceSchema", "UId")
						.InnerJoin("SysPackage").As("SourcePackage").On("SourceSchema", SysPackageIdParameterName)
							.IsEqual("SourcePackage", "Id")
						.InnerJoin("SysPackage").As("TargetPackage").On("SourcePackage", "UId").IsEqual("TargetPackage", "UId")
					.Where("SourcePackage", SysWorkspaceIdParameterName).IsEqual(Column.Parameter(sourceWorkspaceId))
						.And("TargetPackage", SysWorkspaceIdParameterName).IsEqual(Column.Parameter(targetWorkspaceId))
						.And("TargetPackage", "Id").IsEqual("TargetSchema", SysPackageIdParameterName))
				.Execute();
		}

		/// <summary>
		/// Same mapping as CopyWorkspaceSchemaResources, applied to SysPackageResourceChecksum
		/// rows; the IsChanged flag is copied unchanged.
		/// </summary>
		private void CopyWorkspacePackageResourceChecksums(Guid sourceWorkspaceId, Guid targetWorkspaceId) {
			new InsertSelect(SystemUserConnection)
				.Into("SysPackageResourceChecksum")
				.Set(SysPackageIdParameterName, SysSchemaIdParameterName, "SysCultureId", "IsChanged",
					ResourceManagerNameParameterName, ChecksumParameterName)
				.FromSelect(new Select(SystemUserConnection).Column("TargetPackage", "Id")
						.Column("TargetSchema", "Id")
						.Column("SourcePackageResourceChecksum", "SysCultureId")
						.Column("SourcePackageResourceChecksum", "IsChanged")
						.Column("SourcePackageResourceChecksum", ResourceManagerNameParameterName)
						.Column("SourcePackageResourceChecksum", ChecksumParameterName)
					.From("SysPackageResourceChecksum").As("SourcePackageResourceChecksum")
						.InnerJoin("SysSchema").As("SourceSchema").On("SourceSchema", "Id")
							.IsEqual("SourcePackageResourceChecksum", SysSchemaIdParameterName)
						.InnerJoin("SysSchema").As("TargetSchema").On("TargetSchema", "UId").IsEqual("SourceSchema", "UId")
						.InnerJoin("SysPackage").As("SourcePackage").On("SourceSchema", SysPackageIdParameterName)
							.IsEqual("SourcePackage", "Id")
						.InnerJoin("SysPackage").As("TargetPackage").On("SourcePackage", "UId").IsEqual("TargetPackage", "UId")
					.Where("SourcePackage", SysWorkspaceIdParameterName).IsEqual(Column.Parameter(sourceWorkspaceId))
						.And("TargetPackage", SysWorkspaceIdParameterName).IsEqual(Column.Parameter(targetWorkspaceId))
						.And("TargetPackage", "Id").IsEqual("TargetSchema", SysPackageIdParameterName))
				.Execute();
		}

		/// <summary>
		/// Keeps at most one change per package name: for each element info, only the first change
		/// whose ItemName equals that element's package name is added. For example, two infos for
		/// package "P" add a single change.
		/// </summary>
		private PackageStorageChangeCollection GetChangesByPackageNames(PackageStorageChangeCollection changes,
				IEnumerable<PackageElementInfo> packageElementsInfo) {
			var changesByPackages = new PackageStorageChangeCollection();
			var processedPackageNames = new HashSet<string>();
			foreach (PackageElementInfo packageElementInfo in packageElementsInfo) {
				foreach (PackageStorageChange change in changes) {
					string changePackageName = packageElementInfo.PackageName;
					if (change.ItemName == changePackageName && processedPackageNames.Add(changePackageName)) {
						changesByPackages.Add(change);
					}
				}
			}
			return changesByPackages;
		}

		/// <summary>
		/// Returns the descriptor collection of a package that matches the element type; other
		/// types throw UnsupportedTypeException.
		/// </summary>
		private IEnumerable<Descriptor> GetPackageElements(PackageStorageObjectType elementType, Package package) {
			switch (elementType) {
				case PackageStorageObjectType.Schema:
					return package.Schemas;
				case PackageStorageObjectType.Assembly:
					return package.ReferenceAssemblies;
				case PackageStorageObjectType.SqlScript:
					return package.SqlScripts;
				case PackageStorageObjectType.SchemaData:
					return package.PackageData;
				default:
					throw new UnsupportedTypeException(elementType.ToString());
			}	
		}

		/// <summary>
		/// Besides returning info for elements whose UId is listed, it sets every other element of
		/// that type in every package to NotChanged. The passed storage is therefore changed as a
		/// side effect.
		/// </summary>
		private ICollection<PackageElementInfo> SpecifyRollbackPackageElements(PackageStorage packageStorage,
				IEnumerable<Guid> elementUIds, PackageStorageObjectType elementType) {
			ICollection<PackageElementInfo> elementInfoCollection = new Collection<PackageElementInfo>();
			foreach (Package package in packageStorage.Packages) {
				IEnumerable<Descriptor> packageElements = GetPackageElements(elementType, package);
				foreach (Descriptor element in packageElements) {
					if (elementUIds.Contains(element.UId)) {
						var elementInfo = new PackageElementInfo(element.Name, package.Name) {
							Type = elementType
						};
						elementInfoCollection.Add(elementInfo);
					} else {
						element.State = PackageStorageObjectState.NotChanged;
					}
				}
			}
			return elementInfoCollection;
		}

		/// <summary>
		/// Sets the lock value once, then runs the by-name update per element. The update only
		/// matches rows whose package name and element name equal the info's values within
		/// WorkspaceId.
		/// </summary>
		private void SetPackageElementsIsLockedStatus(IEnumerable<PackageElementInfo> packageElementsInfo, Update update, bool isLocked) {
			using (DBExecutor dbExecutor = SystemUserConnection.EnsureDBConnection()) {
				var queryParameters = update.Parameters;
				queryParameters.GetByName(IsLockedParameterName).Value = isLocked;
				QueryParameter packageNameParameter = queryParameters.GetByName(SysPackageNameParameterName);
				QueryParameter packageElementNameParameter = queryParameters.GetByName(PackageElementNameParameterName);
				foreach (PackageElementInfo packageElementInfo in packageElementsInfo) {
					packageNameParameter.Value = packageElementInfo.PackageName;
					packageElementNameParameter.Value = packageElementInfo.ElementName;
					update.Execute(dbExecutor);
				}
			}
		}

		/// <summary>
		/// Matches one element by package name and element name within WorkspaceId. isChangedOnly
		/// adds an IsChanged = true condition, so unchanged elements keep their lock state.
		/// </summary>
		private Update BuildPackageElementIsLockedStatusUpdate(string packageElementTableName, bool isChangedOnly) {
			Query subSelect = new Select(SystemUserConnection).Column(Column.Const(null))
				.From("SysPackage")
				.Where("SysPackage", SysWorkspaceIdParameterName).IsEqual(Column.Parameter(WorkspaceId))
					.And("SysPackage", "Id").IsEqual(packageElementTableName, SysPackageIdParameterName)
					.And("SysPackage", "Name").IsEqual(new QueryParameter(SysPackageNameParameterName, null))
					.And(packageElementTableName, "Name").IsEqual(new QueryParameter(PackageElementNameParameterName, null));
			if (isChangedOnly) {
				subSelect.And(packageElementTableName, "IsChanged").IsEqual(Column.Parameter(true));
			}
			var update = new Update(SystemUserConnection, packageElementTableName)
				.Set(IsLockedParameterName, new QueryParameter(IsLockedParameterName, null))
				.Where().Exists(subSelect) as Update;
			return update;
		}

		/// <summary>
		/// These wrappers build a fresh query per call instead of caching it, because isChangedOnly
		/// changes the query's shape.
		/// </summary>
		private Update CreateSchemaIsLockedStatusUpdate(bool isChangedOnly) {
			var update = BuildPackageElementIsLockedStatusUpdate("SysSchema", isChangedOnly);
			update.InitializeParameters();
			return update;
		}

		private Update CreateAssemblyIsLockedStatusUpdate(bool isChangedOnly) {
			var update = BuildPackageElementIsLockedStatusUpdate("SysPackageReferenceAssembly", isChangedOnly);
			update.InitializeParameters();
			return update;
		}

		private Update CreateSqlScriptIsLockedStatusUpdate(bool isChangedOnly) {
			var update = BuildPackageElementIsLockedStatusUpdate("SysPackageSqlScript", isChangedOnly);
			update.InitializeParameters();
			return update;
		}

		private Update CreateSchemaDataIsLockedStatusUpdate(bool isChangedOnly) {
			var update = BuildPackageElementIsLockedStatusUpdate("SysPackageSchemaData", isChangedOnly);
			update.InitializeParameters();
			return update;
		}

		/// <summary>
		/// Returns the text before the first dot, for example "Contact" from "Contact.MyPkg.cs".
		/// </summary>
		private string GetSchemaName(string fileName) {
			string[] items = fileName.Split('.');
			if (!items.IsNotEmpty()) {
				throw new ArgumentMismatchItemsCountException("fileName");
			}
			return items[0];
		}

		/// <summary>
		/// Joins the first and last dot-separated parts, for example "Contact.MyPkg.cs" gives
		/// "Contact.cs". A name without a dot has one part and throws.
		/// </summary>
		private string GetSchemaSourceName(string fileName) {
			string[] items = fileName.Split('.');
			if (items.Length < 2) {
				throw new ArgumentMismatchItemsCountException("fileName");
			}
			return $"{items[0]}.{items[items.Length - 1]}";
		}

		/// <summary>
		/// Throws ArgumentMismatchItemsCountException when the name does not match the package
		/// regex.
		/// </summary>
		private string GetSchemaPackageName(string fileName) {
			Match match = _regexPackageName.Match(fileName);
			if (match.Success) {
				return match.Groups["package"].Value;
			} else {
				throw new ArgumentMismatchItemsCountException(
					new LocalizableString("DorraVex.Core", "WorkspaceUtilities.Exception.InvalidSchemaFileName"));
			}
		}

		/// <summary>
		/// Fills the SysPackageId parameter of a cached query and runs it on the given executor, so
		/// it joins that executor's transaction.
		/// </summary>
		private void ExecutePackageUpdate(Update update, DBExecutor dbExecutor, Guid packageId) {
			update.Parameters.GetByName(SysPackageIdParameterName).Value = packageId;
			update.Execute(dbExecutor);
		}

		/// <summary>
		/// Looks up each UId with the given finder and clears both the user-modified flag and the
		/// lock flag on the descriptor it returns.
		/// </summary>
		private void SetElementsNotChangedState(IEnumerable<Guid> changedElementUIds, Func<Guid, Descriptor> method) {
			foreach (Guid changedSchemaUId in changedElementUIds) {
				Descriptor schema = method(changedSchemaUId);
				schema.IsModifiedByUser = false;
				schema.IsLocked = false;
			}
		}

		/// <summary>
		/// Chooses the package's finder that matches the element type; other types throw
		/// UnsupportedTypeException.
		/// </summary>
		private void SetElementsNotChangedState(Package package, IEnumerable<Guid> changedElementUIds, PackageStorageObjectType elementsType) {
			switch (elementsType) {
			case PackageStorageObjectType.Schema:
				SetElementsNotChangedState(changedElementUIds, package.FindSchemaByUId);
				break;
			case PackageStorageObjectType.Assembly:
				SetElementsNotChangedState(changedElementUIds, package.FindReferenceAssemblyByUId);
				break;
			case PackageStorageObjectType.SchemaData:
				SetElementsNotChangedState(changedElementUIds, package.FindPackageSchemaDataByUId);
				break;
			case PackageStorageObjectType.SqlScript:
				SetElementsNotChangedState(changedElementUIds, package.FindSqlScriptByUId);
				break;
			default:
				throw new UnsupportedTypeException(elementsType.ToString());
			}
		}

		/// <summary>
		/// Clears change flags and then lock flags for the whole workspace, each step in its own
		/// transaction.
		/// </summary>
		private void ClearDBStatuses() {
			ClearIsChangedStatus();
			ClearIsLockedStatus();
		}

		/// <summary>
		/// Does nothing unless regeneration was requested. It then installs associated data for the
		/// storage's modified schemas, and with the OData back-reference feature on it also
		/// regenerates extra sources for deleted schema references.
		/// </summary>
		private void RegenerateSchemaSources(PackageDBStorage dbStorage, bool regenerateSchemaSources) {
			if (regenerateSchemaSources) {
				dbStorage.PackageInstallOptions.RegenerateSchemaSources = true;
				dbStorage.InstallUtilities.InstallSchemasAssociatedData(dbStorage.ModifiedSchemas,
					dbStorage.PackageInstallOptions.ContinueIfError);
				if (GlobalAppSettings.FeatureUseODataV4BackRefProperties) {
					dbStorage.InstallUtilities
						.GenerateSchemaAdditionalSources(dbStorage.DeletedSchemaReferences,
							dbStorage.PackageInstallOptions.ContinueIfError);
				}
			}
		}

		/// <summary>
		/// Localization packages and the custom package count as unrevertable: they are not loaded
		/// from source control, and ComposeStorages forces them to NotChanged.
		/// </summary>
		private bool GetIsPackageUnreverteable(Package package) {
			return package.InstallType == SysPackageInstallType.Localization || package.IsCustom;
		}

		/// <summary>
		/// Returns false at once when the database storage has no packages. Otherwise it loads
		/// every revertable package into the source-control storage by name, version and repository
		/// and reports whether anything was loaded.
		/// </summary>
		private bool GetAreStoragesLoaded(PackageSourceControlStorage sourceControlStorage, PackageDBStorage dbStorage) {
			IEnumerable<Package> changedPackages = dbStorage.Packages;
			if (changedPackages.IsNullOrEmpty()) {
				return false;
			}
			foreach (Package package in changedPackages) {
				if (!GetIsPackageUnreverteable(package)) {
					sourceControlStorage.Load(package.Name, package.PackageVersion, package.RepositoryId);
				}
			}
			return !sourceControlStorage.Packages.IsNullOrEmpty();
		}

		/// <summary>
		/// Resets modified and locked flags in both storages before composing, so composing alone
		/// decides what changed. Unrevertable packages are then set to NotChanged, overriding
		/// whatever state the composer gave them.
		/// </summary>
		private void ComposeStorages(PackageSourceControlStorage sourceControlStorage, PackageDBStorage dbStorage) {
			PackageUtilities.SetPackagesNotModifiedAndUnlocked(dbStorage);
			PackageUtilities.SetPackagesNotModifiedAndUnlocked(sourceControlStorage);
			PackageStorageComposer.Compose(sourceControlStorage, dbStorage, false);
			PackageUtilities.SetPackageStateByCondition(dbStorage, PackageStorageObjectState.NotChanged, GetIsPackageUnreverteable);
		}

		/// <summary>
		/// Replaces the storage's install options with one that turns off schema-source
		/// regeneration. CleanUpDBWorkspace decides about regeneration after the save through
		/// RegenerateSchemaSources.
		/// </summary>
		private void SaveStorage(PackageDBStorage dbStorage, IPackageContentProvider provider) {
			dbStorage.PackageInstallOptions = new PackageInstallOptions(_appConnection) {
				RegenerateSchemaSources = false
			};
			dbStorage.Save(provider);
		}

		/// <summary>
		/// Collects each package's working-copy path and unlocks all of them in a single call to
		/// the source-control manager.
		/// </summary>
		private void UnlockPackagesInSourceControl(ISourceControlManager sourceControlManager, IEnumerable<Package> packages) {
			ICollection<string> relativeUris = new Collection<string>();
			foreach (Package package in packages) {
				string packageWorkingCopyPath = SourceControlPathUtilities.GetPackageWorkingCopyPath(Workspace.PackageCopyPath, package.Name);
				relativeUris.Add(packageWorkingCopyPath);
			}
			sourceControlManager.UnlockContent(relativeUris);
		}

		private Uri GetPackageUri(Uri basePackageUri, string packageName, string packageVersion) {
			return PackageUriGeneratorFactory.CreateInstance().GetPackageUri(basePackageUri, packageName, packageVersion);
		}

		/// <summary>
		/// Updates the checksum of a schema chosen by UId, limited to packages of the given
		/// workspace. The checksum parameter is typed as short text, and callers reuse both
		/// parameter objects across rows.
		/// </summary>
		private Update BuildSchemasChecksumsUpdate(UserConnection userConnection, Guid workspaceId) {
			var checksumParameter = new QueryParameter(SysSchemaChecksumParameterName, null) {
				ValueType = userConnection.DataValueTypeManager.GetDataValueTypeByType(typeof(ShortTextDataValueType))
			};
			var schemaUIdParameter = new QueryParameter(SysSchemaUIdParameterName, null);
			var update = new Update(userConnection, "SysSchema")
						.Set(ChecksumParameterName, checksumParameter)
						.Where("UId").IsEqual(schemaUIdParameter)
						.And(SysPackageIdParameterName).In(new Select(userConnection).Column("Id").From("SysPackage")
							.Where(SysWorkspaceIdParameterName).IsEqual(Column.Parameter(workspaceId))) as Update;
			update.InitializeParameters();
			return update;
		}

		/// <summary>
		/// Appends the UIds of schema-type items of one package change to the list.
		/// </summary>
		private void GetSchemasUIdsFromPackageChange(List<Guid> changedSchemas, PackageStorageChange packageStorageChange) {
			changedSchemas.AddRange(packageStorageChange.Items
				.Where(change => change.ItemType == PackageStorageObjectType.Schema).Select(change => change.UId));
		}

		/// <summary>
		/// Gathers the UIds of changed schemas from all changes, then maps those UIds to checksums
		/// taken from the storage's first package only. Schemas of other packages in the storage
		/// are not looked at.
		/// </summary>
		private Dictionary<Guid, string> GetPackageSchemasChecksum(PackageStorageChangeCollection packageStorageChanges, PackageStorage storage) {
			List<Guid> changedSchemas = new List<Guid>();
			foreach (PackageStorageChange packageStorageChange in packageStorageChanges) {
				GetSchemasUIdsFromPackageChange(changedSchemas, packageStorageChange);
			}
			
			Dictionary<Guid, string> result = new Dictionary<Guid, string>();

			// Loads the storage here, so callers pass an unloaded storage and get it loaded as a
			// side effect.
			storage.Load();
			IEnumerable<Package> storagePackages = storage.Packages;
			if (storagePackages.IsNotEmpty()) {
				Package firstPackage = storagePackages.First();
				IEnumerable<SchemaDescriptor> schemasDescriptors = firstPackage.Schemas;
				foreach (SchemaDescriptor schemaDescriptor in schemasDescriptors) {
					Guid schemaUId = schemaDescriptor.UId;
					if (changedSchemas.Contains(schemaUId)) {
						result.Add(schemaUId, schemaDescriptor.Checksum);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// A schema resource matches on name, manager name and culture name. Every matching
		/// checksum is returned.
		/// </summary>
		private IEnumerable<string> GetChangedSchemaResourceChecksum(PackageStorageChange changedResource, IEnumerable<SchemaResourceDescriptor> schemaResources) {
			return schemaResources
				.Where(resources => resources.Name == changedResource.ItemName
						&& resources.ManagerName == changedResource.ManagerName
						&& resources.CultureName == changedResource.CultureName)
				.Select(resources => resources.Checksum);
		}

		/// <summary>
		/// Core resources have no manager, so only name and culture name are compared.
		/// </summary>
		private IEnumerable<string> GetChangedCoreResourceChecksum(PackageStorageChange changedResource, IEnumerable<CoreResourceDescriptor> coreResources) {
			return coreResources
				.Where(resources => resources.Name == changedResource.ItemName
						&& resources.CultureName == changedResource.CultureName)
				.Select(resources => resources.Checksum);
		}

		/// <summary>
		/// Uses the storage's first package and returns the first matching checksum, or an empty
		/// string when none matches.
		/// </summary>
		private string GetChangedResourceChecksum(PackageStorageChange changedResource, PackageStorage storage) {
			Package package = storage.Packages.First();
			IEnumerable<string> checksum = changedResource.ItemType == PackageStorageObjectType.SchemaLocalizableString 
						? GetChangedSchemaResourceChecksum(changedResource, package.SchemaResources)
						: GetChangedCoreResourceChecksum(changedResource, package.CoreResources);
			if (!checksum.IsEmpty()) {
				return checksum.First();
			}
			return String.Empty;
		}

		/// <summary>
		/// Finds the Id of a non-extending schema by name and manager name in the workspace given
		/// by a parameter. Its parameter names are shared with the update or insert that embeds it.
		/// </summary>
		private Select GetSchemaIdSelect() {
			Select schemaIdSelect = new Select(SystemUserConnection).Column("SysSchema", "Id").From("SysSchema")
				.InnerJoin("SysPackage")
				.On("SysPackage", "Id").IsEqual("SysSchema", SysPackageIdParameterName)
				.Where("SysSchema", "Name").IsEqual(new QueryParameter(SysSchemaNameParameterName, null))
				.And("SysSchema", SchemaManagerNameParameterName).IsEqual(new QueryParameter(SchemaManagerNameParameterName, null))
				.And("SysSchema", "ExtendParent").IsEqual(Column.Parameter(false))
				.And("SysPackage", SysWorkspaceIdParameterName).IsEqual(new QueryParameter(SysWorkspaceIdParameterName, null)) as Select;
			return schemaIdSelect;
		}

		/// <summary>
		/// Finds a package Id by UId and workspace id, both given as parameters. It is embedded as
		/// a subquery, so the outer query's SetParameterValue calls fill it.
		/// </summary>
		private Select GetPackageIdSelect() {
			Select select = new Select(SystemUserConnection).Column("Id").From("SysPackage")
				.Where("UId").IsEqual(new QueryParameter(SysPackageUIdParameterName, null))
					.And(SysWorkspaceIdParameterName).IsEqual(new QueryParameter(SysWorkspaceIdParameterName, null)) as Select;
			return select;
		}

		/// <summary>
		/// Sets ModifiedOn, ModifiedById and Checksum on the row whose package, culture and
		/// resource manager match.
		/// </summary>
		private void InitializeCoreResourceChecksumUpdate() {
			Select packageIdSelect = GetPackageIdSelect();
			_coreResourceChecksumUpdate = new Update(SystemUserConnection, "SysPackageResourceChecksum")
				.Set(ModifiedOnParameterName, new QueryParameter(ModifiedOnParameterName, null))
				.Set(ModifiedByIdParameterName, new QueryParameter(ModifiedByIdParameterName, null))				
				.Set(ChecksumParameterName, new QueryParameter(ChecksumParameterName, null))
				.Where(SysPackageIdParameterName).IsEqual(packageIdSelect)
				.And("SysCultureId").IsEqual(new QueryParameter(CultureIdParameterName, null))
				.And(ResourceManagerNameParameterName).IsEqual(new QueryParameter(ResourceManagerNameParameterName, null)) as Update;
			_coreResourceChecksumUpdate.InitializeParameters();
		}

		/// <summary>
		/// Keys on package, culture and schema id (from the non-extending schema lookup). Unlike
		/// the core variant, it has no resource-manager condition.
		/// </summary>
		private void InitializeSchemaResourceChecksumUpdate() {
			Select packageIdSelect = GetPackageIdSelect();
			Select schemaIdSelect = GetSchemaIdSelect();
			_schemaResourceChecksumUpdate = new Update(SystemUserConnection, "SysPackageResourceChecksum")
				.Set(ModifiedOnParameterName, new QueryParameter(ModifiedOnParameterName, null))
				.Set(ModifiedByIdParameterName, new QueryParameter(ModifiedByIdParameterName, null))
				.Set(ChecksumParameterName, new QueryParameter(ChecksumParameterName, null))
				.Where(SysPackageIdParameterName).IsEqual(packageIdSelect)
				.And("SysCultureId").IsEqual(new QueryParameter(CultureIdParameterName, null))
				.And(SysSchemaIdParameterName).IsEqual(schemaIdSelect) as Update;
			_schemaResourceChecksumUpdate.InitializeParameters();
		}

		/// <summary>
		/// CreatedOn and CreatedById reuse the ModifiedOn and ModifiedById parameters, so a new row
		/// gets the same values for creation and modification.
		/// </summary>
		private void InitializeCoreResourceChecksumInsert() {
			Select packageIdSelect = GetPackageIdSelect();
			_coreResourceChecksumInsert = new Insert(SystemUserConnection)
				.Into("SysPackageResourceChecksum")
				.Set("CreatedOn", new QueryParameter(ModifiedOnParameterName, null))
				.Set("CreatedById", new QueryParameter(ModifiedByIdParameterName, null))
				.Set(ModifiedOnParameterName, new QueryParameter(ModifiedOnParameterName, null))
				.Set(ModifiedByIdParameterName, new QueryParameter(ModifiedByIdParameterName, null))		
				.Set(ChecksumParameterName, new QueryParameter(ChecksumParameterName, null))				
				.Set("SysCultureId", new QueryParameter(CultureIdParameterName, null))										
				.Set(ResourceManagerNameParameterName, new QueryParameter(ResourceManagerNameParameterName, null))																
				.Set(SysPackageIdParameterName, packageIdSelect);
			_coreResourceChecksumInsert.InitializeParameters();
		}

		/// <summary>
		/// The schema insert fills SysSchemaId from the schema lookup and leaves the
		/// resource-manager column unset.
		/// </summary>
		private void InitializeSchemaResourceChecksumInsert() {
			Select packageIdSelect = GetPackageIdSelect();
			Select schemaIdSelect = GetSchemaIdSelect();
			_schemaResourceChecksumInsert = new Insert(SystemUserConnection)
				.Into("SysPackageResourceChecksum")
				.Set("CreatedOn", new QueryParameter(ModifiedOnParameterName, null))
				.Set("CreatedById", new QueryParameter(ModifiedByIdParameterName, null))				
				.Set(ModifiedOnParameterName, new QueryParameter(ModifiedOnParameterName, null))
				.Set(ModifiedByIdParameterName, new QueryParameter(ModifiedByIdParameterName, null))		
				.Set(ChecksumParameterName, new QueryParameter(ChecksumParameterName, null))				
				.Set("SysCultureId", new QueryParameter(CultureIdParameterName, null))								
				.Set(SysSchemaIdParameterName, schemaIdSelect)
				.Set(SysPackageIdParameterName, packageIdSelect);
			_schemaResourceChecksumInsert.InitializeParameters();
		}

		/// <summary>
		/// Upserts the checksum of one changed resource for the storage's first package. Removed
		/// resources and cultures the provider cannot resolve (empty id) are skipped without
		/// writing.
		/// </summary>
		private void SaveChangedResourceChecksumInDb(UserConnection userConnection, PackageStorageChange changedResource, PackageStorage storage) {
			if (changedResource.Type == PackageStorageObjectState.Removed) {
				return;
			}
			string checksum = GetChangedResourceChecksum(changedResource, storage);
			Guid cultureId = AppCultureProvider.GetCultureIdByName(changedResource.CultureName);
			if (GuidUtilities.IsEmpty(cultureId)) {
				return;
			}
			// Schema strings use the schema queries and are keyed by schema name and manager name.
			// Core strings use the core queries, with ItemName as the resource manager name.
			Update update = changedResource.ItemType == PackageStorageObjectType.SchemaLocalizableString 
						? SchemaResourceChecksumUpdate : CoreResourceChecksumUpdate;
			if (changedResource.ItemType == PackageStorageObjectType.SchemaLocalizableString) {
				update.SetParameterValue(SysSchemaNameParameterName, changedResource.ItemName);
				update.SetParameterValue(SchemaManagerNameParameterName, changedResource.ManagerName);
			}
			if (changedResource.ItemType == PackageStorageObjectType.CoreLocalizableString) {
				update.SetParameterValue(ResourceManagerNameParameterName, changedResource.ItemName);
			}
			SysUserInfo currentUser = userConnection.CurrentUser;
			update.SetParameterValue(ModifiedOnParameterName, currentUser.GetCurrentDateTime());
			update.SetParameterValue(ModifiedByIdParameterName, currentUser.ContactId);
			update.SetParameterValue(SysWorkspaceIdParameterName, userConnection.Workspace.Id);
			update.SetParameterValue(SysPackageUIdParameterName, storage.Packages.First().UId);
			update.SetParameterValue(ChecksumParameterName, checksum);
			update.SetParameterValue(CultureIdParameterName, cultureId);
			// Execute returning 0 means no row matched, so the same values are written through the
			// matching insert. For example, a first-time checksum for culture X inserts one row,
			// and later calls update it.
			if (update.Execute() == 0) {
				Insert insert = changedResource.ItemType == PackageStorageObjectType.SchemaLocalizableString
						? SchemaResourceChecksumInsert : CoreResourceChecksumInsert;
				if (changedResource.ItemType == PackageStorageObjectType.SchemaLocalizableString) {
					insert.SetParameterValue(SysSchemaNameParameterName, changedResource.ItemName);
					insert.SetParameterValue(SchemaManagerNameParameterName, changedResource.ManagerName);
				}
				if (changedResource.ItemType == PackageStorageObjectType.CoreLocalizableString) {
					insert.SetParameterValue(ResourceManagerNameParameterName, changedResource.ItemName);	
				}
				insert.SetParameterValue(ModifiedOnParameterName, currentUser.GetCurrentDateTime());
				insert.SetParameterValue(ModifiedByIdParameterName, currentUser.ContactId);
				insert.SetParameterValue(SysWorkspaceIdParameterName, userConnection.Workspace.Id);	
				insert.SetParameterValue(SysPackageUIdParameterName, storage.Packages.First().UId);
				insert.SetParameterValue(ChecksumParameterName, checksum);
				insert.SetParameterValue(CultureIdParameterName, cultureId);
				insert.Execute();
			}
		}

		/// <summary>
		/// Stamps the package's ModifiedOn with UTC time from the overridable GetDateTimeProvider.
		/// </summary>
		private void UpdatePackageModificationDate(Guid packageId) {
			DateTimeProvider dtProvider = GetDateTimeProvider();
			var update = new Update(SystemUserConnection, "SysPackage")
				.Set(ModifiedOnParameterName, Column.Parameter(dtProvider.UtcNow))
				.Where("Id").IsEqual(Column.Parameter(packageId)) as Update;
			update.Execute();
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Returns UId-to-name pairs of Development packages in the connection's workspace whose
		/// Maintainer equals the connection's Maintainer, ordered by name. The query is distinct
		/// over UId and Name.
		/// </summary>
		internal static Dictionary<Guid, string> GetAvailablePackages(UserConnection userConnection) {
			var availablePackages = new Dictionary<Guid, string>();
			var packageSelect = new EntitySchemaQuery(userConnection.SystemEntitySchemaManager, "SysPackage") {
				IsDistinct = true
			};
			packageSelect.AddColumn("UId");
			packageSelect.AddColumn("Name").OrderByAsc();
			packageSelect.Filters.Add(packageSelect.CreateFilterWithParameters(FilterComparisonType.Equal,
					"Maintainer", userConnection.Maintainer));
			packageSelect.Filters.Add(packageSelect.CreateFilterWithParameters(FilterComparisonType.Equal,
					"InstallType", SysPackageInstallType.Development));
			packageSelect.Filters.Add(packageSelect.CreateFilterWithParameters(FilterComparisonType.Equal,
					"SysWorkspace", userConnection.Workspace.Id));
			foreach (Entity package in packageSelect.GetEntityCollection(userConnection)) {
				Guid packageUId = package.GetTypedColumnValue<Guid>("UId");
				string packageName = package.GetTypedColumnValue<string>("Name");
				availablePackages.Add(packageUId, packageName);
			}
			return availablePackages;
		}

		/// <exclude/>
		internal static Guid ForceGetCurrentPackageUId(UserConnection userConnection) {
			// With the settings engine, a missing or unavailable current package is replaced by
			// the custom package. The setting definition is created first if needed, then its
			// default value is stored.
			if (GlobalAppSettings.FeatureUseSysSettingsEngine) {
				Guid currentPackageUId = SysSettings.GetDefValue(userConnection, CurrentPackageIdSettingsCode, Guid.Empty);
				// An empty value or a package outside GetAvailablePackages both count as unusable
				// and lead to the same fallback.
				if (currentPackageUId.Equals(Guid.Empty) || !IsPackageAvailable(userConnection, currentPackageUId)) {
					CreateCurrentPackageIdSettingsIfNeed(userConnection);
					currentPackageUId = ForceGetCustomPackageUId(userConnection);
					SysSettings.SetDefValue(userConnection, CurrentPackageIdSettingsCode, currentPackageUId);
				}
				return currentPackageUId;
			} else {
				// Without the settings engine, the raw setting value is parsed as a Guid when
				// present and non-null; otherwise the fallback path runs.
				Guid currentPackageUId = Guid.Empty;
				if (SysSettings.TryGetValue(userConnection, CurrentPackageIdSettingsCode, out object currentPackageIdValue) &&
						currentPackageIdValue != null) {
					currentPackageUId = Guid.Parse(currentPackageIdValue.ToString());
				}
				var availablePackages = GetAvailablePackages(userConnection);
				// In the fallback the custom package UId becomes the setting's default value. The
				// setting record is created with lookup type and non-cacheable flags only when no
				// record with this code exists.
				if (currentPackageUId.IsEmpty() || !availablePackages.ContainsKey(currentPackageUId)) {
					Guid customPackageUId = ForceGetCustomPackageUId(userConnection);
					var currentPackageIdSetting = new SysSettings(userConnection);
					if (!currentPackageIdSetting.FetchFromDB("Code", CurrentPackageIdSettingsCode)) {
						currentPackageIdSetting.SetDefColumnValues();
						currentPackageIdSetting.Code = CurrentPackageIdSettingsCode;
						currentPackageIdSetting.Name = new LocalizableString("DorraVex.Core", "LocalizedStrings.CurrentPackageIdSettingName");
						currentPackageIdSetting.ValueTypeName = "Lookup";
						currentPackageIdSetting.IsPersonal = false;
						currentPackageIdSetting.IsCacheable = false;
						// Parsing ignores case, so this value equals _sysPackagesSchemaUId.
						var sysPackageUId = new Guid("95c5a559-0f91-4d4f-b0b3-62d226875916");
						currentPackageIdSetting.ReferenceSchemaUId = sysPackageUId;
					}
					currentPackageIdSetting.DefValue = customPackageUId;
					currentPackageIdSetting.Save();
					currentPackageUId = customPackageUId;
				}
				return currentPackageUId;
			}
		}

		/// <exclude/>
		internal static Collection<PackageElementInfo> BuildPackageElementInfoCollection(string packageName,
			Dictionary<PackageStorageObjectType, IEnumerable<string>> packageElementNames) {
			// Flattens a type-to-names map into one info per name, all with the given package
			// name. For example, {Schema: [A, B], SqlScript: [S]} gives three entries.
			var elementInfoCollection = new Collection<PackageElementInfo>();
			foreach (KeyValuePair<PackageStorageObjectType, IEnumerable<string>> pair in packageElementNames) {
				foreach (string elementName in pair.Value) {
					var elementInfo = new PackageElementInfo {
						ElementName = elementName,
						PackageName = packageName,
						Type = pair.Key
					};
					elementInfoCollection.Add(elementInfo);
				}
			}
			return elementInfoCollection;
		}

		/// <exclude/>
		internal static Guid GetCustomPackageUId(UserConnection userConnection) {
			// Both helpers delegate to a new PackageDBProvider for the connection.
			return CreatePackageProvider(userConnection).GetCustomPackageUId();
		}

		/// <exclude/>
		internal static Guid GetCustomPackageId(UserConnection userConnection) {
			return CreatePackageProvider(userConnection).GetCustomPackageId();
		}

		/// <exclude/>
		internal static void RemoveDependenceOnCustomPackage(UserConnection userConnection, IEnumerable<Guid> packageIds) {
			// An empty sequence does nothing. Otherwise it deletes the custom package's
			// dependencies on the given packages and then rebuilds the package hierarchy of the
			// workspace.
			if (packageIds.Any()) {
				Guid workspaceId = userConnection.Workspace.Id;
				Guid customPackageId = CreatePackageProvider(userConnection).GetCustomPackageId();

				new Delete(userConnection)
					.From("SysPackageDependency")
					.Where("DependOnPackageId").In(Column.Parameters(packageIds))
						.And(SysPackageIdParameterName).IsEqual(Column.Parameter(customPackageId))
				.Execute();
				var packageHierarchyManager = new PackageHierarchyManager(userConnection, workspaceId);
				packageHierarchyManager.UpdatePackageHierarchy();
			}
		}

		/// <exclude/>
		internal static bool CheckPackageChangedElementsExist(UserConnection userConnection, Guid packageId) {
			// Counts the package row only when at least one of its schemas, SQL scripts, schema
			// data or assemblies has IsChanged set. The subqueries correlate through the "Package"
			// alias used here.
			Select select = new Select(userConnection)
					.Column(Func.Count("Package", "Id"))
				.From("SysPackage").As("Package")
				.Where("Package", "Id").IsEqual(Column.Parameter(packageId))
					.And().OpenBlock(string.Empty)
					.Exists(GetChangedPackageElementSelect(userConnection, "SysSchema"))
					.Or().Exists(GetChangedPackageElementSelect(userConnection, "SysPackageSqlScript"))
					.Or().Exists(GetChangedPackageElementSelect(userConnection, "SysPackageSchemaData"))
					.Or().Exists(GetChangedPackageElementSelect(userConnection, "SysPackageReferenceAssembly"))
					.CloseBlock() as Select;
			// A count above zero means the package exists and has at least one changed element.
			return select.ExecuteScalar<int>() > 0;
		}

		/// <exclude/>
		internal static QueryCase CreateQueryCaseIsPackagesElementsChanged(UserConnection userConnection) {
			// Builds CASE WHEN EXISTS(changed schema) THEN true ... ELSE false across the four
			// element tables. It must be used in a query over an unaliased SysPackage.
			var queryCase = new QueryCase();
			AddQueryConditionToSysPackageQueryCase(userConnection, queryCase, "SysSchema");
			AddQueryConditionToSysPackageQueryCase(userConnection, queryCase, "SysPackageSqlScript");
			AddQueryConditionToSysPackageQueryCase(userConnection, queryCase, "SysPackageReferenceAssembly");
			AddQueryConditionToSysPackageQueryCase(userConnection, queryCase, "SysPackageSchemaData");
			queryCase.ElseExpression = Column.Parameter(false);
			return queryCase;
		}

		/// <exclude/>
		internal static void SetPackageInstallType(UserConnection userConnection, Guid workspaceId,
				IEnumerable<Package> packages, SysPackageInstallType packageInstallType) {
			// Updates only packages of the given workspace whose UId is among the passed packages.
			var packageUIds = packages.Select(package => package.UId);
			new Update(userConnection, "SysPackage")
				.Set("InstallType", Column.Parameter(packageInstallType))
				.Where("UId").In(Column.Parameters(packageUIds))
					.And(SysWorkspaceIdParameterName).IsEqual(Column.Parameter(workspaceId))
				.Execute();
		}

		/// <exclude/>
		internal static IList<Guid> GetPackageUIdsByIds(UserConnection userConnection, params Guid[] packageIds) {
			// Selects UIds for the given Ids with no workspace filter. Ids that are not found are
			// simply missing from the result, and the row order is left to the database.
			var select = new Select(userConnection).Column("UId")
				.From("SysPackage")
				.Where("Id").In(Column.Parameters(packageIds)) as Select;
			var result = new List<Guid>();
			using (userConnection.EnsureDBConnection()) {
				select.ExecuteReader(reader => {
					result.Add(reader.GetColumnValue<Guid>("UId"));
				});
			}
			return result;
		}

		/// <exclude/>
		internal static IEnumerable<Guid> GetPackageHierarchyUIdsByUId(UserConnection userConnection, Guid packageUId) {
			// Converts the UId to an Id (throws if it is not in the workspace), walks the
			// dependency hierarchy by Id, then converts the result back to UIds.
			Guid packageId = GetPackageIdByUId(packageUId, userConnection);
			IEnumerable<Guid> packageHierarchyIds = GetPackageHierarchyIdsById(userConnection, packageId, userConnection.Workspace.Id);
			IList<Guid> packageHierarchyUIds = GetPackageUIdsByIds(userConnection, packageHierarchyIds.ToArray());
			return packageHierarchyUIds;
		}

		/// <exclude/>
		internal static Guid FindAssemblyIdByUId(Guid uid, UserConnection userConnection) {
			// Returns the Id of the first assembly in the connection's workspace with this UId, or
			// Guid.Empty when there is none.
			var select = new Select(userConnection).Column("SysPackageReferenceAssembly", "Id")
				.From("SysPackageReferenceAssembly")
					.InnerJoin("SysPackage").On("SysPackage", "Id").IsEqual("SysPackageReferenceAssembly", SysPackageIdParameterName)
				.Where("SysPackageReferenceAssembly", "UId").IsEqual(Column.Parameter(uid))
					.And("SysPackage", SysWorkspaceIdParameterName).IsEqual(Column.Parameter(userConnection.Workspace.Id)) as Select;
			using (DBExecutor dbExecutor = userConnection.EnsureDBConnection())
			using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
				if (reader.Read()) {
					return reader.GetColumnValue<Guid>("Id");
				}
			}
			return Guid.Empty;
		}

		/// <exclude/>
		internal static Guid GetAssemblyIdByUId(Guid uid, UserConnection userConnection) {
			// Throwing variant: turns Guid.Empty from the Find method into ItemNotFoundException.
			Guid id = FindAssemblyIdByUId(uid, userConnection);
			if (GuidUtilities.IsEmpty(id)) {
				throw new ItemNotFoundException(string.Format(
					new LocalizableString("DorraVex.Core", "WorkspaceUtilities.Exception.AssemblyByUIdNotFound"), uid));
			}
			return id;
		}

		/// <exclude/>
		internal static Package FindPackageDescriptorBySchemaUId(Guid schemaRealUId, UserConnection userConnection) {
			// Builds a storage with the connection's AppConnection and no workspace id, then asks
			// it for the package of the schema.
			var dbStorage = new PackageDBStorage(userConnection.AppConnection);
			return dbStorage.FindPackageDescriptorBySchemaUId(schemaRealUId);
		}

		/// <exclude/>
		internal static Package GetPackageDescriptorBySchemaUId(Guid schemaRealUId, UserConnection userConnection) {
			// Throwing variant of the schema-UId lookup; a null result becomes
			// ItemNotFoundException.
			return FindPackageDescriptorBySchemaUId(schemaRealUId, userConnection) ??
				throw new ItemNotFoundException(
					new LocalizableString("DorraVex.Core", "WorkspaceUtilities.Exception.PackageByItemUIdNotFound"),
					schemaRealUId.ToString());
		}

		/// <exclude/>
		internal static Package FindPackageDescriptorByUId(Guid packageUId, UserConnection userConnection) {
			var dbStorage = new PackageDBStorage(userConnection.AppConnection);
			return dbStorage.FindPackageDescriptorByUId(packageUId);
		}

		/// <exclude/>
		internal static Package GetPackageDescriptorByUId(Guid packageUId, UserConnection userConnection) {
			// Throwing variant of the package-UId lookup, with its own message key.
			return FindPackageDescriptorByUId(packageUId, userConnection) ??
				throw new ItemNotFoundException(
					new LocalizableString("DorraVex.Core", "PackageStorage.Exception.PackageByUIdNotFound"),
					packageUId.ToString());
		}

		/// <exclude/>
		internal static SysPackage GetPackageByName(UserConnection userConnection, string packageName) {
			return CreatePackageProvider(userConnection).GetPackage(packageName);
		}

		/// <exclude/>
		internal virtual string FindManagerName(UserConnection userConnection, Guid packageUId, string schemaName) {
			// Reads the manager name of a schema found by package UId, name and the connection's
			// workspace through the workspace schema view.
			return (new Select(userConnection).Column(SchemaManagerNameParameterName)
				.From("VwSysSchemaInWorkspace")
				.Where("PackageUId").IsEqual(new QueryParameter(packageUId))
					.And(SysWorkspaceIdParameterName).IsEqual(new QueryParameter(userConnection.Workspace.Id))
					.And("Name").IsEqual(new QueryParameter(schemaName)) as Select)
				.ExecuteScalar<string>();
		}

		/// <exclude/>
		internal virtual Guid GetSchemaId(UserConnection userConnection, Guid packageUId, string schemaName) {
			// Same lookup as FindManagerName, returning the schema Id instead.
			return (new Select(userConnection).Column("Id")
				.From("VwSysSchemaInWorkspace")
				.Where("PackageUId").IsEqual(new QueryParameter(packageUId))
					.And(SysWorkspaceIdParameterName).IsEqual(new QueryParameter(userConnection.Workspace.Id))
					.And("Name").IsEqual(new QueryParameter(schemaName)) as Select)
				.ExecuteScalar<Guid>();
		}

		/// <exclude/>
		internal virtual DateTimeProvider GetDateTimeProvider() {
			// Virtual, so a subclass can supply another time source for
			// UpdatePackageModificationDate.
			return new DateTimeProvider();
		}

		/// <exclude/>
		internal virtual void SetDependencyToCustomPackage(IPackageValidator packageValidator, Guid dependOnPackageId) {
			// Does nothing when there is no custom package UId or when the validator refuses the
			// dependency without messages. A validation message throws. On success it adds the
			// custom-to-given dependency and stamps the custom package's modification time.
			Guid customPackageUId = new PackageDBProvider(SystemUserConnection).GetCustomPackageUId();
			if (GuidUtilities.IsEmpty(customPackageUId)) {
				return;
			}
			var validationMessages = new Collection<ItemValidationMessage>();
			Guid dependOnPackageUId = GetPackageUIdById(dependOnPackageId, SystemUserConnection);
			if (!GetCanAddPackageDependency(packageValidator, customPackageUId, dependOnPackageUId, validationMessages,
					SystemUserConnection)) {
				return;
			}
			Guid packageId = GetPackageIdByUId(customPackageUId, SystemUserConnection);
			IEnumerable<Guid> dependOnPackageIds = new List<Guid> { dependOnPackageId };
			SetPackageDependencies(SystemUserConnection, packageId, dependOnPackageIds);
			UpdatePackageModificationDate(packageId);
		}

		/// <exclude/>
		internal void DeleteSchemasDataInPackages(IEnumerable<Guid> packageIds) {
			// Deletes all schema data rows of the listed packages with no workspace filter; the
			// package Ids decide the scope.
			new Delete(SystemUserConnection).From("SysPackageSchemaData")
				.Where(SysPackageIdParameterName).In(Column.Parameters(packageIds))
				.Execute();
		}

		/// <exclude/>
		internal virtual void CleanUpDBWorkspace(UserConnection userConnection, ISourceControlAuthManager authManager,
				ISourceControlManager sourceControlManager, PackageDBStorage dbStorage,
				PackageSourceControlStorage sourceControlStorage) {
			// Runs only when the source-control storage loaded something. The order matters:
			// compose, save the database storage from source-control content, unlock in source
			// control, clear DB flags, then regenerate sources if the connection asks for it.
			if (GetAreStoragesLoaded(sourceControlStorage, dbStorage)) {
				ComposeStorages(sourceControlStorage, dbStorage);
				SaveStorage(dbStorage, sourceControlStorage.GetPackageContentProvider());
				UnlockPackagesInSourceControl(sourceControlManager, dbStorage.Packages);
				ClearDBStatuses();
				RegenerateSchemaSources(dbStorage, _appConnection.AutoRegenerateSchemaSources);
			}
		}

		/// <exclude/>
		internal virtual ISourceControlManager CreateSourceControlManager(UserConnection userConnection) {
			// Virtual factory, so a subclass can return a different source-control manager for
			// CleanUpWorkspace.
			return SourceControlUtilities.CreateSourceControlManager(userConnection);
		}
		
		/// <exclude/>
		internal virtual PackageElementUtilities CreatePackageElementUtilities(UserConnection userConnection) {
			// Virtual factory for element utilities, built on the caller's connection.
			return new PackageElementUtilities(userConnection);
		}
		
		/// <exclude/>
		internal virtual void UpdateSchemasChecksums(UserConnection userConnection, Guid workspaceId, IEnumerable<SchemaDescriptor> schemas) {
			// Rejects a null connection, an empty workspace id and a null or empty schema list,
			// then runs one update per schema on a single executor without a transaction.
			ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
			ValidateUtilities.CheckArgumentEmpty(workspaceId, WorkspaceIdParameterName);
			ValidateUtilities.CheckArgumentNullOrEmpty(schemas, "schemas");
			Update update = BuildSchemasChecksumsUpdate(userConnection, workspaceId);
			QueryParameterCollection queryParameters = update.Parameters;
			QueryParameter checksumParameter = queryParameters.GetByName(SysSchemaChecksumParameterName);
			QueryParameter schemaUIdParameter = queryParameters.GetByName(SysSchemaUIdParameterName);
			using (DBExecutor dbExecutor = userConnection.EnsureDBConnection()) {
				try {
					foreach (SchemaDescriptor schema in schemas) {
						checksumParameter.Value = schema.Checksum;
						schemaUIdParameter.Value = schema.UId;
						update.Execute(dbExecutor);
					}
				} catch (Exception ex) {
					// The logged message includes the exception message and stack trace, and the
					// original exception is then rethrown.
					string errorMessage = string.Format(
						new LocalizableString("DorraVex.Core", "WorkspaceUtilities.Exception.ErrorUpdatingSchemasChecksums"), 
						ex.Message, ex.StackTrace);
					_log.Error(errorMessage);
					throw;
				}
			}
		}
		
		/// <exclude/>
		internal virtual string GetPackageNameByUId(Guid packageUId, UserConnection userConnection = null) {
			// A null connection falls back to the system user connection, and the workspace filter
			// then uses that connection's workspace.
			if (userConnection == null) {
				userConnection = _appConnection.SystemUserConnection;
			}
			var select = new Select(userConnection).Column("Name")
				.From("SysPackage")
				.Where("UId").IsEqual(Column.Parameter(packageUId))
					.And(SysWorkspaceIdParameterName).IsEqual(Column.Parameter(userConnection.Workspace.Id)) as Select;
			using (DBExecutor dbExecutor = userConnection.EnsureDBConnection())
			using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
				if (reader.Read()) {
					return reader.GetColumnValue<string>("Name");
				}
			}
			throw new ItemNotFoundException(new LocalizableString("DorraVex.Core", "WorkspaceUtilities.Exception.PackageByUIdNotFound"),
				packageUId.ToString());
		}

		/// <exclude/>
		internal virtual void InternalClearIsChangedStatus(Guid packageId) {
			// Clears IsChanged on the package's elements, the package row, its resource checksums
			// and its localizable values in one transaction. The workspace-wide
			// ClearIsChangedStatus covers neither checksums nor localizable values.
			using (DBExecutor dbExecutor = SystemUserConnection.EnsureDBConnection()) {
				dbExecutor.StartTransaction();
				ExecutePackageUpdate(PackageSchemaDatasIsNotChangedUpdate, dbExecutor, packageId);
				ExecutePackageUpdate(PackageSqlScriptsIsNotChangedUpdate, dbExecutor, packageId);
				ExecutePackageUpdate(PackageAssembliesIsNotChangedUpdate, dbExecutor, packageId);
				ExecutePackageUpdate(PackageSchemasIsNotChangedUpdate, dbExecutor, packageId);
				ExecutePackageUpdate(PackageIsNotChangedUpdate, dbExecutor, packageId);
				ExecutePackageUpdate(PackageResourceChecksumIsNotChangedUpdate, dbExecutor, packageId);
				ExecutePackageUpdate(SysLocalizableValueIsNotChangedUpdate, dbExecutor, packageId);
				dbExecutor.CommitTransaction();
			}
		}
		
		#endregion

		#region Methods: Public

		public static Guid FindSchemaDataUIdByName(Guid packageId, string schemaDataName, UserConnection userConnection) {
			// Matches by package Id and name, so no workspace filter is needed. Returns Guid.Empty
			// when nothing matches.
			Select select = new Select(userConnection)
				.Column("SysPackageSchemaData", "UId")
				.From("SysPackageSchemaData")
					.Where("SysPackageSchemaData", "Name").IsEqual(Column.Parameter(schemaDataName))
					.And("SysPackageSchemaData", SysPackageIdParameterName).IsEqual(Column.Parameter(packageId)) as Select;
			using (DBExecutor dbExecutor = userConnection.EnsureDBConnection())
			using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
				if (reader.Read()) {
					return reader.GetColumnValue<Guid>("UId");
				}
			}
			return Guid.Empty;
		}

		public static Guid FindSchemaDataIdByUId(Guid schemaDataUId, UserConnection userConnection) {
			// UIds repeat across workspaces, so the join to SysPackage limits the lookup to the
			// connection's workspace. Returns Guid.Empty when nothing matches.
			Select select = new Select(userConnection)
				.Column("SysPackageSchemaData", "Id")
				.From("SysPackageSchemaData")
					.InnerJoin("SysPackage")
						.On("SysPackage", "Id").IsEqual("SysPackageSchemaData", SysPackageIdParameterName)
				.Where("SysPackageSchemaData", "UId").IsEqual(Column.Parameter(schemaDataUId))
					.And("SysPackage", SysWorkspaceIdParameterName).IsEqual(Column.Parameter(userConnection.Workspace.Id)) as Select;
			using (DBExecutor dbExecutor = userConnection.EnsureDBConnection())
			using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
				if (reader.Read()) {
					return reader.GetColumnValue<Guid>("Id");
				}
			}
			return Guid.Empty;
		}

		public static Guid GetSchemaDataIdByUId(Guid schemaDataUId, UserConnection userConnection) {
			// Throwing variant: Guid.Empty becomes ItemNotFoundException.
			Guid id = FindSchemaDataIdByUId(schemaDataUId, userConnection);
			if (GuidUtilities.IsEmpty(id)) {
				throw new ItemNotFoundException(string.Format(
					new LocalizableString("DorraVex.Core", "WorkspaceUtilities.Exception.SchemaDataByUIdNotFound"), schemaDataUId));
			}
			return id;
		}

		public static Guid GetSchemaDataUIdById(Guid schemaDataId, UserConnection userConnection) {
			// Ids identify one row, so no workspace filter is used. A missing row throws instead
			// of returning empty.
			Select select = new Select(userConnection)
				.Column("SysPackageSchemaData", "UId")
				.From("SysPackageSchemaData")
				.Where("SysPackageSchemaData", "Id").IsEqual(Column.Parameter(schemaDataId)) as Select;
			using (DBExecutor dbExecutor = userConnection.EnsureDBConnection())
			using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
				if (reader.Read()) {
					return reader.GetColumnValue<Guid>("UId");
				}
			}
			throw new ItemNotFoundException(string.Format(
				new LocalizableString("DorraVex.Core", "WorkspaceUtilities.Exception.SchemaDataByIdNotFound"), schemaDataId));
		}

		public static Guid FindSqlScriptIdByUId(Guid sqlScriptUId, UserConnection userConnection) {
			// SQL-script version of the workspace-scoped UId-to-Id lookup, returning Guid.Empty
			// when nothing is found.
			Select select = new Select(userConnection)
				.Column("SysPackageSqlScript", "Id")
				.From("SysPackageSqlScript")
					.InnerJoin("SysPackage")
						.On("SysPackage", "Id").IsEqual("SysPackageSqlScript", SysPackageIdParameterName)
				.Where("SysPackageSqlScript", "UId").IsEqual(Column.Parameter(sqlScriptUId))
					.And("SysPackage", SysWorkspaceIdParameterName).IsEqual(Column.Parameter(userConnection.Workspace.Id)) as Select;
			using (DBExecutor dbExecutor = userConnection.EnsureDBConnection())
			using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
				if (reader.Read()) {
					return reader.GetColumnValue<Guid>("Id");
				}
			}
			return Guid.Empty;
		}

		public static Guid GetSqlScriptIdByUId(Guid sqlScriptUId, UserConnection userConnection) {
			// Throwing variant of FindSqlScriptIdByUId.
			Guid id = FindSqlScriptIdByUId(sqlScriptUId, userConnection);
			if (GuidUtilities.IsEmpty(id)) {
				throw new ItemNotFoundException(string.Format(
					new LocalizableString("DorraVex.Core", "WorkspaceUtilities.Exception.SqlScriptByUIdNotFound"), sqlScriptUId));
			}
			return id;
		}

		public static Guid GetSqlScriptUIdById(Guid sqlScriptId, UserConnection userConnection) {
			// Id-to-UId lookup for SQL scripts, throwing when the Id is unknown.
			Select select = new Select(userConnection)
				.Column("SysPackageSqlScript", "UId")
				.From("SysPackageSqlScript")
				.Where("SysPackageSqlScript", "Id").IsEqual(Column.Parameter(sqlScriptId)) as Select;
			using (DBExecutor dbExecutor = userConnection.EnsureDBConnection())
			using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
				if (reader.Read()) {
					return reader.GetColumnValue<Guid>("UId");
				}
			}
			throw new ItemNotFoundException(string.Format(
				new LocalizableString("DorraVex.Core", "WorkspaceUtilities.Exception.SqlScriptByIdNotFound"), sqlScriptId));
		}

		public static Guid GetSchemaUIdById(Guid schemaId, UserConnection userConnection) {
			// Id-to-UId lookup for schemas straight from SysSchema, throwing when the Id is
			// unknown.
			Select select = new Select(userConnection).Column("UId").From("SysSchema")
				.Where("Id").IsEqual(Column.Parameter(schemaId)) as Select;
			using (DBExecutor dbExecutor = userConnection.EnsureDBConnection())
			using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
				if (reader.Read()) {
					return reader.GetColumnValue<Guid>("UId");
				}
			}
			throw new ItemNotFoundException(string.Format(
				new LocalizableString("DorraVex.Core", "WorkspaceUtilities.Exception.SchemaByIdNotFound"), schemaId));
		}

		public static Guid FindSchemaIdByUId(Guid schemaUId, UserConnection userConnection) {
			// Uses the workspace schema view filtered by the connection's workspace and returns
			// Guid.Empty when not found.
			Select select = new Select(userConnection).Column("Id")
				.From("VwSysSchemaInWorkspace")
				.Where("UId").IsEqual(Column.Parameter(schemaUId))
				.And(SysWorkspaceIdParameterName).IsEqual(Column.Parameter(userConnection.Workspace.Id)) as Select;
			using (DBExecutor dbExecutor = userConnection.EnsureDBConnection())
			using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
				if (reader.Read()) {
					return reader.GetColumnValue<Guid>("Id");
				}
			}
			return Guid.Empty;
		}

		public static Guid FindSchemaIdByUId(Guid schemaUId, UserConnection userConnection, Guid workspaceId) {
			// Uses the schema manager's prepared select, filling its parameters by name, so any
			// workspace id can be queried, not only the connection's.
			Select select = userConnection.EntitySchemaManager.InitializeSchemaIdSelect();
			QueryParameterCollection parameters = select.Parameters;
			parameters.GetByName(SchemaUIdParameterName).Value = schemaUId;
			parameters.GetByName(WorkspaceIdParameterName).Value = workspaceId;
			return  select.ExecuteScalar<Guid>();
		}

		public static Guid GetSchemaIdByUId(Guid schemaUId, UserConnection userConnection) {
			// Throwing variants of the two FindSchemaIdByUId overloads, sharing one message key.
			Guid id = FindSchemaIdByUId(schemaUId, userConnection);
			if (GuidUtilities.IsEmpty(id)) {
				throw new ItemNotFoundException(string.Format(
					new LocalizableString("DorraVex.Core", "WorkspaceUtilities.Exception.SchemaByUIdNotFound"), schemaUId));
			}
			return id;
		}

		public static Guid GetSchemaIdByUId(Guid schemaUId, UserConnection userConnection, Guid workspaceId) {
			Guid id = FindSchemaIdByUId(schemaUId, userConnection, workspaceId);
			if (GuidUtilities.IsEmpty(id)) {
				throw new ItemNotFoundException(string.Format(
					new LocalizableString("DorraVex.Core", "WorkspaceUtilities.Exception.SchemaByUIdNotFound"), schemaUId));
			}
			return id;
		}

		public static Guid GetPackageUIdById(Guid packageId, UserConnection userConnection) {
			// Requires exactly one UId back; zero rows, or more than one, throws
			// ItemNotFoundException.
			IList<Guid> uIds = GetPackageUIdsByIds(userConnection, packageId);
			if (uIds.Count == 1) {
				return uIds[0];
			}
			throw new ItemNotFoundException(new LocalizableString("DorraVex.Core", "WorkspaceUtilities.Exception.PackageByIdNotFound"),
				packageId.ToString());
		}

		public static Guid GetPackageIdByUId(Guid packageUId, UserConnection userConnection) {
			// Reads the package Id for a UId in the connection's workspace and throws when the
			// package is missing there.
			Select select = new Select(userConnection).Column("Id")
				.From("SysPackage")
				.Where("UId").IsEqual(Column.Parameter(packageUId))
				.And(SysWorkspaceIdParameterName).IsEqual(Column.Parameter(userConnection.Workspace.Id)) as Select;
			using (DBExecutor dbExecutor = userConnection.EnsureDBConnection())
			using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
				if (reader.Read()) {
					return reader.GetColumnValue<Guid>("Id");
				}
			}
			throw new ItemNotFoundException(new LocalizableString("DorraVex.Core", "WorkspaceUtilities.Exception.PackageByUIdNotFound"),
				packageUId.ToString());
		}

		public static string GetPackageNameByUId(UserConnection userConnection, Guid packageUId) {
			// Static entry point that builds a temporary instance so the virtual lookup runs with
			// the given connection.
			var workspaceUtilities = new WorkspaceUtilities(userConnection.AppConnection);
			return workspaceUtilities.GetPackageNameByUId(packageUId, userConnection);
		}

		/// <summary>
		/// Makes sure the custom-package setting and the package it names exist, then adds
		/// dependencies from that package to every package it may depend on. Dependencies are added
		/// on every call, not only when the package is created.
		/// </summary>
		public static Guid ForceGetCustomPackageUId(UserConnection userConnection) {
			const string customPackageUIdSettingsCode = "CustomPackageUId";
			Guid customPackageUId;
			var predefinedCustomPackageUId = new Guid("A00051F4-CDE3-4F3F-B08E-C5AD1A5C735A");
			// With the settings engine, an empty stored value means first use: create the setting
			// definition if needed, take the predefined UId and store it as the default.
			if (GlobalAppSettings.FeatureUseSysSettingsEngine) {
				customPackageUId = SysSettings.GetDefValue(userConnection, customPackageUIdSettingsCode, Guid.Empty);
				if (customPackageUId.Equals(Guid.Empty)) {
					CreateCustomPackageUIdSettingsIfNeed(userConnection);
					customPackageUId = predefinedCustomPackageUId;
					SysSettings.SetDefValue(userConnection, customPackageUIdSettingsCode, customPackageUId);
				}
			} else {  
				// Without the engine, a missing setting is created with the predefined UId as its
				// default, as a cacheable lookup setting.
				if (!SysSettings.TryGetValue(userConnection, customPackageUIdSettingsCode, out object customPackageUIdValue)) {
					customPackageUId = predefinedCustomPackageUId;
					Guid customPackageSysSettingsId = Guid.NewGuid();
					var customPackageUIdSetting = new SysSettings(userConnection);
					customPackageUIdSetting.SetDefColumnValues();
					customPackageUIdSetting.Id = customPackageSysSettingsId;
					customPackageUIdSetting.Code = customPackageUIdSettingsCode;
					customPackageUIdSetting.SetColumnValue("Name", new LocalizableString("DorraVex.Core", "WorkspaceUtilities.CustomPackageSysSetting.Name"));
					customPackageUIdSetting.ValueTypeName = "Lookup";
					customPackageUIdSetting.DefValue = customPackageUId;
					customPackageUIdSetting.IsPersonal = false;
					customPackageUIdSetting.IsCacheable = true;
					customPackageUIdSetting.ReferenceSchemaUId = _sysPackagesSchemaUId;
					customPackageUIdSetting.Save();
				} else {
					object value = SysSettings.GetValue(userConnection, customPackageUIdSettingsCode);
					// The setting exists but holds no value: a random UId is generated and saved
					// into the existing record, so this workspace's custom package gets a new UId.
					if (value == null) {
						customPackageUId = Guid.NewGuid();
						var customPackageUIdSetting = new SysSettings(userConnection);
						customPackageUIdSetting.FetchFromDB("Code", customPackageUIdSettingsCode);
						customPackageUIdSetting.DefValue = customPackageUId;
						customPackageUIdSetting.Save();
					} else {
						customPackageUId = Guid.Parse(value.ToString());
					}
				}
			}
			Guid workspaceId = userConnection.Workspace.Id;
			// The package is looked up by UId and workspace together. The same UId in another
			// workspace does not count as existing here.
			var searchFilters = new Dictionary<string, object> {
				{ "UId", customPackageUId },
				{ "SysWorkspace", workspaceId }
			};
			var customPackage = new SysPackage(userConnection);
			bool isAlreadyExists = customPackage.FetchFromDB(searchFilters);
			// A new custom package starts locked and changed. Its maintainer falls back to
			// "Customer" when the connection has none.
			if (!isAlreadyExists) {
				customPackage.SetDefColumnValues();
				customPackage.SysWorkspaceId = workspaceId;
				customPackage.UId = customPackageUId;
				customPackage.Name = CustomPackageName;
				customPackage.Description = new LocalizableString("DorraVex.Core", "WorkspaceUtilities.CustomPackage.Description").Value;
				customPackage.Maintainer = string.IsNullOrEmpty(userConnection.Maintainer) ? "Customer" : userConnection.Maintainer;
				customPackage.IsLocked = true;
				customPackage.IsChanged = true;
				customPackage.Save();
			}
			// GetDependOnPackageIds skips packages already depended on, so repeated calls add only
			// dependencies that are new and pass validation.
			IEnumerable<Guid> dependOnPackageIds = GetDependOnPackageIds(userConnection, customPackage.UId);
			SetPackageDependencies(userConnection, customPackage.Id, dependOnPackageIds);
			// The hierarchy is rebuilt only when the package was just created, not when only
			// dependencies were added.
			if (!isAlreadyExists) {
				var packageHierarchyManager = new PackageHierarchyManager(userConnection, workspaceId);
				packageHierarchyManager.UpdatePackageHierarchy();
			}
			return customPackage.UId;
		}

		public static bool GetIsPackageForeignById(UserConnection userConnection, Guid packageId) {
			// An empty Id counts as not foreign without querying. Otherwise the provider decides
			// from the selected Maintainer and InstallType columns.
			if (GuidUtilities.IsEmpty(packageId)) {
				return false;
			}
			Select select = new Select(userConnection)
				.Column("Maintainer")
				.Column("InstallType")
				.From("SysPackage")
				.Where("Id").IsEqual(new QueryParameter(packageId)) as Select;
			return CreatePackageProvider(userConnection).GetIsPackageForeign(select);
		}

		public static bool GetIsPackageForeignByUId(UserConnection userConnection, Guid packageUId) {
			// Delegates fully to the provider, which looks up the package by UId.
			return CreatePackageProvider(userConnection).GetIsPackageForeignByUId(packageUId);
		}

		public static bool GetIsPackageForeignByName(UserConnection userConnection, string packageName) {
			// A null or empty name counts as not foreign. Otherwise the name is looked up within
			// the connection's workspace.
			if (string.IsNullOrEmpty(packageName)) {
				return false;
			}
			Select select = new Select(userConnection)
				.Column("Maintainer")
				.Column("InstallType")
				.From("SysPackage")
				.Where("Name").IsEqual(new QueryParameter(packageName))
					.And(SysWorkspaceIdParameterName).IsEqual(new QueryParameter(userConnection.Workspace.Id)) as Select;
			return CreatePackageProvider(userConnection).GetIsPackageForeign(select);
		}

		public static bool SchemaNameExistsInPackageByUId(UserConnection userConnection, Guid schemaUId, string schemaName, Guid packageUId) {
			// Returns false for any empty input. Otherwise it counts schemas in the package with
			// the same name but another UId, so a schema never clashes with itself.
			if (GuidUtilities.IsEmpty(packageUId) || string.IsNullOrEmpty(schemaName) || GuidUtilities.IsEmpty(schemaUId)) {
				return false;
			}
			var select = new Select(userConnection).Column(Func.Count(Column.Asterisk()))
				.From("VwSysSchemaInWorkspace")
				.Where("PackageUId").IsEqual(new QueryParameter(packageUId))
					.And(SysWorkspaceIdParameterName).IsEqual(new QueryParameter(userConnection.Workspace.Id))
					.And("UId").IsNotEqual(new QueryParameter(schemaUId))
					.And("Name").IsEqual(new QueryParameter(schemaName)) as Select;
			return select.ExecuteScalar<int>() != 0;
		}

		/// <summary>
		/// Returns the UId of the schema as it exists in the custom package: either the schema
		/// itself, or a schema in that package that extends it. schemaId receives the matching
		/// row's Id, or Guid.Empty.
		/// </summary>
		public static Guid GetSchemaUIdInCustomPackage(UserConnection userConnection, Guid schemaUId, out Guid schemaId) {
			if (userConnection == null) {
				throw new ArgumentNullOrEmptyException("userConnection");
			}
			if (GuidUtilities.IsEmpty(schemaUId)) {
				throw new ArgumentNullOrEmptyException(SchemaUIdParameterName);
			}
			schemaId = Guid.Empty;
			// Without a custom package the method returns Guid.Empty at once and schemaId stays
			// empty.
			Guid customPackageUId = CreatePackageProvider(userConnection).GetCustomPackageUId();
			if (GuidUtilities.IsEmpty(customPackageUId)) {
				return Guid.Empty;
			}
			Guid workspaceId = userConnection.Workspace.Id;
			// The first branch finds the schema itself in the custom package. The UNION ALL branch
			// finds an ExtendParent schema in the custom package whose parent has the given UId.
			Select select = new Select(userConnection)
				.Column("SysSchema", "UId")
				.Column("SysSchema", "Id")
				.From("SysSchema")
					.InnerJoin("SysPackage")
						.On("SysPackage", "Id").IsEqual("SysSchema", SysPackageIdParameterName)
				.Where("SysPackage", "UId").IsEqual(Column.Parameter(customPackageUId))
					.And("SysPackage", SysWorkspaceIdParameterName).IsEqual(Column.Parameter(workspaceId))
					.And("SysSchema", "UId").IsEqual(Column.Parameter(schemaUId))
				.UnionAll(new Select(userConnection)
					.Column("SysSchema", "UId")
					.Column("SysSchema", "Id")
					.From("SysSchema")
						.InnerJoin("SysSchema").As("ParentSchema")
							.On("ParentSchema", "Id").IsEqual("SysSchema", "ParentId")
						.InnerJoin("SysPackage")
							.On("SysPackage", "Id").IsEqual("SysSchema", SysPackageIdParameterName)
					.Where("SysSchema", "ExtendParent").IsEqual(Column.Parameter(true))
						.And("SysPackage", "UId").IsEqual(Column.Parameter(customPackageUId))
						.And("SysPackage", SysWorkspaceIdParameterName).IsEqual(Column.Parameter(workspaceId))
						.And("ParentSchema", "UId").IsEqual(Column.Parameter(schemaUId))) as Select;
			Guid customSchemaUId = System.Guid.Empty;
			using (DBExecutor dbExecutor = userConnection.EnsureDBConnection())
			using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
				// Only the first row read is used. If both branches return a row, the choice
				// depends on the database's row order.
				if (reader.Read()) {
					customSchemaUId = reader.GetColumnValue<Guid>("UId");
					schemaId = reader.GetColumnValue<Guid>("Id");
				}
			}
			return customSchemaUId;
		}

		public static Guid GetSchemaUIdInCustomPackage(UserConnection userConnection, Guid schemaUId) {
			// Convenience overload that discards the schema Id.
			return GetSchemaUIdInCustomPackage(userConnection, schemaUId, out Guid _);
		}

		public static bool GetIsWorkspaceAssemblyInitialized(UserConnection userConnection, string workspaceName) {
			// Delegates to the workspace assembly loader from the design-mode factory.
			return userConnection.AppConnection.DesignModeFactory.GetWorkspaceAssemblyLoader()
				.GetIsWorkspaceAssemblyInitialized(userConnection, workspaceName);
		}

		/// <summary>
		/// Handles only package-level changes. A disabled change sets the whole package to
		/// NotChanged, and its item changes are then applied element by element in either case.
		/// </summary>
		public static void SpecifyPassedElements(PackageStorage packageStorage, PackageStorageChangeCollection changes) {
			foreach (PackageStorageChange change in changes) {
				if (change.ItemType == PackageStorageObjectType.Package) {
					Package package = packageStorage.GetPackageByName(change.ItemName);
					if (!change.IsEnabled) {
						package.State = PackageStorageObjectState.NotChanged;
					}
					SpecifyPassedElements(package, change.Items);
				}
			}
		}

		/// <summary>
		/// Sets every package with the given install type to NotChanged and leaves the others as
		/// they are.
		/// </summary>
		public static void SetPackageNotChangedStateByInstallType(IEnumerable<Package> packages,
			SysPackageInstallType installType) {
			foreach (Package package in packages) {
				if (package.InstallType == installType) {
					package.State = PackageStorageObjectState.NotChanged;
				}
			}
		}

		/// <summary>
		/// Sets IsLocked on the schema with this UId in any package of the connection's workspace.
		/// One UId can match several rows there.
		/// </summary>
		public static void SetSchemaByUIdIsLocked(UserConnection userConnection, Guid schemaUId, bool isLocked) {
			var packageSubSelect = new Select(userConnection)
				.Column("Id")
				.From("SysPackage")
				.Where(SysWorkspaceIdParameterName).IsEqual(Column.Parameter(userConnection.Workspace.Id));
			var update = new Update(userConnection, "SysSchema").Set("IsLocked", Column.Parameter(isLocked))
				.Where("UId").IsEqual(Column.Parameter(schemaUId))
				.And("SysPackageId").In(packageSubSelect) as Update;
			using (DBExecutor dbExecutor = userConnection.EnsureDBConnection()) {
				update.Execute(dbExecutor);
			}
		}

		/// <summary>
		/// Ranks the workspace's packages so that the first package in topological order gets the
		/// highest number. For example, three packages get 3, 2 and 1. With the feature flag on,
		/// they are first sorted by name descending, before dependencies are loaded.
		/// </summary>
		public static Dictionary<Guid, int> GetTopologyPackagePositions(UserConnection userConnection, Guid workspaceId) {
			var result = new Dictionary<Guid, int>();
			var dbStorage = new PackageDBStorage(userConnection.AppConnection, workspaceId);
			IList<Package> packages = dbStorage.LoadPackages();
			if (GlobalAppSettings.FeatureGetTopologyPackagePositionOrderedByName) {
				packages = packages.OrderByDescending(p => p.Name).ToList();
			}
			dbStorage.LoadPackagesDependencies(packages);
			int position = packages.Count;
			foreach (Package package in packages.OrderByTopology()) {
				result.Add(package.UId, position--);
			}
			return result;
		}

		public static IEnumerable<Guid> GetPackageHierarchyIds(UserConnection userConnection, Guid basePackageUId, Guid workspaceId) {
			QueryColumnExpression constParameterNull = Column.Const(null);
			QueryColumnExpression workspaceIdParameter = Column.Parameter(workspaceId);
			// The first part gives one row per package with a null DependOnPackageId. The second
			// part gives one row per dependency, with the dependent package's Id and UId.
			var packageDataSelect = new Select(userConnection)
				.Column("Id").As("Id")
				.Column(constParameterNull).As("DependOnPackageId")
				.Column("UId").As("UId")
				.From("SysPackage")
				.Where(SysWorkspaceIdParameterName).IsEqual(workspaceIdParameter)
				.UnionAll(new Select(userConnection)
					.Column("SysPackageDependency", SysPackageIdParameterName)
					.Column("SysPackageDependency", "DependOnPackageId")
					.Column("SysPackage", "UId")
					.From("SysPackageDependency")
						.InnerJoin("SysPackage")
							.On("SysPackage", "Id").IsEqual("SysPackageDependency", SysPackageIdParameterName)
					.Where("SysPackage", SysWorkspaceIdParameterName).IsEqual(workspaceIdParameter)) as Select;
			Guid packageId = Guid.Empty;
			var packageDependencies = new Dictionary<Guid, IList<Guid>>();
			packageDataSelect.ExecuteReader(dr => {
				var id = dr.GetColumnValue<Guid>("Id");
				// The base Id is taken from the first row whose UId matches and is never
				// overwritten after that. If the UId is not in the workspace, the walk starts from
				// Guid.Empty and the result holds only Guid.Empty.
				if (GuidUtilities.IsEmpty(packageId)) {
					var uId = dr.GetColumnValue<Guid>("UId");
					if (basePackageUId == uId) {
						packageId = id;
					}
				}
				var dependOnPackageId = dr.GetColumnValue<Guid>("DependOnPackageId");
				if (!GuidUtilities.IsEmpty(dependOnPackageId)) {
					if (!packageDependencies.TryGetValue(id, out IList<Guid> dependOnPackages)) {
						dependOnPackages = new List<Guid>();
						packageDependencies.Add(id, dependOnPackages);
					}
					dependOnPackages.Add(dependOnPackageId);
				}
			});
			// Hands the collected map to the breadth-first walk.
			return GetPackageHierarchyIds(packageId, packageDependencies);
		}

		/// <summary>
		/// Same as the UId overload but starts from a known Id. An Id with no dependencies, or an
		/// unknown one, returns a set holding only that Id.
		/// </summary>
		public static IEnumerable<Guid> GetPackageHierarchyIdsById(UserConnection userConnection, Guid basePackageId, Guid workspaceId) {
			QueryColumnExpression constParameterNull = Column.Const(null);
			QueryColumnExpression workspaceIdParameter = Column.Parameter(workspaceId);
			var packageDataSelect = new Select(userConnection)
				.Column("Id").As("Id")
				.Column(constParameterNull).As("DependOnPackageId")
				.From("SysPackage")
				.Where(SysWorkspaceIdParameterName).IsEqual(workspaceIdParameter)
				.UnionAll(new Select(userConnection)
					.Column("SysPackageDependency", SysPackageIdParameterName)
					.Column("SysPackageDependency", "DependOnPackageId")
					.From("SysPackageDependency")
						.InnerJoin("SysPackage")
							.On("SysPackage", "Id").IsEqual("SysPackageDependency", SysPackageIdParameterName)
					.Where("SysPackage", SysWorkspaceIdParameterName).IsEqual(workspaceIdParameter)) as Select;
			var packageDependencies = new Dictionary<Guid, IList<Guid>>();
			packageDataSelect.ExecuteReader(dr => {
				var id = dr.GetColumnValue<Guid>("Id");
				var dependOnPackageId = dr.GetColumnValue<Guid>("DependOnPackageId");
				if (!GuidUtilities.IsEmpty(dependOnPackageId)) {
					if (!packageDependencies.TryGetValue(id, out IList<Guid> dependOnPackages)) {
						dependOnPackages = new List<Guid>();
						packageDependencies.Add(id, dependOnPackages);
					}
					dependOnPackages.Add(dependOnPackageId);
				}
			});
			return GetPackageHierarchyIds(basePackageId, packageDependencies);
		}

		/// <summary>
		/// Instance shortcut that runs the static version on the system user connection.
		/// </summary>
		public virtual Guid ForceGetCustomPackageUId() {
			return ForceGetCustomPackageUId(SystemUserConnection);
		}

		/// <summary>
		/// Composes the source workspace into the target and saves it without schema resources. The
		/// SQL copies that follow then rely on target schemas and packages found by UId.
		/// </summary>
		public void CopyWorkspace(Guid sourceWorkspaceId, Guid targetWorkspaceId, Guid currentUserId) {
			var dbStorageSource = new PackageDBStorage(_appConnection, sourceWorkspaceId);
			var dbStorageTarget = new PackageDBStorage(_appConnection, targetWorkspaceId);
			// The true argument is passed to the composer here, while ComposeStorages passes
			// false.
			PackageStorageComposer.Compose(dbStorageSource, dbStorageTarget, true);
			dbStorageTarget.PackageInstallOptions = new PackageInstallOptions() {
				SaveSchemaResources = false
			};
			dbStorageTarget.Save(dbStorageSource.GetPackageContentProvider());
			// These insert-selects join on target rows created by the save above, so they must run
			// after it.
			CopyWorkspaceSchemaSources(sourceWorkspaceId, targetWorkspaceId);
			CopyWorkspaceSchemaReferences(sourceWorkspaceId, targetWorkspaceId);
			CopyWorkspaceSchemaLocalization(sourceWorkspaceId, targetWorkspaceId);
			CopyWorkspaceSchemaReferencesLocalization(sourceWorkspaceId, targetWorkspaceId);
			CopyWorkspaceSchemaResources(sourceWorkspaceId, targetWorkspaceId);
			CopyWorkspacePackageResourceChecksums(sourceWorkspaceId, targetWorkspaceId);
		}
		
		/// <summary>
		/// Gets the checksums of changed schemas from the storage's first package and writes each
		/// into SysSchema of the connection's workspace. The executor is shared and no transaction
		/// is opened.
		/// </summary>
		public void UpdateSchemasChecksum(UserConnection userConnection, PackageStorageChangeCollection packageStorageChanges, PackageStorage storage) {
			ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
			Dictionary<Guid, string> changedSchemasChecksum = GetPackageSchemasChecksum(packageStorageChanges, storage);
			Update update = BuildSchemasChecksumsUpdate(userConnection, userConnection.Workspace.Id);
			QueryParameterCollection queryParameters = update.Parameters;
			QueryParameter checksumParameter = queryParameters.GetByName(SysSchemaChecksumParameterName);
			QueryParameter schemaUIdParameter = queryParameters.GetByName(SysSchemaUIdParameterName);
			using (DBExecutor dbExecutor = userConnection.EnsureDBConnection()) {
				try {
					foreach (KeyValuePair<Guid, string> schemaChecksum in changedSchemasChecksum) {
						checksumParameter.Value = schemaChecksum.Value;
						schemaUIdParameter.Value = schemaChecksum.Key;
						update.Execute(dbExecutor);
					}
				} catch (Exception ex) {
					string errorMessage = string.Format(
						new LocalizableString("DorraVex.Core", "WorkspaceUtilities.Exception.ErrorUpdatingSchemasChecksums"), ex.Message);
					_log.Error(errorMessage, ex);
					throw;
				}
			}
		}

		/// <summary>
		/// Rejects null arguments, then upserts checksums only for schema and core
		/// localizable-string items nested under each change.
		/// </summary>
		public void UpdateResourcesChecksum(UserConnection userConnection, PackageStorageChangeCollection packageStorageChanges, PackageStorage storage) {
			ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
			ValidateUtilities.CheckArgumentNull(packageStorageChanges, "packageStorageChanges");
			ValidateUtilities.CheckArgumentNull(storage, "storage");
			foreach (PackageStorageChange changedSchema in packageStorageChanges) {
				foreach (PackageStorageChange changedResource in changedSchema.Items) {
					if (changedResource.ItemType == PackageStorageObjectType.SchemaLocalizableString || 
							changedResource.ItemType == PackageStorageObjectType.CoreLocalizableString) {
						SaveChangedResourceChecksumInDb(userConnection, changedResource, storage);
					}
				}
			}
		}

		/// <summary>
		/// Public wrapper over the virtual package-level clear.
		/// </summary>
		public void ClearIsChangedStatus(Guid packageId) {
			InternalClearIsChangedStatus(packageId);
		}

		/// <summary>
		/// Clears IsChanged for the whole WorkspaceId in one transaction, elements first and
		/// packages last.
		/// </summary>
		public void ClearIsChangedStatus() {
			using (DBExecutor dbExecutor = SystemUserConnection.EnsureDBConnection()) {
				dbExecutor.StartTransaction();
				WorkspaceSchemaDatasIsNotChangedUpdate.Execute(dbExecutor);
				WorkspaceSqlScriptsIsNotChangedUpdate.Execute(dbExecutor);
				WorkspaceAssembliesIsNotChangedUpdate.Execute(dbExecutor);
				WorkspaceSchemasIsNotChangedUpdate.Execute(dbExecutor);
				WorkspacePackagesIsNotChangedUpdate.Execute(dbExecutor);
				dbExecutor.CommitTransaction();
			}
		}

		/// <summary>
		/// Unlocks the package's elements and then the package in one transaction, rolling back and
		/// rethrowing if any update fails.
		/// </summary>
		public void ClearIsLockedStatus(Guid packageId) {
			using (DBExecutor dbExecutor = SystemUserConnection.EnsureDBConnection()) {
				try {
					dbExecutor.StartTransaction();
					ExecutePackageUpdate(PackageSchemaDatasIsNotLockedUpdate, dbExecutor, packageId);
					ExecutePackageUpdate(PackageSqlScriptsIsNotLockedUpdate, dbExecutor, packageId);
					ExecutePackageUpdate(PackageAssembliesIsNotLockedUpdate, dbExecutor, packageId);
					ExecutePackageUpdate(PackageSchemasIsNotLockedUpdate, dbExecutor, packageId);
					ExecutePackageUpdate(PackageIsNotLockedUpdate, dbExecutor, packageId);
					dbExecutor.CommitTransaction();
				}
				catch {
					dbExecutor.RollbackTransaction();
					throw;
				}
			}
		}

		/// <summary>
		/// Workspace-wide unlock in the same order as the change-flag clear.
		/// </summary>
		public void ClearIsLockedStatus() {
			using (DBExecutor dbExecutor = SystemUserConnection.EnsureDBConnection()) {
				dbExecutor.StartTransaction();
				WorkspaceSchemaDatasIsNotLockedUpdate.Execute(dbExecutor);
				WorkspaceSqlScriptsIsNotLockedUpdate.Execute(dbExecutor);
				WorkspaceAssembliesIsNotLockedUpdate.Execute(dbExecutor);
				WorkspaceSchemasIsNotLockedUpdate.Execute(dbExecutor);
				WorkspacePackagesIsNotLockedUpdate.Execute(dbExecutor);
				dbExecutor.CommitTransaction();
			}
		}

		/// <summary>
		/// Splits a full file name into package and schema name, for example "Contact.MyPkg.cs"
		/// gives package "MyPkg" and schema "Contact". It then reads the schema's UId and manager
		/// name in WorkspaceId and throws when no schema matches.
		/// </summary>
		public void GetSchemaUIdAndManagerNameByFullSchemaName(string schemaName, out Guid schemaUId, out string schemaManagerName) {
			if (string.IsNullOrEmpty(schemaName)) {
				throw new ArgumentNullOrEmptyException("schemaName");
			}
			string packageName = GetSchemaPackageName(schemaName);
			schemaName = GetSchemaName(schemaName);
			Select select = new Select(SystemUserConnection)
				.Column("VwSysSchemaInWorkspace", "UId")
				.Column("VwSysSchemaInWorkspace", SchemaManagerNameParameterName)
				.From("VwSysSchemaInWorkspace")
				.InnerJoin("SysPackage")
					.On("VwSysSchemaInWorkspace", SysPackageIdParameterName).IsEqual("SysPackage", "Id")
				.Where("VwSysSchemaInWorkspace", "Name").IsEqual(Column.Parameter(schemaName))
					.And("VwSysSchemaInWorkspace", SysWorkspaceIdParameterName).IsEqual(Column.Parameter(WorkspaceId))
					.And("SysPackage", "Name").IsEqual(Column.Parameter(packageName)) as Select;
			schemaUId = Guid.Empty;
			schemaManagerName = string.Empty;
			// The lock on the shared system connection makes this read wait for other code that
			// locks the same object.
			lock (SystemUserConnection) {
				using (DBExecutor dbExecutor = SystemUserConnection.EnsureDBConnection())
				using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
					if (reader.Read()) {
						schemaUId = reader.GetColumnValue<Guid>("UId");
						schemaManagerName = reader.GetColumnValue<string>(SchemaManagerNameParameterName);
					} else {
						throw new ItemNotFoundException(string.Format(
							new LocalizableString("DorraVex.Core", "WorkspaceUtilities.Exception.SchemaInPackageNotFound"),
							schemaName, packageName));
					}
				}
			}
		}

		/// <summary>
		/// The workspace counts as up to date when no schema, or none of the given UIds, was
		/// modified strictly after the workspace's ModifiedOn. A null or empty list checks all
		/// schemas.
		/// </summary>
		public bool GetIsWorkspaceActualForSchemas(Collection<Guid> schemaUIds = null) {
			var select = new Select(SystemUserConnection).Column(Func.Count(Column.Const(1)))
				.From("VwSysSchemaInWorkspace")
				.InnerJoin("SysWorkspace").On("SysWorkspace", "Id").IsEqual("VwSysSchemaInWorkspace", SysWorkspaceIdParameterName)
				.Where("VwSysSchemaInWorkspace", SysWorkspaceIdParameterName).IsEqual(Column.Parameter(WorkspaceId))
					.And("VwSysSchemaInWorkspace", ModifiedOnParameterName).IsGreater("SysWorkspace", ModifiedOnParameterName) as Select;
			if (schemaUIds != null && schemaUIds.Count > 0) {
				select.And("VwSysSchemaInWorkspace", "UId").In(Column.Parameters(schemaUIds));
			}
			return select.ExecuteScalar<int>() == 0;
		}

		/// <summary>
		/// Returns an empty sequence no matter what the workspace holds.
		/// </summary>
		[Obsolete("7.19.0 | Method is not in use and will be removed in upcoming releases")]
		public IEnumerable<string> GetNotPublishedEntitySchemasInWorkspace() {
			return Enumerable.Empty<string>();
		}

		/// <summary>
		/// Fills the cached single-row update by Id. No workspace filter applies, because the Id
		/// picks one row.
		/// </summary>
		public void SetSchemaIsLockedStatus(Guid schemaId, bool isLocked) {
			QueryParameterCollection queryParameters = SchemaIsLockedUpdate.Parameters;
			queryParameters.GetByName(SysSchemaIsLockedParameterName).Value = isLocked;
			queryParameters.GetByName(SysSchemaIdParameterName).Value = schemaId;
			SchemaIsLockedUpdate.Execute();
		}

		/// <summary>
		/// Reads IsLocked for one schema Id.
		/// </summary>
		public bool GetSchemaIsLockedStatus(Guid schemaId) {
			Select select = new Select(SystemUserConnection).Column("SysSchema", IsLockedParameterName)
				.From("SysSchema")
					.Where("SysSchema", "Id").IsEqual(Column.Parameter(schemaId)) as Select;
			return select.ExecuteScalar<bool>();
		}

		/// <summary>
		/// Returns without writing when the cached workspace already has this revision. Otherwise
		/// it updates the database and then the in-memory workspace so both agree.
		/// </summary>
		public void UpdateWorkspaceRepositoryRevisionNumber(SysUserInfo currentUser, int revisionNumber) {
			if (Workspace.RepositoryRevisionNumber == revisionNumber) {
				return;
			}
			var update = new Update(SystemUserConnection, "SysWorkspace")
				.Set(ModifiedByIdParameterName, Column.Parameter(currentUser.Id))
				.Set(ModifiedOnParameterName, Column.Parameter(currentUser.GetCurrentDateTime(), "DateTime"))
				.Set("RepositoryRevisionNumber", Column.Parameter(revisionNumber))
				.Where("Id").IsEqual(Column.Parameter(WorkspaceId)) as Update;
			update.Execute();
			Workspace.RepositoryRevisionNumber = revisionNumber;
		}

		/// <summary>
		/// Finds the source by source name (for example "Contact.cs" from "Contact.MyPkg.cs"),
		/// package name and WorkspaceId. Returns the stored bytes decoded as UTF-8, or null when
		/// there is no row.
		/// </summary>
		public string GetSchemaSource(string packageSchemaSourceName) {
			if (string.IsNullOrEmpty(packageSchemaSourceName)) {
				throw new ArgumentNullOrEmptyException("packageSchemaSourceName");
			}
			string packageName = GetSchemaPackageName(packageSchemaSourceName);
			string schemaSourceName = GetSchemaSourceName(packageSchemaSourceName);
			Select select = new Select(SystemUserConnection)
				.Column("SchemaSource", "Source")
				.From("SysSchemaSource").As("SchemaSource")
					.InnerJoin("VwSysSchemaInWorkspace").As("SchemaInWorkspace")
						.On("SchemaSource", SysSchemaIdParameterName).IsEqual("SchemaInWorkspace", "Id")
					.InnerJoin("SysPackage").As("Package")
						.On("SchemaInWorkspace", SysPackageIdParameterName).IsEqual("Package", "Id")
				.Where("SchemaSource", "Name").IsEqual(new QueryParameter(schemaSourceName))
					.And("Package", "Name").IsEqual(new QueryParameter(packageName))
					.And("SchemaInWorkspace", SysWorkspaceIdParameterName).IsEqual(new QueryParameter(WorkspaceId)) as Select;
			lock (SystemUserConnection) {
				using (DBExecutor dbExecutor = SystemUserConnection.EnsureDBConnection())
				using (IDataReader dataReader = select.ExecuteReader(dbExecutor)) {
					return dataReader.Read() ? ((byte[]) dataReader.GetColumnValue("Source")).ToString(Encoding.UTF8, true) : null;
				}
			}
		}

		/// <summary>
		/// Builds DB meta actions for every entity schema that loads and is neither virtual nor a
		/// view, then runs them all in one transaction. The passed appConnection's system
		/// connection is used, not this instance's.
		/// </summary>
		public void SaveSystemEntitySchemasStructureInDB(AppConnection appConnection, bool skipConstraints = false,
				bool skipValidateActions = false) {
			UserConnection uc =  appConnection.SystemUserConnection;
			var actions = new DBMetaActionCollection(uc);
			foreach (ISchemaManagerItem<EntitySchema> item in uc.SystemEntitySchemaManager.GetItems()) {
				EntitySchema schema = item.SafeInstance;
				if (schema != null && !schema.IsVirtual && !schema.IsDBView) {
					OnSchemaActionsCreating(item.Name);
					AddEntitySchemasSavingActions(actions, schema);
				}
			}
			OnSchemasStructureSaving();
			using (DBExecutor dbExecutor = uc.EnsureDBConnection()) {
				dbExecutor.StartTransaction();
				try {
					// Each flag adds its option to the default config, so both can be combined.
					ActionsConfig config = ActionsConfig.Default;
					if (skipConstraints) {
						config |= ActionsConfig.SkipConstraintAction;
					}
					if (skipValidateActions) {
						config |= ActionsConfig.SkipValidateAction;
					}
					actions.Execute(config);
					dbExecutor.CommitTransaction();
				}
				catch(Exception exception) {
					dbExecutor.RollbackTransaction();
					throw new DBMetaScriptException(string.Format(
						new LocalizableString("DorraVex.Core", "WorkspaceUtilities.Exception.SaveEntitySchemasStructureInDB"), exception.Message), 
						exception);
				}
			}
		}

		/// <summary>
		/// Obsolete wrapper that clears modules for WorkspaceId.
		/// </summary>
		[Obsolete("7.16.1 | Method is not in use and will be removed in upcoming builds. Use void ClearWorkspaceAssembly(Guid) instead.")]
		public void ClearWorkpaceAssembly() {
			ClearWorkspaceAssembly(WorkspaceId);
		}
		
		/// <summary>
		/// Deletes every SysPackageModule row of the given workspace.
		/// </summary>
		public void ClearWorkspaceAssembly(Guid workspaceId) {
			using (DBExecutor dbExecutor = SystemUserConnection.EnsureDBConnection()) {
				var update = new Delete(SystemUserConnection).From("SysPackageModule")
						.Where( SysWorkspaceIdParameterName).IsEqual(Column.Parameter(workspaceId)) as Delete;
				update.Execute(dbExecutor);
			}
		}

		/// <summary>
		/// Assembly, SQL script and schema data versions of the single-row cached lock update, each
		/// filling its own parameter pair.
		/// </summary>
		public void SetAssemblyIsLockedStatus(Guid assemblyId, bool isLocked) {
			QueryParameterCollection queryParameters = AssemblyIsLockedUpdate.Parameters;
			queryParameters.GetByName(SysPackageRefAssemblyIdParameterName).Value = assemblyId;
			queryParameters.GetByName(SysPackageRefAssemblyIsLockedParameterName).Value = isLocked;
			AssemblyIsLockedUpdate.Execute();
		}

		public void SetSqlScriptIsLockedStatus(Guid sqlScriptId, bool isLocked) {
			QueryParameterCollection queryParameters = SqlScriptIsLockedUpdate.Parameters;
			queryParameters.GetByName(SysPackageSqlScriptIdParameterName).Value = sqlScriptId;
			queryParameters.GetByName(SysPackageSqlScriptIsLockedParameterName).Value = isLocked;
			SqlScriptIsLockedUpdate.Execute();
		}

		public void SetSchemaDataIsLockedStatus(Guid schemaDataId, bool isLocked) {
			QueryParameterCollection queryParameters = SchemaDataIsLockedUpdate.Parameters;
			queryParameters.GetByName(SysPackageSchemaDataIdParameterName).Value = schemaDataId;
			queryParameters.GetByName(SysPackageSchemaDataIsLockedParameterName).Value = isLocked;
			SchemaDataIsLockedUpdate.Execute();
		}

		/// <summary>
		/// Chooses the locking or unlocking sequence for the package and its elements.
		/// </summary>
		public void SetPackageIsLockedStatus(Guid packageId, bool isLocked) {
			if (isLocked) {
				SetPackageLocked(packageId);
			} else {
				SetPackageUnlocked(packageId);
			}
		}

		/// <summary>
		/// A null or empty id list does nothing. Otherwise one IN-list update sets the lock flag on
		/// the matching table; unsupported types throw.
		/// </summary>
		public void SetElementsIsLockedStatus(IEnumerable<Guid> elementIds, bool isLocked, PackageStorageObjectType elementType) {
			if (elementIds.IsNullOrEmpty()) {
				return;
			}
			switch (elementType) {
				case PackageStorageObjectType.Schema:
					CreatePackageElementsIsLockedStatusUpdate("SysSchema", elementIds, isLocked).Execute();
					break;
				case PackageStorageObjectType.Assembly:
					CreatePackageElementsIsLockedStatusUpdate("SysPackageReferenceAssembly", elementIds, isLocked).Execute();
					break;
				case PackageStorageObjectType.SqlScript:
					CreatePackageElementsIsLockedStatusUpdate("SysPackageSqlScript", elementIds, isLocked).Execute();
					break;
				case PackageStorageObjectType.SchemaData:
					CreatePackageElementsIsLockedStatusUpdate("SysPackageSchemaData", elementIds, isLocked).Execute();
					break;
				default:
					throw new UnsupportedTypeException(elementType.ToString());
			}
		}

		/// <summary>
		/// Splits the infos by type and runs the four by-name updates in one transaction. All four
		/// queries are built even when some groups are empty. With isChangedOnly, only changed
		/// elements are touched.
		/// </summary>
		public void SetElementsIsLockedStatus(ICollection<PackageElementInfo> packageElementsInfo, 
			bool isLocked, bool isChangedOnly = true) {
			IEnumerable<PackageElementInfo> schemaInfo = packageElementsInfo.Where(element => element.Type == PackageStorageObjectType.Schema);
			IEnumerable<PackageElementInfo> packageSchemaDataInfo = packageElementsInfo.Where(
					element => element.Type == PackageStorageObjectType.SchemaData);
			IEnumerable<PackageElementInfo> packageSqlScriptsInfo = packageElementsInfo.Where(
					element => element.Type == PackageStorageObjectType.SqlScript);
			IEnumerable<PackageElementInfo> packageAssemblyReferencesInfo = packageElementsInfo.Where(
					element => element.Type == PackageStorageObjectType.Assembly);
			Update schemaUpdate = CreateSchemaIsLockedStatusUpdate(isChangedOnly);
			Update packageSchemaDataUpdate = CreateSchemaDataIsLockedStatusUpdate(isChangedOnly);
			Update packageSqlScriptUpdate = CreateSqlScriptIsLockedStatusUpdate(isChangedOnly);
			Update packageAssemblyReferenceUpdate = CreateAssemblyIsLockedStatusUpdate(isChangedOnly);
			using (DBExecutor dbExecutor = SystemUserConnection.EnsureDBConnection()) {
				dbExecutor.StartTransaction();
				SetPackageElementsIsLockedStatus(schemaInfo, schemaUpdate, isLocked);
				SetPackageElementsIsLockedStatus(packageSchemaDataInfo, packageSchemaDataUpdate, isLocked);
				SetPackageElementsIsLockedStatus(packageSqlScriptsInfo, packageSqlScriptUpdate, isLocked);
				SetPackageElementsIsLockedStatus(packageAssemblyReferencesInfo, packageAssemblyReferenceUpdate, isLocked);
				dbExecutor.CommitTransaction();
			}
		}

		/// <summary>
		/// Single-type variant: an empty collection does nothing, and an unsupported type throws
		/// inside the open transaction before commit.
		/// </summary>
		public void SetElementsIsLockedStatus(ICollection<PackageElementInfo> packageElementsInfo,
				bool isLocked, PackageStorageObjectType elementType, bool isChangedOnly = true) {
			if (packageElementsInfo.IsNullOrEmpty()) {
				return;
			}
			using (DBExecutor dbExecutor = SystemUserConnection.EnsureDBConnection()) {
				dbExecutor.StartTransaction();
				switch (elementType) {
				case PackageStorageObjectType.Schema:
					Update schemaUpdate = CreateSchemaIsLockedStatusUpdate(isChangedOnly);
					SetPackageElementsIsLockedStatus(packageElementsInfo, schemaUpdate, isLocked);
					break;
				case PackageStorageObjectType.Assembly:
					Update packageAssemblyReferenceUpdate = CreateAssemblyIsLockedStatusUpdate(isChangedOnly);
					SetPackageElementsIsLockedStatus(packageElementsInfo, packageAssemblyReferenceUpdate, isLocked);
					break;
				case PackageStorageObjectType.SqlScript:
					Update packageSqlScriptUpdate = CreateSqlScriptIsLockedStatusUpdate(isChangedOnly);
					SetPackageElementsIsLockedStatus(packageElementsInfo, packageSqlScriptUpdate, isLocked);
					break;
				case PackageStorageObjectType.SchemaData:
					Update packageSchemaDataUpdate = CreateSchemaDataIsLockedStatusUpdate(isChangedOnly);
					SetPackageElementsIsLockedStatus(packageElementsInfo, packageSchemaDataUpdate, isLocked);
					break;
				default:
					throw new UnsupportedTypeException(elementType.ToString());
				}
				dbExecutor.CommitTransaction();
			}
		}

		/// <summary>
		/// Clears change flags by name for one element type, throwing for unsupported types.
		/// </summary>
		public void ClearElementsIsChangedStatus(ICollection<PackageElementInfo> packageElementsInfo,
				PackageStorageObjectType elementType) {
			if (packageElementsInfo.IsNullOrEmpty()) {
				return;
			}
			switch (elementType) {
			case PackageStorageObjectType.Schema:
				ClearPackageElementsIsChangedStatus(packageElementsInfo, SchemaIsNotChangedUpdate);
				break;
			case PackageStorageObjectType.Assembly:
				ClearPackageElementsIsChangedStatus(packageElementsInfo, AssemblyIsNotChangedUpdate);
				break;
			case PackageStorageObjectType.SqlScript:
				ClearPackageElementsIsChangedStatus(packageElementsInfo, SqlScriptIsNotChangedUpdate);
				break;
			case PackageStorageObjectType.SchemaData:
				ClearPackageElementsIsChangedStatus(packageElementsInfo, SchemaDataIsNotChangedUpdate);
				break;
			default:
				throw new UnsupportedTypeException(elementType.ToString());
			}
		}

		/// <summary>
		/// Groups mixed infos by type and clears each group. Types outside the four element kinds
		/// are skipped silently, unlike the single-type overload, which throws.
		/// </summary>
		public void ClearElementsIsChangedStatus(ICollection<PackageElementInfo> packageElementsInfo) {
			if (packageElementsInfo.IsNullOrEmpty()) {
				return;
			}
			IEnumerable<IGrouping<PackageStorageObjectType, PackageElementInfo>> elementGroups =
				packageElementsInfo.GroupBy(e => e.Type);
			foreach (IGrouping<PackageStorageObjectType, PackageElementInfo> elementGroup in elementGroups) {
				switch (elementGroup.Key) {
				case PackageStorageObjectType.Schema:
					ClearPackageElementsIsChangedStatus(elementGroup, SchemaIsNotChangedUpdate);
					break;
				case PackageStorageObjectType.Assembly:
					ClearPackageElementsIsChangedStatus(elementGroup, AssemblyIsNotChangedUpdate);
					break;
				case PackageStorageObjectType.SqlScript:
					ClearPackageElementsIsChangedStatus(elementGroup, SqlScriptIsNotChangedUpdate);
					break;
				case PackageStorageObjectType.SchemaData:
					ClearPackageElementsIsChangedStatus(elementGroup, SchemaDataIsNotChangedUpdate);
					break;
				}
			}
		}

		/// <summary>
		/// Returns true when no unlocked row with this UId exists in the workspace. An element that
		/// does not exist therefore also reports true.
		/// </summary>
		public bool GetIsLockedElementByUId(Guid uid, PackageStorageObjectType elementType) {
			string tableName = GetTableNameByObjectType(elementType);
			Select select = new Select(SystemUserConnection).Column(Column.Const(1))
				.From(tableName)
				.Where(tableName, "UId").IsEqual(Column.Parameter(uid))
					.And("SysPackage", SysWorkspaceIdParameterName).IsEqual(Column.Parameter(SystemUserConnection.Workspace.Id))
					.And(tableName, IsLockedParameterName).IsEqual(Column.Parameter(false)) as Select;
			// For the package table the filter already applies to SysPackage itself, so no join is
			// added.
			if (tableName != "SysPackage") {
				select.InnerJoin("SysPackage").On(tableName, SysPackageIdParameterName).IsEqual("SysPackage", "Id");
			}
			return select.ExecuteScalar<int>() == 0;
		}
		
		/// <summary>
		/// Loads the full database storage for WorkspaceId, builds a source-control storage over
		/// the same packages and hands both to CleanUpDBWorkspace.
		/// </summary>
		public void CleanUpWorkspace(UserConnection userConnection) {
			ISourceControlAuthManager authManager = SourceControlUtilities.CreateSourceControlAuthManager(userConnection);
			var dbStorage = new PackageDBStorage(_appConnection, WorkspaceId);
			dbStorage.Load();
			ISourceControlManager sourceControlManager = CreateSourceControlManager(userConnection);
			var sourceControlStorage = new PackageSourceControlStorage(sourceControlManager, authManager, Workspace.PackageCopyPath, dbStorage.Packages);
			CleanUpDBWorkspace(userConnection, authManager, sourceControlManager, dbStorage, sourceControlStorage);
		}

		/// <summary>
		/// Compares the number of source-code content rows with the number of
		/// SourceCodeSchemaManager schemas in the workspace. Any difference means content must be
		/// initialized.
		/// </summary>
		public bool GetIsNeedToInitializeSysSchemaContent(UserConnection userConnection) {
			var workspaceId = userConnection.Workspace.Id;
			int packageSchemasWithSchemaContentCount = (new Select(userConnection).Distinct()
					.Column(Func.Count(SysSchemaIdParameterName))
				.From("SysSchemaContent")
					.InnerJoin("SysSchema").On("SysSchema", "Id").IsEqual("SysSchemaContent", SysSchemaIdParameterName)
					.InnerJoin("SysPackage").On("SysPackage", "Id").IsEqual("SysSchema", SysPackageIdParameterName)
				.Where("ContentType").IsEqual(Column.Const(SchemaContentType.SourceCode))
					.And(SysWorkspaceIdParameterName).IsEqual(Column.Parameter(workspaceId))
				as Select).ExecuteScalar<int>();
			int packageSchemasCount = (new Select(userConnection).Distinct()
					.Column(Func.Count("Id"))
				.From("SysSchema")
					.InnerJoin("SysPackage").On("SysPackage", "Id").IsEqual("SysSchema", SysPackageIdParameterName)
				.Where(SchemaManagerNameParameterName).IsEqual(Column.Parameter("SourceCodeSchemaManager"))
					.And(SysWorkspaceIdParameterName).IsEqual(Column.Parameter(workspaceId))
				as Select).ExecuteScalar<int>();
			return packageSchemasWithSchemaContentCount != packageSchemasCount;
		}

		/// <summary>
		/// Client unit schemas get their JS and LESS content saved, source-code schemas get their
		/// C# content saved, and other managers are skipped. Each stream is disposed right after it
		/// is saved.
		/// </summary>
		public void InitializeSysSchemaContent(Package package, PackageContentFileProvider fileProvider,
				ISchemaContentSaver schemaContentSaver) {
			foreach (SchemaDescriptor schema in package.Schemas) {
				ItemDescriptor itemDescriptor = ItemDescriptor.GetFromSchemaDescriptor(schema, package.Name);
				if (schema.ManagerName == "ClientUnitSchemaManager") {
					using (Stream javascriptStream = fileProvider.GetSchemaJs(package, schema)) {
						schemaContentSaver.SaveJs(itemDescriptor, javascriptStream);
					}
					using (Stream lessStream = fileProvider.GetSchemaLess(package, schema)) {
						schemaContentSaver.SaveLess(itemDescriptor, lessStream);
					}
					continue;
				}
				if (schema.ManagerName == "SourceCodeSchemaManager") {
					using (Stream cSharpStream = fileProvider.GetSchemaCs(package, schema)) {
						schemaContentSaver.SaveCs(itemDescriptor, cSharpStream);
					}
				}
			}
		}

		/// <summary>
		/// Sets the revision number of one package row by Id.
		/// </summary>
		public void UpdatePackageRepositoryRevisionNumber(Guid packageId, int revisionNumber) {
			var update = new Update(SystemUserConnection, "SysPackage")
				.Set("RepositoryRevisionNumber", Column.Parameter(revisionNumber))
				.Where("Id").IsEqual(Column.Parameter(packageId)) as Update;
			update.Execute();
		}
		
		/// <summary>
		/// Delegates the Id-to-name lookup to the package provider.
		/// </summary>
		public string GetPackageNameById(UserConnection userConnection, Guid packageId) {
			return CreatePackageProvider(userConnection).GetPackageNameById(packageId);
		}

		/// <summary>
		/// Returns the name of the package holding the schema with this UId in the system
		/// connection's workspace, or null when none is found.
		/// </summary>
		public string GetPackageNameBySchemaRealUId(Guid schemaRealUId) {
			UserConnection uc = _appConnection.SystemUserConnection;
			Select select = new Select(uc).Column("SysPackage", "Name")
				.From("SysPackage")
				.InnerJoin("SysSchema")
					.On("SysSchema", SysPackageIdParameterName).IsEqual("SysPackage", "Id")
				.Where("SysSchema", "UId").IsEqual(Column.Parameter(schemaRealUId))
					.And(SysWorkspaceIdParameterName).IsEqual(Column.Parameter(uc.Workspace.Id)) as Select;
			using (DBExecutor dbExecutor = uc.EnsureDBConnection())
			using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
				if (reader.Read()) {
					return reader.GetColumnValue<string>("Name");
				}
			}
			return null;
		}

		#endregion

	}

}
