/*
 * Loads packages from source-control repositories into a working copy on disk and registers them
 * in the inherited file storage. LoadInternal and Load pick a starting repository URI, and
 * LoadPackages then works out which known repository holds the package. It updates the working
 * copy from there, loads the package, flags items the current user has locked, adds the package
 * and recurses into its dependencies. LoadPackageDescriptors is a lighter path that reads only
 * descriptors from one given source URI. Both recursive paths stop at any package that
 * FindPackageByName already returns.
 */
namespace DorraVex.Core.Packages {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text.RegularExpressions;
	using
		System.Threading;
		using DorraVex.Common;
		using global::Common.Logging;

	internal class PackageSourceControlStorage : PackageFileStorage {

		#region Fields: Private

		private readonly string _rootPackageName;
		private readonly string _rootPackageVersion;
		private readonly Guid _repositoryId;
		private readonly ISourceControlManager _sourceControlManager;
		private readonly string _workingCopyPath;
		private readonly ISourceControlAuthManager _sourceControlAuthManager;
		private readonly IEnumerable<Package> _installedPackages;
		private BasePackageUriGenerator _uriGenerator;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// No arguments are checked here, and the root name, root version and repository id stay
		/// null or empty. That suits Load and LoadPackageDescriptors, which take names and sources
		/// as arguments, while LoadInternal reads those root fields.
		/// </summary>
		public PackageSourceControlStorage(ISourceControlManager sourceControlManager,
				ISourceControlAuthManager sourceControlAuthManager, string workingCopyPath, IEnumerable<Package> installedPackages = null)
				: base(workingCopyPath) {
			_sourceControlManager = sourceControlManager;
			_sourceControlAuthManager = sourceControlAuthManager;
			_workingCopyPath = workingCopyPath;
			_installedPackages = installedPackages;
		}

		public PackageSourceControlStorage(string rootPackageName, string rootPackageVersion, Guid repositoryId,
				ISourceControlManager sourceControlManager, ISourceControlAuthManager sourceControlAuthManager,
				string workingCopyPath, IEnumerable<Package> installedPackages = null)
				: base(workingCopyPath) {
			// The root version is not validated, so it may be null.
			ValidateUtilities.CheckArgumentNullOrEmpty(rootPackageName, "rootPackageName");
			ValidateUtilities.CheckArgumentEmpty(repositoryId, "repositoryId");
			ValidateUtilities.CheckArgumentNull(sourceControlManager, "sourceControlManager");
			ValidateUtilities.CheckArgumentNull(sourceControlAuthManager, "authManager");
			_rootPackageName = rootPackageName;
			_rootPackageVersion = rootPackageVersion;
			_sourceControlManager = sourceControlManager;
			_sourceControlAuthManager = sourceControlAuthManager;
			_workingCopyPath = workingCopyPath;
			_repositoryId = repositoryId;
			_installedPackages = installedPackages;
		}

		#endregion

		#region Properties: Private

		/// <summary>
		/// These are the repository URIs the auth manager knows, searched as a fallback by
		/// FindPackageUriRepository.
		/// </summary>
		private IEnumerable<Uri> Uris {
			get {
				return _sourceControlAuthManager.Uris;
			}
		}

		/// <summary>
		/// The generator is created on first access and then reused.
		/// </summary>
		private BasePackageUriGenerator UriGenerator {
			get {
				return _uriGenerator ?? (_uriGenerator = PackageUriGeneratorFactory.CreateInstance());
			}
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// The first match wins, and the lookups below return null when no installed list was
		/// supplied.
		/// </summary>
		private Package FindInstalledPackage(string packageName, string packageVersion) {
			return _installedPackages?.FirstOrDefault((Package package) =>
						package.Name == packageName && package.PackageVersion == packageVersion);
		}

		private Package FindInstalledPackage(string packageName) {
			return _installedPackages?.FirstOrDefault(item => item.Name == packageName);
		}

		private Package FindInstalledPackage(Guid uid) {
			return _installedPackages?.FirstOrDefault(item => item.UId == uid);
		}

		/// <summary>
		/// The search order is the repository recorded for the matching installed name and version,
		/// then prioritySourceUri, then every other auth-manager URI. The first URI that holds the
		/// package's descriptor is returned, or null when none does.
		/// </summary>
		private Uri FindPackageUriRepository(string packageName, string packageVersion, Uri prioritySourceUri) {
			if (!CollectionUtilities.IsNullOrEmpty(_installedPackages)) {
				Package installedPackage = FindInstalledPackage(packageName, packageVersion);
				if (installedPackage != null) {
					Guid key = installedPackage.RepositoryId;
					// An installed package with no repository id stops the search with an
					// exception instead of falling through to other sources.
					if (GuidUtilities.IsEmpty(key)) {
						string message =
							String.Format(
							new LocalizableString(ResourceManagerName,
								"PackageSourceControlStorage.Exception.PackageWithoutSourceControlStorages"),
								_rootPackageName, packageName);
						throw new InvalidObjectStateException(message);
					}
					// If that repository no longer holds this version, the search continues with
					// the priority URI.
					Uri uri = _sourceControlAuthManager.GetUriById(key, packageName);
					if (IsPackageExist(uri, packageName, packageVersion)) {
						return uri;
					}
				}
			}
			if (IsPackageExist(prioritySourceUri, packageName, packageVersion)) {
				return prioritySourceUri;
			}
			foreach (Uri uri in Uris) {
				// The priority URI, compared ignoring case, was already probed, so it is skipped
				// here.
				if (!UriUtilities.EqualsIgnoreCase(uri, prioritySourceUri) && IsPackageExist(uri, packageName, packageVersion)) {
					return uri;
				}
			}
			return null;
		}

		private Uri GetPackageUri(Uri basePackageUri, string packageName, string packageVersion) {
			return UriGenerator.GetPackageUri(basePackageUri, packageName, packageVersion);
		}

		private string GetPackagePath(string packageName) {
			return SourceControlPathUtilities.GetPackageWorkingCopyPath(_workingCopyPath, packageName);
		}

		/// <summary>
		/// A package counts as coming from source control only when it was installed from source
		/// and has a repository id.
		/// </summary>
		private bool GetIsPackageFromSourceControl(Package package) {
			return package.InstallType == SysPackageInstallType.Source && GuidUtilities.IsNotEmpty(package.RepositoryId);
		}

		private void LoadPackages(string packageName, string packageVersion, Uri prioritySourceUri) {
			LoadPackages(packageName, Guid.Empty, packageVersion, prioritySourceUri);
		}

		/// <summary>
		/// The method stops early for a package that is already loaded, or one installed but not
		/// from source control. A package that is not installed at all is still fetched.
		/// </summary>
		private void LoadPackages(string packageName, Guid uid, string packageVersion, Uri prioritySourceUri) {
			Package loadedPackage = FindPackageByName(packageName);
			if (loadedPackage != null) {
				return;
			}
			// A non-empty uid, passed for dependencies, takes precedence over the name lookup.
			Package installedPackage = GuidUtilities.IsEmpty(uid) ? FindInstalledPackage(packageName) : FindInstalledPackage(uid);
			if (installedPackage != null && !GetIsPackageFromSourceControl(installedPackage)) {
				return;
			}
			Uri packageRepositoryUri = FindPackageUriRepository(packageName, packageVersion, prioritySourceUri);
			if (packageRepositoryUri == null) {
				// The root package gets its own error message, and any other package is reported
				// together with the root that needed it.
				if (_rootPackageName == packageName && _rootPackageVersion == packageVersion) {
					throw new ItemNotFoundException(
						new LocalizableString(ResourceManagerName,
							"PackageSourceControlStorage.Exception.RootPackageNotFoundInAnySourceControlStorages"), _rootPackageName);
				}
				throw new ItemNotFoundException(
					new LocalizableString(ResourceManagerName,
						"PackageSourceControlStorage.Exception.PackageNotFoundInAnySourceControlStorages"),
					_rootPackageName, packageName, _rootPackageVersion, packageVersion);
			}
			Uri packageUri = GetPackageUri(packageRepositoryUri, packageName, packageVersion);
			string packageDestinationPath = GetPackagePath(packageName);
			// The revision number returned by the update is kept and stored on the loaded package
			// below.
			int repositoryRevisionNumber = _sourceControlManager.Update(packageUri, packageDestinationPath,
				0, true);
			loadedPackage = LoadPackage(packageDestinationPath);
			// When nothing could be loaded from the path, lock marking, registration and
			// dependency loading are all skipped.
			if (loadedPackage == null) {
				return;
			}
			loadedPackage.RepositoryRevisionNumber = repositoryRevisionNumber;
			// The id comes from the URI where the package was actually found, which can differ
			// from the priority URI.
			loadedPackage.RepositoryId = _sourceControlAuthManager.GetIdByUri(packageRepositoryUri);
			SpecifyPackageItemsLocks(loadedPackage, packageDestinationPath);
			Add(loadedPackage);
			if (LoadOptions.LoadPackagesDependencies) {
				foreach (Package dependedPackage in loadedPackage.DependsOn) {
					// The repository this package came from becomes the priority source, so its
					// dependencies are looked for there first.
					LoadPackages(dependedPackage.Name, dependedPackage.UId, dependedPackage.PackageVersion, packageRepositoryUri);
				}
			}
		}

		/// <summary>
		/// Отмечает как заблокированные элементы пакета, которые заблокированы пользователем.
		/// </summary>
		/// <param name="package">Пакет.</param>
		/// <param name="packageWorkingCopyPath">Расположения рабочей копии пакета.</param>
		private void SpecifyPackageItemsLocks(Package package, string packageWorkingCopyPath) {
			// Each locked file path is sorted by its folder into one of four item kinds. The
			// regexes are tried in order and the first match wins.
			IEnumerable<string> lockedFiles = _sourceControlManager.GetLockedInWorkingCopyFilesByCurrentUser(packageWorkingCopyPath);
			var schemaNames = new HashSet<string>();
			var assemblyNames = new HashSet<string>();
			var dataScriptNames = new HashSet<string>();
			var insertionDataScriptNames = new HashSet<string>();
			// The greedy group runs from the Schemas folder to the last backslash. For
			// "Pkg\Schemas\Account\metadata.json" it captures "Account", and for a nested path
			// like "Schemas\A\B\f" it captures "A\B".
			var schemaElementPathRegex = new Regex(@"Schemas\\+(.*)\\");
			var sqlScriptPathRegex = new Regex(@"SqlScripts\\+(.*)\\");
			var assemblyElementPathRegex = new Regex(@"Assemblies\\+(.*)\\");
			var dataPathRegex = new Regex(@"Data\\+(.*)\\");
			foreach (string lockedFile in lockedFiles) {
				string itemName;
				if (TryGetPackageItemName(lockedFile, schemaElementPathRegex, out itemName)) {
					schemaNames.Add(itemName);
				} else if (TryGetPackageItemName(lockedFile, sqlScriptPathRegex, out itemName)) {
					// Names found under SqlScripts are later marked as SqlScript items.
					dataScriptNames.Add(itemName);
				} else if (TryGetPackageItemName(lockedFile, assemblyElementPathRegex, out itemName)) {
					assemblyNames.Add(itemName);
				} else if (TryGetPackageItemName(lockedFile, dataPathRegex, out itemName)) {
					insertionDataScriptNames.Add(itemName);
				}
			}
			SpecifyItemsLocks(package, schemaNames, PackageStorageObjectType.Schema);
			SpecifyItemsLocks(package, dataScriptNames, PackageStorageObjectType.SqlScript);
			SpecifyItemsLocks(package, assemblyNames, PackageStorageObjectType.Assembly);
			SpecifyItemsLocks(package, insertionDataScriptNames, PackageStorageObjectType.Data);
		}

		/// <summary>
		/// On no match itemName is null and false is returned.
		/// </summary>
		private bool TryGetPackageItemName(string lockedFile, Regex regex, out string itemName) {
			Match match = regex.Match(lockedFile);
			itemName = null;
			bool matchSuccessfull = match.Success;
			if (matchSuccessfull) {
				itemName = match.Groups[1].Value;
			}
			return matchSuccessfull;
		}

		private void SpecifyItemsLocks(Package package, IEnumerable<string> itemNames,
				PackageStorageObjectType objectType) {
			// Names with no matching descriptor are ignored, and locks are only ever set here,
			// never cleared.
			foreach (string itemName in itemNames) {
				Descriptor descriptor = package.FindElementByName(itemName, objectType);
				if (descriptor != null) {
					descriptor.IsLocked = true;
				}
			}
		}

		/// <summary>
		/// A package counts as present when its descriptor file under the generated package URI
		/// passes the accessibility check.
		/// </summary>
		private bool IsPackageExist(Uri uri, string packageName, string packageVersion) {
			Uri packageUri = GetPackageUri(uri, packageName, packageVersion)
				.Append(DescriptorFileName);
			try {
				_sourceControlManager.ValidateAccessibility(packageUri);
			}
			catch (SourceControlSecurityException) {
				throw;
			}
			catch (Exception) {
				return false;
			}
			return true;
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Dependencies and schema data are resolved only after the whole dependency tree has been
		/// loaded.
		/// </summary>
		protected override void LoadInternal() {
			Uri repositoryUri = _sourceControlAuthManager.GetUriById(_repositoryId);
			LoadPackages(_rootPackageName, _rootPackageVersion, repositoryUri);
			SpecifyDependencies();
			SpecifyPackageSchemaData();
		}

		/// <summary>
		/// Package content is served from files in the storage directory.
		/// </summary>
		public override IPackageContentProvider GetPackageContentProvider() {
			return new PackageContentFileProvider(StorageDirectoryPath);
		}

		/// <summary>
		/// Packages of a repository are built from sources.
		/// </summary>
		protected internal override SysPackageInstallType GetPackageInstallType() {
			return SysPackageInstallType.Source;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns false without loading anything when no known repository holds the package. The
		/// URI found here is then passed to LoadPackages as its priority source, and LoadPackages
		/// repeats the search itself.
		/// </summary>
		public bool Load(string packageName, string packageVersion, Guid repositoryId) {
			Uri repositoryUri = _sourceControlAuthManager.GetUriById(repositoryId);
			Uri packageRepositoryUri = FindPackageUriRepository(packageName, packageVersion, repositoryUri);
			if (packageRepositoryUri == null) {
				return false;
			}
			// LoadPackages may return early for a package already loaded or installed outside
			// source control, and true is still returned in that case.
			LoadPackages(packageName, packageVersion, packageRepositoryUri);
			SpecifyDependencies();
			SpecifyPackageSchemaData();
			return true;
		}

		/// <summary>
		/// This path does no repository search, no lock marking and no revision recording.
		/// Dependencies are followed regardless of LoadOptions, each fetched from the same
		/// sourceUri with the same packageVersion.
		/// </summary>
		public void LoadPackageDescriptors(string packageName, string packageVersion, Uri sourceUri) {
			Package loadedPackage = FindPackageByName(packageName);
			if (loadedPackage != null) {
				return;
			}
			Uri packageUri = GetPackageUri(sourceUri, packageName, packageVersion);
			string packageDestinationPath = GetPackagePath(packageName);
			// The update here passes false where LoadPackages passes true, and its returned
			// revision is not stored.
			_sourceControlManager.Update(packageUri, packageDestinationPath, 0, false);
			loadedPackage = LoadPackageDescriptor(packageDestinationPath);
			if (loadedPackage == null) {
				return;
			}
			Add(loadedPackage);
			foreach (var dependedPackage in loadedPackage.DependsOn) {
				LoadPackageDescriptors(dependedPackage.Name, packageVersion, sourceUri);
			}
		}

		#endregion

	}

}
