/*
 * Saves file-stored packages in design mode, rooted at the workspace's package copy path. Save
 * first sets the state of each package that the determiner reports as not editable to None, then
 * runs the base save. Only when that save succeeds does it walk each modified package: it
 * regenerates the resource checksums in the database, clears the package's changed flag and
 * computes checksums for its modified schemas that have no item error. The checksums from all
 * packages are then stored in one batch update. Schema content is written only for new schemas,
 * cleanup deletes only .json files, and storage directories are filtered by the package validator
 * using the folder name.
 */
namespace DorraVex.Core.Packages
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.DesignMode;
	using DorraVex.Core.Configuration;

	/// <summary>
	/// Представляет структуру пакета файлового хранения
	/// </summary>
	internal class PackageFileDesignModeStorage: PackageNonRemovableResourcesStorage
	{
		private readonly SysWorkspace _workspace;
		private readonly WorkspaceUtilities _workspaceUtilities;
		private readonly PackageElementUtilities _packageElementUtilities;
		private readonly IEditablePackageDeterminer _determiner;
		private readonly IPackageValidator _packageValidator;

		/// <summary>
		///  Инициализирует новый экземпляр класса <see cref="PackageFileDesignModeStorage"/>.
		/// </summary>
		/// <param name="workspace">Рабочая область.</param>
		/// <param name="workspaceUtilities">Вспомогательный класс для операций на уровне рабочей области.</param>
		/// <param name="packageElementUtilities">Вспомогательный класс для операций на уровне схемы и пакета.
		/// </param>
		/// <param name="packageValidator">Валидатор пакетов.</param>
		public PackageFileDesignModeStorage(SysWorkspace workspace, WorkspaceUtilities workspaceUtilities,
			PackageElementUtilities packageElementUtilities, IEditablePackageDeterminer determiner,
			IPackageValidator packageValidator) : base(workspace.PackageCopyPath) {
			ValidateUtilities.CheckArgumentNull(workspaceUtilities, "workspaceUtilities");
			ValidateUtilities.CheckArgumentNull(packageElementUtilities, "packageElementUtilities");
			ValidateUtilities.CheckArgumentNull(determiner, "determiner");
			ValidateUtilities.CheckArgumentNull(packageValidator, "packageValidator");
			_workspace = workspace;
			_workspaceUtilities = workspaceUtilities;
			_packageElementUtilities = packageElementUtilities;
			_determiner = determiner;
			_packageValidator = packageValidator;
		}

		/// <summary>
		/// Collects the package's modified schemas that have no entry in ItemErrors. Each checksum
		/// is computed from the schema's folder under the package directory, found by the schema's
		/// OriginalName. Schemas with errors are left out, so their checksums are not updated.
		/// </summary>
		private List<SchemaDescriptor> CalculateChecksumsForChangedSchemas(Package package) {
			var changedSchemas = new List<SchemaDescriptor>();
			string packageDirectoryPath = GetPackageDirectoryPath(package.Name);
			foreach (SchemaDescriptor schemaDescriptor in package.Schemas) {
				if (schemaDescriptor.IsModified && !ItemErrors.Contains(schemaDescriptor.UId)) {
					string schemaDirectoryPath = GetSchemaDirectoryPath(packageDirectoryPath,
						schemaDescriptor.OriginalName);
					CalculateSchemaChecksum(schemaDescriptor, schemaDirectoryPath);
					changedSchemas.Add(schemaDescriptor);
				}
			}
			return changedSchemas;
		}

		private void RegeneratePackageResourceChecksums(Package package, Guid packageId) {
			// Builds a database resource storage for this package id and has it regenerate the
			// resource checksums using HashProvider.
			PackageDBResourcesStorage storage = CreatePackageDBResourcesStorage(_workspace.UserConnection, package, packageId);
			storage.RegeneratePackageResourceChecksums(HashProvider);
		}

		/// <summary>
		/// Runs before the base save, so the base save receives non-editable packages with state
		/// None. Editable packages keep their state.
		/// </summary>
		private void MarkNotEditablePackagesAsNotChanged() {
			LogInfoOperationStart("MarkNotEditablePackagesAsNotChanged");
			foreach (Package package in Packages) {
				if (!_determiner.GetIsPackageEditable(package)) {
					package.State = PackageStorageObjectState.None;
				}
			}
			LogInfoOperationEnd("MarkNotEditablePackagesAsNotChanged");
		}

		private void ClearIsChangedStatus(Guid packageId) {
			_workspaceUtilities.ClearIsChangedStatus(packageId);
		}

		private void UpdateSchemasChecksums(List<SchemaDescriptor> schemas) {
			_workspaceUtilities.UpdateSchemasChecksums(_workspace.UserConnection, _workspace.Id, schemas);
		}

		/// <summary>
		/// For each modified package, the id is looked up by UId, resource checksums are
		/// regenerated and the changed flag is cleared before schema checksums are computed.
		/// Schemas from all packages are gathered and written in one UpdateSchemasChecksums call,
		/// which is skipped when the list is empty. For example, two modified packages with 3 and 0
		/// valid changed schemas give one update with 3 schemas.
		/// </summary>
		private void PerformAfterSaveProcessing() {
			var allChangedSchemas = new List<SchemaDescriptor>();
			foreach (Package package in Packages) {
				if (package.IsModified) {
					Guid packageId = _packageElementUtilities.GetPackageIdByUId(package.UId);
					RegeneratePackageResourceChecksums(package, packageId);
					ClearIsChangedStatus(packageId);
					allChangedSchemas.AddRange(CalculateChecksumsForChangedSchemas(package));
				}
			}
			if (allChangedSchemas.IsNotEmpty()) {
				UpdateSchemasChecksums(allChangedSchemas);
			}
		}

		#region Methods: Protected

		/// <inheritdoc/>
		protected sealed override void SaveSchemaContent(Package package, SchemaDescriptor schemaDescriptor,
			IPackageContentProvider contentProvider) {
			// The base writes content only for schemas in the New state. Modified or unchanged
			// schemas are skipped here.
			if (schemaDescriptor.State == PackageStorageObjectState.New) {
				base.SaveSchemaContent(package, schemaDescriptor, contentProvider);
			}
		}

		/// <inheritdoc/>
		protected sealed override IEnumerable<string> GetDirectoryFilesToDelete(string directoryPath) {
			// Only files matching *.json in the directory are returned for deletion; any other
			// files stay.
			return DirectoryWrapper.GetFiles(directoryPath, "*" + ".json");
		}

		/// <summary>
		/// Возвращает директории с файлов хранения.
		/// </summary>
		/// <returns>Директории с файлов хранения.</returns>
		protected override IEnumerable<string> GetStorageDirectories() {
			// Keeps a base storage directory only when the validator accepts its last path segment
			// as a package. For example, a directory ending in MyPackage is checked as MyPackage.
			return from directory in base.GetStorageDirectories()
				let directoryName = Path.GetFileName(directory)
				where _packageValidator.GetIsPackageValid(directoryName)
				select directory;
		}

		#endregion
		#region Methods: Internal
		/// <summary>
		/// Создает/получает экземпляр класса хранения ресурсов пакета.
		/// </summary>
		internal virtual PackageDBResourcesStorage CreatePackageDBResourcesStorage(
			UserConnection userConnection, Package package, Guid packageId) {
			// Each call builds a new XML serializer and a new storage, using the current package
			// content provider.
			IPackageContentProvider packageContentProvider = GetPackageContentProvider();
			IPackageResourceSerializer serializer = new PackageResourceXmlSerializer(userConnection);
			var result = new PackageDBResourcesStorage(userConnection, packageId, package, packageContentProvider,
				serializer);
			return result;
		}

		#endregion
		#region Methods: Public

		///<inheritdoc/>
		public override bool Save(IPackageContentProvider packageContentProvider) {
			// Non-editable packages are reset before saving. After-save processing runs only when
			// the base save returns true, and the base result is returned as is.
			MarkNotEditablePackagesAsNotChanged();
			bool resultOfSave = base.Save(packageContentProvider);
			if (resultOfSave) {
				PerformAfterSaveProcessing();
			}
			return resultOfSave;
		}

		#endregion
	}
}
