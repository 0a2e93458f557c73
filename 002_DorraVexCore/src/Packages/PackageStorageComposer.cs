/*
 * Merges a source package storage into a target storage by working out a change state for each
 * source package and everything it holds (schemas, reference assemblies, SQL scripts, package
 * data, core and schema resources, file content). Items are matched by UId, or by name and culture
 * for resources. Matched items are marked New, Changed or Conflicted, and target-only items are
 * copied into the source package as Deleted or Conflicted, or with their state unchanged. The
 * source packages are then added to the target storage. Compose stores its ComposeOptions in a
 * field that every Should… helper reads, so the options must be set before any comparison runs.
 * Where an option does not force the result, the injected IDescriptorComparer makes each decision.
 */
namespace DorraVex.Core.Packages
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Runtime.CompilerServices;
	using DorraVex.Common;
	using DorraVex.File.Abstractions;
	using global::Common.Logging;

	#region Class: PackageStorageComposer

	/// <summary>
	/// Represents the base class of the package storage composer.
	/// </summary>
	public class PackageStorageComposer : IPackageStorageComposer
	{
		#region Fields: Private

		/// <summary>
		/// Used by the start/end logging helpers: info level for Compose and
		/// SpecifySourceStorageChanges, debug level for SpecifyDeletedSourcePackages.
		/// </summary>
		private readonly ILog _log = LogManager.GetLogger<PackageStorageComposer>();

		/// <summary>
		/// Decides whether an item is new, deleted, changed, or changed in item or content. Every
		/// state decision that the options do not force goes through it.
		/// </summary>
		private readonly IDescriptorComparer _descriptorComparer;
		/// <summary>
		/// Replaced on each Compose call and read by the Should… helpers instead of being passed to
		/// them, so it holds the options of the most recent Compose.
		/// </summary>
		private ComposeOptions _composeOptions;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="PackageStorageComposer"/> class.
		/// </summary>
		public PackageStorageComposer(IDescriptorComparer descriptorComparer) {
			// Rejects a null comparer here, not at the first comparison.
			descriptorComparer.CheckArgumentNull(nameof(descriptorComparer));
			_descriptorComparer = descriptorComparer;
		}
		#endregion

		#region Methods: Private

		/// <summary>
		/// CallerMemberName fills in the caller's name, and GetType gives the runtime type, so
		/// Compose logs "--&gt; PackageStorageComposer.Compose" or the subclass name.
		/// </summary>
		[DebuggerStepThrough]
		private void LogInfoOperationStart([CallerMemberName] string operation = "") =>
			_log.InfoFormat("--> {0}.{1}", GetType().Name, operation);

		[DebuggerStepThrough]
		private void LogInfoOperationEnd([CallerMemberName] string operation = "") =>
			_log.InfoFormat("<-- {0}.{1}", GetType().Name, operation);

		[DebuggerStepThrough]
		private void LogDebugOperationStart([CallerMemberName] string operation = "") =>
			_log.DebugFormat("--> {0}.{1}", GetType().Name, operation);

		[DebuggerStepThrough]
		private void LogDebugOperationEnd([CallerMemberName] string operation = "") =>
			_log.DebugFormat("<-- {0}.{1}", GetType().Name, operation);

		/// <summary>
		/// A descriptor counts as erroneous when the source storage recorded an item error for a
		/// descriptor with the same Name and Type; UId is not compared.
		/// </summary>
		private bool GetIsDescriptorErroneous(PackageStorageItemErrors itemErrors, Descriptor descriptor) {
			return itemErrors.FirstOrDefault(error => error.Descriptor.Name == descriptor.Name
				&& error.Descriptor.Type == descriptor.Type) != null;
		}

		/// <summary>
		/// Handles one target item that may be missing from the source. If the target package is
		/// deleted, the item becomes Deleted and nothing else happens. Otherwise, if the item is
		/// absent and not erroneous, it becomes Deleted, or Conflicted, or keeps its state. In
		/// every one of these three cases it is then appended to the source package through
		/// addToSource, so the merge carries it into the target.
		/// </summary>
		private void SpecifySourcePackageDeletedDescriptor(PackageStorage sourceStorage, Package sourcePackage,
			Package targetPackage, Descriptor targetDescriptor, Func<Descriptor> findInSource,
			Action addToSource) {
			if (targetPackage.IsDeleted) {
				targetDescriptor.State = PackageStorageObjectState.Deleted;
				return;
			}

			// Without the error check, an item that failed to load from the source would look
			// deleted.
			if (findInSource() == null && !GetIsDescriptorErroneous(sourceStorage.ItemErrors, targetDescriptor)) {
				if (ShouldItemBeMarkedAsDeleted(targetDescriptor)) {
					UpdateItemState(targetDescriptor, sourcePackage, PackageStorageObjectState.Deleted);
				}
				else if (ShouldDeletedItemBeMarkedAsConflicted(targetDescriptor)) {
					UpdateItemState(targetDescriptor, sourcePackage, PackageStorageObjectState.Conflicted);
				}
				addToSource();
			}
		}
		
		/// <summary>
		/// Linear scan that returns the first match, or null when nothing has this UId.
		/// </summary>
		private T FindByUId<T>(IEnumerable<T> source, Guid uid) where T : Descriptor {
			return source.FirstOrDefault(item => item.UId == uid);
		}

		/// <summary>
		/// OverwriteTargetStorageChanges forces New whatever the comparer says.
		/// </summary>
		private bool ShouldItemBeMarkedAsNew(Descriptor descriptor) {
			return _composeOptions.OverwriteTargetStorageChanges
				|| _descriptorComparer.IsItemNew(descriptor);
		}

		private bool ShouldItemBeMarkedAsDeleted(Descriptor descriptor) {
			return _composeOptions.OverwriteTargetStorageChanges ||
				_descriptorComparer.IsItemDeleted(descriptor);
		}

		/// <summary>
		/// When checkModifiedOn is true, equal ModifiedOnUtc values return false before the
		/// overwrite option is read. Schema comparison passes false to skip this.
		/// </summary>
		private bool ShouldItemBeMarkedAsChanged(Descriptor sourceItem, Descriptor targetItem, bool checkModifiedOn = true) {
			if (checkModifiedOn && (DateTime.Compare(sourceItem.ModifiedOnUtc, targetItem.ModifiedOnUtc) == 0)) {
				return false;
			}
			return _composeOptions.OverwriteTargetStorageChanges ||
				_descriptorComparer.IsItemChanged(sourceItem, targetItem);
		}

		/// <summary>
		/// Conflicted means MarkConflicts is on, the comparer sees an item or content difference,
		/// and the item does not qualify as Changed. Example: overwrite off, IsItemOrContentChanged
		/// true, IsItemChanged false, so the result is true.
		/// </summary>
		private bool ShouldItemBeMarkedAsConflicted(Descriptor source, Descriptor target, bool checkModifiedOn = true) {
			if (!_composeOptions.MarkConflicts) {
				return false;
			}
			if (!_descriptorComparer.IsItemOrContentChanged(source, target)) {
				return false;
			}
			if (ShouldItemBeMarkedAsChanged(source, target, checkModifiedOn)) {
				return false;
			}
			return true;
		}
		/// <summary>
		/// Callers check the Deleted case first, so in effect a missing item is Conflicted only
		/// when MarkConflicts is on, overwrite is off and the comparer does not report it deleted.
		/// </summary>
		private bool ShouldDeletedItemBeMarkedAsConflicted(Descriptor target) {
			if (!_composeOptions.MarkConflicts) {
				return false;
			}
			if (ShouldItemBeMarkedAsDeleted(target)) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// The overwrite option does not force deletion here. A resource with local changes is kept
		/// unless IgnoreSchemaResourcesLocalChanges is set.
		/// </summary>
		private bool ShouldPackageResourceBeMarkedAsDeleted(PackageResourceDescriptor resource) {
			return _descriptorComparer.IsItemDeleted(resource) &&
				(!resource.IsLocalChanged || _composeOptions.IgnoreSchemaResourcesLocalChanges);
		}

		/// <summary>
		/// Any item state change also sets the owning package to Changed, so the package state
		/// reflects that one of its items changed.
		/// </summary>
		private void UpdateItemState(Descriptor descriptor, Package package,
			PackageStorageObjectState descriptorState) {
			descriptor.State = descriptorState;
			package.State = PackageStorageObjectState.Changed;
		}

		/// <summary>
		/// A target package whose UId is absent from the source becomes Deleted unless it is
		/// locked. Source packages are not touched.
		/// </summary>
		private void SpecifyDeletedSourcePackages(PackageStorage sourceStorage, PackageStorage targetStorage) {
			LogDebugOperationStart();
			foreach (Package targetPackage in targetStorage.Packages) {
				if (FindByUId(sourceStorage.Packages, targetPackage.UId) == null && !targetPackage.IsLocked) {
					targetPackage.State = PackageStorageObjectState.Deleted;
				}
			}
			LogDebugOperationEnd();
		}
		
		/// <summary>
		/// The source lookup searches the whole source storage, not just this package, so a schema
		/// that moved to another source package is not treated as deleted.
		/// </summary>
		private void SpecifySourcePackageDeletedSchemas(PackageStorage sourceStorage, Package sourcePackage, Package targetPackage) {
			foreach (SchemaDescriptor targetSchema in targetPackage.Schemas) {
				SpecifySourcePackageDeletedDescriptor(sourceStorage, sourcePackage, targetPackage, targetSchema,
					() => sourceStorage.FindSchemaByUId(targetSchema.UId),
					() => { sourcePackage.AddSchema(targetSchema); });
			}
		}
		
		/// <summary>
		/// Unlike schemas, the lookup here searches only the same source package.
		/// </summary>
		private void SpecifySourcePackageDeletedReferenceAssemblies(PackageStorage sourceStorage,
			Package sourcePackage, Package targetPackage) {
			foreach (AssemblyDescriptor assembly in targetPackage.ReferenceAssemblies) {
				SpecifySourcePackageDeletedDescriptor(sourceStorage, sourcePackage, targetPackage, assembly,
					() => sourcePackage.FindReferenceAssemblyByUId(assembly.UId),
					() => { sourcePackage.AddReferenceAssembly(assembly); });
			}
		}

		private void SpecifySourcePackageDeletedSqlScripts(PackageStorage sourceStorage,
			Package sourcePackage, Package targetPackage) {
			foreach (SqlScriptDescriptor sqlScript in targetPackage.SqlScripts) {
				SpecifySourcePackageDeletedDescriptor(sourceStorage, sourcePackage, targetPackage, sqlScript,
					() => sourcePackage.FindSqlScriptByUId(sqlScript.UId),
					() => { sourcePackage.AddSqlScript(sqlScript); });
			}
		}

		private void SpecifySourcePackageDeletedPackageData(PackageStorage sourceStorage,
			Package sourcePackage, Package targetPackage) {
			foreach (PackageSchemaDataDescriptor packageSchemaData in targetPackage.PackageData) {
				SpecifySourcePackageDeletedDescriptor(sourceStorage, sourcePackage, targetPackage, packageSchemaData,
					() => sourcePackage.FindPackageSchemaDataByUId(packageSchemaData.UId),
					() => { sourcePackage.AddPackageSchemaData(packageSchemaData); });
			}
		}

		/// <summary>
		/// Resources match by name, culture and manager, or by name and culture alone. This path
		/// has no item-error check and no Conflicted outcome.
		/// </summary>
		private void SpecifySourcePackageDeletedSchemaResources(Package sourcePackage, Package targetPackage) {
			foreach (SchemaResourceDescriptor targetResource in targetPackage.SchemaResources) {
				if (targetPackage.IsDeleted) {
					targetResource.State = PackageStorageObjectState.Deleted;
					continue;
				}
				bool sourceResourceExists =
					sourcePackage.FindSchemaResourceWithManager(targetResource.Name, targetResource.ManagerName, targetResource.CultureName) != null ||
					sourcePackage.FindSchemaResourceWithoutManager(targetResource.Name, targetResource.CultureName) != null;
				if (!sourceResourceExists) {
					if (ShouldPackageResourceBeMarkedAsDeleted(targetResource)) {
						targetResource.State = PackageStorageObjectState.Deleted;
					}
					sourcePackage.AddSchemaResource(targetResource);
				}
			}
		}
		
		/// <summary>
		/// The source package's FileContent itself serves as the lookup, so any non-null source
		/// file content counts as present.
		/// </summary>
		private void SpecifySourcePackageDeletedFileContent(PackageStorage sourceStorage, Package sourcePackage, Package targetPackage) {
			if (targetPackage.FileContent == null) {
				return;
			}
			SpecifySourcePackageDeletedDescriptor(sourceStorage, sourcePackage, targetPackage, targetPackage.FileContent,
				() => sourcePackage.FileContent, () => { sourcePackage.AddFileContentDescriptor(targetPackage.FileContent); });
		}
		
		/// <summary>
		/// A target resource with unsynchronised local changes gives Conflicted, unless overwrite
		/// is on; otherwise the result is Changed.
		/// </summary>
		private void SpecifySourcePackageResourceDescriptorState(PackageResourceDescriptor sourceDescriptor,
			PackageResourceDescriptor targetDescriptor) {
			sourceDescriptor.State = targetDescriptor.IsLocalChanged && !_composeOptions.OverwriteTargetStorageChanges
				? PackageStorageObjectState.Conflicted
				: PackageStorageObjectState.Changed;
		}

		/// <summary>
		/// Runs after the item steps, so it sees the Changed state that UpdateItemState may already
		/// have set. States other than NotChanged and Changed are kept, and only OldName is
		/// recorded.
		/// </summary>
		private void ApplySourcePackageChanges(Package sourcePackage, Package targetPackage) {
			switch (sourcePackage.State) {
				case PackageStorageObjectState.NotChanged:
				case PackageStorageObjectState.Changed: {
					bool repositoryRevisionNumberChanged =
						sourcePackage.RepositoryRevisionNumber != targetPackage.RepositoryRevisionNumber;
					bool modifiedOnChanged =
						DateTime.Compare(sourcePackage.ModifiedOnUtc, targetPackage.ModifiedOnUtc) != 0;
					// Example: revisions 5 and 6 with equal timestamps gives Changed when
					// overwrite is off, but no change when overwrite is on. Any timestamp
					// difference always gives Changed.
					if ((!_composeOptions.OverwriteTargetStorageChanges && repositoryRevisionNumberChanged) ||
						modifiedOnChanged) {
						sourcePackage.State = PackageStorageObjectState.Changed;
						sourcePackage.IsPackageDescriptorChanged = true;
						sourcePackage.OldName = targetPackage.Name;
					}
					break;
				}
				default: {
					sourcePackage.OldName = targetPackage.Name;
					break;
				}
			}
		}

		/// <summary>
		/// A source package with no target counterpart marks itself and all its contents New,
		/// except schemas found elsewhere in the target. For a matched package, each kind runs its
		/// Apply step before its deletion step. That way, descriptors the deletion step copies from
		/// the target are not then compared as source items. File content is handled only when the
		/// feature flag is on.
		/// </summary>
		private void SpecifySourceStorageChanges(PackageStorage sourceStorage,PackageStorage targetStorage) {
			LogInfoOperationStart();
			foreach (Package sourcePackage in sourceStorage.Packages) {
				Package targetPackage = FindByUId(targetStorage.Packages, sourcePackage.UId);
				if (targetPackage == null) {
					// No per-item comparison or options apply to a package new to the target.
					sourcePackage.State = PackageStorageObjectState.New;

					ApplyNewSourcePackageSchemaChanges(sourcePackage, targetStorage);
					ApplyNewSourcePackageElementsChanges(sourcePackage.ReferenceAssemblies);
					ApplyNewSourcePackageElementsChanges(sourcePackage.SqlScripts);
					ApplyNewSourcePackageElementsChanges(sourcePackage.PackageData);
					ApplyNewSourcePackageElementsChanges(sourcePackage.CoreResources);
					ApplyNewSourcePackageElementsChanges(sourcePackage.SchemaResources);
					if (GlobalAppSettings.FeatureUsePackageFileContent) {
						ApplyNewSourcePackageElementChanges(sourcePackage.FileContent);
					}
					continue;
				}

				ApplySourcePackageSchemaChanges(sourcePackage, targetStorage);
				SpecifySourcePackageDeletedSchemas(sourceStorage, sourcePackage, targetPackage);
				ApplySourcePackageReferenceAssembliesChanges(sourcePackage, targetPackage);
				SpecifySourcePackageDeletedReferenceAssemblies(sourceStorage, sourcePackage, targetPackage);
				ApplySourcePackageSqlScriptsChanges(sourcePackage, targetPackage);
				SpecifySourcePackageDeletedSqlScripts(sourceStorage, sourcePackage, targetPackage);
				ApplySourcePackageDataChanges(sourcePackage, targetPackage);
				SpecifySourcePackageDeletedPackageData(sourceStorage, sourcePackage, targetPackage);
				ApplySourcePackageChanges(sourcePackage, targetPackage);
				ApplySourcePackageCoreResourcesChanges(sourcePackage, targetPackage);
				SpecifySourcePackageDeletedCoreResources(sourcePackage, targetPackage);
				ApplySourcePackageSchemaResourcesChanges(sourcePackage, targetPackage);
				SpecifySourcePackageDeletedSchemaResources(sourcePackage, targetPackage);
				if (GlobalAppSettings.FeatureUsePackageFileContent) {
					ApplySourcePackageFileContentChanges(sourcePackage, targetPackage);
					SpecifySourcePackageDeletedFileContent(sourceStorage, sourcePackage, targetPackage);
				}
			}
			LogInfoOperationEnd();
		}

		/// <summary>
		/// Schemas are looked up across the whole target storage. A schema found there belongs to
		/// another package and becomes Changed, with PreviousPackageName set to that package's
		/// name.
		/// </summary>
		private void ApplyNewSourcePackageSchemaChanges(Package sourcePackage, PackageStorage targetStorage) {
			foreach (SchemaDescriptor sourceSchema in sourcePackage.Schemas) {
				SchemaDescriptor targetSchema = targetStorage.FindSchemaByUId(sourceSchema.UId);
				if (targetSchema == null) {
					sourceSchema.State = PackageStorageObjectState.New;
					continue;
				}
				sourceSchema.State = PackageStorageObjectState.Changed;
				sourceSchema.PreviousPackageName = targetSchema.Package.Name;
			}
		}

		/// <summary>
		/// For a matched schema, the timestamp check is skipped (false). A schema that changed or
		/// sits in a different target package can become Changed, with OldName recorded and
		/// PreviousPackageName set when its package differs. Otherwise it falls through to the
		/// conflict check.
		/// </summary>
		private void ApplySourcePackageSchemaChanges(Package sourcePackage, PackageStorage targetStorage) {
			foreach (SchemaDescriptor sourceSchema in sourcePackage.Schemas) {
				SchemaDescriptor targetSchema = targetStorage.FindSchemaByUId(sourceSchema.UId);
				if (targetSchema == null) {
					if (ShouldItemBeMarkedAsNew(sourceSchema)) {
						UpdateItemState(sourceSchema, sourcePackage, PackageStorageObjectState.New);
					}
					continue;
				}

				if ((_descriptorComparer.IsItemOrContentChanged(sourceSchema, targetSchema)
					|| targetSchema.Package.UId != sourcePackage.UId)) {
					if (ShouldItemBeMarkedAsChanged(sourceSchema, targetSchema, false)) {
						// The continue also skips the conflict check below, so schemas of skipped
						// managers keep their state.
						if (_composeOptions.SkippedSchemaManagerNames.Contains(sourceSchema.ManagerName)) {
							continue;
						}
						UpdateItemState(sourceSchema, sourcePackage, PackageStorageObjectState.Changed);
						sourceSchema.OldName = targetSchema.Name;
						if (sourceSchema.Package.UId != targetSchema.Package.UId) {
							sourceSchema.PreviousPackageName = targetSchema.Package.Name;
						}
						continue;
					}
				}
				// Changes to the schema are not recorded in the source package, but there is a conflict.
				if (ShouldItemBeMarkedAsConflicted(sourceSchema, targetSchema, false)) {
					UpdateItemState(sourceSchema, sourcePackage, PackageStorageObjectState.Conflicted);
				}
			}
		}

		/// <summary>
		/// Sets New on every element; it passes no options and calls no comparer.
		/// </summary>
		private void ApplyNewSourcePackageElementsChanges(IEnumerable<Descriptor> elements) {
			foreach (Descriptor descriptor in elements) {
				ApplyNewSourcePackageElementChanges(descriptor);
			}
		}

		/// <summary>
		/// Null is tolerated because FileContent may be absent.
		/// </summary>
		private void ApplyNewSourcePackageElementChanges(Descriptor descriptor) {
			if (descriptor == null) {
				return;
			}
			descriptor.State = PackageStorageObjectState.New;
		}

		/// <summary>
		/// If there is no target match, the resource is New only when the comparer says so.
		/// Otherwise its state is set when the comparer sees a real item change, when the target
		/// has local changes under overwrite, or when the source has local changes. Every path uses
		/// SpecifySourcePackageResourceDescriptorState, so overwrite always yields Changed.
		/// </summary>
		private void ApplySourcePackageResourceDescriptorChanges(PackageResourceDescriptor sourceDescriptor,
			PackageResourceDescriptor targetDescriptor) {
			if (targetDescriptor == null) {
				if (_descriptorComparer.IsItemNew(sourceDescriptor)) {
					sourceDescriptor.State = PackageStorageObjectState.New;
				}
				return;
			}
			bool isContentOrItemChanged = _descriptorComparer.IsItemOrContentChanged(sourceDescriptor, targetDescriptor);
			bool isItemChanged = _descriptorComparer.IsItemChanged(sourceDescriptor, targetDescriptor);
			bool inverseSynchronizationOccurred = targetDescriptor.IsLocalChanged
				&& _composeOptions.OverwriteTargetStorageChanges;
			if ((isContentOrItemChanged && isItemChanged) || inverseSynchronizationOccurred) {
				SpecifySourcePackageResourceDescriptorState(sourceDescriptor, targetDescriptor);
			}
			// The packet already contains a changed element with not synchronised changes.
			else if (sourceDescriptor.IsLocalChanged) {
				SpecifySourcePackageResourceDescriptorState(sourceDescriptor, targetDescriptor);
			}
		}

		private void ApplySourcePackageCoreResourcesChanges(Package sourcePackage, Package targetPackage) {
			foreach (CoreResourceDescriptor sourceResource in sourcePackage.CoreResources) {
				var targetResource = targetPackage.FindCoreResource(sourceResource.Name, sourceResource.CultureName);
				ApplySourcePackageResourceDescriptorChanges(sourceResource, targetResource);
			}
		}

		/// <summary>
		/// Unlike schema resources, this checks the State value rather than IsDeleted.
		/// </summary>
		private void SpecifySourcePackageDeletedCoreResources(Package sourcePackage, Package targetPackage) {
			foreach (CoreResourceDescriptor targetResource in targetPackage.CoreResources) {
				if (targetPackage.State == PackageStorageObjectState.Deleted) {
					targetResource.State = PackageStorageObjectState.Deleted;
					continue;
				}
				CoreResourceDescriptor sourceResource = sourcePackage.FindCoreResource(targetResource.Name,
					targetResource.CultureName);
				if (sourceResource == null) {
					if (ShouldPackageResourceBeMarkedAsDeleted(targetResource)) {
						targetResource.State = PackageStorageObjectState.Deleted;
					}
					sourcePackage.AddCoreResource(targetResource);
				}
			}
		}

		/// <summary>
		/// A resource that matches only without a manager becomes Changed without asking the
		/// comparer. A non-empty source manager name is copied onto the target resource, so the
		/// target storage is modified here.
		/// </summary>
		private void ApplySourcePackageSchemaResourcesChanges(Package sourcePackage, Package targetPackage) {
			foreach (SchemaResourceDescriptor sourceResource in sourcePackage.SchemaResources) {
				SchemaResourceDescriptor targetResource = targetPackage.FindSchemaResource(sourcePackage, sourceResource);
				if (targetResource == null) {
					targetResource = targetPackage.FindSchemaResourceWithoutManager(sourceResource.Name, sourceResource.CultureName);
					if (targetResource != null) {
						string managerName = sourceResource.ManagerName;
						sourceResource.State = PackageStorageObjectState.Changed;
						if (managerName.IsNotNullOrEmpty()) {
							targetResource.ManagerName = managerName;
						}

						sourceResource.OldName = targetResource.Name;
						continue;
					}
				}
				ApplySourcePackageResourceDescriptorChanges(sourceResource, targetResource);
			}
		}

		/// <summary>
		/// The priority is New, then Changed, then Conflicted. Unlike the generic element helper,
		/// OldName is not recorded.
		/// </summary>
		private void ApplySourcePackageReferenceAssembliesChanges(Package sourcePackage, Package targetPackage) {
			foreach (AssemblyDescriptor sourceAssembly in sourcePackage.ReferenceAssemblies) {
				var targetAssembly = targetPackage.FindReferenceAssemblyByUId(sourceAssembly.UId);
				if (targetAssembly == null) {
					if (ShouldItemBeMarkedAsNew(sourceAssembly)) {
						UpdateItemState(sourceAssembly, sourcePackage, PackageStorageObjectState.New);
					}
				}
				else if (ShouldItemBeMarkedAsChanged(sourceAssembly, targetAssembly)) {
					UpdateItemState(sourceAssembly, sourcePackage, PackageStorageObjectState.Changed);
				}
				else if (ShouldItemBeMarkedAsConflicted(sourceAssembly, targetAssembly)) {
					UpdateItemState(sourceAssembly, sourcePackage, PackageStorageObjectState.Conflicted);
				}
			}
		}
		
		/// <summary>
		/// Shared by SQL scripts and package data. Changed records the target name as OldName, and
		/// the ModifiedOnUtc shortcut applies.
		/// </summary>
		private void ApplySourcePackageElementChanges(Package sourcePackage, Descriptor sourceElement, Descriptor targetElement) {
			if (targetElement == null) {
				if (ShouldItemBeMarkedAsNew(sourceElement)) {
					UpdateItemState(sourceElement, sourcePackage, PackageStorageObjectState.New);
				}
			} else {
				if (ShouldItemBeMarkedAsChanged(sourceElement, targetElement)) {
					UpdateItemState(sourceElement, sourcePackage, PackageStorageObjectState.Changed);
					sourceElement.OldName = targetElement.Name;
				}
				else if (ShouldItemBeMarkedAsConflicted(sourceElement, targetElement)) {
					UpdateItemState(sourceElement, sourcePackage, PackageStorageObjectState.Conflicted);
				}
			}
		}

		private void ApplySourcePackageSqlScriptsChanges(Package sourcePackage, Package targetPackage) {
			foreach (SqlScriptDescriptor sourceSqlScript in sourcePackage.SqlScripts) {
				var targetSql = targetPackage.FindSqlScriptByUId(sourceSqlScript.UId);
				ApplySourcePackageElementChanges(sourcePackage, sourceSqlScript, targetSql);
			}
			LogInfoOperationEnd();
		}

		private void ApplySourcePackageDataChanges(Package sourcePackage, Package targetPackage) {
			foreach (PackageSchemaDataDescriptor sourcePackageData in sourcePackage.PackageData) {
				var targetPackageData = targetPackage.FindPackageSchemaDataByUId(sourcePackageData.UId);
				ApplySourcePackageElementChanges(sourcePackage, sourcePackageData, targetPackageData);
			}
		}
		
		/// <summary>
		/// Source file content with no target counterpart becomes Changed, not New. There is no
		/// Conflicted outcome, and the overwrite option is not read.
		/// </summary>
		private void ApplySourcePackageFileContentChanges(Package sourcePackage, Package targetPackage) {
			FileContentDescriptor sourceFileContent = sourcePackage.FileContent;
			if (sourceFileContent == null) {
				return;
			}
			FileContentDescriptor targetFileContent = targetPackage.FileContent;
			if (targetFileContent == null) {
				UpdateItemState(sourceFileContent, sourcePackage, PackageStorageObjectState.Changed);
				return;
			}
			if (_descriptorComparer.IsItemOrContentChanged(sourceFileContent, targetFileContent)) {
				UpdateItemState(sourceFileContent, sourcePackage, PackageStorageObjectState.Changed);
			}
		}

		/// <summary>
		/// Each source package now carries its computed states and any target-only descriptors
		/// copied into it, and is added to the target storage.
		/// </summary>
		private void ApplySourceStorageChanges(PackageStorage sourceStorage,PackageStorage targetStorage) {
			foreach (Package package in sourceStorage.Packages) {
				targetStorage.Add(package, true);
			}
		}

		#endregion

		#region Methods: Public
		
		/// <inheritdoc cref="IPackageStorageComposer"/>
		public void Compose(PackageStorage sourceStorage, PackageStorage targetStorage,
			bool loadBeforeCompose = true) {
			// Overwrite is off, and every other option keeps its ComposeOptions default.
			Compose(sourceStorage, targetStorage, new ComposeOptions {
				LoadBeforeCompose = loadBeforeCompose,
				OverwriteTargetStorageChanges = false
			});
		}

		/// <inheritdoc cref="IPackageStorageComposer"/>
		public virtual void Compose(PackageStorage sourceStorage, PackageStorage targetStorage,
			ComposeOptions composeOptions) {
			LogInfoOperationStart();
			sourceStorage.CheckArgumentNull("sourceStorage");
			targetStorage.CheckArgumentNull("targetStorage");
			composeOptions.CheckArgumentNull("composeOptions");
			// Must be stored before any Should… helper runs, since they read the field.
			_composeOptions = composeOptions;
			if (composeOptions.LoadBeforeCompose) {
				sourceStorage.Load();
				// The emptiness check runs only after a load. Without loading, an empty source is
				// rejected only when package names are given.
				if (sourceStorage.Packages.IsEmpty()) {
					throw new ArgumentException(
						new LocalizableString("DorraVex.Core",
							"PackageStorageComposer.Messages.NoPackagesInSourceStorage"));
				}
				targetStorage.Load();
			}
			// Both storages are filtered with the same names before any comparison. The exception
			// lists the requested names when none of them remain in the source.
			if (composeOptions.PackageNames != null) {
				sourceStorage.FilterPackagesByName(composeOptions.PackageNames);
				targetStorage.FilterPackagesByName(composeOptions.PackageNames);
				if (sourceStorage.Packages.IsEmpty()) {
					throw new ArgumentException(
						string.Format(new LocalizableString("DorraVex.Core",
							"PackageStorageComposer.Messages.NoSelectedPackagesInSourceStorage"),
							string.Join(", ", composeOptions.PackageNames.ToArray())));
				}
			}
			// Optional step; it marks only target packages that the per-package loop below never
			// visits.
			if (composeOptions.MarkMissingPackagesAsDeleted) {
				SpecifyDeletedSourcePackages(sourceStorage, targetStorage);
			}
			SpecifySourceStorageChanges(sourceStorage, targetStorage);
			ApplySourceStorageChanges(sourceStorage, targetStorage);
			// Runs last, after every source package has been added to the target.
			targetStorage.ActualizePackageResourcesState();
			LogInfoOperationEnd();
		}
		#endregion
	}
    #endregion
}
