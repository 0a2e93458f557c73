namespace DorraVex.Core.Packages
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Packages.Exceptions;

	/// <summary>
	/// Represents system package.
	/// </summary>
	[DebuggerDisplay("Name={Name};State={State}")]
	[Serializable]
	public class Package : Descriptor, IGraphNode, ISystemPackage
	{
		#region Fields: Private

		/// <summary>
		/// Maps descriptor types to storage object types for the generic lookups; a type not listed
		/// here makes GetPackageStorageObjectType throw.
		/// </summary>
		private static readonly Dictionary<Type, PackageStorageObjectType> _typeToPackageStorageObjectType =
				new Dictionary<Type, PackageStorageObjectType> {
					{ typeof(SchemaDescriptor), PackageStorageObjectType.Schema },
					{ typeof(AssemblyDescriptor), PackageStorageObjectType.Assembly },
					{ typeof(SqlScriptDescriptor), PackageStorageObjectType.SqlScript },
					{ typeof(PackageSchemaDataDescriptor), PackageStorageObjectType.Data }
			};

		/// <summary>
		/// Schemas of these managers are ignored by HasCompilableSchemas; the match is exact and
		/// case-sensitive.
		/// </summary>
		private static readonly string[] _nonCompilableSchemasManagerNames = {
			"ClientUnitSchemaManager",
			"CampaignSchemaManager",
			"DcmSchemaManager",
			"ServiceSchemaManager"
		};

		/// <summary>
		/// Represents a package of zero version. 
		/// </summary>
		public static Version EmptyVersion { get; } = new Version();

		private string _name;
		private string _originalname;
		/// <summary>
		/// A HashSet keeps each dependency once, so adding the same package twice has no effect.
		/// </summary>
		private readonly ICollection<Package> _dependsOn = new HashSet<Package>();
		private readonly IList<SchemaDescriptor> _schemas = new List<SchemaDescriptor>();
		/// <summary>
		/// Schema and core resources are not serialized, so a deserialized package starts with
		/// these lists set to null, not empty.
		/// </summary>
		[NonSerialized]
		private readonly IList<SchemaResourceDescriptor> _schemaResources = new List<SchemaResourceDescriptor>();
		[NonSerialized]
		private readonly IList<CoreResourceDescriptor> _coreResources = new List<CoreResourceDescriptor>();
		private readonly IList<AssemblyDescriptor> _referenceAssemblies = new List<AssemblyDescriptor>();
		private readonly IList<SqlScriptDescriptor> _sqlScripts = new List<SqlScriptDescriptor>();

		/// <summary>
		/// Created lazily by PackageData; code that reads this field directly can see null before
		/// the property has first been used.
		/// </summary>
		private ICollection<PackageSchemaDataDescriptor> _packageData;

		#endregion
		#region Constructors: Internal

		internal Package(string name, Version version)
		{
			// Version is set before Name so a name that fails validation throws only after the
			// version check.
			Version = version ?? throw new ArgumentNullException(nameof(version));
			Name = name;
		}

		internal Package(string name, Version version, string maintainer) :
			this(name, version)
		{
			// The maintainer must be non-empty, and every package built this way gets a fresh UId
			// unless a caller overwrites it.
			ValidateUtilities.CheckArgumentNullOrEmpty(maintainer, nameof(maintainer));
			UId = Guid.NewGuid();
			Maintainer = maintainer;
		}

		#endregion
		#region Constructors: Public

		/// <inheritdoc/>
		public Package()
		{
		}

		/// <inheritdoc />
		public Package(Guid uid, string name) : base(uid, name)
		{
		}

		/// <inheritdoc />
		public Package(Guid uid, string name, Version version, string maintainer) :
			this(name, version, maintainer)
		{
			// Overwrites the random UId set by the chained constructor with the one supplied.
			UId = uid;
		}

		#endregion

		#region Properties: Internal

		internal string ProjectPath { get; set; }

		internal PackageType PackageType { get; set; }

		/// <summary>
		/// Standalone needs both the global setting and an assembly-type package; either alone is
		/// false.
		/// </summary>
		internal bool IsStandalone => GlobalAppSettings.AllowStandaloneAssembly
									&& PackageType == PackageType.Assembly;

		internal IPackageContentProvider PackageContentProvider { get; set; }

		internal FileContentDescriptor FileContent { get; private set; }
		/// <summary>
		/// Returns a new empty list when there is no file content, so items added to that result
		/// are not kept.
		/// </summary>
		internal IList<string> AssemblyLocations => FileContent?.AssemblyLocations ?? new List<string>();

		#endregion

		#region  Properties: Public

		/// <inheritdoc />
		public override string Name
		{
			get => _name;
			set {
				// Every assignment, including the one in the constructor, is validated, so an
				// invalid name leaves the previous name unchanged.
				if (!StringUtilities.IsValidPackageName(value)) {
					var message = new LocalizableString("DorraVex.Core", "MetaItem.Exception.NameIsNotValidIdentifier");
					throw new InvalidNameException(string.Format(message, value));
				}
				_name = value;
				// OldName takes the first valid name and is not changed by later renames, so it
				// keeps the name the package had before any rename.
				if (string.IsNullOrEmpty(OldName)) {
					OldName = _name;
				}
			}
		}

		/// <inheritdoc />
		public override PackageStorageObjectType Type => PackageStorageObjectType.Empty;
		
		/// <inheritdoc />
		public Version Version { get; set; } = EmptyVersion;

		/// <inheritdoc />
		public string Maintainer { get; set; }

		/// <inheritdoc />
		public string OriginalName {
			// Falls back to the current Name until an original name is set explicitly; assigning
			// null restores that fallback.
			get => _originalname ?? Name;
			set => _originalname = value;
		}

		/// <inheritdoc />
		public string PackageVersion { get; set; }

		/// <inheritdoc />
		public string DorraVexVersion { get; set; }

		/// <inheritdoc />
		public IEnumerable<Package> DependsOn => _dependsOn;

		/// <inheritdoc />
		public bool Essential { get; set; }

		/// <inheritdoc />
		public string Description { get; set; }

		/// <inheritdoc />
		public string Annotation { get; set; }

		/// <inheritdoc />
		public DateTime IntegratedModifiedOnUtc => new[] {ModifiedOnUtc}
			.Concat(_schemas.Select(s => s.ModifiedOnUtc))
			.Concat(_referenceAssemblies.Select(rs => rs.ModifiedOnUtc))
			.Max();

		/// <inheritdoc />
		public virtual IEnumerable<SchemaDescriptor> Schemas => _schemas;

		/// <inheritdoc />
		public IEnumerable<SchemaResourceDescriptor> SchemaResources => _schemaResources;

		/// <inheritdoc />
		public IEnumerable<CoreResourceDescriptor> CoreResources => _coreResources;

		/// <inheritdoc />
		public IEnumerable<AssemblyDescriptor> ReferenceAssemblies => _referenceAssemblies;

		/// <inheritdoc />
		public IEnumerable<SqlScriptDescriptor> SqlScripts => _sqlScripts;

		/// <inheritdoc />
		public SysPackageInstallType InstallType { get; set; }

		/// <inheritdoc />
		public ICollection<PackageSchemaDataDescriptor> PackageData =>
			_packageData ??= new List<PackageSchemaDataDescriptor>();

		/// <inheritdoc />
		public IGraphNode[] LinkedNodes => DependsOn.Cast<IGraphNode>().ToArray();

		/// <summary>
		/// Gets or sets the revision number of the package in the repository. 
		/// Value 0 when the package is included in the main repository. 
		/// Value equal -1 when the package is not in the repository.
		/// </summary>
		public int RepositoryRevisionNumber { get; set; }

		/// <summary>
		/// Gets or sets package repository structure ID. 
		/// Empty when the package is not loaded from the repository or is in the main repository.
		/// </summary>
		public Guid RepositoryId { get; set; }

		/// <summary>
		/// States whether the package is a custom package.
		/// </summary>
		public bool IsCustom => (InstallType == SysPackageInstallType.Custom)
								&& GuidUtilities.IsEmpty(RepositoryId);

		/// <summary>
		/// States whether the package is in the repository.
		/// </summary>
		public bool IsUnderSourceControl => (InstallType == SysPackageInstallType.Custom)
											&& GuidUtilities.IsNotEmpty(RepositoryId);

		/// <summary>
		/// Gets or sets a flag that defines whether there were changes in the package descriptor.
		/// </summary>
		public bool IsPackageDescriptorChanged { get; set; }

		/// <summary>
		/// Auxiliary information about the package (cloud information, etc.). 
		/// </summary>
		public AppInfo AppInfo { get; set; }

		#endregion

		#region Methods: Private

		/// <summary>
		/// Throws UnsupportedTypeException for any descriptor type missing from the map, such as
		/// resource descriptors.
		/// </summary>
		private static PackageStorageObjectType GetPackageStorageObjectType<T>()
			where T : Descriptor {
			if (!_typeToPackageStorageObjectType.TryGetValue(typeof(T), out PackageStorageObjectType type)) {
				throw new UnsupportedTypeException(typeof(T));
			}
			return type;
		}

		/// <summary>
		/// Duplicate UIds are rejected only when the global setting is on; otherwise duplicates are
		/// stored side by side.
		/// </summary>
		private void Add<T>(T descriptor, ICollection<T> collection)
			where T : Descriptor {
			if (GlobalAppSettings.CheckDuplicateElementUIdsInPackage
				&& collection.Any(e => e.UId == descriptor.UId)) {
				throw new ArgumentException($"Package [{Name}] with UId [{UId}] already contains " +
											$"[{descriptor.GetType().Name}] [{descriptor.Name}] with the same Uid " +
											$"[{descriptor.UId}]");
			}
			collection.Add(descriptor);
			// The descriptor is attached to this package only after it has been added to the
			// collection.
			descriptor.Package = this;
		}

		/// <summary>
		/// Does not clear the descriptor's Package reference, so a removed descriptor still points
		/// back at this package.
		/// </summary>
		private void Remove<T>(T descriptor, ICollection<T> collection)
			where T : Descriptor {
			collection.Remove(descriptor);
		}

		/// <summary>
		/// Walks dependencies depth-first and collects the names of all packages reachable through
		/// DependsOn; the shared processed list stops cycles and repeated visits.
		/// </summary>
		private HashSet<string> GetDependsOnPackageNames(List<Guid> processedPackages) {
			var result = new HashSet<string>();
			// The filter runs as the loop advances, so packages recorded by deeper recursion are
			// skipped later in the same loop.
			foreach (var subPackage in DependsOn.Where(x => !processedPackages.Contains(x.UId))) {
				result.Add(subPackage.Name);
				processedPackages.Add(subPackage.UId);
				result.AddRange(subPackage.GetDependsOnPackageNames(processedPackages));
			}
			return result;
		}

		private HashSet<Guid> GetDependsOnPackageUIds(List<Guid> processedPackages) {
			var result = new HashSet<Guid>();
			foreach (var subPackage in DependsOn.Where(x => !processedPackages.Contains(x.UId))) {
				result.Add(subPackage.UId);
				processedPackages.Add(subPackage.UId);
				result.AddRange(subPackage.GetDependsOnPackageUIds(processedPackages));
			}
			return result;
		}

		#endregion

		#region Methods: Internal

		internal HashSet<string> GetDependsOnPackageNames() {
			// The capacity is only a size hint; the list keeps growing as the walk goes deeper
			// than direct dependencies.
			return GetDependsOnPackageNames(new List<Guid>(_dependsOn.Count));
		}

		internal HashSet<Guid> GetDependsOnPackageUIds() {
			return GetDependsOnPackageUIds(new List<Guid>(_dependsOn.Count));
		}

		internal void RemovePackageSchemaData(PackageSchemaDataDescriptor descriptor) {
			// Uses the backing field, which is null until PackageData has been read; Remove on
			// null would throw.
			Remove(descriptor, _packageData);
		}

		internal void RemoveSqlScript(SqlScriptDescriptor descriptor) {
			Remove(descriptor, _sqlScripts);
		}

		internal void RemoveReferenceAssembly(AssemblyDescriptor descriptor) {
			Remove(descriptor, _referenceAssemblies);
		}

		internal void RemoveSchema(SchemaDescriptor schema) {
			Remove(schema, _schemas);
		}

		internal void RemoveCoreResource(CoreResourceDescriptor coreResource) {
			Remove(coreResource, _coreResources);
		}

		internal void RemoveSchemaResource(SchemaResourceDescriptor schemaResource) {
			Remove(schemaResource, _schemaResources);
		}

		internal void AddFileContentDescriptor(FileContentDescriptor descriptor) {
			FileContent = descriptor;
			descriptor.Package = this;
		}

		internal void RemoveFileContentDescriptor() {
			FileContent = null;
		}
		internal T FindElementByName<T>(string elementName)
			where T : Descriptor {
			PackageStorageObjectType type = GetPackageStorageObjectType<T>();
			return (T)FindElementByName(elementName, type);
		}

		internal T GetElementByName<T>(string elementName)
			where T : Descriptor {
			var result = FindElementByName<T>(elementName);
			if (result is null) {
				throw new ItemNotFoundByTypeException(GetPackageStorageObjectType<T>(), elementName);
			}
			return result;
		}

		internal IEnumerable<Descriptor> GetPackageDescriptors() {
			// Union drops duplicate descriptors by equality; schema and core resources are not
			// included.
			return Schemas.Cast<Descriptor>().Union(SqlScripts).Union(PackageData).Union(ReferenceAssemblies);
		}

		#endregion
		#region Methods: Public

		/// <inheritdoc />
		public SchemaDescriptor FindSchemaByUId(Guid uid) {
			return Schemas.FirstOrDefault(s => s.UId == uid);
		}

		/// <inheritdoc />
		public SchemaDescriptor FindSchemaByName(string name) {
			return Schemas.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		/// <inheritdoc />
		public SqlScriptDescriptor FindSqlScriptByName(string name) {
			return SqlScripts.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		/// <inheritdoc />
		public AssemblyDescriptor FindReferenceAssemblyByUId(Guid uid) {
			return ReferenceAssemblies.FirstOrDefault(a => a.UId == uid);
		}

		/// <inheritdoc />
		public SqlScriptDescriptor FindSqlScriptByUId(Guid uid) {
			return SqlScripts.FirstOrDefault(s => s.UId == uid);
		}

		/// <inheritdoc />
		public PackageSchemaDataDescriptor FindPackageSchemaDataByUId(Guid uid) {
			return PackageData.FirstOrDefault(d => d.UId == uid);
		}

		/// <inheritdoc />
		public SchemaResourceDescriptor FindSchemaResourceWithManager(string name, string managerName, string cultureName) {
			// Name, culture and manager are compared with ordinal, case-sensitive equality.
			return SchemaResources.FirstOrDefault(r => r.Name == name && r.CultureName == cultureName
				&& r.ManagerName == managerName);
		}

		/// <inheritdoc />
		[DorraVexObsoleteAttribute("7.8.2 | Method is not in use and will be removed in upcoming builds")]
		public SchemaResourceDescriptor FindSchemaResourceWithoutManager(string name, string cultureName) {
			return SchemaResources.FirstOrDefault(r =>
				r.Name == name && r.CultureName == cultureName && StringUtilities.IsNullOrEmpty(r.ManagerName));
		}

		/// <inheritdoc />
		public SchemaResourceDescriptor FindSchemaResource(Package package, SchemaResourceDescriptor schemaResourceDescriptor) {
			// Looks the resource up by its own name first, then by the old name of the package's
			// schema with the same name, so resources stored before a schema rename can still be
			// found.
			var result = FindSchemaResourceWithManager(schemaResourceDescriptor.Name, schemaResourceDescriptor.ManagerName,
				schemaResourceDescriptor.CultureName);
			if (result == null) {
				var schema = package.FindSchemaByName(schemaResourceDescriptor.Name);
				if (schema != null) {
					// Changes the descriptor passed in: its OldName is set to the schema's old
					// name even when the second lookup finds nothing.
					schemaResourceDescriptor.OldName = schema.OldName;
					result = FindSchemaResourceWithManager(schema.OldName, schemaResourceDescriptor.ManagerName,
						schemaResourceDescriptor.CultureName);
				}
			}
			return result;
		}

		/// <inheritdoc />
		public CoreResourceDescriptor FindCoreResource(string name, string cultureName) {
			return CoreResources.FirstOrDefault(r => r.Name == name && r.CultureName == cultureName);
		}

		/// <inheritdoc/>
		public string GetVersionName() {
			// Compares by value; for example version 1.2 gives "Name (1.2)", and the empty version
			// gives just the name.
			return Version == EmptyVersion ? Name : Name + " (" + Version + ")";
		}
		/// <inheritdoc />
		public Descriptor FindElementByName(string elementName, PackageStorageObjectType objectType) {
			switch (objectType) {
				case PackageStorageObjectType.Schema:
					// Case-sensitive, unlike FindSchemaByName, which ignores case.
					return Schemas.FirstOrDefault(i => i.Name == elementName);
				case PackageStorageObjectType.Assembly:
					return ReferenceAssemblies.FirstOrDefault(i => i.Name == elementName);
				case PackageStorageObjectType.SqlScript:
					return SqlScripts.FirstOrDefault(i => i.Name == elementName);
				case PackageStorageObjectType.Data:
					return PackageData.FirstOrDefault(i => i.Name == elementName);
				default: 
					throw new UnsupportedTypeException(objectType.GetType());
			}
		}

		/// <inheritdoc />
		public Descriptor GetElementByName(string elementName, PackageStorageObjectType objectType) {
			var result = FindElementByName(elementName, objectType);
			if (result is null) {
				throw new ItemNotFoundByTypeException(objectType, elementName);
			}
			return result;
		}

		/// <inheritdoc />
		public void AddSchema(SchemaDescriptor descriptor) {
			Add(descriptor, _schemas);
		}

		/// <inheritdoc />
		public void AddSchemaResource(SchemaResourceDescriptor descriptor) {
			Add(descriptor, _schemaResources);
		}

		/// <inheritdoc />
		public void AddCoreResource(CoreResourceDescriptor descriptor) {
			// Unlike the other Add methods, this skips the duplicate check and does not set the
			// descriptor's Package.
			_coreResources.Add(descriptor);
		}

		/// <inheritdoc />
		public void AddReferenceAssembly(AssemblyDescriptor descriptor) {
			Add(descriptor, _referenceAssemblies);
		}

		/// <inheritdoc />
		public void AddSqlScript(SqlScriptDescriptor descriptor) {
			Add(descriptor, _sqlScripts);
		}

		/// <inheritdoc />
		public void AddPackageSchemaData(PackageSchemaDataDescriptor descriptor) {
			// Goes through PackageData so the lazy list is created before the first item is added.
			Add(descriptor, PackageData);
		}

		/// <inheritdoc />
		public void AddDependency(Package package) {
			// A package cannot depend on itself; this is checked by reference only.
			if (package != this) {
				_dependsOn.Add(package);
			}
		}

		/// <inheritdoc />
		public void RemoveDependency(Package package) {
			_dependsOn.Remove(package);
		}

		/// <inheritdoc />
		public void ClearSchemas() {
			_schemas.Clear();
		}

		/// <inheritdoc />
		public void ClearDependencies() {
			_dependsOn.Clear();
		}

		/// <inheritdoc />
		public bool HasCompilableSchemas() {
			// True if any schema's manager is not in the excluded list; an empty package gives
			// false.
			return Schemas.Any(s => !_nonCompilableSchemasManagerNames.Contains(s.ManagerName));
		}

		#endregion

	}

}
