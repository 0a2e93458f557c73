/*
 * Extends the file provider so that package content comes from a remote repository. Before a read,
 * the package's "<name>.gz" archive is downloaded into the storage directory and unpacked, and
 * then the base class reads the unpacked files. Every override calls UnzipPackage first, and a
 * per-instance set of package names ensures each package is fetched only once per instance.
 * Preparing a package deletes any existing package folder and archive first, so local content is
 * replaced rather than merged.
 */
namespace DorraVex.Core.Packages {
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Net;
	using DorraVex.Common;
	using DorraVex.Common.IO;
	using DorraVex.Core.DesignMode;

	[DorraVexObsolete("7.11.3 | Class is not in use and will be removed in upcoming builds")]
	public class PackageContentRepositoryProvider : PackageContentFileProvider {
		#region Constructors: Private

		/// <exception cref="ArgumentNullException"><paramref name="repositoryUri" /> is a null reference</exception>
		internal PackageContentRepositoryProvider(string storageDirectoryPath, Uri repositoryUri,
			ISchemaContentReader schemaContentReader, IFileContentProvider fileContentProvider) : base(storageDirectoryPath, schemaContentReader, fileContentProvider) {
			// A trailing slash is added so that new Uri(base, name) appends the archive name
			// instead of replacing the last path segment; without it, a base ending in "repo"
			// would have "repo" replaced by "Pkg.gz".
			string uri = repositoryUri.ToString();
			_repositoryUri = uri.EndsWith("/") ? repositoryUri : new Uri(uri + "/");
		}
		#endregion

		#region Constructors: Public
		/// <exception cref="ArgumentNullException"><paramref name="repositoryUri" /> is a null reference</exception>
		public PackageContentRepositoryProvider(string storageDirectoryPath, Uri repositoryUri)
		: this(
			storageDirectoryPath,
			repositoryUri,
			 (ISchemaContentReader)null,
			new FileContentProvider(
				FileDesignModePathBuilder.GetWorkspacePackagesPath(),
				new DirectoryInfoFactory())) {
		}
		#endregion
		#region Fields: Private

		/// <summary>
		/// Always ends with "/" after construction.
		/// </summary>
		private readonly Uri _repositoryUri;
		/// <summary>
		/// Names of packages already unpacked by this instance. The value is always true; only the
		/// presence of the key matters.
		/// </summary>
		private readonly Dictionary<string, bool> _packages = new Dictionary<string, bool>();

		#endregion
		#region Methods: Private

		private string GetPackageDirectoryPath(string packageName) {
			return Path.Combine(StorageDirectoryPath, packageName);
		}

		private string GetPackageZipFileName(string packageName) {
			return packageName + ".gz";
		}

		private void UnzipPackage(Package package) {
			UnzipPackage(package.Name);
		}

		/// <summary>
		/// The package is marked only after the download and unpacking succeed, so a failed attempt
		/// is retried on the next call.
		/// </summary>
		private void UnzipPackage(string packageName) {
			if (_packages.ContainsKey(packageName)) {
				return;
			}
			string packageZipFilePath = Path.Combine(StorageDirectoryPath, GetPackageZipFileName(packageName));
			PreparePackageDirectory(packageName, packageZipFilePath);
			CompressionUtilities.UnzipDirectory(packageZipFilePath, false);
			_packages[packageName] = true;
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// If the storage folder is missing, it is created and there is nothing to clear. Otherwise
		/// a stale package folder and archive are removed so the download starts clean. A download
		/// failure is rethrown with a localized message containing the URI and the storage path.
		/// </summary>
		protected virtual void PreparePackageDirectory(string package, string packageZipFilePath) {
			string packageDirectoryPath = GetPackageDirectoryPath(package);
			if (!Directory.Exists(StorageDirectoryPath)) {
				Directory.CreateDirectory(StorageDirectoryPath);
			} else {
				if (Directory.Exists(packageDirectoryPath)) {
					Directory.Delete(packageDirectoryPath, true);
				}
				if (File.Exists(packageZipFilePath)) {
					File.Delete(packageZipFilePath);
				}
			}
			Uri uri = new Uri(_repositoryUri, GetPackageZipFileName(package));
			try {
				using (WebClient client = new WebClient()) {
					client.DownloadFile(uri, packageZipFilePath);
				}
			} catch (Exception exception) {
				throw new Exception(String.Format(new LocalizableString("DorraVex.Core",
					"PackageContentRepositoryProvider.Exception.DownloadPackageFile"), uri, StorageDirectoryPath), exception);
			}
		}
		#endregion
		#region Methods: Public

		/// <summary>
		/// Each override unpacks the package before delegating, because the base class reads only
		/// from the local storage directory.
		/// </summary>
		public override Stream GetSchemaMetaData(Package package, SchemaDescriptor schema) {
			UnzipPackage(package);
			return base.GetSchemaMetaData(package, schema);
		}

		public override IDictionary<string, Stream> GetSchemaStreamValues(Package package, SchemaDescriptor schema) {
			UnzipPackage(package);
			return base.GetSchemaStreamValues(package, schema);
		}

		public override Stream GetPackageSchemaData(Package package, PackageSchemaDataDescriptor dataDescriptor) {
			UnzipPackage(package);
			return base.GetPackageSchemaData(package, dataDescriptor);
		}

		public override Stream GetPackageSchemaDataFilter(Package package, PackageSchemaDataDescriptor dataDescriptor) {
			UnzipPackage(package);
			return base.GetPackageSchemaDataFilter(package, dataDescriptor);
		}

		public override IDictionary<string, IDictionary<string, byte[]>> GetCoreResources(Package package) {
			UnzipPackage(package);
			return base.GetCoreResources(package);
		}

		public override IDictionary<string, IDictionary<string, byte[]>> GetPackageResources(Package package) {
			UnzipPackage(package);
			return base.GetPackageResources(package);
		}

		public override byte[] GetCoreResource(Package package, string managerName, string cultureName) {
			UnzipPackage(package);
			return base.GetCoreResource(package, managerName, cultureName);
		}

		/// <summary>
		/// Uses the name overload because this method receives only a package name.
		/// </summary>
		public override byte[] GetSchemaResource(string packageName, string schemaName, string cultureName, string managerName) {
			UnzipPackage(packageName);
			return base.GetSchemaResource(packageName, schemaName, cultureName, managerName);
		}

		public override Stream GetReferenceAssembly(Package package, AssemblyDescriptor assembly) {
			UnzipPackage(package);
			return base.GetReferenceAssembly(package, assembly);
		}

		public override Stream GetSqlScript(Package package, SqlScriptDescriptor sqlScript) {
			UnzipPackage(package);
			return base.GetSqlScript(package, sqlScript);
		}

		public override IDictionary<string, string> GetSchemaProperties(Package package, SchemaDescriptor schema) {
			UnzipPackage(package);
			return base.GetSchemaProperties(package, schema);
		}

		/// <summary>
		/// Schema source reads also unpack first, even though they go through SchemaContentReader
		/// rather than the package paths.
		/// </summary>
		public override Stream GetSchemaCs(Package package, SchemaDescriptor schema) {
            UnzipPackage(package);
            return base.GetSchemaCs(package, schema);
        }

        public override Stream GetSchemaJs(Package package, SchemaDescriptor schema) {
            UnzipPackage(package);
            return base.GetSchemaJs(package, schema);
        }

        public override Stream GetSchemaLess(Package package, SchemaDescriptor schema) {
            UnzipPackage(package);
            return base.GetSchemaLess(package, schema);
        }

		#endregion
	}
}
