/*
 * Persists schemas and their localized resources either to the database or, when file design mode
 * is on and the package passes validation, to the file system. CanWorkWithPackageInFileSystem is
 * the single gate for that choice. WithSchemaChanger and WithSchemaContentSaver pick a target for
 * each package and hand it to a callback. The resource and content overrides call the base
 * implementation first, then write resource files and update checksums. The file stream wrapper
 * and resource saver are created lazily, and a value set through their setters is used instead.
 */
namespace DorraVex.Core
{
	using System;
	using System.IO;
	using DorraVex.Common;
	using DorraVex.Common.IO;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DesignMode;
	using DorraVex.Core.Factories;
	using DorraVex.Core.Packages;

	public abstract class FileSystemEnabledSchemaManager<TSchemaManagerSchema> : SchemaManager<TSchemaManagerSchema>
		where TSchemaManagerSchema : Schema, ISchemaManagerSchema<TSchemaManagerSchema> {
		/// <summary>
		/// Флаг, что разработка конфигурации возможна в файловой системе.
		/// </summary>
		internal bool IsFileDesignModeEnabled { get; set; } = GlobalAppSettings.IsFileDesignModeEnabled;

		private IFileStream _fileStreamWrapper;
		internal IFileStream FileStreamWrapper {
			// The default wrapper is created only on first read.
			get => _fileStreamWrapper ?? (_fileStreamWrapper = new FileStreamWrapper());
			set => _fileStreamWrapper = value;
		}

		private ISchemaResourceSaver _schemaResourceSaver;

		/// <summary>
		/// Сервис сохранения схемных ресурсов.
		/// </summary>
		internal ISchemaResourceSaver SchemaResourceSaver {
			// The default saver captures DirectoryWrapper and FileStreamWrapper on first access,
			// so replacing FileStreamWrapper after that does not change a saver already created.
			get => _schemaResourceSaver ?? (_schemaResourceSaver =
				new FileSystemSchemaResourceSaver(DirectoryWrapper, FileStreamWrapper));
			set => _schemaResourceSaver = value;
		}

		#region Properties: Public

		/// <summary>
		/// Наименование менеджера.
		/// </summary>
		public override string ResourceManagerName {
			get {
				return "DorraVex.Core";
			}
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// For every application culture, reads the resource from the database-backed content
		/// provider. When one exists, writes it to disk and records its checksum under the current
		/// user's id. Cultures with a null resource are skipped.
		/// </summary>
		private void SaveSchemaResourcesInFileSystem(UserConnection userConnection, SchemaManagerItemInfo schemaInfo) {
			var packageUId = schemaInfo.PackageId;
			var packageName = schemaInfo.PackageName;
			var checksumGenerator = CreateChecksumGenerator(userConnection);
			foreach (var cultureInfo in GetAllAppCulturesInfo(userConnection)) {
				var cultureName = cultureInfo.CultureInfo.Name;
				var schemaName = schemaInfo.SchemaName;
				var resource = CreatePackageContentProvider(userConnection).GetSchemaResource(
					packageName, schemaName, cultureName, Name);
				if (resource != null) {
					SchemaResourceSaver.SaveResource(packageName, schemaName, cultureName,
						Name, resource);
					checksumGenerator.UpdateResourceChecksum(packageUId, schemaInfo.BaseSchemaId, cultureInfo.Id,
						userConnection.CurrentUser.Id, Name, resource);
				}
			}
		}

		private void UpdateSchemaChecksum(SchemaManagerItemInfo schemaInfo, UserConnection userConnection) {
			CreateChecksumGenerator(userConnection).UpdateSchemaChecksum(
				schemaInfo.PackageName, schemaInfo.SchemaName, schemaInfo.SchemaId);
		}

		/// <summary>
		/// Returns false while file design mode is off, without looking up the package. Otherwise
		/// it resolves the package name from its UId and accepts only packages the validator
		/// reports as valid.
		/// </summary>
		private bool CanWorkWithPackageInFileSystem(Guid packageUId) {
			if (!IsFileDesignModeEnabled) {
				return false;
			}
			var packageName = WorkspaceUtilities.GetPackageNameByUId(
				packageUId, null);
			return PackageValidator.GetIsPackageValid(packageName);
		}

		#endregion

		/// <summary>
		/// These save overrides route through WithSchemaChanger, so each package decides whether
		/// the file system or the database receives the data.
		/// </summary>
		protected override void SaveMetaData(MemoryStream metaData, SysSchema sysSchema, ISchemaManagerItem item) {
			WithSchemaChanger(item.PackageUId, changer => changer.SaveMetaData(metaData, sysSchema));
		}

		protected override void SaveExtraProperties(ISchemaManagerItem<TSchemaManagerSchema> item, Guid sysSchemaId) {
			WithSchemaChanger(item.PackageUId, changer => changer.SaveExtraProperties(item));
		}

		protected override void SaveItem(SysSchema sysSchema, ISchemaManagerItem<TSchemaManagerSchema> item) {
			WithSchemaChanger(item.PackageUId, changer => changer.SaveItem(sysSchema));
		}

		internal override void SaveSchemaResources(ISchemaManagerItem<TSchemaManagerSchema> designItem,
				SchemaManagerItemInfo schemaItemInfo, UserConnection userConnection) {
			// The base save runs first, so database resources are stored before the file copies
			// are produced from them.
			base.SaveSchemaResources(designItem, schemaItemInfo, userConnection);
			if (CanWorkWithPackageInFileSystem(designItem.PackageUId)) {
				SaveSchemaResourcesInFileSystem(userConnection, schemaItemInfo);
			}
		}

		internal override void DeleteOldSchemaResources(ISchemaManagerItem<TSchemaManagerSchema> designItem,
			SchemaManagerItemInfo schemaInfo, Guid oldPackageId, string oldSchemaName, Guid packageId,
			bool isSchemaMoved) {
			base.DeleteOldSchemaResources(designItem, schemaInfo, oldPackageId, oldSchemaName, packageId,
				isSchemaMoved);
			// Runs whatever the design mode or package validity, using the old schema and package
			// names so files left at the previous location are removed.
			SchemaResourceSaver.DeleteResources(
				designItem.ManagerName, oldSchemaName, schemaInfo.OldPackageName);
		}

		internal override void SaveSchemaContent(ISchemaManagerItem<TSchemaManagerSchema> designItem,
				SchemaManagerItemInfo schemaInfo, UserConnection userConnection) {
			base.SaveSchemaContent(designItem, schemaInfo, userConnection);
			if (CanWorkWithPackageInFileSystem(designItem.PackageUId)) {
				// Only the schema checksum is refreshed here; the base call has already saved the
				// content.
				UpdateSchemaChecksum(schemaInfo, userConnection);
			}
		}

		internal virtual IPackageContentProvider CreatePackageContentProvider(UserConnection userConnection) {
			return new PackageContentDBProvider(userConnection, Workspace.Id);
		}

		internal void WithSchemaContentSaver(Guid packageUId, Action<ISchemaContentSaver> action) {
			// The database fallback uses the injected system user connection rather than a
			// caller's connection.
			ISchemaContentSaver schemaSaver = CanWorkWithPackageInFileSystem(packageUId)
				? DesignModeFactory.GetSchemaContentSaver()
				: new DBSchemaContentProvider(SystemUserConnectionInject, Workspace.Id);
			action(schemaSaver);
		}

		internal void WithSchemaChanger(Guid packageUId, Action<ISchemaChanger> action) {
			ISchemaChanger schemaSaver = CanWorkWithPackageInFileSystem(packageUId)
				? DesignModeFactory.GetSchemaSystemContentChanger()
				: new DBSchemaContentProvider(SystemUserConnectionInject, Workspace.Id);
			action(schemaSaver);
		}

		public override void Initialize(SchemaManagerProvider provider,
				SchemaManagerProviderConfigurationElement configuration) {
			base.Initialize(provider, configuration);
			if (GlobalAppSettings.FeatureReinitializeManagersOnWorkspaceAssemblyChanged) {
				// Clearing cached items when the workspace assembly changes happens only if this
				// feature setting is on.
				Workspace.WorkspaceAssemblyChanged += ClearItems;
			}
		}

	}

}
