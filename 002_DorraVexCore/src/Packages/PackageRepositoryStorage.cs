/*
 * Keeps packages in a local directory that mirrors a remote repository, whose manifest is a
 * gzip-compressed JSON list of packages with their schema, assembly, SQL script and data
 * collections. Loading wipes and recreates the storage directory and downloads the manifest into
 * it with WebClient. It then reads each package entry, tags it as a repository install and adds
 * it, and only after that runs SpecifyDependencies. Saving lets the base storage save first, zips
 * each existing package directory and removes its source, then writes a new manifest holding only
 * modified packages and items. The Write and ReadProperties overrides extend base serialization
 * with the four nested collections under shared names.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using DorraVex.Common;

namespace DorraVex.Core.Packages
{
	/// <summary>
	/// Provides methods to save and retrieve <see cref="Package"/> from file repository.
	/// </summary>
	public class PackageRepositoryStorage: PackageFileStorage
	{

		#region Constants: Private

		/// <summary>
		/// These collection names are the JSON keys in the manifest, and ReadProperties switches on
		/// the same constants, so changing one makes manifests written with the old name
		/// unreadable.
		/// </summary>
		private const string PackagesListName = "Packages";
		private const string PackageReferenceAssembliesListName = "Assemblies";
		private const string PackageSqlScriptsListName = "SqlScripts";
		private const string PackageSchemasListName = "Schemas";
		private const string PackageDataListName = "Data";

		#endregion

		#region Constants: Internal

		/// <summary>
		/// GetManifestFileName appends ".gz" to this base name, and the result names both the local
		/// file and the remote file.
		/// </summary>
		internal const string ManifestFileName = "Manifest";

		#endregion

		#region Fields: Private

		/// <summary>
		/// The repository base address always ends with a slash, so new Uri(base, relative)
		/// resolves the manifest name inside it.
		/// </summary>
		private Uri _repositoryUri;

		#endregion

		#region Constructors: Public

		public PackageRepositoryStorage(string storageDirectoryPath, Uri repositoryUri)
			: base(storageDirectoryPath) {
			string repositoryAddress = repositoryUri.ToString();
			// Without the trailing slash, a base path ending in a segment such as "repo" would
			// have that segment replaced by "Manifest.gz" when resolved, pointing one level too
			// high.
			_repositoryUri = repositoryAddress.EndsWith("/") ? repositoryUri : new Uri(repositoryAddress + "/");
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Unmodified packages are skipped, so the manifest lists only packages whose IsModified
		/// flag is set. Any previous manifest file is deleted before the new one is written.
		/// </summary>
		private void SaveManifest() {

			string filePath = GetManifestFilePath();
			if(System.IO.File.Exists(filePath)) {
				System.IO.File.Delete(filePath);
			}
			using(var fileStream = new FileStream(filePath, FileMode.Create))
			using(var gZipStream = new GZipStream(fileStream, CompressionMode.Compress))
			using(var dataWriter = new JsonDataWriter(DataWriterSettings, gZipStream)) {
				dataWriter.WriteStartCollection(PackagesListName);
				foreach(var package in Packages) {
					if(!package.IsModified) {
						continue;
					}
					dataWriter.WriteStartObject();
					Write(dataWriter, package);
					dataWriter.WriteFinishObject();
				}
				dataWriter.WriteFinishCollection();
			}
		}

		/// <summary>
		/// Only modified schema descriptors are written. The collection is still opened and closed
		/// when none qualify, so the reader finds an empty list rather than a missing one.
		/// </summary>
		private void WritePackageSchemas(DataWriter writer, Package package) {
			writer.WriteStartCollection(PackageSchemasListName);
			foreach(SchemaDescriptor schemaDescriptor in package.Schemas) {
				if(!schemaDescriptor.IsModified) {
					continue;
				}
				writer.WriteStartObject();
				Write(writer, schemaDescriptor);
				writer.WriteFinishObject();
			}
			writer.WriteFinishCollection();
		}

		/// <summary>
		/// Reference assemblies follow the same rule: only modified ones are written, inside a
		/// collection that is always emitted.
		/// </summary>
		private void WritePackageAssemblies(DataWriter writer, Package package) {
			writer.WriteStartCollection(PackageReferenceAssembliesListName);
			foreach(AssemblyDescriptor assemblyDescriptor in package.ReferenceAssemblies) {
				if(!assemblyDescriptor.IsModified) {
					continue;
				}
				writer.WriteStartObject();
				Write(writer, assemblyDescriptor);
				writer.WriteFinishObject();
			}
			writer.WriteFinishCollection();
		}

		/// <summary>
		/// SQL script descriptors are filtered by IsModified in the same way as schemas and
		/// assemblies.
		/// </summary>
		private void WritePackageSqlScripts(DataWriter writer, Package package) {
			writer.WriteStartCollection(PackageSqlScriptsListName);
			foreach(SqlScriptDescriptor sqlScriptDescriptor in package.SqlScripts) {
				if(!sqlScriptDescriptor.IsModified) {
					continue;
				}
				writer.WriteStartObject();
				Write(writer, sqlScriptDescriptor);
				writer.WriteFinishObject();
			}
			writer.WriteFinishCollection();
		}

		/// <summary>
		/// Package data descriptors are written only when modified, under the "Data" key.
		/// </summary>
		private void WritePackageData(DataWriter writer, Package package) {
			writer.WriteStartCollection(PackageDataListName);
			foreach(PackageSchemaDataDescriptor packageSchemaDataDescriptor in package.PackageData) {
				if(!packageSchemaDataDescriptor.IsModified) {
					continue;
				}
				writer.WriteStartObject();
				Write(writer, packageSchemaDataDescriptor);
				writer.WriteFinishObject();
			}
			writer.WriteFinishCollection();
		}

		/// <summary>
		/// DownloadManifest replaces the whole storage directory before the local file is opened,
		/// so a manifest saved earlier is overwritten by the remote copy. The reader steps into the
		/// root collection and builds one Package per item, and ReadProperties below handles the
		/// nested collections.
		/// </summary>
		private void LoadManifest() {
			DownloadManifest();
			string packageFilePath = GetManifestFilePath();
			CheckFileExist(packageFilePath, true);
			using(var fileStream =
				new FileStream(packageFilePath, FileMode.Open, FileAccess.Read, FileShare.None))
			using(var gZipStream = new GZipStream(fileStream, CompressionMode.Decompress))
			using(var reader = new JsonDataReader(gZipStream)) {
				reader.Read();
				reader.ReadInto();
				while(reader.ReadNextCollectionItem()) {
					var package = new Package();
					Read(reader, package);
					package.InstallType = SysPackageInstallType.Repository;
					Add(package);
				}
				reader.ReadOut();
			}
		}

		/// <summary>
		/// Each nested reader steps into its collection and builds one descriptor per item. It
		/// attaches the descriptor through the matching Add method, and ReadOut then returns the
		/// reader to the package level so the next property can be read.
		/// </summary>
		private void ReadPackageSchemas(DataReader reader, Package package) {
			reader.ReadInto();
			while(reader.ReadNextCollectionItem()) {
				var schemaDescriptor = new SchemaDescriptor();
				Read(reader, schemaDescriptor);
				package.AddSchema(schemaDescriptor);
			}
			reader.ReadOut();
		}

		private void ReadPackageAssemblies(DataReader reader, Package package) {
			reader.ReadInto();
			while(reader.ReadNextCollectionItem()) {
				var assemblyDescriptor = new AssemblyDescriptor();
				Read(reader, assemblyDescriptor);
				package.AddReferenceAssembly(assemblyDescriptor);
			}
			reader.ReadOut();
		}

		private void ReadPackageSqlScripts(DataReader reader, Package package) {
			reader.ReadInto();
			while(reader.ReadNextCollectionItem()) {
				var sqlScriptDescriptor = new SqlScriptDescriptor();
				Read(reader, sqlScriptDescriptor);
				package.AddSqlScript(sqlScriptDescriptor);
			}
			reader.ReadOut();
		}

		private void ReadPackageData(DataReader reader, Package package) {
			reader.ReadInto();
			while(reader.ReadNextCollectionItem()) {
				var packageDataDescriptor = new PackageSchemaDataDescriptor();
				Read(reader, packageDataDescriptor);
				package.AddPackageSchemaData(packageDataDescriptor);
			}
			reader.ReadOut();
		}

		private string GetManifestFileName() {
			return ManifestFileName + ".gz";
		}

		private string GetManifestFilePath() {
			return Path.Combine(StorageDirectoryPath, GetManifestFileName());
		}

		#endregion

		#region Methods: Protected

		/// <inheritdoc />
		protected override void LoadInternal() {
			// SpecifyDependencies runs only after every package from the manifest has been added.
			LoadManifest();
			SpecifyDependencies();
		}

		/// <inheritdoc />
		protected override void Write(DataWriter writer, Package package) {
			// The base properties are written first, then the four collections. ReadProperties
			// matches them by name, so their order does not matter when reading.
			base.Write(writer, package);
			WritePackageSchemas(writer, package);
			WritePackageAssemblies(writer, package);
			WritePackageSqlScripts(writer, package);
			WritePackageData(writer, package);
		}

		/// <inheritdoc />
		protected override bool ReadProperties(DataReader reader, Package package) {
			// Base properties get the first chance. Returning false for an unknown name leaves
			// that property to the caller.
			if(base.ReadProperties(reader, package)) {
				return true;
			}
			switch(reader.CurrentName) {
				case PackageReferenceAssembliesListName:
					ReadPackageAssemblies(reader, package);
					break;
				case PackageSqlScriptsListName:
					ReadPackageSqlScripts(reader, package);
					break;
				case PackageSchemasListName:
					ReadPackageSchemas(reader, package);
					break;
				case PackageDataListName:
					ReadPackageData(reader, package);
					break;
				default:
					return false;
			}
			return true;
		}

		/// <summary>
		/// This method is virtual so a derived storage can obtain the manifest another way. It
		/// deletes the storage directory with all its contents, or a file at that path, before
		/// recreating it, so local content from earlier loads is lost. A failed download is
		/// rethrown with a localized message naming the manifest URI and the target directory, with
		/// the original exception kept as the inner one.
		/// </summary>
		protected virtual void DownloadManifest() {
			if(Directory.Exists(StorageDirectoryPath)) {
				Directory.Delete(StorageDirectoryPath, true);
			}
			if(System.IO.File.Exists(StorageDirectoryPath)) {
				System.IO.File.Delete(StorageDirectoryPath);
			}
			Directory.CreateDirectory(StorageDirectoryPath);
			var manifestUri = new Uri(_repositoryUri, GetManifestFileName());
			try {
				using(var webClient = new WebClient()) {
					webClient.DownloadFile(manifestUri, GetManifestFilePath());
				}
			}
			catch(Exception e) {
				throw new Exception(string.Format(
					new LocalizableString(ResourceManagerName, "RepositoryPackageStorage.Exception.DownloadManifestFile"),
						manifestUri, StorageDirectoryPath), e);
			}
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public override IPackageContentProvider GetPackageContentProvider() {
			// The content provider works on the same local directory and repository address as
			// this storage.
			return new PackageContentRepositoryProvider(StorageDirectoryPath, _repositoryUri);
		}

		/// <inheritdoc />
		public override bool Save(IPackageContentProvider packageContentProvider) {
			// Archives and the manifest are produced only when the base save succeeds, and a
			// package with no directory on disk is left alone. The manifest is written last, after
			// every existing directory has been zipped.
			bool saved = base.Save(packageContentProvider);
			if(saved) {
				foreach(var package in Packages) {
					string packageDirectory = GetPackageDirectoryPath(package.Name);
					if(Directory.Exists(packageDirectory)) {
						CompressionUtilities.ZipDirectory(packageDirectory, deleteSource: true);
					}
				}
				SaveManifest();
			}
			return saved;
		}

		#endregion

	}
}
