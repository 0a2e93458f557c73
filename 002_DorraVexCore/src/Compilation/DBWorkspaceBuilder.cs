/*
 * Prepares a compilation workspace whose package sources and assemblies are fetched from package
 * storage into local folders. WorkingDir is resolved lazily and depends on whether debug
 * information is included. InitializeContent empties the target folders, runs the base
 * initialization, refreshes schema names by hierarchy and then downloads sources and assemblies
 * for the storage's packages.
 */
namespace DorraVex.Core.Compilation
{
	using System.Collections.Generic;
	using System.Configuration;
	using System.IO;
	using DorraVex.Common;
	using DorraVex.Core.DB;
	using DorraVex.Core.DesignMode;
	using DorraVex.Core.Packages;
	using DorraVex.Core.Packages.FileStorage;

	internal class DBWorkspaceBuilder : WorkspaceBuilder
	{
		
		#region Fields: Private

		private string _workingDir;

		#endregion

		#region Constructors: Public

		public DBWorkspaceBuilder(AppConnection appConnection, IFileStorage fileStorage)
				: base(appConnection, fileStorage) {
		}

		#endregion

		#region Properties: Internal

		/// <summary>
		/// Computed on first read and cached; assigning a path replaces the cached value, and
		/// assigning null makes the next read compute it again.
		/// </summary>
		internal override string WorkingDir {
			get => _workingDir ?? (_workingDir = GetTempFilesFolderPath());
			set => _workingDir = value;
		}

		/// <summary>
		/// Not cached: each read asks the design-mode path builder again.
		/// </summary>
		internal string AssembliesDirectory {
			get {
				return FileDesignModePathBuilder.GetWorkspaceExternalAssembliesPath();
			}
		}

		#endregion

		#region Methods: Private

		private string GetTempFilesFolderPath() {
			string path;
			string workspaceName = AppConnection.Workspace.Name;
			// With debug information the folder comes from the CompilerSourcesTempFolderPath
			// application setting via PrepareWorkspacePath; otherwise it is the workspace name
			// under the app temp directory, e.g. C:\Temp and workspace Default give
			// C:\Temp\Default.
			if (IncludeDebugInformation) {
				path = WorkspaceBuilder.PrepareWorkspacePath(System.Configuration.ConfigurationManager.AppSettings["CompilerSourcesTempFolderPath"], workspaceName);
			} else {
				path = Path.Combine(AppConnection.AppSettings.AppTempDirectory, workspaceName);
			}
			return path;
		}

		private void ProcessSourcesLocations() {
			ClearOrCreateDirectory(SourcesDirectory);
			// The OData entities source folder is prepared only when this feature flag is on.
			if (GlobalAppSettings.FeatureODataEntitiesCompilationInSeparatedDll) {
				ClearOrCreateDirectory(ODataEntitiesSourcesDirectory);
			}
			ClearOrCreateDirectory(AssembliesDirectory);
		}

		private void DownloadPackageContent(IEnumerable<Package> packages) {
			IPackageContentDownloader packageContentDownloader = CreatePackageContentDownloader();

			packageContentDownloader.DownloadSources(packages);
			packageContentDownloader.DownloadAssemblies(packages);
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeContent(IList<ModuleDescriptor> moduleDescriptors) {
			// Folders are emptied before anything is written, since clearing them after the
			// downloads below would remove the downloaded files.
			ProcessSourcesLocations();
			base.InitializeContent(moduleDescriptors);
			PackageDBStorage.UpdateSchemaNamesByHierarchy();
			DownloadPackageContent(PackageDBStorage.Packages);
		}

		protected override bool CheckIfModuleSourcesNeedToBeInitialized(ModuleDescriptor moduleDescriptor) {
			// ExtractAllSources forces initialization for every module even when the base check
			// declines.
			return base.CheckIfModuleSourcesNeedToBeInitialized(moduleDescriptor) || ExtractAllSources;
		}

		#endregion

	}
}
