/*
 * Writes a package's core and schema resources to files under the Resources folder of its
 * directory. Save writes core resources first and schema resources second. Each kind uses the
 * package's descriptors when there are any; otherwise it falls back to a dictionary from the
 * content provider that maps a manager or folder name to cultures and bytes. Core files are named
 * manager.culture.xml in Resources, while each schema resource gets its own subfolder. When a
 * source control client is given and the target schema folder is missing, an existing folder under
 * an old or manager-less name is moved into place through the client instead of a new folder being
 * created. File and directory access goes through wrappers created lazily from IOFactory.
 */
namespace DorraVex.Core.Packages
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Runtime.CompilerServices;
	using global::Common.Logging;
	using DorraVex.Common;
	using DorraVex.Common.IO;
	using DorraVex.Core;
	using DorraVex.Core.DesignMode;
	using DorraVex.IO;
	using System.Linq;

	/// <summary>
	/// Пакет, хранимый на файловой системе.
	/// </summary>
	internal class PackageFileResourcesStorage : PackageResourcesStorage
	{
		#region Fields: Private

		private readonly ILog _log = LogManager.GetLogger<PackageFileResourcesStorage>();

		private readonly string _packageDirectoryPath;
		private readonly Package _package;
		private readonly IPackageContentProvider _contentProvider;
		/// <summary>
		/// Optional. When it is null, missing schema resource folders are always created fresh and
		/// never moved from another name.
		/// </summary>
		private readonly ISourceControlClient _svnClient;

		/// <summary>
		/// These four fields are filled on first use by the properties below; the I/O wrappers come
		/// from IOFactory.Instance at that moment.
		/// </summary>
		private IResourceNameParser _resourceNameParser;
		private IDirectory _directoryWrapper;
		private IFile _fileWrapper;
		private IFileStream _fileStreamWrapper;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Инициализация экземпляра класса <see cref="PackageFileResourcesStorage"/>.
		/// </summary>
		/// <param name="packageDirectoryPath">Путь к пакету.</param>
		/// <param name="package">Пакет, получаемый из хранилища.</param>
		/// <param name="contentProvider">Поставщик содержимого ресурсов.</param>
		/// <param name="svnClient">Клиент системы контроля версий. Если null, переименование
		/// файла не выполняется. Значение по умолчанию - null.</param>
		public PackageFileResourcesStorage(string packageDirectoryPath, Package package,
			IPackageContentProvider contentProvider, ISourceControlClient svnClient = null) {
			_packageDirectoryPath = packageDirectoryPath;
			_package = package;
			_contentProvider = contentProvider;

			_svnClient = svnClient;
		}

		#endregion

		#region Properties: Private

		private IResourceNameParser ResourceNameParser =>
			 _resourceNameParser ?? (_resourceNameParser = new ResourceNameParser());

		private bool IsSvnClientNotEmpty => _svnClient != null;

		#region Properties: Private : services
		private IDirectory DirectoryWrapper => _directoryWrapper ?? (_directoryWrapper =
			IOFactory.Instance.GetDirectoryWrapper());

		private IFile FileWrapper => _fileWrapper ?? (_fileWrapper =
			IOFactory.Instance.GetFileWrapper());

		private IFileStream FileStreamWrapper => _fileStreamWrapper ?? (_fileStreamWrapper =
			IOFactory.Instance.GetFileStreamWrapper());

		#endregion

		#endregion

		#region Methods: Private

		private void SaveToFile(string filePath, Stream sourceStream) {
			// FileMode.Create replaces any existing file at the path, and FileShare.Read lets
			// others read it while it is being written. The source is rewound to position 0 so
			// that writing starts from its beginning.
			using (Stream destinationStream = FileStreamWrapper.Create(
				filePath, FileMode.Create, FileAccess.Write, FileShare.Read)) {
				sourceStream.Position = 0;
				sourceStream.Write(destinationStream);
				destinationStream.Flush();
			}
		}

		[DebuggerStepThrough]
		private void LogOperationStart([CallerMemberName] string operation = "") {
			// CallerMemberName fills in the calling method's name, so Save logs "-->
			// PackageFileResourcesStorage.Save". GetType() gives the runtime type, so a subclass
			// would log its own name.
			_log.DebugFormat("--> {0}.{1}", GetType().Name, operation);
		}

		[DebuggerStepThrough]
		private void LogOperationEnd([CallerMemberName] string operation = "") {
			_log.DebugFormat("<-- {0}.{1}", GetType().Name, operation);
		}

		#region Methods: Private : Save Core Resources

		private void SaveCoreResources() {
			IEnumerable<CoreResourceDescriptor> descriptors = _package.CoreResources;
			// With no core descriptors at all, resources come from the provider's legacy
			// dictionary instead. With descriptors, removed ones are skipped, and a descriptor
			// whose content is null or empty writes no file.
			if (!descriptors.Any()) {
				SaveObsoleteCoreResources();
				return;
			}
			// The Resources folder is created once before the loop, even if every descriptor is
			// later skipped.
			string resourcesDirectoryPath = CreateResourcesDirectory(_packageDirectoryPath);
			foreach (CoreResourceDescriptor descriptor in descriptors) {
				if (descriptor.State == PackageStorageObjectState.Removed) {
					continue;
				}
				string managerName = descriptor.Name;
				string cultureName = descriptor.CultureName;
				byte[] resourceContent = _contentProvider.GetCoreResource(_package, managerName, cultureName);
				if (resourceContent.IsNullOrEmpty()) {
					continue;
				}
				// For example, manager X and culture en-US give Resources/X.en-US.xml, which
				// overwrites any file already there.
				string resourceFilePath = Path.Combine(resourcesDirectoryPath,
					GetCultureCoreResourceFileName(managerName, cultureName));
				using (Stream resourceStream = new MemoryStream(resourceContent)) {
					SaveToFile(resourceFilePath, resourceStream);
				}
			}
		}

		#endregion

		#region Methods: Private : Save Schema Resources

		private void SaveSchemaResources() {
			IEnumerable<SchemaResourceDescriptor> descriptors = _package.SchemaResources;
			if (!descriptors.Any()) {
				SaveObsoleteSchemaResources();
				return;
			}
			foreach (SchemaResourceDescriptor descriptor in descriptors) {
				if (descriptor.State == PackageStorageObjectState.Removed) {
					continue;
				}
				// A failure on one schema resource goes to HandleItemOperationException and the
				// loop moves on to the next descriptor. Core resources have no such handling, so
				// an exception there ends the save.
				try {
					SaveSchemaResource(descriptor);
				} catch (Exception ex) {
					HandleItemOperationException(descriptor, ex);
				}
			}
		}

		private void SaveSchemaResource(SchemaResourceDescriptor descriptor) {
			string cultureName = descriptor.CultureName;
			string managerName = descriptor.ManagerName;
			byte[] resourceContent = _contentProvider.GetSchemaResource(
				_package.Name, descriptor.Name, cultureName, managerName);
			if (resourceContent.IsNullOrEmpty()) {
				return;
			}
			// The folder name is built from the resource name and the short form of the manager
			// name returned by the parser.
			string shortManagerName = ResourceNameParser.GetShortManagerName(managerName);
			string resourceDirectoryName = FileDesignModePathBuilder.GetResourceDirectoryName(descriptor.Name,
				shortManagerName);
			string resourcesDirectoryPath = Path.Combine(_packageDirectoryPath, "Resources");
			string resourceDirectoryPath = Path.Combine(resourcesDirectoryPath, resourceDirectoryName);
			string rebuildedResourceDirectoryPath = null;
			bool isRebuildedResourceDirectoryExist = false;
			// The search for a folder to move runs only when the target folder is missing and a
			// source control client exists. For a renamed descriptor it first tries the folder
			// named from OldName, then the folder named by the schema name parsed from that old
			// name. Otherwise it tries the schema-name-only folder for the current name.
			if (!DirectoryWrapper.Exists(resourceDirectoryPath) && IsSvnClientNotEmpty) {
				string oldResourceDirectoryName = descriptor.IsRenamed
					? FileDesignModePathBuilder.GetResourceDirectoryName(descriptor.OldName, shortManagerName)
					: null;
				if (StringUtilities.IsNotNullOrEmpty(oldResourceDirectoryName)) {
					rebuildedResourceDirectoryPath = Path.Combine(resourcesDirectoryPath, oldResourceDirectoryName);
					if (!DirectoryWrapper.Exists(rebuildedResourceDirectoryPath)) {
						rebuildedResourceDirectoryPath =
							GetPathWithoutManager(oldResourceDirectoryName, resourcesDirectoryPath);
					}
				} else {
					rebuildedResourceDirectoryPath = GetPathWithoutManager(resourceDirectoryName, resourcesDirectoryPath);
				}
				// Only an existing candidate triggers a move. In every other case, including when
				// the target already exists, CreateDirectory is called on the target.
				if (DirectoryWrapper.Exists(rebuildedResourceDirectoryPath)) {
					isRebuildedResourceDirectoryExist = true;
				}
			}
			if (isRebuildedResourceDirectoryExist) {
				_svnClient.Move(rebuildedResourceDirectoryPath, resourceDirectoryPath);
			} else {
				CreateDirectory(resourceDirectoryPath);
			}
			// The file name is derived from the culture together with "resource" by
			// FileSystemSchemaResourceSaver.
			string resourceFileName = FileSystemSchemaResourceSaver.GetResourceFileName(cultureName, "resource");
			string path = Path.Combine(resourceDirectoryPath, resourceFileName);
			using (Stream resourceStream = new MemoryStream(resourceContent)) {
				SaveToFile(path, resourceStream);
			}
		}

		/// <summary>
		/// Returns the Resources path under the given folder, creating that folder only when it
		/// does not exist yet.
		/// </summary>
		private string CreateResourcesDirectory(string parentDirectoryPath) {
			string resourceDirectoryPath = Path.Combine(parentDirectoryPath, "Resources");
			if (!DirectoryWrapper.Exists(resourceDirectoryPath)) {
				CreateDirectory(resourceDirectoryPath);
			}
			return resourceDirectoryPath;
		}

		/// <summary>
		/// Drops the manager part: the parser finds the schema name inside the folder name, and
		/// that name combined with the Resources path becomes the candidate path.
		/// </summary>
		private string GetPathWithoutManager(string resourceDirectoryName, string resourcesPath) {
			string schemaName = ResourceNameParser.FindSchemaNameFromDirectoryName(resourceDirectoryName);
			return Path.Combine(resourcesPath, schemaName);
		}
		#endregion
		#region Methods: Private : Save obsolete Core & Schema Resources

		private void SaveObsoleteCoreResources() {
			// The outer key is the manager name and the inner key is the culture. Every non-empty
			// byte array becomes a manager.culture.xml file, with no state check because there are
			// no descriptors to check.
			IDictionary<string, IDictionary<string, byte[]>> descriptors = _contentProvider.GetCoreResources(_package);
			string resourceDirectoryPath = CreateResourcesDirectory(_packageDirectoryPath);
			foreach (KeyValuePair<string, IDictionary<string, byte[]>> pair in descriptors) {
				foreach (KeyValuePair<string, byte[]> resource in pair.Value) {
					byte[] resourceContent = resource.Value;
					string cultureName = resource.Key;
					if (!resourceContent.IsNullOrEmpty()) {
						string resourceFilePath = Path.Combine(resourceDirectoryPath,
							GetCultureCoreResourceFileName(pair.Key, cultureName));
						using (Stream resourceStream = new MemoryStream(resourceContent)) {
							SaveToFile(resourceFilePath, resourceStream);
						}
					}
				}
			}
		}

		private void SaveObsoleteSchemaResources() {
			// The outer key is the resource folder name and the inner key is the culture. A null
			// culture map is skipped, and no old folder name is passed, so only the manager-less
			// folder is tried as a move source.
			IDictionary<string, IDictionary<string, byte[]>> descriptors = _contentProvider.GetPackageResources(_package);
			foreach (KeyValuePair<string, IDictionary<string, byte[]>> resourcesDescriptor in descriptors) {
				IDictionary<string, byte[]> cultureResources = resourcesDescriptor.Value;
				if (cultureResources != null) {
					foreach (KeyValuePair<string, byte[]> resource in cultureResources) {
						SaveObsoleteSchemaResources(resourcesDescriptor.Key, resource.Value, resource.Key);
					}
				}
			}
		}


		/// <summary>
		/// Follows the same folder lookup, move-or-create and write steps as SaveSchemaResource,
		/// but takes raw legacy data. A null or empty resource is ignored.
		/// </summary>
		private void SaveObsoleteSchemaResources(string resourceDirectoryName, byte[] resource, string cultureName,
			string oldResourceDirectoryName = null) {
			if (resource.IsNullOrEmpty()) {
				return;
			}
			string resourcesDirectoryPath = System.IO.Path.Combine(_packageDirectoryPath, "Resources");
			string resourceDirectoryPath = System.IO.Path.Combine(resourcesDirectoryPath, resourceDirectoryName);

			string rebuildedResourceDirectoryPath = null;
			bool isRebuildedResourceDirectoryExist = false;
			if (!DirectoryWrapper.Exists(resourceDirectoryPath) && IsSvnClientNotEmpty) {
				if (oldResourceDirectoryName.IsNotNullOrEmpty()) {
					rebuildedResourceDirectoryPath = Path.Combine(resourcesDirectoryPath, oldResourceDirectoryName);
					if (!DirectoryWrapper.Exists(rebuildedResourceDirectoryPath)) {
						rebuildedResourceDirectoryPath =
							GetPathWithoutManager(oldResourceDirectoryName, resourcesDirectoryPath);
					}
				} else {
					rebuildedResourceDirectoryPath = GetPathWithoutManager(resourceDirectoryName, resourcesDirectoryPath);
				}
				if (DirectoryWrapper.Exists(rebuildedResourceDirectoryPath)) {
					isRebuildedResourceDirectoryExist = true;
				}
			}
			if (isRebuildedResourceDirectoryExist) {
				_svnClient.Move(rebuildedResourceDirectoryPath, resourceDirectoryPath);
			} else {
				CreateDirectory(resourceDirectoryPath);
			}
			string fileName = FileSystemSchemaResourceSaver.GetResourceFileName(cultureName, "resource");
			string path = System.IO.Path.Combine(resourceDirectoryPath, fileName);
			using (var destinationStream = new MemoryStream(resource)) {
				SaveToFile(path, destinationStream);
			}
		}
		#endregion
		#region Methods: Private : virtual

		/// <summary>
		/// Создает директорию по указанному пути, если она не существует.
		/// </summary>
		/// <param name="directoryPath">Путь к создаваемой директории.</param>
		protected virtual void CreateDirectory(string directoryPath) {
			// Virtual, so derived classes can change how folders are created. Callers in this
			// class call it both with and without checking first whether the folder exists.
			DirectoryWrapper.CreateDirectory (directoryPath);
		}

		#endregion
		#endregion

		#region Methods: Internal

		internal static string GetCultureCoreResourceFileName(string managerName, string cultureName) {
			// For example, manager X and culture ru-RU give X.ru-RU.xml. The same name is used for
			// core resources saved from descriptors and from legacy data.
			return string.Format("{0}.{1}", managerName, cultureName) + ".xml";
		}

		#endregion

		#region Methods: Override

		/// <inheritdoc />
		public override void Save() {
			LogOperationStart();
			// Core resources are always written before schema resources, so an exception in the
			// core step stops the save before any schema resource is written.
			SaveCoreResources();
			SaveSchemaResources();
			LogOperationEnd();
		}

		#endregion
	}
}
