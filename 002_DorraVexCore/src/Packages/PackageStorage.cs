using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using DorraVex.Common;
using DorraVex.Core.Packages.Exceptions;

namespace DorraVex.Core.Packages
{
	#region Classes: PackageStorage

	/// <summary>
	/// Represents package storage.
	/// </summary>
	public abstract class PackageStorage
	{

		/// <summary>
		/// Resource manager name.
		/// </summary>
		protected const string ResourceManagerName = "DorraVex.Core";

        #region Fields

        private readonly global::Common.Logging.ILog _log =
            global::Common.Logging.LogManager.GetLogger<PackageStorage>();

        private HashSet<SchemaDescriptor> _schemasCache;

        private PackageStorageItemErrors _itemErrors;

		private PackageLoadOptions _loadOptions;

		/// <summary>
		/// Names of schema managers that are skipped.
		/// </summary>
		internal static readonly string[] SkippedManagers = new[] { "PageSchemaManager", "ImageListSchemaManager", "ReportSchemaManager" };

		/// <summary>
		/// Defaults to identity, which keeps the packages in the given order.
		/// </summary>
		internal Func<IEnumerable<Package>, IEnumerable<Package>> PackagesProcessingOrderFunction { get; set; } =
			packages => packages;

		private readonly Collection<Package> _packages = new Collection<Package>();

		#endregion

		#region Properties: Internal

		/// <summary>
		/// Created lazily with no linked storages.
		/// </summary>
		internal PackageStorageItemErrors ItemErrors =>
			_itemErrors ?? (_itemErrors = new PackageStorageItemErrors(Array.Empty<PackageStorage>()));

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets packages.
		/// </summary>
		public virtual IEnumerable<Package> Packages => _packages;

		/// <summary>
		/// Gets schemas.
		/// </summary>
		public IEnumerable<SchemaDescriptor> Schemas
		{
			get
			{
				if (_schemasCache == null) {
					UpdateSchemaNamesByHierarchy();
				}
				return _schemasCache;
			}
		}

		/// <summary>
		/// Gets or sets loading options.
		/// </summary>
		public PackageLoadOptions LoadOptions
		{
			get => _loadOptions ?? (_loadOptions = new PackageLoadOptions());
			set => _loadOptions = value;
		}

        #endregion

        #region Events: Internal

        internal event EventHandler<FileContentSavedEventArgs> FileContentChanged;

        #endregion

        #region Events: Protected + public virtual

        private void OnFileContentChanged(FileContentDescriptor fileContent)
        {
            FileContentChanged?.Invoke(this, new FileContentSavedEventArgs(fileContent));
        }

        /// <summary>
        /// Occurs before the package has been saved. 
        /// </summary>
        public virtual event EventHandler<PackageStoragePackageSavingEventArgs> PackageSaving;

		internal protected void OnPackageSaving(Package package)
		{
			PackageSaving?.Invoke(this, new PackageStoragePackageSavingEventArgs(package));
		}

		/// <summary>
		/// Occurs after the package has been saved. 
		/// </summary>
		public event EventHandler<PackageStoragePackageSavingEventArgs> PackageSaved;

		/// <summary>
		/// Called after the packege has been saved.
		/// </summary>
		/// <param name="package">Current package. <see cref="Package"/></param>
		protected void OnPackageSaved(Package package)
		{
			PackageSaved?.Invoke(this, new PackageStoragePackageSavingEventArgs(package));
		}

		/// <summary>
		/// Occurs before the schema has been saved. 
		/// </summary>
		public virtual event EventHandler<PackageStorageSchemaSavingEventArgs> SchemaSaving;

		/// <summary>
		/// Called before the schema has been saved.
		/// </summary>
		/// <param name="package">Current package. <see cref="Package"/></param>
		/// <param name="schema">Current schema. <see cref="SchemaDescriptor"/></param>
		protected void OnSchemaSaving(Package package, SchemaDescriptor schema)
		{
			SchemaSaving?.Invoke(this, new PackageStorageSchemaSavingEventArgs(package, schema));
		}

		/// <summary>
		/// Occurs after the schema has been saved. 
		/// </summary>
		public event EventHandler<PackageStorageSchemaSavingEventArgs> SchemaSaved;

		/// <summary>
		/// Called after the schema has been saved.
		/// </summary>
		/// <param name="package">Current package. <see cref="Package"/></param>
		/// <param name="schema">Current schema. <see cref="SchemaDescriptor"/></param>
		protected void OnSchemaSaved(Package package, SchemaDescriptor schema)
		{
			SchemaSaved?.Invoke(this, new PackageStorageSchemaSavingEventArgs(package, schema));
		}

		/// <summary>
		/// Occurs after the resourse has been saved.
		/// </summary>
		public event EventHandler<PackageStorageResourceSavingEventArgs> ResourceSaved;

		internal void OnResourceSaved(Package package)
		{
			ResourceSaved?.Invoke(this, new PackageStorageResourceSavingEventArgs(package));
		}

		/// <summary>
		/// Occurs after the package dependencies has been saved.
		/// </summary>
		public event EventHandler<PackageStoragePackageSavingEventArgs> PackageDependenciesSaved;

		internal void OnPackageDependenciesSaved(Package package)
		{
			PackageDependenciesSaved?.Invoke(this, new PackageStoragePackageSavingEventArgs(package));
		}

		/// <summary>
		/// Occurs after the captions localization of the schema has been saved.
		/// </summary>
		public event EventHandler<PackageStoragePackageSavingEventArgs> SchemasCaptionLocalizationSaved;

		internal void OnSchemasCaptionLocalizationSaved(Package package)
		{
			SchemasCaptionLocalizationSaved?.Invoke(this, new PackageStoragePackageSavingEventArgs(package));
		}

		/// <summary>
		/// Occurs after the package hierarchy has been saved.
		/// </summary>
		public event EventHandler<EventArgs> PackageHierarchySaved;

		internal void OnPackageHierarchySaved()
		{
			PackageHierarchySaved?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Occurs before the assembly has been saved.
		/// </summary>
		public event EventHandler<PackageStorageAssemblySavingEventArgs> AssemblySaving;

		/// <summary>
		/// Called before the assembly has been saved.
		/// </summary>
		/// <param name="package">Current package. <see cref="Package"/></param>
		/// <param name="assembly">Current application assembly. <see cref="AssemblyDescriptor"/></param>
		protected void OnAssemblySaving(Package package, AssemblyDescriptor assembly)
		{
			AssemblySaving?.Invoke(this, new PackageStorageAssemblySavingEventArgs(package, assembly));
		}

		/// <summary>
		/// Occurs after the assembly has been saved.
		/// </summary>
		public event EventHandler<PackageStorageAssemblySavedEventArgs> AssemblySaved;

		/// <summary>
		/// Called after the assembly has been saved.
		/// </summary>
		/// <param name="package">Current package. <see cref="Package"/></param>
		/// <param name="assembly">Current application assembly. <see cref="AssemblyDescriptor"/></param>
		protected void OnAssemblySaved(Package package, AssemblyDescriptor assembly)
		{
			AssemblySaved?.Invoke(this, new PackageStorageAssemblySavedEventArgs(package, assembly));
		}

		/// <summary>
		/// Occurs when an SQL script is about to be saved.
		/// </summary>
		public event EventHandler<PackageSqlScriptSavingEventArgs> SqlScriptSaving;

		/// <summary>
		/// Called when an SQL script is about to be saved.
		/// </summary>
		/// <param name="package">The package containing the SQL script that is about to be saved.</param>
		/// <param name="sqlScript">The SQL script descriptor object about to be saved.</param>
		protected void OnSqlScriptSaving(Package package, SqlScriptDescriptor sqlScript)
		{
			SqlScriptSaving?.Invoke(this, new PackageSqlScriptSavingEventArgs(package, sqlScript));
		}

		/// <summary>
		/// Occurs when an SQL script has been saved.
		/// </summary>
		public event EventHandler<PackageSqlScriptSavedEventArgs> SqlScriptSaved;

		/// <summary>
		/// Called when an SQL script has been saved.
		/// </summary>
		/// <param name="package">The package containing the saved SQL script.</param>
		/// <param name="sqlScript">The saved SQL script descriptor object.</param>
		protected void OnSqlScriptSaved(Package package, SqlScriptDescriptor sqlScript)
		{
			SqlScriptSaved?.Invoke(this, new PackageSqlScriptSavedEventArgs(package, sqlScript));
		}

		/// <summary>
		/// Occurs before the schema data has been saved.
		/// </summary>
		public event EventHandler<PackageSchemaDataSavingEventArgs> SchemaDataSaving;

		/// <summary>
		/// Called before the schema data has been saved.
		/// </summary>
		/// <param name="package">Current package with schema data. <see cref="Package"/></param>
		/// <param name="schemaData">Current schema data descriptor <see cref="PackageSchemaDataDescriptor"/></param>
		protected void OnSchemaDataSaving(Package package, PackageSchemaDataDescriptor schemaData)
		{
			SchemaDataSaving?.Invoke(this, new PackageSchemaDataSavingEventArgs(package, schemaData));
		}

		/// <summary>
		/// Occurs after the schema data has been saved.
		/// </summary>
		public event EventHandler<PackageSchemaDataSavedEventArgs> SchemaDataSaved;

		/// <summary>
		/// Called after the schema data has been saved.
		/// </summary>
		/// <param name="package">Current package with schema data. <see cref="Package"/></param>
		/// <param name="schemaData">Current schema data descriptor <see cref="PackageSchemaDataDescriptor"/></param>
		protected void OnSchemaDataSaved(Package package, PackageSchemaDataDescriptor schemaData)
		{
			SchemaDataSaved?.Invoke(this, new PackageSchemaDataSavedEventArgs(package, schemaData));
		}

		/// <summary>
		/// Occurs when package, schema or another item in storage reported error during package save operation.
		/// </summary>
		public event EventHandler<ItemOperationErrorEventArgs> ItemOperationError;

		private void OnItemOperationError(Descriptor descriptor, Exception exception)
		{
			ItemOperationError?.Invoke(this, new ItemOperationErrorEventArgs(descriptor, exception));
		}

		#endregion

		#region Methods: Private

		[DebuggerStepThrough]
		private static int GetChangedElements<T>(IEnumerable<Package> packages, Func<Package, IEnumerable<T>> elementsSelector) where T : Descriptor
		{
			// Counts changed descriptors across all packages. This is used only for the save log.
			return packages.SelectMany(elementsSelector).Count(descriptor => descriptor.IsChanged);
		}

		/// <summary>
		/// Walks up the Parent chain and skips schemas in assembly packages. Returns null when
		/// every ancestor belongs to an assembly package.
		/// </summary>
		private static SchemaDescriptor FindFirstParentFromGeneralPackage(SchemaDescriptor descriptor)
		{
			while (true) {
				if (descriptor.Parent == null) {
					return null;
				}
				if (descriptor.Parent.Package.PackageType != PackageType.Assembly) {
					return descriptor.Parent;
				}
				descriptor = descriptor.Parent;
			}
		}

		private static void SetParentForAllDerivedSchemas(IEnumerable<SchemaDescriptor> derivedSchemas, SchemaDescriptor parent)
		{
			// ToList takes a snapshot, because setting Parent may change the DerivedSchemas
			// collection being enumerated. The new parent itself is skipped so it never becomes
			// its own parent.
			foreach (var schema in derivedSchemas.Where(s => s != parent).ToList()) {
				schema.Parent = parent;
			}
		}

		private static bool ExcludeSchemaFromHierarchy(SchemaDescriptor current, SchemaDescriptor parent)
		{
			// Entity schemas are only dropped from the hierarchy while the entity schema generator
			// is off.
			if (!GlobalAppSettings.UseEntitySchemaGenerator && current.ManagerName == "EntitySchemaManager") {
				// An extension that sits in an assembly package is detached from its parent. The
				// parent keeps its name.
				if (current.Package.PackageType == PackageType.Assembly) {
					parent.DerivedSchemas.Remove(current);
					return true;
				}
				// A standalone package's entity schema replaces an assembly-package parent that
				// does not itself extend. It is lifted to the nearest ancestor outside assembly
				// packages, which may be null.
				if (GlobalAppSettings.ReplaceExtendParentForStandalonePackage &&
					parent.Package.PackageType == PackageType.Assembly && !parent.ExtendParent) {
					parent.DerivedSchemas.Remove(current);
					// Siblings are re-pointed to the current schema before parent is reassigned.
					// After reassignment, parent no longer refers to the replaced schema.
					SetParentForAllDerivedSchemas(parent.DerivedSchemas, current);
					parent = FindFirstParentFromGeneralPackage(parent);
					current.Parent = parent;
					return true;
				}
			}
			return false;
		}

		private void GenerateConflictedObjects(IEnumerable<string> conflictPaths, out ICollection<string> packageNames,
			out ICollection<string> schemaNames)
		{
			packageNames = new Collection<string>();
			schemaNames = new Collection<string>();
			foreach (string path in conflictPaths) {
				// A path without a "\Pkg\...\Schemas" or "\Pkg\...\Files" segment gives an empty
				// string, which is still added to the list. The greedy group takes everything up
				// to the last Schemas or Files segment.
				string packageName = Regex.Match(path, @"\\Pkg\\(.*)\\(Schemas|Files)").Groups[1].Value;
				packageNames.Add(packageName);
				// The greedy group runs to the last backslash, so the text after "\Schemas\" and
				// before the file name is taken as the schema name.
				string schemaName = Regex.Match(path, @"\\Schemas\\(.*)\\").Groups[1].Value;
				schemaNames.Add(schemaName);
			}
		}

		/// <summary>
		/// A dependency with the same UId but a different instance is swapped for the stored
		/// package instance. After this, DependsOn points at live objects.
		/// </summary>
		private void SpecifyPackageDependency(Package parentPackage) {
			foreach (Package package in Packages) {
				if (package != parentPackage) {
					Package dependency = package.DependsOn.FirstOrDefault(item => item.UId == parentPackage.UId);
					if (dependency != null && dependency != parentPackage) {
						package.RemoveDependency(dependency);
						package.AddDependency(parentPackage);
					}
				}
			}
		}

		private void AddPackageElementChanges(PackageStorageChange packageChange, IEnumerable<Descriptor> descriptors, PackageStorageObjectType type) {
			descriptors.ForEach(descriptor => AddPackageElementChanges(packageChange, descriptor, type));
		}

		private void AddPackageElementChanges(PackageStorageChange packageChange, Descriptor descriptor, PackageStorageObjectType type) {
			if (descriptor != null && descriptor.IsChanged) {
				var change = new PackageStorageChange(descriptor.Name, descriptor.UId, type, descriptor.State);
				packageChange.Items.Add(change);
			}
		}

		private void AddPackageResourceChanges(PackageStorageChange packageChange, IEnumerable<PackageResourceDescriptor> descriptors,
			PackageStorageObjectType type)
		{
			foreach (PackageResourceDescriptor descriptor in descriptors) {
				if (descriptor.IsChanged) {
					var change = new PackageStorageChange(descriptor.Name, descriptor.UId, type, descriptor.State);
					change.CultureName = descriptor.CultureName;
					if (descriptor.Type == PackageStorageObjectType.SchemaResource) {
						change.ManagerName = (descriptor as SchemaResourceDescriptor).ManagerName;
					}
					packageChange.Items.Add(change);
				}
			}
		}

		private HashSet<SchemaDescriptor> GetStorageSchemas()
		{
			var schemas = new HashSet<SchemaDescriptor>();
			foreach (Package package in Packages) {
				schemas.AddRange(package.Schemas);
			}
			return schemas;
		}

		private SchemaDescriptor FindPackageSchemaDescriptor(Guid schemaUId, HashSet<SchemaDescriptor> schemas)
		{
			return schemas.FirstOrDefault(schema => schema.UId == schemaUId);
		}

		private void AddResourceChangesToPackageChanges(
			IEnumerable<PackageResourceDescriptor> resources,
			PackageStorageChangeCollection changes,
			Func<PackageResourceDescriptor, PackageStorageChange> createStorageChange)
		{
			resources.Where(r => r.IsChanged).ForEach(r => {
				changes.Add(createStorageChange(r));
			});
		}

		private bool MarkAsConflictedIfExists(FileContentDescriptor fileContent, ICollection<string> conflictPaths)
		{
			// This is a substring match. A conflict path marks the content when it merely contains
			// the content's path anywhere.
			if (fileContent != null && conflictPaths.Any(path => path.Contains(fileContent.Path))) {
				fileContent.State = PackageStorageObjectState.Conflicted;
				return true;
			}
			return false;
		}

		private void LoadSchemaProperties()
		{
			LogInfoOperationStart();
			IPackageContentProvider contentProvider = GetPackageContentProvider();
			foreach (Package package in Packages) {
				foreach (SchemaDescriptor schema in package.Schemas) {
					schema.Properties = contentProvider.GetSchemaProperties(package, schema);
				}
			}
			LogInfoOperationEnd();
		}

		/// <summary>
		/// После расчета иерархии элементов пакетов, устанавливает зависимости между SQL-скриптами.
		/// </summary>
		protected virtual void SpecifySqlScriptDependency()
		{
			var sqlScripts = new Collection<SqlScriptDescriptor>();
			foreach (Package package in Packages) {
				sqlScripts.AddRange(package.SqlScripts);
			}
			foreach (SqlScriptDescriptor parentNode in sqlScripts) {
				foreach (SqlScriptDescriptor node in sqlScripts) {
					if (parentNode == node) {
						continue;
					}
					// Same relinking as for packages: a script reference matched by UId is
					// replaced by the instance held in this storage. The pass compares every
					// script with every other, so it is quadratic in the number of scripts.
					SqlScriptDescriptor dependancy = node.DependsOnScripts.FirstOrDefault(item => item.UId == parentNode.UId);
					if (dependancy != null && dependancy != parentNode) {
						node.RemoveDependency(dependancy);
						node.AddDependency(parentNode);
					}
				}
			}
		}

		/// <summary>
		/// Clears storage.
		/// </summary>
		protected void Clear()
		{
			_packages.Clear();
			// Unlike Remove, the cache object is emptied but not set to null. Schemas then returns
			// an empty set until something resets it.
			_schemasCache?.Clear();
		}

		/// <summary>
		/// Устанавливает зависимости пакетов.
		/// </summary>
		protected void SpecifyDependencies() {
			this.Packages.ForEach(package => SpecifyPackageDependency(package));
		}

		/// <summary>
		/// Устанавливает ссылки на схемы приложения в пакете.
		/// </summary>
		protected void SpecifyPackageSchemaData()
		{
			HashSet<SchemaDescriptor> schemas = GetStorageSchemas();
			foreach (Package package in Packages) {
				foreach (PackageSchemaDataDescriptor packageData in package.PackageData) {
					// When the schema is not found in the storage, packageData keeps its original
					// Schema reference.
					SchemaDescriptor schemaDescriptor = FindPackageSchemaDescriptor(packageData.Schema.UId, schemas);
					if (schemaDescriptor != null) {
						packageData.Schema = schemaDescriptor;
					}
				}
			}
		}

		/// <summary>
		/// Method for removing a package from collection.
		/// </summary>
		/// <param name="package"> Removing package. <see cref="Package"/> </param>
		protected void Remove(Package package)
		{
			_packages.Remove(package);
			_schemasCache = null;
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Loads <see cref="PackageStorage"/> from connected file storage.
		/// </summary>
		protected abstract void LoadInternal();

		/// <summary>
		/// Gets <see cref="IPackageContentProvider"/> connected to <see cref="PackageStorage"/>.
		/// </summary>
		/// <returns>Content provider connected to current <see cref="PackageStorage"/>.</returns>
		public abstract IPackageContentProvider GetPackageContentProvider();

		/// <summary>
		/// Saves package with passed <see cref="IPackageContentProvider"/>
		/// <param name="packageContentProvider">Package content provider.</param>
		/// </summary>
		/// <returns>True if package was saved.</returns>
		public abstract bool Save(IPackageContentProvider packageContentProvider);

		/// <summary>
		/// Checks if there are any changed resourses in package.
		/// </summary>
		/// <param name="package"> <see cref="Package"/> </param>
		/// <returns> True if at least one resourse is changed, false - otherwise. </returns>
		protected bool GetIsChangedPackageResources(Package package)
		{
			// Any state other than None counts as changed. This includes Conflicted and any other
			// non-None state.
			if (package.SchemaResources.Any(schemaResource => schemaResource.State != PackageStorageObjectState.None))
			{
				return true;
			}
			if (package.CoreResources.Any(coreResource => coreResource.State != PackageStorageObjectState.None))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Invokes safe action on item. If an error occurred then registers it in <see cref="ItemErrors"/>.
		/// </summary>
		/// <param name="descriptor">Item that has to be saved.</param>
		/// <param name="action">Saving or loading function.</param>
		protected void SafeItemOperation(Descriptor descriptor, Action action)
		{
			// All exceptions are caught, so one failing item does not stop the rest of the save or
			// load.
			try {
				action();
			} catch (Exception exception) {
				HandleItemOperationException(descriptor, exception);
			}
		}

		/// <summary>
		/// Registers <paramref name="exception"/> in <see cref="ItemErrors"/>.
		/// </summary>
		/// <param name="descriptor">Item that has occurred exception.</param>
		/// <param name="exception">Occurred exception.</param>
		protected void HandleItemOperationException(Descriptor descriptor, Exception exception)
		{
			_log.Error(exception);
			// An error is recorded only once per descriptor. The event is still raised for every
			// occurrence.
			ItemErrors.AddIfNotExists(descriptor, exception);
			OnItemOperationError(descriptor, exception);
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Sets root and extended schema names according to their hierachy.
		/// </summary>
		internal void UpdateSchemaNamesByHierarchy()
		{
			// Packages are walked in reverse topological order, and the schema set is rebuilt from
			// scratch. Every schema is then given its hierarchy name before any caller reads
			// Schemas.
			IEnumerable<Package> orderedPackages = GetPackagesOrderByTopology().Reverse();
			_schemasCache = new HashSet<SchemaDescriptor>(orderedPackages.SelectMany(p => p.Schemas));
			IEnumerable<SchemaDescriptor> schemasWithNotExistentParent =
					_schemasCache.Where(s => s.Parent != null && !_schemasCache.Contains(s.Parent));
			foreach (SchemaDescriptor schema in schemasWithNotExistentParent) {
				// The cache is reset before throwing, so the next read of Schemas runs the
				// hierarchy pass again instead of returning a half-built set.
				_schemasCache = null;
				throw new ArgumentOutOfRangeException(new LocalizableString(ResourceManagerName,
					"PackageStorage.Exception.ParentSchemaNotFound"), schema.FullName);
			}
			// ToDictionary throws on duplicate UIds. Two packages holding a schema with the same
			// UId therefore fail here, not later.
			var schemasDictionary = _schemasCache.ToDictionary(s => s.UId, s => s);
			IEnumerable<SchemaDescriptor> extendedSchemas = schemasDictionary.Values.Where(s => s.ExtendParent);
			foreach (SchemaDescriptor extendedSchema in extendedSchemas) {
				// The parent is sure to be present, because the loop above has already thrown for
				// any parent outside the set.
				SchemaDescriptor parentSchema = schemasDictionary[extendedSchema.Parent.UId];
				// Excluded schemas keep their own names, and the parent is not marked as extended.
				if (ExcludeSchemaFromHierarchy(extendedSchema, parentSchema)) {
					continue;
				}
				// The parent takes a unique class name built from original name, package and
				// maintainer. For example, "Account" in package "Base" with maintainer "M" becomes
				// "Account_Base_M" before the safe-name conversion. The extending schema then
				// takes over the plain original name.
				string extendedClassName = parentSchema.OriginalName + "_"
					+ parentSchema.Package.Name + "_"
					+ parentSchema.Package.Maintainer;
				parentSchema.Name = extendedClassName.ToSafeSchemaClassName();
				parentSchema.IsExtended = true;
				extendedSchema.Name = parentSchema.OriginalName;
				// Other schemas that derived from the parent are re-pointed to the extending
				// schema. Each further extension then builds on the latest one in package order.
				SetParentForAllDerivedSchemas(parentSchema.DerivedSchemas, extendedSchema);
			}
		}

		internal virtual IEnumerable<Package> GetPackagesOrderByTopology()
		{
			return _packages.OrderByTopology();
		}

		internal virtual void ActualizePackageResourcesState()
		{
			LogInfoOperationStart();
			foreach (Package package in this.Packages) {
				// Only packages whose state is still None are promoted to Changed. A package that
				// is already Changed or Conflicted keeps its state.
				if (package != null && package.State == PackageStorageObjectState.None && GetIsChangedPackageResources(package)) {
					package.State = PackageStorageObjectState.Changed;
				}
			}
			LogInfoOperationEnd();
		}

		/// <summary>
		/// LogSaveStart counts only descriptors inside packages that are themselves changed.
		/// </summary>
		[DebuggerStepThrough]
		internal void LogSaveStart([CallerMemberName] string operation = "")
		{
			var changedPackages = Packages.Where(package => package.IsChanged).ToList();
			int changedSchemasCount = GetChangedElements(changedPackages, package => package.Schemas);
			int changedAssembliesCount = GetChangedElements(changedPackages, package => package.ReferenceAssemblies);
			int changedSqlScriptsCount = GetChangedElements(changedPackages, package => package.SqlScripts);
			int changedPackageDatasCount = GetChangedElements(changedPackages, package => package.PackageData);
			int changedSchemaResourcesCount = GetChangedElements(changedPackages, package => package.SchemaResources);
			int changedCoreResourcesCount = GetChangedElements(changedPackages, package => package.CoreResources);
			_log.InfoFormat("--> {0}.{1}: Packages [{2}] Schemas [{3}] ReferenceAssemblies [{4}] SqlScripts [{5}] " +
				"PackageData [{6}] SchemaResources [{7}] CoreResources [{8}]",
				GetType().Name, operation, changedPackages.Count, changedSchemasCount, changedAssembliesCount,
				changedSqlScriptsCount, changedPackageDatasCount, changedSchemaResourcesCount, changedCoreResourcesCount);
		}

		[DebuggerStepThrough]
		internal void LogInfoOperationStart([CallerMemberName] string operation = "")
		{
			_log.InfoFormat("--> {0}.{1}", GetType().Name, operation);
		}

		[DebuggerStepThrough]
		internal void LogInfoOperationStart(Descriptor descriptor, [CallerMemberName] string operation = "")
		{
			_log.InfoFormat("--> {0}.{1} - {2}", GetType().Name, operation, descriptor.Name);
		}

		[DebuggerStepThrough]
		internal void LogDebugOperationStart(Descriptor descriptor, [CallerMemberName] string operation = "")
		{
			_log.DebugFormat("--> {0}.{1} - {2}", GetType().Name, operation, descriptor.Name);
		}

		[DebuggerStepThrough]
		internal void LogInfoOperationEnd([CallerMemberName] string operation = "")
		{
			_log.InfoFormat("<-- {0}.{1}", GetType().Name, operation);
		}

		[DebuggerStepThrough]
		internal void LogInfoOperationEnd(Descriptor descriptor, [CallerMemberName] string operation = "")
		{
			_log.InfoFormat("<-- {0}.{1} - {2}", GetType().Name, operation, descriptor.Name);
		}

		[DebuggerStepThrough]
		internal void LogDebugOperationEnd(Descriptor descriptor, [CallerMemberName] string operation = "")
		{
			_log.DebugFormat("<-- {0}.{1} - {2}", GetType().Name, operation, descriptor.Name);
		}

		/// <summary>
		/// Loads file content using <paramref name="fileContentStorage"/> for all <paramref name="packages"/>.
		/// </summary>
		internal void LoadFileContent(IFileContentStorage fileContentStorage, IEnumerable<Package> packages)
		{
			packages.ForEach(package => {
				LoadFileContent(fileContentStorage, package);
			});
		}

		/// <summary>
		/// Loads file content using <paramref name="fileContentStorage"/> for <paramref name="package"/>.
		/// </summary>
		internal void LoadFileContent(IFileContentStorage fileContentStorage, Package package)
		{
			// The feature flag and the load option must both be set. Otherwise, file content is
			// silently not loaded.
			if (GlobalAppSettings.FeatureUsePackageFileContent && LoadOptions.LoadFileContent) {
				IPackageContentProvider contentProvider = GetPackageContentProvider();
				fileContentStorage.Load(package, contentProvider);
			}
		}

		/// <summary>
		/// Save file content using <paramref name="fileContentStorage"/> for <paramref name="package"/>.
		/// </summary>
		internal void SaveFileContent(Package package, IPackageContentProvider contentProvider, IFileContentStorage fileContentStorage)
		{
			if (!GlobalAppSettings.FeatureUsePackageFileContent) {
				return;
			}
			// Failures are recorded as item errors and not thrown. The changed event is raised
			// only when the storage reports that something was saved.
			SafeItemOperation(package.FileContent, () => {
				if (!fileContentStorage.Save(package, contentProvider)) {
					return;
				}
				OnFileContentChanged(package.FileContent);
			});
		}

		/// <summary>
		/// Gets hierarchy packages chain to the bottom.
		/// </summary>
		/// <returns>Returns list of packages sorted from lowest to the top</returns>
		internal IReadOnlyCollection<Package> GetPackageHierarchy(string packageName) {
			// Throws when the name is unknown, including for a dependency name that is missing
			// from the storage.
			Package currentPackage = GetPackageByName(packageName);
			List<Package> packages = new List<Package>();
			Queue<string> packagesQueue = new Queue<string>();
			// Names are marked as processed when they are enqueued, so dependency cycles and
			// diamond shapes are visited only once. The order is breadth-first, starting from the
			// requested package.
			List<string> processedPackages = new List<string> { currentPackage.Name };
			packagesQueue.Enqueue(currentPackage.Name);
			while (packagesQueue.Count != 0) {
				currentPackage = GetPackageByName(packagesQueue.Dequeue());
				foreach (Package dependentPackage in currentPackage.DependsOn) {
					if (!processedPackages.Contains(dependentPackage.Name)) {
						packagesQueue.Enqueue(dependentPackage.Name);
						processedPackages.Add(dependentPackage.Name);
					}
				}
				packages.Add(currentPackage);
			}
			return packages;
		}

		/// <summary>
		/// Filters packages by name. All packages except specified will be removed.
		/// </summary>
		internal void FilterPackagesByName(IEnumerable<string> packageNamesToKeep)
		{
			// Names not present in the storage are ignored. An empty list removes every package.
			HashSet<string> namesToKeep = packageNamesToKeep.ToHashSet();
			var packagesToRemove = Packages.Where(p => !namesToKeep.Contains(p.Name)).ToList();
			_packages.RemoveRange(packagesToRemove);
			_schemasCache = null;
		}

		/// <summary>
		/// Removes specified packages from collection.
		/// </summary>
		internal void ExcludePackagesByName(IEnumerable<string> excludedPackageNames)
		{
			HashSet<string> namesToDelete = excludedPackageNames.ToHashSet();
			var packagesToRemove = Packages
				.Where(p => namesToDelete.Contains(p.Name))
				.ToList();
			_packages.RemoveRange(packagesToRemove);
			_schemasCache = null;
		}

		internal IImmutableList<byte[]> GetReferenceAssembliesToLoad()
		{
			// This mutates the shared LoadOptions and reloads the whole storage. Packages loaded
			// earlier are replaced.
			LoadOptions.SetLoadOnlyReferenceAssemblies();
			Load();
			List<AssemblyDescriptor> assemblyDescriptors = Packages
				.SelectMany(package => package.ReferenceAssemblies)
				.Where(assemblyDescriptor => assemblyDescriptor.LoadOnAppStart)
				.ToList();
			// When no assembly is marked LoadOnAppStart, the content provider is never requested.
			if (!assemblyDescriptors.Any()) {
				return ImmutableList.Create<byte[]>();
			}
			IPackageContentProvider provider = GetPackageContentProvider();
			return assemblyDescriptors
				.Select(descriptor => provider.GetReferenceAssembly(descriptor.Package, descriptor))
				.Select(assemblyStream => assemblyStream.ReadAllBytes())
				.ToImmutableList();
		}

		internal IEnumerable<Package> LoadFileContentPackages()
		{
			// This also leaves LoadFileContent set to true for later loads.
			LoadOptions.SetLoadOnlyPackagesOptions();
			LoadOptions.LoadFileContent = true;
			Load();
			return Packages;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Очищает хранилище и загружает все пакеты из источника.
		/// </summary>
		public virtual void Load()
		{
			LogInfoOperationStart();
			// Clear empties the packages before LoadInternal, so loading twice never leaves
			// duplicates.
			Clear();
			LoadInternal();
			if (LoadOptions.LoadSchemaProperties) {
				LoadSchemaProperties();
			}
			LogInfoOperationEnd();
		}

		/// <summary>
		/// Saves current state of <see cref="PackageStorage"/>.
		/// </summary>
		/// <param name="packageContentProvider">Package content provider.</param>
		/// <param name="changeResults">Result of changes list. <see cref="PackageStorageChangeCollection"/></param>
		/// <returns>True if package was saved.</returns>
		public virtual bool Save(IPackageContentProvider packageContentProvider, out PackageStorageChangeCollection changeResults)
		{
			return Save(packageContentProvider, out changeResults, null);
		}

		/// <summary>
		/// Saves current state of <see cref="PackageStorage"/>.
		/// </summary>
		/// <param name="packageContentProvider">Package content provider.</param>
		/// <param name="changeResults">Result of changes list. <see cref="PackageStorageChangeCollection"/></param>
		/// <param name="conflictPaths">List of conflicted paths.</param>
		/// <returns>True if package was saved.</returns>
		public virtual bool Save(IPackageContentProvider packageContentProvider, out PackageStorageChangeCollection changeResults,
			ICollection<string> conflictPaths)
		{
			LogSaveStart();
			if (conflictPaths == null) {
				conflictPaths = new List<string>();
			}
			GenerateConflictedObjects(conflictPaths, out ICollection<string> conflictedPackages,
				out ICollection<string> conflictedSchemas);
			var currentChangeResults = new PackageStorageChangeCollection();
			// These handlers are added for this call and removed once the save completes.
			EventHandler<PackageStoragePackageSavingEventArgs> packageSavingHandler = (sender, args) => {
				// The conflict check runs before the package is recorded. The change is then
				// recorded with the Conflicted state.
				if (conflictedPackages.Contains(args.Package.Name)) {
					args.Package.State = PackageStorageObjectState.Conflicted;
					FileContentDescriptor fileContent = args.Package.FileContent;
					if (MarkAsConflictedIfExists(fileContent, conflictPaths)) {
						currentChangeResults.AddChange(fileContent);
					}
				}
				currentChangeResults.AddChange(args.Package);
			};
			PackageSaving += packageSavingHandler;
			EventHandler<PackageStoragePackageSavingEventArgs> packageSavedHandler = (sender, args) => {
				currentChangeResults.AddChange(args.Package);
			};
			PackageSaved += packageSavedHandler;
			EventHandler<PackageStorageSchemaSavingEventArgs> schemaSavingHandler = (sender, args) => {
				// Schemas are matched by Name only. A schema with the same name in a package that
				// is not in conflict is marked as well.
				if (conflictedSchemas.Contains(args.Schema.Name)) {
					args.Schema.State = PackageStorageObjectState.Conflicted;
				}
				currentChangeResults.AddChange(args.Schema);
			};
			SchemaSaving += schemaSavingHandler;
			EventHandler<PackageStorageSchemaSavingEventArgs> schemaSavedHandler = (sender, args) => {
				currentChangeResults.AddChange(args.Schema);
			};
			SchemaSaved += schemaSavedHandler;
			EventHandler<PackageStorageAssemblySavedEventArgs> assemblySavedHandler = (sender, args) => {
				currentChangeResults.AddChange(args.Assembly);
			};
			AssemblySaved += assemblySavedHandler;
			EventHandler<PackageSqlScriptSavedEventArgs> sqlScriptSavedHandler = (sender, args) => {
				currentChangeResults.AddChange(args.SqlScript);
			};
			SqlScriptSaved += sqlScriptSavedHandler;
			EventHandler<PackageSchemaDataSavedEventArgs> schemaDataSavedHandler = (sender, args) => {
				currentChangeResults.AddChange(args.SchemaData);
			};
			SchemaDataSaved += schemaDataSavedHandler;
			EventHandler<FileContentSavedEventArgs> fileContentChangedHandler = (sender, args) => {
				FileContentDescriptor fileContent = args.FileContent;
				MarkAsConflictedIfExists(fileContent, conflictPaths);
				currentChangeResults.AddChange(fileContent);
			};
			FileContentChanged += fileContentChangedHandler;
			EventHandler<PackageStorageResourceSavingEventArgs> resourceSavedHandler = (sender, args) => {
				Package package = args.Package;
				// The package change entry is created if it is absent, so the resource items
				// always have a parent entry to go under.
				var packageChange = currentChangeResults.ForceGetChangeItem(package);
				AddResourceChangesToPackageChanges(package.SchemaResources, packageChange.Items,
					descriptor => new PackageStorageChange((SchemaResourceDescriptor)descriptor));
				AddResourceChangesToPackageChanges(package.CoreResources, packageChange.Items,
					descriptor => new PackageStorageChange((CoreResourceDescriptor)descriptor));
			};
			ResourceSaved += resourceSavedHandler;
			// The abstract Save raises the events above. changeResults is filled by the handlers
			// during this call.
			bool isPackageSaved;
			try {
				isPackageSaved = Save(packageContentProvider);
			} finally {
				PackageSaving -= packageSavingHandler;
				PackageSaved -= packageSavedHandler;
				SchemaSaving -= schemaSavingHandler;
				SchemaSaved -= schemaSavedHandler;
				AssemblySaved -= assemblySavedHandler;
				SqlScriptSaved -= sqlScriptSavedHandler;
				SchemaDataSaved -= schemaDataSavedHandler;
				FileContentChanged -= fileContentChangedHandler;
				ResourceSaved -= resourceSavedHandler;
			}
			changeResults = currentChangeResults;
			LogInfoOperationEnd();
			return isPackageSaved;
		}

		/// <summary>
		/// Searches package by <paramref name="uid"/>. If package is not found, null value will be returned.
		/// </summary>
		public Package FindPackageByUId(Guid uid)
		{
			return Packages.FirstOrDefault(p => p.UId == uid);
		}

		/// <summary>
		/// Searches package by <paramref name="uid"/>. If package is not found, <see cref="ItemNotFoundException"/> is thrown.
		/// </summary>
		public Package GetPackageByUId(Guid uid)
		{
			return FindPackageByUId(uid) ?? throw new ItemNotFoundException(new LocalizableString(ResourceManagerName,
					"PackageStorage.Exception.PackageByUIdNotFound"), uid.ToString());
		}

		/// <summary>
		/// Searches schema descriptor by <paramref name="uid"/>. If package is not found, null value will be returned.
		/// </summary>
		public SchemaDescriptor FindSchemaByUId(Guid uid)
		{
			foreach (Package package in Packages) {
				SchemaDescriptor schema = package.FindSchemaByUId(uid);
				if (schema != null) {
					return schema;
				}
			}
			return null;
		}

		/// <summary>
		/// Internal method for adding a package to collection.
		/// </summary>
		/// <param name="package"> A package to be added. <see cref="Package"/> </param>
		/// <param name="replace"> True if it is needed to replace existed package, false - otherwise. </param>
		public void Add(Package package, bool replace = true)
		{
			// A package with a non-empty UId is matched by UId; otherwise it is matched by name.
			// Only the first match is replaced.
			if (replace) {
				Package existedPackage = package.UId.IsNotEmpty()
					? FindPackageByUId(package.UId)
					: FindPackageByName(package.Name);
				if (existedPackage != null) {
					_packages.Remove(existedPackage);
				}
			}
			_packages.Add(package);
			// Any change to the package set drops the schema cache, so hierarchy names are
			// computed again on the next read.
			_schemasCache = null;
		}

		/// <summary>
		/// Searches package by <paramref name="name"/>. If package is not found, null value will be returned.
		/// </summary>
		public Package FindPackageByName(string name)
		{
			return Packages.FirstOrDefault(p => p.Name == name);
		}

		/// <summary>
		/// Searches package by <paramref name="name"/>. If package is not found, <see cref="ItemNotFoundByTypeException"/> is thrown.
		/// </summary>
		public Package GetPackageByName(string name)
		{
			return FindPackageByName(name) ?? throw new ItemNotFoundByTypeException(PackageStorageObjectType.Package, name);
		}

		/// <summary>
		/// Gets collection of package storage change packages (PackageStorageChange).
		/// </summary>
		/// <returns>Collection of package storage change packages (PackageStorageChange)</returns>
		public PackageStorageChangeCollection GetPackageStorageChangeCollection()
		{
			var storageResult = new PackageStorageChangeCollection();
			foreach (Package package in Packages) {
				if (package.IsChanged) {
					var packageChange = new PackageStorageChange(package.Name, package.UId, PackageStorageObjectType.Package, package.State);
					AddPackageElementChanges(packageChange, package.Schemas, PackageStorageObjectType.Schema);
					AddPackageElementChanges(packageChange, package.ReferenceAssemblies, PackageStorageObjectType.ReferenceAssembly);
					AddPackageElementChanges(packageChange, package.SqlScripts, PackageStorageObjectType.SqlScript);
					AddPackageElementChanges(packageChange, package.PackageData, PackageStorageObjectType.PackageData);
					AddPackageElementChanges(packageChange, package.FileContent, PackageStorageObjectType.PackageFileContent);
					AddPackageResourceChanges(packageChange, package.SchemaResources, PackageStorageObjectType.SchemaResource);
					AddPackageResourceChanges(packageChange, package.CoreResources, PackageStorageObjectType.CoreResource);
					storageResult.Add(packageChange);
				}
			}
			return storageResult;
		}

		#endregion

	}

	#endregion

}
