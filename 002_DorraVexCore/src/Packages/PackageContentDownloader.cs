namespace DorraVex.Core.Packages
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core.DesignMode;

	#region Class: PackageContentDownloader

	/// <summary>
	/// Writes the sources and reference assemblies of packages from a content provider to files,
	/// each package in a folder of its own.
	/// </summary>
	internal class PackageContentDownloader : IPackageContentDownloader
	{

		#region Constants: Private

		private const string EntitySchemaManagerName = "EntitySchemaManager";

		#endregion

		#region Fields: Private

		private readonly IPackageContentProvider _contentProvider;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Creates the downloader of the content of <paramref name="contentProvider"/>.
		/// </summary>
		public PackageContentDownloader(IPackageContentProvider contentProvider) {
			ValidateUtilities.CheckArgumentNull(contentProvider, nameof(contentProvider));
			_contentProvider = contentProvider;
		}

		#endregion

		#region Events: Public

		/// <summary>
		/// Occurs after an item is written to a file.
		/// </summary>
		public event EventHandler<ItemDownloadedEventArgs> ItemDownloaded;

		/// <summary>
		/// Occurs before an item is written to a file; a handler may cancel it.
		/// </summary>
		public event EventHandler<BeforeItemDownloadEventArgs> BeforeItemDownload;

		#endregion

		#region Methods: Private

		private bool GetCanDownload(Package package, Descriptor item, string sourceName) {
			var args = new BeforeItemDownloadEventArgs {
				Package = package,
				Item = item,
				SourceName = sourceName
			};
			BeforeItemDownload?.Invoke(this, args);
			return !args.Cancel;
		}

		private void OnItemDownloaded(string path, PackageContentItemType itemType) {
			ItemDownloaded?.Invoke(this, new ItemDownloadedEventArgs {
				DownloadedItemPath = path,
				ItemType = itemType
			});
		}

		private static void WriteFile(string path, Action<Stream> write) {
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (var fileStream = new FileStream(path, FileMode.Create, FileAccess.Write)) {
				write(fileStream);
			}
		}

		private IEnumerable<string> DownloadSources(Package package, string downloadPath,
				Func<SchemaDescriptor, bool> schemaPredicate) {
			var paths = new List<string>();
			foreach (KeyValuePair<string, string> source in _contentProvider.GetSchemasSources(package)) {
				string schemaName = Path.GetFileNameWithoutExtension(source.Key);
				SchemaDescriptor schema = package.Schemas.FirstOrDefault(item => item.OriginalName == schemaName);
				if (schema != null && !schemaPredicate(schema)) {
					continue;
				}
				if (GetCanDownload(package, schema, source.Key)) {
					paths.Add(DownloadSource(package, downloadPath, source.Key, source.Value));
				}
			}
			return paths;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the path of the source file <paramref name="fileName"/> of <paramref name="package"/>
		/// under <paramref name="downloadPath"/>.
		/// </summary>
		public static string GetSourceFileDownloadPath(string downloadPath, Package package, string fileName) {
			return Path.Combine(downloadPath, package.Name, fileName);
		}

		/// <summary>
		/// Returns the path of the assembly file <paramref name="fileName"/> of <paramref name="package"/>
		/// under <paramref name="downloadPath"/>.
		/// </summary>
		public static string GetAssemblyFileDownloadPath(string downloadPath, Package package, string fileName) {
			return Path.Combine(downloadPath, package.Name, fileName);
		}

		/// <summary>
		/// Writes the reference assemblies of <paramref name="package"/> under <paramref name="downloadPath"/>.
		/// </summary>
		/// <returns>Paths of the written files.</returns>
		public IEnumerable<string> DownloadAssemblies(Package package, string downloadPath) {
			var paths = new List<string>();
			foreach (AssemblyDescriptor assembly in package.ReferenceAssemblies) {
				if (!GetCanDownload(package, assembly, assembly.Name)) {
					continue;
				}
				string path = GetAssemblyFileDownloadPath(downloadPath, package, assembly.Name);
				using (Stream content = _contentProvider.GetReferenceAssembly(package, assembly)) {
					WriteFile(path, fileStream => content?.CopyTo(fileStream));
				}
				paths.Add(path);
				OnItemDownloaded(path, PackageContentItemType.Assembly);
			}
			return paths;
		}

		/// <summary>
		/// Writes the reference assemblies of <paramref name="packages"/> under the workspace external
		/// assemblies folder.
		/// </summary>
		/// <returns>Paths of the written files.</returns>
		public IEnumerable<string> DownloadAssemblies(IEnumerable<Package> packages) {
			string downloadPath = FileDesignModePathBuilder.GetWorkspaceExternalAssembliesPath();
			return packages.SelectMany(package => DownloadAssemblies(package, downloadPath)).ToList();
		}

		/// <summary>
		/// Writes the schema sources of <paramref name="package"/> under <paramref name="downloadPath"/>.
		/// </summary>
		/// <returns>Paths of the written files.</returns>
		public IEnumerable<string> DownloadSources(Package package, string downloadPath) {
			return DownloadSources(package, downloadPath, schema => true);
		}

		/// <summary>
		/// Writes the schema sources of <paramref name="packages"/> under the workspace autogenerated
		/// sources folder.
		/// </summary>
		/// <returns>Paths of the written files.</returns>
		public IEnumerable<string> DownloadSources(IEnumerable<Package> packages) {
			string downloadPath = FileDesignModePathBuilder.GetWorkspaceAutogeneratedSourcesPath();
			return packages.SelectMany(package => DownloadSources(package, downloadPath)).ToList();
		}

		/// <summary>
		/// Writes the source <paramref name="sourceContent"/> named <paramref name="sourceName"/> of
		/// <paramref name="package"/> under <paramref name="downloadPath"/>.
		/// </summary>
		/// <returns>Path of the written file.</returns>
		public string DownloadSource(Package package, string downloadPath, string sourceName, string sourceContent) {
			string path = GetSourceFileDownloadPath(downloadPath, package, sourceName);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, sourceContent ?? string.Empty);
			OnItemDownloaded(path, PackageContentItemType.Source);
			return path;
		}

		/// <summary>
		/// Writes the sources of the entity schemas of <paramref name="package"/> under
		/// <paramref name="downloadPath"/>.
		/// </summary>
		/// <returns>Paths of the written files.</returns>
		public IEnumerable<string> DownloadODataSources(Package package, string downloadPath) {
			return DownloadSources(package, downloadPath, schema => schema.ManagerName == EntitySchemaManagerName);
		}

		#endregion

	}

	#endregion

}
