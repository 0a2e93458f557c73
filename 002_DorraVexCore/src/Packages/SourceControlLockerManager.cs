namespace DorraVex.Core.Packages{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.IO;
	using System.Text;
	using DorraVex.Common;

	/// <summary>
	/// Implementation of lock operations with items in version control system.
	/// </summary>
	internal class SourceControlLockerManager : ILockerManager {
		#region Delegates: Private

		/// <summary>
		/// Maps a package name and element name to a path relative to the package copy root; it
		/// picks which element kind a shared lock or unlock routine works on.
		/// </summary>
		private delegate string GetItemVirtualPath(string packageName, string elementName);

		#endregion

		#region Fields: Private

		private readonly ISourceControlManager _sourceControlManager;
		private readonly string _packageCopyPath;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initialize a new instance of the <see cref="SourceControlLockerManager"/> class.
		/// </summary>
		/// <param name="sourceControlManager">Manager of version control system.</param>
		/// <param name="packageCopyPath">Path in file system to copy of package storage.</param>
		public SourceControlLockerManager(ISourceControlManager sourceControlManager, string packageCopyPath) {
			ValidateUtilities.CheckArgumentNull(sourceControlManager, "sourceControlManager");
			ValidateUtilities.CheckArgumentNullOrEmpty(packageCopyPath, "packageCopyPath");
			_sourceControlManager = sourceControlManager;
			_packageCopyPath = packageCopyPath;

		}

		#endregion

		#region Events: Public

		/// <summary>
		/// Raised once for each lock conflict reported by the version control system, with the item
		/// name and the user holding the lock when known.
		/// </summary>
		public event EventHandler<SourceControlLockErrorEventArgs> LockError;

		#endregion

		#region Methods: Private

		private void OnLockError(string itemName, string errorMessage,
			string lockedByName = null) {
			// With no subscribers the conflict is still reported through the message that callers
			// return.
			if (LockError == null) {
				return;
			}
			var args = new SourceControlLockErrorEventArgs(itemName, errorMessage, lockedByName);
			LockError(this, args);
		}

		private bool InternalTryLock(string itemName, string rootLocalPath, string itemLocalPath, out string message) {
			message = null;
			// An item not under version control needs no lock, so the call counts as a success.
			if (!GetPathExistsInVersionControlSystem(itemLocalPath)) {
				return true;
			}
			var preparedLocalFilePaths = _sourceControlManager.GetLocalFilePathsForLock(rootLocalPath, itemLocalPath,
				itemName);
			var result = _sourceControlManager.Lock(preparedLocalFilePaths);
			if (!result) {
				// The version control system refused the lock without raising an exception, so the
				// message names the item instead of a lock holder.
				message = string.Format(
					new LocalizableString("DorraVex.Core", "SvnLockMessage.ItemIsNotLocked"), itemName);
				return false;
			}
			return true;
		}

		private bool InternalTryLock(IEnumerable<string> itemNames, ICollection<string> preparedLocalFilePaths,
			out string message) {
			message = null;
			// All collected paths go in one Lock call, so the whole batch either succeeds or is
			// reported as one failure.
			var result = _sourceControlManager.Lock(preparedLocalFilePaths);
			if (!result) {
				message = string.Format(
					new LocalizableString("DorraVex.Core", "SvnLockMessage.ItemsIsNotLocked"),
					itemNames.Concat(", ", "\"{0}\""));
				return false;
			}
			return true;
		}

		private bool TryLockPackageElement(string packageName, string elementName,
			GetItemVirtualPath getItemVirtualPath, out string message) {
			var rootLocalPath = Path.Combine(_packageCopyPath, packageName);
			// The item path is built from the package copy root, because the virtual path already
			// includes the package name.
			var itemLocalPath = Path.Combine(_packageCopyPath, getItemVirtualPath(packageName, elementName));
			try {
				return InternalTryLock(elementName, rootLocalPath, itemLocalPath, out message);
			} catch (SourceControlLockException ex) {
				message = ex.Message;
				OnLockError(ex.ItemName, message, ex.UserName);
				return false;
			}
		}

		private bool TryLockPackageElements(IEnumerable<PackageElementInfo> packageElementsInfo,
			GetItemVirtualPath getItemVirtualPath, out string message) {
			var stringBuilder = new StringBuilder();
			// Names are collected even for items skipped later, so a batch failure message names
			// every requested element.
			var elementNames = new Collection<string>();
			var preparedLocalFilePaths = new Collection<string>();
			foreach (var packageElementInfo in packageElementsInfo) {
				var elementName = packageElementInfo.ElementName;
				var packageName = packageElementInfo.PackageName;
				elementNames.Add(elementName);
				var rootLocalPath = Path.Combine(_packageCopyPath, packageName);
				var itemLocalPath = Path.Combine(_packageCopyPath, getItemVirtualPath(packageName, elementName));
				try {
					// The existence check is inside the try, so a conflict raised while checking
					// is collected with the others rather than stopping the loop.
					var pathExists = GetPathExistsInVersionControlSystem(itemLocalPath);
					if (!pathExists) {
						continue;
					}
					var itemPaths = _sourceControlManager.GetLocalFilePathsForLock(rootLocalPath,
						itemLocalPath, elementName);
					preparedLocalFilePaths.AddRange(itemPaths);
				} catch (SourceControlLockException exception) {
					stringBuilder.AppendLine(exception.Message);
					OnLockError(exception.ItemName, exception.Message,
						exception.UserName);
				}
			}
			message = stringBuilder.ToString();
			// When any conflict was found nothing is locked, and the trailing newline is removed
			// from the combined message.
			if (!string.IsNullOrEmpty(message)) {
				message = message.ReplaceLastInstanceOf(Environment.NewLine, string.Empty);
				return false;
			}
			// If every item was unversioned there is nothing to lock, which counts as success.
			if (preparedLocalFilePaths.Count == 0) {
				return true;
			}
			return InternalTryLock(elementNames, preparedLocalFilePaths, out message);
		}

		private bool GetPathExistsInVersionControlSystem(string localPath) {
			// Only an illegal URL or a missing item means the path is not under version control;
			// any other accessibility error reaches the caller.
			var result = true;
			try {
				_sourceControlManager.ValidateAccessibility(localPath);
			} catch (SourceControlOperationIllegalUrlException) {
				result = false;
			} catch (ItemNotFoundException) {
				result = false;
			}
			return result;
		}

		private void InternalUnlockPackageElement(string itemPath) {
			if (!GetPathExistsInVersionControlSystem(itemPath)) {
				return;
			}
			// Only locks held by the current user are released, so other users' locks on the same
			// item stay in place.
			var pathsForUnlock = _sourceControlManager.GetLocalFilePathsLockedByCurrentUser(itemPath);
			if (!pathsForUnlock.IsNullOrEmpty()) {
				_sourceControlManager.Unlock(pathsForUnlock);
			}
		}

		private void UnlockPackageElements(IEnumerable<PackageElementInfo> packageElementsInfo,
			GetItemVirtualPath getItemVirtualPath) {
			var localPaths = new Collection<string>();
			foreach (var packageElementInfo in packageElementsInfo) {
				var packageName = packageElementInfo.PackageName;
				var elementName = packageElementInfo.ElementName;
				var localPath = Path.Combine(_packageCopyPath, getItemVirtualPath(packageName, elementName));
				var pathExists = GetPathExistsInVersionControlSystem(localPath);
				if (pathExists) {
					localPaths.AddRange(_sourceControlManager.GetLocalFilePathsLockedByCurrentUser(localPath));
				}
			}
			// Paths from all elements are released in one Unlock call, and the call is skipped
			// when there is nothing to release.
			if (!localPaths.IsNullOrEmpty()) {
				_sourceControlManager.Unlock(localPaths);
			}
		}

		/// <summary>
		/// Chooses the virtual path builder from the element's own type, so one batch can mix
		/// schemas, assemblies, scripts and data.
		/// </summary>
		private string GetPackageElementVirtualPath(PackageElementInfo packageElementInfo) {
			var packageName = packageElementInfo.PackageName;
			var elementName = packageElementInfo.ElementName;
			switch (packageElementInfo.Type) {
				case PackageStorageObjectType.Schema:
					return SourceControlPathUtilities.GetSchemaVirtualPath(packageName, elementName);
				case PackageStorageObjectType.Assembly:
					return SourceControlPathUtilities.GetAssemblyVirtualPath(packageName, elementName);
				case PackageStorageObjectType.SqlScript:
					return SourceControlPathUtilities.GetSqlScriptVirtualPath(packageName, elementName);
				case PackageStorageObjectType.SchemaData:
					return SourceControlPathUtilities.GetSchemaDataVirtualPath(packageName, elementName);
				default:
					throw new UnsupportedTypeException(packageElementInfo.Type.ToString());
			}
		}
		private bool TryLockAllTypesPackageElements(IEnumerable<PackageElementInfo> packageElementsInfo, out string message) {
			var stringBuilder = new StringBuilder();
			var elementNames = new Collection<string>();
			var preparedLocalFilePaths = new Collection<string>();
			foreach (var packageElementInfo in packageElementsInfo) {
				var elementName = packageElementInfo.ElementName;
				elementNames.Add(elementName);
				var rootLocalPath = Path.Combine(_packageCopyPath, packageElementInfo.PackageName);
				var itemLocalPath = Path.Combine(_packageCopyPath, GetPackageElementVirtualPath(packageElementInfo));
				// This batch checks the local directory on disk instead of asking version control,
				// so items missing locally are skipped without a server call.
				if (!CheckDirectoryExists(itemLocalPath)) {
					continue;
				}
				try {
					var itemPaths = _sourceControlManager.GetLocalFilePathsForLock(rootLocalPath,
						itemLocalPath, elementName);
					preparedLocalFilePaths.AddRange(itemPaths);
				} catch (SourceControlLockException exception) {
					stringBuilder.AppendLine(exception.Message);
					OnLockError(exception.ItemName, exception.Message,
						exception.UserName);
				}
			}
			message = stringBuilder.ToString();
			if (!string.IsNullOrEmpty(message)) {
				message = message.ReplaceLastInstanceOf(Environment.NewLine, string.Empty);
				return false;
			}
			// If nothing was collected the result is success and Lock is not called.
			if (preparedLocalFilePaths.Count == 0) {
				return true;
			}
			return InternalTryLock(elementNames, preparedLocalFilePaths, out message);
		}

		#endregion

		#region Methods: Protected
		/// <summary>
		/// Determines whether a given path refers to an existing directory on disk.
		/// </summary>
		/// <param name="path">The path to test.</param>
		/// <returns>
		/// true if path refers to an existing directory; false if the directory does not exist or an error occurs
		/// when trying to determine if the specified directory exists.
		/// </returns>
		/// <seealso cref="Directory.Exists"/>
		protected virtual bool CheckDirectoryExists(string path) {
			return Directory.Exists(path);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Try lock package folder and all conatiners in that folder.
		/// </summary>
		/// <param name="packageName">Package name.</param>
		/// <param name="message">Error message.</param>
		/// <returns>Result of blocking.</returns>
		/// <exception cref="ArgumentException">The exception that is thrown when argument is null.</exception>
		public bool TryLockPackage(string packageName, out string message) {
			ValidateUtilities.CheckArgumentNullOrEmpty(packageName, "packageName");
			var rootLocalPath = Path.Combine(_packageCopyPath, packageName);
			// The package folder is both the root and the item, so the whole package is locked as
			// one item.
			var itemLocalPath = Path.Combine(_packageCopyPath, packageName);
			try {
				return InternalTryLock(packageName, rootLocalPath, itemLocalPath, out message);
			} catch (SourceControlLockException ex) {
				message = ex.Message;
				OnLockError(ex.ItemName, message, ex.UserName);
				return false;
			}
		}

		/// <summary>
		/// Package exists in version control system.
		/// </summary>
		/// <param name="packageName">Package name.</param>
		/// <returns>Package exists in version control system.</returns>
		/// <exception cref="ArgumentException">The exception that is thrown when argument is null.</exception>
		public bool ExistsPackage(string packageName) {
			ValidateUtilities.CheckArgumentNullOrEmpty(packageName, "packageName");
			var itemLocalPath = Path.Combine(_packageCopyPath, packageName);
			return GetPathExistsInVersionControlSystem(itemLocalPath);
		}

		/// <summary>
		/// Unlock package element (container and all files in it).
		/// </summary>
		/// <param name="packageName">Package name.</param>
		/// <exception cref="ArgumentException">The exception that is thrown when argument is null.</exception>
		public void UnlockPackage(string packageName) {
			ValidateUtilities.CheckArgumentNullOrEmpty(packageName, "packageName");
			var packagePath = Path.Combine(_packageCopyPath, packageName);
			InternalUnlockPackageElement(packagePath);
		}

		/// <summary>
		/// Try lock schema from package in version control system.
		/// </summary>
		/// <param name="packageName">Package name.</param>
		/// <param name="schemaName">Schema name.</param>
		/// <param name="message">Error message.</param>
		/// <returns>Result of blocking.</returns>
		/// <exception cref="ArgumentException">The exception that is thrown when argument is null.</exception>
		public bool TryLockSchema(string packageName, string schemaName, out string message) {
			ValidateUtilities.CheckArgumentNullOrEmpty(packageName, "packageName");
			ValidateUtilities.CheckArgumentNullOrEmpty(schemaName, "schemaName");
			return TryLockPackageElement(packageName, schemaName,
				SourceControlPathUtilities.GetSchemaVirtualPath, out message);
		}

		/// <summary>
		/// Try lock schemas from package in version control system.
		/// </summary>
		/// <param name="packageSchemaNames">Package schemas name colection.</param>
		/// <param name="message">Error message.</param>
		/// <returns>Result of blocking.</returns>
		/// <exception cref="ArgumentException">The exception that is thrown when argument is null.</exception>
		public bool TryLockSchemas(IEnumerable<PackageElementInfo> packageSchemaNames, out string message) {
			// An empty collection is rejected here, unlike TryLockPackageElements, which accepts
			// an empty one.
			ValidateUtilities.CheckArgumentNullOrEmpty(packageSchemaNames, "packageSchemaNames");
			return TryLockPackageElements(packageSchemaNames,
				SourceControlPathUtilities.GetSchemaVirtualPath, out message);
		}

		/// <summary>
		/// Schema exists in version control system.
		/// </summary>
		/// <param name="packageName">Package name.</param>
		/// <param name="schemaName">Schema name.</param>
		/// <returns>Schema exists in version control system.</returns>
		/// <exception cref="ArgumentException">The exception that is thrown when argument is null.</exception>
		public bool ExistsSchema(string packageName, string schemaName) {
			ValidateUtilities.CheckArgumentNullOrEmpty(packageName, "packageName");
			ValidateUtilities.CheckArgumentNullOrEmpty(schemaName, "schemaName");
			var virtualPath = SourceControlPathUtilities.GetSchemaVirtualPath(packageName, schemaName);
			var localPath = Path.Combine(_packageCopyPath, virtualPath);
			return GetPathExistsInVersionControlSystem(localPath);
		}

		/// <summary>
		/// Unlock schema package element (container and all files in it).
		/// </summary>
		/// <param name="packageName">Package name.</param>
		/// <param name="schemaName">Schema name.</param>
		/// <exception cref="ArgumentException">The exception that is thrown when argument is null.</exception>
		public void UnlockSchema(string packageName, string schemaName) {
			ValidateUtilities.CheckArgumentNullOrEmpty(packageName, "packageName");
			ValidateUtilities.CheckArgumentNullOrEmpty(schemaName, "schemaName");
			var virtualPath = SourceControlPathUtilities.GetSchemaVirtualPath(packageName, schemaName);
			var localPath = Path.Combine(_packageCopyPath, virtualPath);
			InternalUnlockPackageElement(localPath);
		}

		/// <summary>
		/// Try lock sql script from package in version control system.
		/// </summary>
		/// <param name="packageName">Package name.</param>
		/// <param name="sqlScriptName">Sql script name.</param>
		/// <param name="message">Error message.</param>
		/// <returns>Result of blocking.</returns>
		/// <exception cref="ArgumentException">The exception that is thrown when argument is null.</exception>
		public bool TryLockSqlScript(string packageName, string sqlScriptName, out string message) {
			ValidateUtilities.CheckArgumentNullOrEmpty(packageName, "packageName");
			ValidateUtilities.CheckArgumentNullOrEmpty(sqlScriptName, "sqlScriptName");
			return TryLockPackageElement(packageName, sqlScriptName,
				SourceControlPathUtilities.GetSqlScriptVirtualPath, out message);
		}
		
		/// <summary>
		/// Try lock sql scripts from package in version control system.
		/// </summary>
		/// <param name="packageSqlScriptNames">Package sql scripts name colection.</param>
		/// <param name="message">Error message.</param>
		/// <returns>Result of blocking.</returns>
		/// <exception cref="ArgumentException">The exception that is thrown when argument is null.</exception>
		public bool TryLockSqlScripts(IEnumerable<PackageElementInfo> packageSqlScriptNames, out string message) {
			ValidateUtilities.CheckArgumentNullOrEmpty(packageSqlScriptNames, "packageSqlScriptNames");
			return TryLockPackageElements(packageSqlScriptNames,
				SourceControlPathUtilities.GetSqlScriptVirtualPath, out message);
		}

		/// <summary>
		/// Sql script exists in version control system.
		/// </summary>
		/// <param name="packageName">Package name.</param>
		/// <param name="sqlScriptName">Sql script name.</param>
		/// <returns>Sql script exists in version control system.</returns>
		/// <exception cref="ArgumentException">The exception that is thrown when argument is null.</exception>
		public bool SqlScriptExists(string packageName, string sqlScriptName) {
			ValidateUtilities.CheckArgumentNullOrEmpty(packageName, "packageName");
			ValidateUtilities.CheckArgumentNullOrEmpty(sqlScriptName, "sqlScriptName");
			var virtualPath = SourceControlPathUtilities.GetSqlScriptVirtualPath(packageName, sqlScriptName);
			var localPath = Path.Combine(_packageCopyPath, virtualPath);
			return GetPathExistsInVersionControlSystem(localPath);
		}

		/// <summary>
		/// Unlock sqlscript package element (container and all files in it).
		/// </summary>
		/// <param name="packageName">Package name.</param>
		/// <param name="sqlScriptName">Sql script name.</param>
		/// <exception cref="ArgumentException">The exception that is thrown when argument is null.</exception>
		public void UnlockSqlScript(string packageName, string sqlScriptName) {
			ValidateUtilities.CheckArgumentNullOrEmpty(packageName, "packageName");
			ValidateUtilities.CheckArgumentNullOrEmpty(sqlScriptName, "sqlScriptName");
			var virtualPath = SourceControlPathUtilities.GetSqlScriptVirtualPath(packageName, sqlScriptName);
			var localPath = Path.Combine(_packageCopyPath, virtualPath);
			InternalUnlockPackageElement(localPath);
		}
		/// <summary>
		/// Try lock schema data from package in version control system.
		/// </summary>
		/// <param name="packageName">Package name.</param>
		/// <param name="schemaDataName">Schema data name.</param>
		/// <param name="message">Error message.</param>
		/// <returns>Result of blocking.</returns>
		/// <exception cref="ArgumentException">The exception that is thrown when argument is null.</exception>
		public bool TryLockSchemaData(string packageName, string schemaDataName, out string message) {
			ValidateUtilities.CheckArgumentNullOrEmpty(packageName, "packageName");
			ValidateUtilities.CheckArgumentNullOrEmpty(schemaDataName, "schemaDataName");
			return TryLockPackageElement(packageName, schemaDataName,
				SourceControlPathUtilities.GetSchemaDataVirtualPath, out message);
		}
		
		/// <summary>
		/// Try lock schema datas from package in version control system.
		/// </summary>
		/// <param name="packageSchemaDataNames">Package data schemas name colection.</param>
		/// <param name="message">Error message.</param>
		/// <returns>Result of blocking.</returns>
		/// <exception cref="ArgumentException">The exception that is thrown when argument is null.</exception>
		public bool TryLockSchemaDatas(IEnumerable<PackageElementInfo> packageSchemaDataNames, out string message) {
			ValidateUtilities.CheckArgumentNullOrEmpty(packageSchemaDataNames, "packageSchemaDataNames");
			return TryLockPackageElements(packageSchemaDataNames,
				SourceControlPathUtilities.GetSchemaDataVirtualPath, out message);
		}

		/// <summary>
		/// Schema Data exists in version control system.
		/// </summary>
		/// <param name="packageName">Package name.</param>
		/// <param name="schemaDataName">Schema data name.</param>
		/// <returns>Schema data exists in version control system.</returns>
		/// <exception cref="ArgumentException">The exception that is thrown when argument is null.</exception>
		public bool SchemaDataExists(string packageName, string schemaDataName) {
			ValidateUtilities.CheckArgumentNullOrEmpty(packageName, "packageName");
			ValidateUtilities.CheckArgumentNullOrEmpty(schemaDataName, "schemaDataName");
			var virtualPath = SourceControlPathUtilities.GetSchemaDataVirtualPath(packageName, schemaDataName);
			var localPath = Path.Combine(_packageCopyPath, virtualPath);
			return GetPathExistsInVersionControlSystem(localPath);
		}

		/// <summary>
		/// Unlock schema data package element (container and all files in it).
		/// </summary>
		/// <param name="packageName">Package name.</param>
		/// <param name="schemaDataName">Schema data name.</param>
		/// <exception cref="ArgumentException">The exception that is thrown when argument is null.</exception>
		public void UnlockSchemaData(string packageName, string schemaDataName) {
			ValidateUtilities.CheckArgumentNullOrEmpty(packageName, "packageName");
			ValidateUtilities.CheckArgumentNullOrEmpty(schemaDataName, "schemaDataName");
			var virtualPath = SourceControlPathUtilities.GetSchemaDataVirtualPath(packageName, schemaDataName);
			var localPath = Path.Combine(_packageCopyPath, virtualPath);
			InternalUnlockPackageElement(localPath);
		}

		/// <summary>
		/// Try lock assembly from package in version control system.
		/// </summary>
		/// <param name="packageName">Package name.</param>
		/// <param name="assemblyName">Assembly name.</param>
		/// <param name="message">Error message.</param>
		/// <returns>Result of blocking.</returns>
		/// <exception cref="ArgumentException">The exception that is thrown when argument is null.</exception>
		public bool TryLockAssembly(string packageName, string assemblyName, out string message) {
			ValidateUtilities.CheckArgumentNullOrEmpty(packageName, "packageName");
			ValidateUtilities.CheckArgumentNullOrEmpty(assemblyName, "assemblyName");
			return TryLockPackageElement(packageName, assemblyName,
				SourceControlPathUtilities.GetAssemblyVirtualPath, out message);
		}

		/// <summary>
		/// Try lock assemblies from package in version control system.
		/// </summary>
		/// <param name="packageAssemblyNames">Package assemblies name colection.</param>
		/// <param name="message">Error message.</param>
		/// <returns>Result of blocking.</returns>
		/// <exception cref="ArgumentException">The exception that is thrown when argument is null.</exception>
		public bool TryLockAssemblies(IEnumerable<PackageElementInfo> packageAssemblyNames, out string message) {
			ValidateUtilities.CheckArgumentNullOrEmpty(packageAssemblyNames, "packageAssemblyNames");
			return TryLockPackageElements(packageAssemblyNames,
				SourceControlPathUtilities.GetAssemblyVirtualPath, out message);
		}

		/// <summary>
		/// Assembly exists in version control system.
		/// </summary>
		/// <param name="packageName">Package name.</param>
		/// <param name="assemblyName">Assembly name.</param>
		/// <returns>Assembly exists in version control system.</returns>
		/// <exception cref="ArgumentException">The exception that is thrown when argument is null.</exception>
		public bool AssemblyExists(string packageName, string assemblyName) {
			ValidateUtilities.CheckArgumentNullOrEmpty(packageName, "packageName");
			ValidateUtilities.CheckArgumentNullOrEmpty(assemblyName, "assemblyName");
			var virtualPath = SourceControlPathUtilities.GetAssemblyVirtualPath(packageName, assemblyName);
			var localPath = Path.Combine(_packageCopyPath, virtualPath);
			return GetPathExistsInVersionControlSystem(localPath);
		}

		/// <summary>
		/// Unlock assembly package element (container and all files in it).
		/// </summary>
		/// <param name="packageName">Package name.</param>
		/// <param name="assemblyName">Assembly name.</param>
		/// <exception cref="ArgumentException">The exception that is thrown when argument is null.</exception>
		public void UnlockAssembly(string packageName, string assemblyName) {
			ValidateUtilities.CheckArgumentNullOrEmpty(packageName, "packageName");
			ValidateUtilities.CheckArgumentNullOrEmpty(assemblyName, "assemblyName");
			var virtualPath = SourceControlPathUtilities.GetAssemblyVirtualPath(packageName, assemblyName);
			var localPath = Path.Combine(_packageCopyPath, virtualPath);
			InternalUnlockPackageElement(localPath);
		}

		/// <summary>
		/// Unlock packages items (container and all files in it).
		/// </summary>
		/// <param name="packageElementsInfo">Package elements name colection.</param>
		/// <param name="elementsType">Type of package elements.</param>
		/// <exception cref="ArgumentException">The exception that is thrown when argument is null.</exception>
		public void UnlockElements(IEnumerable<PackageElementInfo> packageElementsInfo, PackageStorageObjectType elementsType) {
			ValidateUtilities.CheckArgumentNullOrEmpty(packageElementsInfo, "packageElementsInfo");
			switch (elementsType) {
				case PackageStorageObjectType.Schema :
					UnlockPackageElements(packageElementsInfo, SourceControlPathUtilities.GetSchemaVirtualPath);
					break;
				case PackageStorageObjectType.Assembly :
					UnlockPackageElements(packageElementsInfo, SourceControlPathUtilities.GetAssemblyVirtualPath);
					break;
				case PackageStorageObjectType.SqlScript :
					UnlockPackageElements(packageElementsInfo, SourceControlPathUtilities.GetSqlScriptVirtualPath);
					break;
				case PackageStorageObjectType.SchemaData:
					UnlockPackageElements(packageElementsInfo, SourceControlPathUtilities.GetSchemaDataVirtualPath);
					break;
				default:
					throw new UnsupportedTypeException(elementsType.ToString());
			}
		}

		/// <summary>
		/// Returns whether the element is blocked by another user.
		/// </summary>
		/// <param name="packageName">Package name.</param>
		/// <param name="elementName">Element name.</param>
		/// <param name="elementType">Element type.</param>
		/// <returns>Items are blocked by another user.</returns>
		/// <exception cref="ArgumentException">The exception that is thrown when argument is null.</exception>
		public bool GetIsPackageElementHasForeignLock(string packageName, string elementName,
			PackageStorageObjectType elementType) {
			ValidateUtilities.CheckArgumentNullOrEmpty(packageName, "packageName");
			ValidateUtilities.CheckArgumentNullOrEmpty(elementName, "elementName");
			// If the element is not under version control it cannot carry another user's lock, so
			// false is returned.
			var packageElementPath = SourceControlPathUtilities.GetPackageElementPath(_packageCopyPath, packageName,
				elementName, elementType);
			if (!GetPathExistsInVersionControlSystem(packageElementPath)) {
				return false;
			}
			return _sourceControlManager.GetIsPackageElementHasForeignLock(packageElementPath);
		}

		/// <summary>
		/// Returns whether the package is blocked by another user.
		/// </summary>
		/// <param name="packageName">Package name.</param>
		/// <returns>Package are blocked by another user.</returns>
		/// <exception cref="ArgumentException">The exception that is thrown when argument is null.</exception>
		public bool GetIsPackageHasForeignLock(string packageName) {
			ValidateUtilities.CheckArgumentNullOrEmpty(packageName, "packageName");
			// A package's foreign lock is judged only by its descriptor file, not by the files of
			// its elements.
			var descriptorPath = SourceControlPathUtilities.GetPackageDescriptorPath(_packageCopyPath, packageName);
			if (!GetPathExistsInVersionControlSystem(descriptorPath)) {
				return false;
			}
			return _sourceControlManager.GetIsLockedByOtherUser(descriptorPath);
		}

		/// <summary>
		/// Try lock packages elements of all types in version control system.
		/// </summary>
		/// <param name="packageElementsInfo">Package elements name colection.</param>
		/// <param name="message">Error message.</param>
		/// <returns>Result of blocking.</returns>
		/// <exception cref="ArgumentException">The exception that is thrown when argument is null.</exception>
		public bool TryLockPackageElements(IEnumerable<PackageElementInfo> packageElementsInfo, out string message) {
			// Only null is rejected; an empty collection passes through and returns true with an
			// empty message.
			ValidateUtilities.CheckArgumentNull(packageElementsInfo, "packageElementsInfo");
			return TryLockAllTypesPackageElements(packageElementsInfo, out message);
		}

		#endregion
	}
}
