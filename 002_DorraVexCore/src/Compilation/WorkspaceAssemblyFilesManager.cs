/*
 * Prepares a design-time compilation workspace on disk. It pulls assemblies and source files for
 * packages through an IPackageContentDownloader, deletes stale downloaded files, updates the
 * project file's write time and fills an empty bin directory with the downloaded assemblies.
 * OnBeforeItemDownload is attached only for the length of each download call and cancels items
 * that an editable package should supply from its working copy instead.
 * GetWorkspaceSourcePathsForPackage makes the same working-copy decision when it reports where
 * each schema's sources live, so the two must change together. The download lists, directories and
 * downloader are instance state set by the public DownloadWorkspaceFiles overloads and read by the
 * private helpers, so the helpers depend on one of those calls having run first.
 */
namespace DorraVex.Core.Compilation
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.IO;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Common.IO;
	using DorraVex.Core.DesignMode;
	using DorraVex.IO;
	using DorraVex.Core.Packages;
	using DorraVex.Core.Configuration;

	#region Class: WorkspaceAssemblyFilesManager

	/// <summary>
	/// Provides with functionality for managing compilation workspace files.
	/// </summary>
	internal sealed class WorkspaceAssemblyFilesManager : IWorkspaceAssemblyFilesManager
	{
		#region Fields: Private

		/// <summary>
		/// Object that performs application workspace content operations.
		/// </summary>
		private IPackageContentDownloader _packageContentDownloader;

		/// <summary>
		/// Sources directory path.
		/// </summary>
		private string _sourcesDir;

		/// <summary>
		/// OData entities sources directory path.
		/// </summary>
		private string _odataEntitiesSourcesDirectory;

		/// <summary>
		/// Assemblies directory path.
		/// </summary>
		private string _assembliesDir;

		/// <summary>
		/// Downloaded assemblies paths.
		/// </summary>
		private List<string> _downloadedAssembliesPaths;

		/// <summary>
		/// Downloaded sources paths.
		/// </summary>
		private List<string> _downloadedSourcesPaths;

		/// <summary>
		/// Instance of determiner of editable packages.
		/// </summary>
		private readonly IEditablePackageDeterminer _editablePackageDeterminer;

		/// <summary>
		/// Wrapper for static file actions.
		/// </summary>
		private IFile _fileWrapper;

		/// <summary>
		/// Wrapper for static directory actions.
		/// </summary>
		private IDirectory _directoryWrapper;

		/// <summary>
		/// Flag that control the new embedded process designer opportunity.
		/// </summary>
		private Option<bool> _useNewEmbeddedProcessDesigner = Option<bool>.None;

		/// <summary>
		/// Flag that control the new process user task schema designer opportunity. 
		/// </summary>
		private Option<bool> _useNewProcessUserTaskSchemaDesigner = Option<bool>.None;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// The editable-package determiner is the only dependency taken here; the downloader
		/// arrives with each DownloadWorkspaceFiles call.
		/// </summary>
		public WorkspaceAssemblyFilesManager(IEditablePackageDeterminer editablePackageDeterminer)
		{
			_editablePackageDeterminer = editablePackageDeterminer;
		}

		#endregion

		#region Properties: Internal

		internal IFile FileWrapper {
			get {
				// Created lazily from IOFactory on first use, unless a wrapper was assigned
				// through the setter.
				return _fileWrapper ?? (_fileWrapper = IOFactory.Instance.GetFileWrapper());
			}
			set {
				_fileWrapper = value;
			}
		}

		internal IDirectory DirectoryWrapper {
			get {
				return _directoryWrapper ?? (_directoryWrapper = IOFactory.Instance.GetDirectoryWrapper());
			}
			set {
				_directoryWrapper = value;
			}
		}

		internal bool UseNewEmbeddedProcessDesigner {
			get {
				// Falls back to the global setting on each read until a value is assigned, after
				// which the assigned value wins.
				return _useNewEmbeddedProcessDesigner.ValueOr(GlobalAppSettings.FeatureUseNewEmbeddedProcessDesigner);
			}
			set {
				_useNewEmbeddedProcessDesigner = Option<bool>.Some(value);
			}
		}

		internal bool UseNewProcessUserTaskSchemaDesigner {
			get {
				return _useNewProcessUserTaskSchemaDesigner.ValueOr(GlobalAppSettings.FeatureUseNewProcessUserTaskSchemaDesigner);
			}
			set {
				_useNewProcessUserTaskSchemaDesigner = Option<bool>.Some(value);
			}
		}

		#endregion

		#region Methods: Private

		private bool IsSourceCodeSchema(SchemaDescriptor schema) {
			return schema.ManagerName == "SourceCodeSchemaManager";
		}

		private bool IsEntitySchema(SchemaDescriptor schema) {
			return schema.ManagerName == "EntitySchemaManager";
		}

		private bool IsProcessUserTaskSchema(string managerName) {
			return managerName == "ProcessUserTaskSchemaManager";
		}

		private bool CanCancelDownloadItem(SchemaDescriptor descriptor) {
			// Entity schemas and process user task schemas can be served from a working copy only
			// when their own feature flag is on.
			var result = (UseNewEmbeddedProcessDesigner && IsEntitySchema(descriptor))
				|| (UseNewProcessUserTaskSchemaDesigner && IsProcessUserTaskSchema(descriptor.ManagerName));
			return result;
		}

		/// <summary>
		/// Event handler before sources download.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="eventArgs">Event arguments.</param>
		private void OnBeforeItemDownload(object sender, BeforeItemDownloadEventArgs eventArgs)
		{
			Package package = eventArgs.Package;
			// Only editable packages are filtered; items of other packages are never cancelled
			// here.
			if (!_editablePackageDeterminer.GetIsPackageEditable(package)) {
				return;
			}
			// Standalone editable packages get no assemblies from the downloader.
			if (package.IsStandalone && eventArgs.Item is AssemblyDescriptor) {
				eventArgs.Cancel = true;
				return;
			}
			string schemaName = Path.GetFileNameWithoutExtension(eventArgs.SourceName);
			SchemaDescriptor schemaDescriptor = package.Schemas.FirstOrDefault(sd => sd.OriginalName == schemaName);
			if (schemaDescriptor == null) {
				return;
			}
			// Source code schemas of editable packages are taken from the working copy, so their
			// download is skipped.
			if (IsSourceCodeSchema(schemaDescriptor)) {
				eventArgs.Cancel = true;
				return;
			}
			if (CanCancelDownloadItem(schemaDescriptor)) {
				string schemaExternalPath = GetSchemaWorkingCopyPath(schemaDescriptor, package);
				// The download is cancelled only when the working copy exists, so without one the
				// file is still downloaded.
				eventArgs.Cancel = FileWrapper.Exists(schemaExternalPath);
			}
		}

		/// <summary>
		/// Downloads package content sources.
		/// </summary>
		private void DownloadPackageSources(Package package) {
			try {
				// Subscribing inside try and unsubscribing in finally stops the handler from being
				// attached more than once across calls or staying attached after an exception.
				_packageContentDownloader.BeforeItemDownload += OnBeforeItemDownload;
				IEnumerable<string> downloadedSourcesPaths = _packageContentDownloader.DownloadSources(package, _sourcesDir);
				_downloadedSourcesPaths.AddRange(downloadedSourcesPaths);
			} finally {
				_packageContentDownloader.BeforeItemDownload -= OnBeforeItemDownload;
			}
		}

		/// <summary>
		/// Downloads workspace package files.
		/// </summary>
		private void DownloadWorkspaceFiles(IEnumerable<Package> packages) {
			try {
				_packageContentDownloader.BeforeItemDownload += OnBeforeItemDownload;
				_downloadedAssembliesPaths.AddRange(_packageContentDownloader.DownloadAssemblies(packages));
				_downloadedSourcesPaths.AddRange(_packageContentDownloader.DownloadSources(packages));
			} finally {
				_packageContentDownloader.BeforeItemDownload -= OnBeforeItemDownload;
			}
		}

		/// <summary>
		/// Removes from the specified directory files with the specified extension that were not used.
		/// </summary>
		/// <param name="downloadDirectory">Downloaded directory path.</param>
		/// <param name="usedFiles">Collection of files (full path) that were used.</param>
		/// <param name="fileExtension">Files extension.</param>
		private void RemoveNotUsedFilesFromDownloadDirectory(string downloadDirectory, List<string> usedFiles,
				string fileExtension) {
			// A file is kept when its full path string is in usedFiles or its extension differs;
			// the extension check is case-sensitive, so a ".DLL" file is not deleted by a ".dll"
			// pass.
			string[] downloadedFiles = DirectoryWrapper.GetFiles(downloadDirectory);
			foreach (string downloadedFile in downloadedFiles) {
				var isCorrectType =
						Path.GetExtension(Path.GetFileName(downloadedFile)) == fileExtension;
				if (isCorrectType && !usedFiles.Contains(downloadedFile)) {
					FileWrapper.Delete(downloadedFile);
				}
			}
		}

		/// <summary>
		/// Downloads package content assemblies.
		/// </summary>
		/// <param name="package">Application package.</param>
		private void DownloadPackageAssemblies(Package package) {
			try {
				_packageContentDownloader.BeforeItemDownload += OnBeforeItemDownload;
				_downloadedAssembliesPaths.AddRange(_packageContentDownloader.DownloadAssemblies(package, _assembliesDir));
			} finally {
				_packageContentDownloader.BeforeItemDownload -= OnBeforeItemDownload;
			}
		}

		/// <summary>
		/// Determines whether directory is empty.
		/// </summary>
		/// <param name="path">Path to directory.</param>
		/// <returns>Is directory empty.</returns>
		private bool IsDirectoryEmpty(string path) {
			// Any file or subdirectory counts as content.
			return !DirectoryWrapper.EnumerateFileSystemEntries(path).Any();
		}

		private void CopyWorkspaceBinaries(SysWorkspace workspace) {
			// Files land in bin by file name only, with overwrite, so two downloads with the same
			// file name leave whichever was copied last.
			foreach (string assemblyPaths in _downloadedAssembliesPaths) {
				string fileName = Path.GetFileName(assemblyPaths);
				string destinationPath = Path.Combine(FileDesignModePathBuilder.GetBinPath(), fileName);
				FileWrapper.Copy(assemblyPaths, destinationPath, true);
			}
		}

		private string GetSourceCodeFileNameWithExtension(string fileName) {
			return fileName + ".cs";
		}

		private string GetGeneratedSchemaFilePath(SchemaDescriptor schema, Package package) {
			string fileName = schema.OriginalName + "Schema";
			string schemaExternalPath = FileDesignModePathBuilder.GetWorkspaceAutogeneratedSourcesPath();
			return PackageContentDownloader.GetSourceFileDownloadPath(schemaExternalPath, package,
				GetSourceCodeFileNameWithExtension(fileName));
		}

		private string GetSchemaExternalFilePath(SchemaDescriptor schema, Package package) {
			string fileName = GetSourceCodeFileNameWithExtension(schema.OriginalName);
			string schemaExternalPath = FileDesignModePathBuilder.GetWorkspaceAutogeneratedSourcesPath();
			return PackageContentDownloader.GetSourceFileDownloadPath(schemaExternalPath, package, fileName);
		}

		/// <summary>
		/// The working copy lives in the schema's folder under the workspace packages path, e.g.
		/// Foo.cs for schema Foo.
		/// </summary>
		private string GetSchemaWorkingCopyPath(SchemaDescriptor schema, Package package) {
			string schemaName = schema.OriginalName;
			string schemaFolderPath = SourceControlPathUtilities.GetSchemaPath(
					FileDesignModePathBuilder.GetWorkspacePackagesPath(),
					package.OriginalName,
					schemaName);
			string fileName = GetSourceCodeFileNameWithExtension(schemaName);
			return Path.Combine(schemaFolderPath, fileName);
		}

		private void CreateDirectoryIfNotExists(string path) {
			if (!DirectoryWrapper.Exists(path)) {
				DirectoryWrapper.CreateDirectory(path);
			}
		}
		#endregion

		#region Methods: Public

		public void DownloadWorkspaceFiles(SysWorkspace workspace, IEnumerable<ModuleDescriptor> modules,
				IPackageContentDownloader packageContentDownloader) {
			// The lists are reset so the cleanup below keeps only files downloaded in this call.
			_downloadedAssembliesPaths = new List<string>();
			_downloadedSourcesPaths = new List<string>();
			_assembliesDir = FileDesignModePathBuilder.GetWorkspaceExternalAssembliesPath();
			_sourcesDir = FileDesignModePathBuilder.GetWorkspaceAutogeneratedSourcesPath();
			string workspacePackagesPath = FileDesignModePathBuilder.GetWorkspacePackagesPath();
			CreateDirectoryIfNotExists(_assembliesDir);
			CreateDirectoryIfNotExists(_sourcesDir);
			if (GlobalAppSettings.FeatureODataEntitiesCompilationInSeparatedDll) {
				_odataEntitiesSourcesDirectory = FileDesignModePathBuilder.GetWorkspaceODataEntitiesAutogeneratedSourcesPath();
				CreateDirectoryIfNotExists(_odataEntitiesSourcesDirectory);
			}
			CreateDirectoryIfNotExists(workspacePackagesPath);
			_packageContentDownloader = packageContentDownloader;
			foreach (ModuleDescriptor module in modules) {
				foreach (Package package in module.Packages) {
					DownloadPackageAssemblies(package);
					DownloadPackageSources(package);
				}
			}
			// Cleanup must follow all downloads; a file of the matching extension that no download
			// in this call returned is deleted here.
			RemoveNotUsedFilesFromDownloadDirectory(_assembliesDir, _downloadedAssembliesPaths, ".dll");
			RemoveNotUsedFilesFromDownloadDirectory(_sourcesDir, _downloadedSourcesPaths, ".cs");
			if (GlobalAppSettings.FeatureODataEntitiesCompilationInSeparatedDll) {
				// OData sources are checked against the same list of downloaded source paths.
				RemoveNotUsedFilesFromDownloadDirectory(_odataEntitiesSourcesDirectory, _downloadedSourcesPaths, ".cs");
			}
			string projectFilePath = FileDesignModePathBuilder.GetWorkspaceProjectFilePath();
			if (FileWrapper.Exists(projectFilePath)) {
				// Only the write time of an existing project file is set to now; a missing project
				// file is not created.
				FileWrapper.SetLastWriteTimeUtc(projectFilePath, DateTime.UtcNow);
			}
			string projectBinDirectoryPath = FileDesignModePathBuilder.GetBinPath();
			var directoryCreated = false;
			if (!DirectoryWrapper.Exists(projectBinDirectoryPath)) {
				directoryCreated = true;
				DirectoryWrapper.CreateDirectory(projectBinDirectoryPath);
			}
			// Binaries are copied only into a new or empty bin directory; a bin directory that
			// already has content is left unchanged.
			if (directoryCreated || IsDirectoryEmpty(projectBinDirectoryPath)) {
				CopyWorkspaceBinaries(workspace);
			}
		}

		/// <summary>
		/// Unlike the module overload, this one lets the downloader pick the target directories,
		/// does not create the assemblies or sources directories and deletes no stale files.
		/// </summary>
		public void DownloadWorkspaceFiles(SysWorkspace workspace, IEnumerable<Package> packages,
				IPackageContentDownloader packageContentDownloader) {
			_downloadedAssembliesPaths = new List<string>();
			_downloadedSourcesPaths = new List<string>();
			_packageContentDownloader = packageContentDownloader;
			if (GlobalAppSettings.FeatureODataEntitiesCompilationInSeparatedDll) {
				_odataEntitiesSourcesDirectory = FileDesignModePathBuilder.GetWorkspaceODataEntitiesAutogeneratedSourcesPath();
				CreateDirectoryIfNotExists(_odataEntitiesSourcesDirectory);
			}
			DownloadWorkspaceFiles(packages);
			string projectFilePath = FileDesignModePathBuilder.GetWorkspaceProjectFilePath();
			if (FileWrapper.Exists(projectFilePath)) {
				FileWrapper.SetLastWriteTimeUtc(projectFilePath, DateTime.UtcNow);
			}
			string projectBinDirectoryPath = FileDesignModePathBuilder.GetBinPath();
			var directoryCreated = false;
			if (!DirectoryWrapper.Exists(projectBinDirectoryPath)) {
				directoryCreated = true;
				DirectoryWrapper.CreateDirectory(projectBinDirectoryPath);
			}
			if (directoryCreated || IsDirectoryEmpty(projectBinDirectoryPath)) {
				CopyWorkspaceBinaries(workspace);
			}
		}

		/// <summary>
		/// Gets workspace source file paths of the package schemas.
		/// </summary>
		public IDictionary<string, ICollection<string>> GetWorkspaceSourcePathsForPackage(Package package) {
			var sourcePaths = new Dictionary<string, ICollection<string>>();
			foreach (SchemaDescriptor descriptor in package.Schemas) {
				string managerName = descriptor.ManagerName;
				// Schemas of these three managers get no source paths.
				if (managerName == "ClientUnitSchemaManager" || managerName == "DcmSchemaManager" || managerName == "ServiceSchemaManager") {
					continue;
				}
				string originalName = descriptor.OriginalName;
				var paths = new Collection<string>();
				string settingsPath;
				bool sourceCodeSchema = IsSourceCodeSchema(descriptor);
				// Mirrors OnBeforeItemDownload: where a download would be cancelled in favour of
				// the working copy, the working copy path is reported; otherwise the downloaded
				// file's path is reported.
				if (_editablePackageDeterminer.GetIsPackageEditable(package) && (sourceCodeSchema ||
						(CanCancelDownloadItem(descriptor) && FileWrapper.Exists(GetSchemaWorkingCopyPath(descriptor, package))))) {
					settingsPath = GetSchemaWorkingCopyPath(descriptor, package);
				} else {
					settingsPath = GetSchemaExternalFilePath(descriptor, package);
				}
				// With this flag on, a process schema whose source file does not exist is left out
				// entirely.
				if (managerName == "ProcessSchemaManager" && GlobalAppSettings.FeatureDoNotGenerateProcessSourceCode &&
						!FileWrapper.Exists(settingsPath)) {
					continue;
				}
				// Source code schemas list the generated FooSchema.cs file before their own file,
				// giving two paths; other schemas give one.
				if (sourceCodeSchema) {
					string generatedSchemaPath = GetGeneratedSchemaFilePath(descriptor, package);
					paths.Add(generatedSchemaPath);
				}
				paths.Add(settingsPath);
				// Indexer assignment lets a later schema with the same OriginalName replace an
				// earlier entry.
				sourcePaths[originalName] = paths;
			}
			return sourcePaths;
		}

		/// <summary>
		/// Gets workspace file paths of the package reference assemblies.
		/// </summary>
		public IDictionary<string, string> GetWorkspaceAssembliesPathsForPackage(Package package) {
			string assembliesExternalPath = FileDesignModePathBuilder.GetWorkspaceExternalAssembliesPath();
			var sourcePaths = new Dictionary<string, string>();
			foreach (AssemblyDescriptor descriptor in package.ReferenceAssemblies) {
				string fileName = descriptor.Name;
				string filePath = PackageContentDownloader.GetAssemblyFileDownloadPath(assembliesExternalPath, package, fileName);
				// Add throws ArgumentException if two reference assemblies share a name.
				sourcePaths.Add(fileName, filePath);
			}
			return sourcePaths;
		}

		#endregion

	}

	#endregion

}
