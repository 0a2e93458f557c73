/*
 * Represents a workspace record and also supplies the assemblies its code needs at run time.
 * Setting WorkspaceAssembly hooks the app domain's AssemblyResolve event and the assembly's
 * ModuleResolve event. A requested assembly is looked up first in a per-instance cache, then in
 * reference-assembly data stored for the workspace's packages, then as a .dll in the package
 * folders recorded by LoadPackageAssemblies; every outcome, null included, is cached. Deleting the
 * record first removes the process listeners and process data tied to the workspace's process
 * schemas. Duplicate-name checks read their workspace items from package storage, and the
 * OData-build contact is cached until its id changes.
 */
namespace DorraVex.Core.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Configuration;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using DorraVex.Common;
    using DorraVex.Core;
    using DorraVex.Core.ConfigurationAssembly;
    using DorraVex.Core.DB;
    using DorraVex.Core.Entities;
    using DorraVex.Core.Entities.Events;
    using DorraVex.Core.Entities.Extensions;
    using DorraVex.Core.Process;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Presents SysWorkspace entity class.
    /// </summary>
    public class SysWorkspace : SysBaseLookup
    {

		#region Fields: Private

        /// <summary>
        /// Serves both as the filtered column name and as the query parameter name, so
        /// GetReferenceAssemblyData can look up the parameter by the same string.
        /// </summary>
        private const string SysPackageRefAssemblyFullNameParameter = "FullName";
        private const string PackageRefAssemblyDataColumnName = "Data";
		/// <summary>
		/// Created lazily by ResolvedAssemblies. Maps a requested full name to the loaded assembly,
		/// or to null when no source had it, and the dictionary itself is the lock for every read
		/// and write.
		/// </summary>
		private Dictionary<string, Assembly> _resolvedAssemblies;
		/// <summary>
		/// Folders searched for "&lt;name&gt;.dll" when the database holds no reference assembly.
		/// Stays empty until LoadPackageAssemblies runs with its feature flag on.
		/// </summary>
		private IImmutableList<string> _assemblyLocations;
		private IImmutableList<Assembly> _workspaceAssemblies;
		private IImmutableList<Packages.Descriptor> _allWorkspaceItems;
		private bool _isWorkspaceAssemblyInitialized;
		private Assembly _workspaceAssembly;
		private SchemaManagerProvider _schemaManagerProvider;
		/// <summary>
		/// Static, so when FeaturePerformAssemblyResolveInLock is on, a resolution that misses the
		/// cache is serialized across all SysWorkspace instances, not just this one.
		/// </summary>
		private static readonly object _assemblyResolveLockObject = new object();
        private string _packageCopyPath;
        private Contact _buildODataStartedBy;
		/// <summary>
		/// Re-entrancy guard for OnWorkspaceAssemblyChanged, exposed through
		/// IsInWorkspaceAssemblyChanged.
		/// </summary>
		private bool _isInWorkspaceAssemblyChanged;

		#endregion

		#region Fields: Internal

        internal List<Guid> AdministratedByOperationsSchemaUIds { get; } = new();
        internal List<Guid> AdministratedByColumnsSchemaUIds { get; } = new();
        internal List<Guid> AdministratedByRecordsSchemaUIds { get; } = new();
        internal List<string> AdministratedByOperationsSchemaNames { get; } = new();
        internal List<string> AdministratedByColumnsSchemaNames { get; } = new();
        internal List<string> AdministratedByRecordsSchemaNames { get; } = new();
        internal List<string> AdministratedColumnNames { get; } = new();
        internal List<Guid> AdministratedByMasterRecordsSchemaUIds { get; } = new();
        internal List<string> AdministratedByMasterRecordsSchemaNames { get; } = new();
        internal List<string> UsedAsMasterRecordsSchemaNames { get; } = new();
        #endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="SysWorkspace"/> class.
		/// </summary>
		/// <param name="userConnection"><see cref="UserConnection"/> instance.</param>
		public SysWorkspace(UserConnection userConnection) : base(userConnection) {
			SchemaName = "SysWorkspace";
			// The handler takes EntityBeforeEventArgs, so process listeners and process data are
			// cleared before the workspace row itself goes.
			Deleting += RemoveRunningProcessData;
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="SysWorkspace"/> class.
		/// </summary>
		/// <param name="source">Source instance.</param>
		public SysWorkspace(SysWorkspace source) : base(source) {
		}

		#endregion

		#region Properties: Private

		private Dictionary<string, Assembly> ResolvedAssemblies =>
			_resolvedAssemblies ?? (_resolvedAssemblies = new Dictionary<string, Assembly>());

		private IImmutableList<string> AssemblyLocations {
			get {	return _assemblyLocations ?? (_assemblyLocations = ImmutableList.Create<string>()); }
			set { _assemblyLocations = value; }
		}

		/// <summary>
		/// Each read builds a new factory over the current AppConnection.
		/// </summary>
		private Packages.PackageStorageFactory PackageStorageFactory {
			get {
				return new Packages.PackageStorageFactory(this.AppConnection);
			}
		}
		
		#endregion

		#region Properties: Internal

		internal IImmutableList<Assembly> WorkspaceAssemblies {
			get { return _workspaceAssemblies ?? (_workspaceAssemblies = ImmutableList<Assembly>.Empty); }
			set { _workspaceAssemblies = value; }
		}

        /// <summary>
        /// When no list has been assigned, every read calls GetAllWorkspaceItems and rebuilds the
        /// list from package storage. The result is not stored, so assign the property if one list
        /// should be reused.
        /// </summary>
        internal IImmutableList<Packages.Descriptor> AllWorkspaceItems {
            get { return _allWorkspaceItems ?? GetAllWorkspaceItems(); }
            set { _allWorkspaceItems = value; }
        }

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets or sets initialization value of the workspace as default.
		/// </summary>
		public bool IsDefault {
			get { return this.GetTypedColumnValue<bool>("IsDefault"); }
			set { SetColumnValue("IsDefault", value); }
		}

		/// <summary>
		/// Gets or sets serial number (workspace priority).
		/// </summary>
		public int Number {
			get { return this.GetTypedColumnValue<int>("Number"); }
			set { SetColumnValue("Number", value); }
		}

		/// <summary>
		/// Gets or sets the workspace version.
		/// </summary>
		public int Version {
			get { return this.GetTypedColumnValue<int>("Version"); }
			set { SetColumnValue("Version", value); }
		}

		/// <summary>
		/// Gets application connection.
		/// </summary>
		public AppConnection AppConnection {
			get { return UserConnection.AppConnection; }
		}

		/// <summary>
		/// Gets system user connection.
		/// </summary>
		public UserConnection SystemUserConnection {
			get { return AppConnection.SystemUserConnection; }
		}

		/// <summary>
		/// Gets workspace assembly initialization state.
		/// </summary>
		public bool IsWorkspaceAssemblyInitialized {
			get { return _isWorkspaceAssemblyInitialized; }
		}

		/// <summary>
		/// Gets initialized workspace assembly.
		/// </summary>
		/// <returns>Workspace assembly.</returns>
		public Assembly WorkspaceAssembly {
			// Reading before a non-null assembly has been set throws
			// AssemblyNotInitializedException carrying the workspace Name, rather than returning
			// null.
			get {
				if (_isWorkspaceAssemblyInitialized) {
					return _workspaceAssembly;
				}
				throw new AssemblyNotInitializedException(
						(string)new LocalizableString("DorraVex.Core", "SysWorkspace.Exception.WorkspaceAssemblyIsNotInitialized"),
						Name);
			}
			// Assigning the same value does nothing. Handlers are detached from the old assembly
			// before the field changes and attached only to a non-null new one, so this setter
			// keeps each instance subscribed at most once. Assigning null clears the initialized
			// flag and still raises WorkspaceChanged.
			set {
				if (_workspaceAssembly == value) {
					return;
				}
				if (_workspaceAssembly != null) {
					AppDomain.CurrentDomain.AssemblyResolve -= OnCurrentDomainAssemblyResolve;
					_workspaceAssembly.ModuleResolve -= OnWorkspaceAssemblyModuleResolve;
				}
				_workspaceAssembly = value;
				if (_workspaceAssembly != null) {
					AppDomain.CurrentDomain.AssemblyResolve += OnCurrentDomainAssemblyResolve;
					_workspaceAssembly.ModuleResolve += OnWorkspaceAssemblyModuleResolve;
				}
				_isWorkspaceAssemblyInitialized = _workspaceAssembly != null;
				WorkspaceChanged();
			}
		}

		/// <summary>
		/// Gets or sets schema manager builder.
		/// </summary>
		public SchemaManagerProvider SchemaManagerProvider {
			get {
				return _schemaManagerProvider ?? (_schemaManagerProvider = new SchemaManagerProvider(AppConnection));
			}
			set {
				_schemaManagerProvider = value;
			}
		}

		/// <summary>
		/// Resource storage.
		/// </summary>
		public IResourceStorage ResourceStorage {
			get; set;
		}
		
		/// <summary>
		/// Gets or sets workspace repository URI.
		/// </summary>
		public virtual string RepositoryUri {
			get { return this.GetTypedColumnValue<string>("RepositoryUri"); }
			set { SetColumnValue("RepositoryUri", value); }
		}

		/// <summary>
		/// Gets or sets workspace file path.
		/// </summary>
		public string WorkingCopyPath {
			get { return this.GetTypedColumnValue<string>("WorkingCopyPath"); }
			set { SetColumnValue("WorkingCopyPath", value); }
		}

		/// <summary>
		/// Gets or sets workspace revision number.
		/// </summary>
		public int RepositoryRevisionNumber {
			get { return this.GetTypedColumnValue<int>("RepositoryRevisionNumber"); }
			set { SetColumnValue("RepositoryRevisionNumber", value); }
		}
		
		/// <summary>
		/// Gets workspace package folder path.
		/// </summary>
		public virtual string PackageCopyPath {
			// Computed from Name on the first read and then cached, so a later change of Name does
			// not change this path.
			get { 
                return _packageCopyPath ?? (_packageCopyPath = AppConnection.GetPackagesDefaultWorkingCopyPath(Name));
            }
		}

        /// <summary>
        /// Gets or sets id of the user who started odata build.
        /// </summary>
        public Guid BuildODataStartedById {
            get { return this.GetTypedColumnValue<Guid>("BuildODataStartedById"); }
            // Clearing the cached contact makes BuildODataStartedBy reload the lookup entity for
            // the new id.
            set {
                SetColumnValue("BuildODataStartedById", value);
                _buildODataStartedBy = null;
            }
        }

        /// <summary>
        /// Gets or sets full name of the user who started odata build.
        /// </summary>
        public string BuildODataStartedByName {
            get { return this.GetTypedColumnValue<string>("BuildODataStartedByName"); }
            // Keeps the Name of an already loaded contact in step with the column; no contact is
            // loaded here.
            set {
                SetColumnValue("BuildODataStartedByName", value);
                if(_buildODataStartedBy != null) {
                    _buildODataStartedBy.Name = value;
                }
            }
        }

        /// <summary>
        /// Gets the user who started odata build.
        /// </summary>
        public Contact BuildODataStartedBy {
            get { 
                // Loaded once through the lookup column entities and cached until the id setter or
                // UpdateBuildODataStartedById clears it. Null when the lookup yields no Contact.
                return _buildODataStartedBy ?? (_buildODataStartedBy = LookupColumnEntities.GetEntity("BuildODataStarted") as Contact); 
            }
        }

		/// <summary>
		/// Gets a value indicating whether the workspace assembly change event is being raised.
		/// </summary>
		public bool IsInWorkspaceAssemblyChanged {
			get { return _isInWorkspaceAssemblyChanged; }
		}

        #endregion

		#region Events: Public

		/// <summary>
		/// Event on workspace assembly change.
		/// </summary>
		public event EventHandler<EventArgs> WorkspaceAssemblyChanged;

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Starts an event that fires when the workspace assembly changes.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected virtual void OnWorkspaceAssemblyChanged(EventArgs e) {
			// Returns without raising when no handler is attached or a raise is already under way,
			// so a handler that sets WorkspaceAssembly again does not recurse. The finally block
			// clears the flag even if a handler throws.
			if (WorkspaceAssemblyChanged == null || _isInWorkspaceAssemblyChanged) {
				return;
			}
			_isInWorkspaceAssemblyChanged = true;
			try {
				// ReSharper disable once PossibleNullReferenceException
				WorkspaceAssemblyChanged(this, e);
			} finally {
				_isInWorkspaceAssemblyChanged = false;
			}
		}

        private IImmutableList<Packages.Descriptor> GetAllWorkspaceItems() {
            // Storage is loaded only when the fresh storage reports no packages. The schemas of
            // all packages are flattened into one list, and each item keeps its Package for the
            // per-package check.
            Packages.PackageStorage workspaceStorage = PackageStorageFactory.Create();
            if(!workspaceStorage.Packages.Any()) {
                workspaceStorage.Load();
            }
            return workspaceStorage.Packages.SelectMany(package => package.Schemas).ToImmutableList<Packages.Descriptor>();
        }
		#endregion

		#region Methods: Private

		private void RemoveEntityCommonPrcElListeners(Guid processElementId) {
			// Reads every record-change listener stored for the process element and unregisters
			// each one from the process engine under this workspace's Id.
			Select select = new Select(UserConnection)
				.Column("EntitySchemaUId").Column("RecordId").Column("RecordChangeType")
				.From("SysEntityCommonPrcEl")
				.Where("ProcessElementId").IsEqual(Column.Parameter(processElementId)) as Select;
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
					while (reader.Read()) {
						DBTypeConverter converter = UserConnection.DBTypeConverter;
						var recordId = converter.DBValueToGuid(reader["RecordId"]);
						var entitySchemaUId = converter.DBValueToGuid(reader["EntitySchemaUId"]);
						var changeType = (EntityChangeType)converter.DBValueToInt(reader["RecordChangeType"]);
						UserConnection.ProcessEngine.RemoveProcessListener(recordId, entitySchemaUId, processElementId,
							changeType, Id);
					}
				}
			}
		}

		/// <summary>
		/// First pass: finds process element data whose process data belongs to a process schema of
		/// this workspace, through an EXISTS subquery correlated on
		/// SysProcessElementData.SysProcessId, and removes their listeners. The delete must come
		/// afterwards, because it removes the SysProcessData rows this query joins through.
		/// </summary>
		private void RemoveRunningProcessData(object sender, EntityBeforeEventArgs e) {
			DBTypeConverter dbTypeConverter = UserConnection.DBTypeConverter;
			var rowsSelect = new Select(UserConnection)
				.Column("SysProcessData", "Id")
				.From("SysProcessData")
				.InnerJoin("VwSysSchemaInWorkspace")
				.On("VwSysSchemaInWorkspace", "Id").IsEqual("SysProcessData", "SysSchemaId")
				.Where("VwSysSchemaInWorkspace", "ManagerName").IsEqual(Column.Const("ProcessSchemaManager"))
				.And("VwSysSchemaInWorkspace", "SysWorkspaceId").IsEqual(Column.Const(Id))
				.And("SysProcessElementData", "SysProcessId").IsEqual("SysProcessData", "Id");
			Select select = new Select(UserConnection)
				.Column("SysProcessElementData", "Id")
				.From("SysProcessElementData")
				.Where().Exists(rowsSelect) as Select;
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
					while (reader.Read()) {
						Guid processElementId = dbTypeConverter.DBValueToGuid(reader["Id"]);
						RemoveEntityCommonPrcElListeners(processElementId);
					}
				}
			}
			// Same workspace filter as rowsSelect but without the correlation; it supplies the IN
			// list of ids to delete.
			var selectData = new Select(UserConnection)
				.Column("SysProcessData", "Id")
				.From("SysProcessData")
				.InnerJoin("VwSysSchemaInWorkspace")
				.On("VwSysSchemaInWorkspace", "Id").IsEqual("SysProcessData", "SysSchemaId")
				.Where("VwSysSchemaInWorkspace", "ManagerName").IsEqual(Column.Const("ProcessSchemaManager"))
				.And("VwSysSchemaInWorkspace", "SysWorkspaceId").IsEqual(Column.Const(Id)) as Select;
			var deleteQuery = new Delete(UserConnection)
				.From("SysProcessData")
				.Where("SysProcessData", "Id").In(selectData);
			deleteQuery.Execute();
		}


		/// <summary>
		/// Selects at most one Data value for a reference assembly with a given full name among
		/// this workspace's packages. The full-name parameter starts as null and is filled in on
		/// each call.
		/// </summary>
		private Select GetRefAssemblyDataByFullNameSelect() {
			var selectQuery = (Select)new Select(SystemUserConnection)
				.Top(1)
				.Column("SysPackageReferenceAssembly", PackageRefAssemblyDataColumnName)
				.From("SysPackageReferenceAssembly")
				.InnerJoin("SysPackage")
				.On("SysPackageReferenceAssembly", "SysPackageId").IsEqual("SysPackage", "Id")
				.Where("SysPackageReferenceAssembly", SysPackageRefAssemblyFullNameParameter)
					.IsEqual(new QueryParameter(SysPackageRefAssemblyFullNameParameter, null))
				.And("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(Id));
			selectQuery.InitializeParameters();
			return selectQuery;
		}

		/// <summary>
		/// Returns null when no row matches, which lets LoadAssemblyByName fall back to the file
		/// search.
		/// </summary>
		private byte[] GetReferenceAssemblyData(string assemblyFullName) {
			var selectQuery = GetRefAssemblyDataByFullNameSelect();
			selectQuery.Parameters.GetByName(SysPackageRefAssemblyFullNameParameter).Value = assemblyFullName;
			using (DBExecutor dbExecutor = SystemUserConnection.EnsureDBConnection()) {
				using (IDataReader reader = selectQuery.ExecuteReader(dbExecutor)) {
					if (reader.Read()) {
						return reader.GetColumnValue<byte[]>(PackageRefAssemblyDataColumnName);
					}
				}
			}
			return null;
		}

		private byte[] SearchAssemblyDataInLocations(string requestAssemblyName) {
			if (StringUtilities.IsNullOrWhiteSpace(requestAssemblyName)) {
				return null;
			}
			string assemblyName = new AssemblyName(requestAssemblyName).Name + ".dll";
			byte[] result = null;
			foreach(string assemblyLocation in AssemblyLocations) {
				string assemblyPath = Path.Combine(assemblyLocation, assemblyName);
				result = ReadAssemblyFile(assemblyPath);
				if (result != null) {
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns null for a missing path instead of throwing. Otherwise the file is read fully
		/// and the stream is closed before returning.
		/// </summary>
		private byte[] ReadAssemblyFile(string path) {
			byte[] result;
			if (File.Exists(path)) {
				using (var assemblyFileStream = File.OpenRead(path)) {
					result = StreamUtilities.ReadAllBytes(assemblyFileStream);
				}
			} else {
				return null;
			}
			return result;
		}

		/// <summary>
		/// Null data gives null, so a miss passes through the ?? chain in LoadAssemblyByName.
		/// </summary>
		private Assembly LoadAssembly(byte[] assemblyData) {
			if (assemblyData == null) {
				return null;
			}
			return Assembly.Load(assemblyData);
		}

		private Assembly LoadAssemblyByName(string name) {
			// Reference assemblies in the database take precedence. The folder search runs only
			// when none is stored or its data is null.
			return LoadAssembly(GetReferenceAssemblyData(name)) ?? LoadAssembly(SearchAssemblyDataInLocations(name));
		}

		/// <summary>
		/// Loads the requested module into the workspace assembly from bytes supplied by the module
		/// reader from the core container. The key is the file name without extension, so
		/// "Part.netmodule" is read as "Part".
		/// </summary>
		private Module OnWorkspaceAssemblyModuleResolve(object sender, ResolveEventArgs e) {
			string moduleName = Path.GetFileNameWithoutExtension(e.Name);
			IConfigurationAssemblyModuleReader assemblyReader = DorraVex.Core.DI.CoreApiContainer
				.Resolve<IConfigurationAssemblyModuleReader>();
			byte[] assemblyData = assemblyReader.ReadModule(moduleName);
			return _workspaceAssembly.LoadModule(e.Name, assemblyData);
		}

		/// <summary>
		/// An assembly that asks for itself gets itself back, and a cache hit returns at once, even
		/// a cached null. With the feature flag on, the cache is checked again inside the static
		/// lock, so two threads that miss together load the assembly once. With the flag off, both
		/// may load it and the later result overwrites the cache entry.
		/// </summary>
		private Assembly OnCurrentDomainAssemblyResolve(object sender, ResolveEventArgs e) {
			var requestAssembly = e.RequestingAssembly;
			if (requestAssembly != null && requestAssembly.FullName.Equals(e.Name, StringComparison.InvariantCulture)) {
				return requestAssembly;
			}
			Assembly assembly;
			Dictionary<string, Assembly> resolvedAssemblies = ResolvedAssemblies;
			lock (resolvedAssemblies) {
				if (resolvedAssemblies.TryGetValue(e.Name, out assembly)) {
					return assembly;
				}
			}
			if (GlobalAppSettings.FeaturePerformAssemblyResolveInLock) {
				lock (_assemblyResolveLockObject) {
					lock (resolvedAssemblies) {
						if (resolvedAssemblies.TryGetValue(e.Name, out assembly)) {
							return assembly;
						}
					}
					return ResolveAndLoadAssembly(e.Name);
				}
			} else {
				return ResolveAndLoadAssembly(e.Name);
			}
		}

		/// <summary>
		/// Stores the outcome, null included, so this instance does not search again for a name
		/// that no source provides.
		/// </summary>
		private Assembly ResolveAndLoadAssembly(string assemblyName) {
			Assembly result = LoadAssemblyByName(assemblyName);
			Dictionary<string, Assembly> resolvedAssemblies = ResolvedAssemblies;
			lock (resolvedAssemblies) {
				resolvedAssemblies[assemblyName] = result;
			}
			return result;
		}

		/// <summary>
		/// Keeps the file-content packages that declare at least one assembly location.
		/// </summary>
		private List<Packages.Package> GetPackagesWithAssembly() {
			return PackageStorageFactory.Create().LoadFileContentPackages()
				.Where(package => package.AssemblyLocations.Any()).ToList();
		}

		private void InitAssemblyLocations(IEnumerable<Packages.Package> packages) {
			// Only existing directories become search folders; InitWorkspaceAssemblies takes the
			// existing files from the same lists.
			IEnumerable<string> locations = packages.SelectMany(p => p.AssemblyLocations.Where(Directory.Exists));
			AssemblyLocations = locations.ToImmutableList();
		}

		private void InitWorkspaceAssemblies(IEnumerable<Packages.Package> packages) {
			// Each existing file is read and loaded from bytes. A file that is not a valid
			// assembly makes Assembly.Load throw, which aborts the whole list.
			IEnumerable<string> locations = packages.SelectMany(p => p.AssemblyLocations.Where(File.Exists));
			IEnumerable<byte[]> assemblyDatas = locations.Select(ReadAssemblyFile);
			WorkspaceAssemblies = assemblyDatas.Select(Assembly.Load).ToImmutableList();
		}
		
		#endregion
		
		#region Methods: Internal

		/// <summary>
		/// When FeatureLoadPackagesBinAssembliesOnAppStart is off, it returns and leaves the
		/// previous locations and assemblies in place. Otherwise one package list feeds both
		/// initializers, and both lists are replaced.
		/// </summary>
		internal void LoadPackageAssemblies() {
			var enabledLoadBinary = GlobalAppSettings.FeatureLoadPackagesBinAssembliesOnAppStart;
			if (!enabledLoadBinary) {
				return;
			}
			var packagesWithAssembly = GetPackagesWithAssembly();
			InitAssemblyLocations(packagesWithAssembly);
			InitWorkspaceAssemblies(packagesWithAssembly);
		}

        internal virtual void SetBuildODataStartedById(Guid contactId) {
            UpdateBuildODataStartedById(contactId);
        }

        internal virtual void ResetBuildODataStartedById() {
            UpdateBuildODataStartedById(null);
        }

        /// <summary>
        /// Passing null clears the reference. Either way the cached contact is dropped and the
        /// entity is saved at once.
        /// </summary>
        private void UpdateBuildODataStartedById(Guid? contactId) {
            SetColumnValue("BuildODataStartedById", contactId);
            _buildODataStartedBy = null;
            Save(true, true);
        }

		#endregion

		#region Methods: Public
        
		/// <inheritdoc />
		public override object Clone() {
			return new SysWorkspace(this);
		}

		/// <summary>
		/// Raises the workspace assembly change event.
		/// </summary>
		public virtual void WorkspaceChanged() {
			OnWorkspaceAssemblyChanged(new EventArgs());
		}

        /// <summary>
        /// Retrieves a value indicating whether a schema with the specified name exists in the given package.
        /// </summary>
        /// <param name="schemaName">The name of the schema to check.</param>
        /// <param name="schemaUId">The schema identifier.</param>
        /// <param name="packageUid">The package identifier.</param>
        /// <returns>The method returns <c>true</c> if there is a schema with the specified name, <c>false</c> otherwise.</returns>
        public bool GetIsItemWithSameNameExistInPackage(string schemaName, Guid schemaUId, Guid packageUid) {
            // Names are compared case-sensitively under the invariant culture, and the item whose
            // UId equals schemaUId is skipped so a schema is not counted against itself. For
            // example, "Acc" held by another UId in the same package gives true, while "acc" gives
            // false.
            return AllWorkspaceItems.Any(item =>
                item.Name.Equals(schemaName, StringComparison.InvariantCulture) && item.UId != schemaUId && item.Package.UId == packageUid);
        }

        #endregion
    }
}
