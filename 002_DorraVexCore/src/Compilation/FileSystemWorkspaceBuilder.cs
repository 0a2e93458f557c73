/*
 * Prepares a workspace whose working folder is the design-mode bin path and whose package files
 * are written through a workspace assembly files manager. After base initialization it creates
 * package storage for the current workspace, loads it, refreshes schema names by hierarchy and
 * passes the storage's packages, with a content downloader, to that manager. Collaborators are
 * created on first use and can be replaced through their setters.
 */
namespace DorraVex.Core.Compilation
{
	using System.Collections.Generic;
	using System.Security.Cryptography;
	using DorraVex.Common;
	using DorraVex.Core.DB;
	using DorraVex.Core.DesignMode;
	using DorraVex.Core.Packages;
	using DorraVex.Core.Packages.FileStorage;


	internal class FileSystemWorkspaceBuilder : WorkspaceBuilder
	{

		#region Fields: Private

		private IWorkspaceAssemblyFilesManager _workspaceAssemblyFilesManager;
		private IVisualStudioPackageDescriptorManager _packageDescriptorManager;
		private DateTimeProvider _dateTimeProvider;

		#endregion

		internal override string WorkingDir => FileDesignModePathBuilder.GetBinPath();

		#region Properties: Internal

		/// <summary>
		/// Defaults to a manager built from the editable-package determiner that the factory
		/// creates over the system user connection.
		/// </summary>
		internal IWorkspaceAssemblyFilesManager WorkspaceAssemblyFilesManager {
			get => _workspaceAssemblyFilesManager ?? (_workspaceAssemblyFilesManager = GetWorkspaceAssemblyFilesManager());
			set => _workspaceAssemblyFilesManager = value;
		}
		/// <summary>
		/// The default captures the assembly files manager current at its first read, so replacing
		/// WorkspaceAssemblyFilesManager later does not change an already created descriptor
		/// manager.
		/// </summary>
		internal IVisualStudioPackageDescriptorManager PackageDescriptorManager {
			get => _packageDescriptorManager ?? (_packageDescriptorManager = new VisualStudioPackageDescriptorManager(WorkspaceAssemblyFilesManager));
			set => _packageDescriptorManager = value;
		}

		internal DateTimeProvider DateTimeProvider {
			get => _dateTimeProvider ?? (_dateTimeProvider = new DateTimeProvider());
			set => _dateTimeProvider = value;
		}

		#endregion

		#region Constructors: Public

		public FileSystemWorkspaceBuilder(AppConnection appConnection, IFileStorage fileStorage)
			: base(appConnection, fileStorage) {
		}

		#endregion

		#region Methods: Private

		private IWorkspaceAssemblyFilesManager GetWorkspaceAssemblyFilesManager() {
			var factory = new EditablePackageDeterminerFactory(AppConnection.SystemUserConnection);
			return new WorkspaceAssemblyFilesManager(factory.GetDeterminer());
		}

		/// <summary>
		/// The downloader reads through the content provider of the current package storage, so
		/// this must run after that storage has been created and loaded.
		/// </summary>
		private void UpdateWorkspaceSolution(IEnumerable<Package> packages) {
			var packageContentProvider = PackageDBStorage.GetPackageContentProvider();
			var packageContentDownloader = new PackageContentDownloader(packageContentProvider);
			WorkspaceAssemblyFilesManager.DownloadWorkspaceFiles(AppConnection.Workspace, packages, packageContentDownloader);
		}

		#endregion

		#region Methods: Protected

		protected override IList<ModuleDescriptor> CreateModuleDescriptors() {
			return base.CreateModuleDescriptors();
		}

		protected override void InitializeContent( IList<ModuleDescriptor> moduleDescriptors ) {
			base.InitializeContent(moduleDescriptors);
			UpdateWorkspaceSolution();
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Order matters: storage is created for the workspace before Load, and schema names are
		/// updated before the packages are passed on. Being public and virtual, it can also be
		/// called outside InitializeContent or overridden.
		/// </summary>
		public virtual void UpdateWorkspaceSolution() {
			CreatePackageStorage(AppConnection.Workspace);
			PackageDBStorage.Load();
			PackageDBStorage.UpdateSchemaNamesByHierarchy();
			UpdateWorkspaceSolution(PackageDBStorage.Packages);
		}

		#endregion

	}
}
