/*
 * Adds a gzip repository step to file-based package storage. Before the base load runs, every .gz
 * file in the repository's local directory except the manifest is downloaded into the storage
 * directory and unpacked there. Saving goes the other way: after a successful base save, each
 * package's directory is zipped. Downloads use a lazily created web client that is disposed and
 * dropped after every file.
 */
namespace DorraVex.Core.Packages
{
	using System;
	using System.IO;
	using DorraVex.Common;

	/// <summary>
	/// Provide interaction between Configuration service and package repository,
	/// stored in the file system, file storage.
	/// </summary>
	/// <seealso cref="IPackageStorage"/>
	public class PackageZipFileStorage : PackageFileStorage
	{

		#region Constants: Privat

		/// <summary>
		/// Compared case-insensitively against repository file names, so the manifest is never
		/// downloaded or unpacked as a package.
		/// </summary>
		private const string ManifestPackageName = "Manifest.gz";
		private const string GzipFileExtension = "*.gz";

		#endregion

		#region Fields: Private

		private readonly Uri _repositoryUri;
		private IWebClient _webClient;


		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="PackageZipFileStorage"/> class.
		/// </summary>
		/// <param name="storageDirectoryPath">Path to the local package directory.</param>
		/// <param name="repositoryUri">Path to the package distribution.</param>
		public PackageZipFileStorage(string storageDirectoryPath, Uri repositoryUri)
			: base (storageDirectoryPath) {
			var uriString = repositoryUri.ToString();
			_repositoryUri = new Uri(uriString + "/");
		}

		#endregion

		#region Properties: Internal

		/// <summary>
		/// Created on first read when nothing is assigned. An assigned client serves only the next
		/// download, because DownloadZipPackage disposes it and clears the field afterwards.
		/// </summary>
		internal IWebClient WebClient {
			get {
				if (_webClient == null) {
					_webClient = new PackageWebClient();
				}
				return _webClient;
			}
			set {
				_webClient = value;
			}
		}

		#endregion
		#region Methods: Private

		private void CreateStorageDirectoryIfNotExists() {
			var storageDirectory = new DirectoryInfo(StorageDirectoryPath);
			if (storageDirectory.Exists) {
				return;
			}
			PackagesLog.Logger.InfoFormat((string)new LocalizableString(ResourceManagerName, "PackageZipFileStorage.Messages.CreatingStorageDirectoryMessage"), StorageDirectoryPath);
			storageDirectory.Create();
		}

		private void DownloadZipPackage(string packageFileName, string destination) {
			var packageUri = new Uri(_repositoryUri, packageFileName);
			PackagesLog.Logger.InfoFormat((string)new LocalizableString(ResourceManagerName, "PackageZipFileStorage.Messages.FileDownloadingMessage"), packageFileName);
			try {
				WebClient.DownloadFile(packageUri, destination);
			} catch (Exception e) {
				// Any download failure surfaces as FileNotFoundException with the original as its
				// inner exception, and it ends the load loop for the remaining packages.
				throw new FileNotFoundException(string.Format((string)new LocalizableString(ResourceManagerName, "PackageContentRepositoryProvider.Exception.DownloadPackageFile"),
					packageUri, StorageDirectoryPath), e);
			} finally {
				WebClient.Dispose();
				WebClient = null;
			}
		}

		private void UnpackZip(string packageZipFilePath) {
			PackagesLog.Logger.InfoFormat((string)new LocalizableString(ResourceManagerName, "PackageZipFileStorage.Messages.UnzippingMessage"), packageZipFilePath);
			var unzippedDirectory = CompressionUtilities.UnzipDirectory(packageZipFilePath, false);
			// An unzip that yields no directory is only logged, and UnZipPackages carries on with
			// the next file.
			if (StringUtilities.IsNullOrEmpty(unzippedDirectory)) {
				PackagesLog.Logger.ErrorFormat((string)new LocalizableString(ResourceManagerName, "PackageZipFileStorage.Messages.UnableToUnzipMessage"), packageZipFilePath);
				return;
			}
			PackagesLog.Logger.InfoFormat((string)new LocalizableString(ResourceManagerName, "PackageZipFileStorage.Messages.UnzippedMessage"), packageZipFilePath, unzippedDirectory);
		}

		private FileInfo[] GetZipFilesFromRepositoryDirectory() {
			// The repository is listed as a local directory through the URI's LocalPath, while the
			// files themselves are then fetched through the web client.
			var directoryInfo = new DirectoryInfo(_repositoryUri.LocalPath);
			if (!directoryInfo.Exists) {
				string errorMessage = string.Format((string)new LocalizableString(ResourceManagerName, "PackageZipFileStorage.Messages.RepositoryDirectoryNotExistsMessage"), _repositoryUri.LocalPath);
				PackagesLog.Logger.Error(errorMessage);
				// A missing repository directory yields an empty list, so loading goes on with
				// nothing unpacked rather than failing.
				return Array.Empty<FileInfo>();
			}
			var files = directoryInfo.GetFiles(GzipFileExtension);
			if (files.Length < 1) {
				PackagesLog.Logger.InfoFormat((string)new LocalizableString(ResourceManagerName, "PackageZipFileStorage.Messages.NoFileWithExtensionFoundInDirectoryMessage"), GzipFileExtension, _repositoryUri.LocalPath);
			}
			return files;
		}

		private void UnZipPackages() {
			LogInfoOperationStart("UnZipPackages");
			// The storage directory must exist before downloads write into it.
			CreateStorageDirectoryIfNotExists();
			foreach (var packageFile in GetZipFilesFromRepositoryDirectory()) {
				if (packageFile.Name.Equals(ManifestPackageName, StringComparison.InvariantCultureIgnoreCase)) {
					PackagesLog.Logger.InfoFormat((string)new LocalizableString(ResourceManagerName, "PackageZipFileStorage.Messages.SkippedManifestMessage"), packageFile.Name);
					continue;
				}
				var destination = Path.Combine(StorageDirectoryPath, packageFile.Name);
				DownloadZipPackage(packageFile.Name, destination);
				UnpackZip(destination);
			}
			LogInfoOperationEnd("UnZipPackages");
		}
		#endregion

		#region Methods: Protected

		/// <inheritdoc cref="PackageStorage.Load"/>
		protected override void LoadInternal() {
			// Packages are unpacked first so that the base load finds their extracted contents in
			// the storage directory.
			UnZipPackages();
			base.LoadInternal();
		}


		/// <inheritdoc cref="PackageStorage.ReadProperties"/>
		protected override bool ReadProperties(DataReader reader, Package package) {
			if (base.ReadProperties(reader, package)) {
				return true;
			}
			var currentName = reader.CurrentName;
			// Entries named after the four content directories are accepted as handled without
			// reading anything from them. Any other name the base did not handle returns false.
			if (currentName == AssembliesDirectoryName || currentName == SqlScriptsDirectoryName
					|| currentName == SchemasDirectoryName || currentName == DataDirectoryName) {
				return true;
			}
			return false;
		}

		protected internal override SysPackageInstallType GetPackageInstallType() {
			return SysPackageInstallType.Zip;
		}

		public override bool Save(IPackageContentProvider packageContentProvider) {
			bool result = base.Save(packageContentProvider);
			// Zipping happens only after a successful base save, and only for packages whose
			// directory exists on disk.
			if (result) {
				foreach (var package in Packages) {
					var packageDirectoryPath = GetPackageDirectoryPath(package.Name);
					if (Directory.Exists(packageDirectoryPath)) {
						CompressionUtilities.ZipDirectory(packageDirectoryPath, true);
					}
				}
			}
			return result;
		}
		#endregion
	}
} 
