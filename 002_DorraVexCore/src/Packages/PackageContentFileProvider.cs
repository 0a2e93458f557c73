/*
 * Reads package content from a storage directory laid out as one folder per package. The content
 * covers schema metadata and properties JSON, schema data with its filter and localization files,
 * reference assemblies, SQL scripts and XML resources. Most public readers build a path from
 * StorageDirectoryPath, the package folder name and an element folder name, check that it exists
 * through lazily created IO wrappers, and open it through ReadTextFile, so a subclass can change
 * naming or reading by overriding the protected virtual hooks. Resources are looked up first in a
 * package-level Resources folder and otherwise under each schema's own Resources folder. Schema
 * C#, JS and LESS source comes from SchemaContentReader rather than from a path built here.
 */
namespace DorraVex.Core.Packages {
	using System.IO;
	using System.Collections.Generic;
  using System.Text.RegularExpressions;
	using DorraVex.Common;
	using DorraVex.Common.IO;
	using DorraVex.Core.DesignMode;
	using DorraVex.IO;

	/// <summary>
	/// Represents file provider of package content files.
	/// </summary>
	[DorraVexObsolete("7.11.3 | Class is not in use and will be removed in upcoming builds")]
	public class PackageContentFileProvider : IPackageContentProvider, IPackageDataProvider, IPackageResourceProvider,
			IFileContentProvider {

		#region Constrants: Private

		/// <summary>
		/// Key under which GetSchemaStreamValues returns the schema metadata stream.
		/// </summary>
		private const string SchemaMetaDataColumnName = "MetaData";

		#endregion

		#region Constructors: Private

		/// <summary>
		/// Only the file content provider is null-checked. A null schema content reader is allowed,
		/// and SchemaContentReader then creates one on first use over the same storage path.
		/// </summary>
		internal PackageContentFileProvider(string storageDirectoryPath, ISchemaContentReader schemaContentReader,
				IFileContentProvider fileContentProvider) {
			ValidateUtilities.CheckArgumentNull(fileContentProvider, "fileContentProvider");
			StorageDirectoryPath = storageDirectoryPath;
			_schemaContentReader = schemaContentReader;
			_fileContentProvider = fileContentProvider;
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Passes a null schema content reader so that one is created lazily, and builds a
		/// FileContentProvider rooted at the same storage directory.
		/// </summary>
		public PackageContentFileProvider(string storageDirectoryPath)
			: this(
				storageDirectoryPath,
				 (ISchemaContentReader)null,
				new FileContentProvider(storageDirectoryPath, new DirectoryInfoFactory())) {
		}

		#endregion

		#region Fields: Private

		/// <summary>
		/// Set once by the constructor and used only by GetFileContentStructure.
		/// </summary>
		private readonly IFileContentProvider _fileContentProvider;
		/// <summary>
		/// Backing fields for the lazy helpers below; each stays null until its property is first
		/// read.
		/// </summary>
		private IResourceNameParser _resourceNameParser;
		private IDirectory _directoryWrapper;
		private IFile _fileWrapper;
		private IFileStream _fileStreamWrapper;
		private ISchemaContentReader _schemaContentReader;

		/// <summary>
		/// Matches localization file names of the form data.&lt;culture&gt;.json, capturing
		/// everything between the leading "data." and the final ".json". For example,
		/// "data.en-US.json" yields "en-US", while "data.json" does not match at all.
		/// </summary>
		private readonly Regex _cultureFromDataFileName = new Regex(@"^data\.(?<Culture>.*?)\.json$");

		#endregion

		#region Properties: Private

		/// <summary>
		/// Created on first use and reused for the life of the instance.
		/// </summary>
		private IResourceNameParser ResourceNameParser {
			get {
				return _resourceNameParser ?? (_resourceNameParser = new ResourceNameParser());
			}
		}

		/// <summary>
		/// The directory, file and file stream wrappers come from the IOFactory singleton the first
		/// time they are needed.
		/// </summary>
		private IDirectory DirectoryWrapper {
			get {
				return _directoryWrapper ?? (_directoryWrapper = IOFactory.Instance.GetDirectoryWrapper());
			}
		}

		private IFile FileWrapper {
			get {
				return _fileWrapper ?? (_fileWrapper = IOFactory.Instance.GetFileWrapper());
			}
		}

		/// <summary>
		/// This is the only wrapper with a setter, so code in this class can replace the stream
		/// source after construction.
		/// </summary>
		private IFileStream FileStreamWrapper {
			get {
				return _fileStreamWrapper ?? (_fileStreamWrapper = IOFactory.Instance.GetFileStreamWrapper());
			}
			set {
				_fileStreamWrapper = value;
			}
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Routes through the virtual string overload so that subclasses control how package
		/// folders are named.
		/// </summary>
		private string GetPackageDirectoryName(Package package) {
			return GetPackageDirectoryName(package.Name);
		}

		/// <summary>
		/// An assembly sits in a folder named after its file without the extension, and keeps its
		/// full file name inside it. For example, Foo.dll is found at Assemblies/Foo/Foo.dll.
		/// </summary>
		private string GetPackageElementDirectoryName(AssemblyDescriptor assembly) {
			return Path.GetFileNameWithoutExtension(assembly.Name);
		}

		private string GetPackageElementFileName(AssemblyDescriptor assembly) {
			return assembly.Name;
		}

		/// <summary>
		/// Schema and schema-data folders use the virtual string overload, which by default returns
		/// the name unchanged.
		/// </summary>
		private string GetPackageElementDirectoryName(SchemaDescriptor schema) {
			return GetPackageElementDirectoryName(schema.Name);
		}

		private string GetPackageElementDirectoryName(PackageSchemaDataDescriptor schemaData) {
			return GetPackageElementDirectoryName(schemaData.Name);
		}

		/// <summary>
		/// Builds &lt;storage&gt;/&lt;package&gt;/Schemas/&lt;schema&gt;/metadata.json. Neither
		/// this method nor GetSchemaMetaData checks that the file exists.
		/// </summary>
		private string GetSchemaMetaDataFilePath(Package package, SchemaDescriptor schema) {
			return Path.Combine(StorageDirectoryPath, GetPackageDirectoryName(package), "Schemas",
				GetPackageElementDirectoryName(schema), "metadata.json");
		}

		/// <summary>
		/// Root folder of a schema data element, &lt;storage&gt;/&lt;package&gt;/Data/&lt;name&gt;,
		/// which holds data.json, filter.json and the Localization folder.
		/// </summary>
		private string GetPackageSchemaDataDirectoryPath(Package package, PackageSchemaDataDescriptor dataSchema) {
			return Path.Combine(StorageDirectoryPath, GetPackageDirectoryName(package), "Data",
				GetPackageElementDirectoryName(dataSchema));
		}

		private string GetPackageSchemaDataFilePath(Package package, PackageSchemaDataDescriptor dataSchema) {
			return Path.Combine(GetPackageSchemaDataDirectoryPath(package, dataSchema), "data.json");
		}

		private string GetPackageSchemaDataFilterFilePath(Package package, PackageSchemaDataDescriptor dataSchema) {
			return Path.Combine(GetPackageSchemaDataDirectoryPath(package, dataSchema), "filter.json");
		}

		private string GetPackageSchemaDataLczDirectoryPath(Package package, PackageSchemaDataDescriptor dataSchema) {
			return Path.Combine(GetPackageSchemaDataDirectoryPath(package, dataSchema), "Localization");
		}

		private string GetPackageResourcesDirectoryPath(Package package) {
			return GetPackageResourcesDirectoryPath(GetPackageDirectoryName(package));
		}

		/// <summary>
		/// This string overload lets GetSchemaResource work from a package name alone, without a
		/// Package object.
		/// </summary>
		private string GetPackageResourcesDirectoryPath(string packageDirectoryName) {
			return Path.Combine(StorageDirectoryPath, packageDirectoryName, "Resources");
		}

		private string GetReferenceAssemblyFilePath(Package package, AssemblyDescriptor assembly) {
			return Path.Combine(StorageDirectoryPath, GetPackageDirectoryName(package), "Assemblies",
				GetPackageElementDirectoryName(assembly), GetPackageElementFileName(assembly));
		}

		/// <summary>
		/// SQL scripts follow the assembly layout, but the file name comes from the virtual
		/// GetPackageElementFileName hook rather than from the raw script name.
		/// </summary>
		private string GetSqlScriptFilePath(Package package, SqlScriptDescriptor sqlScript) {
			return Path.Combine(StorageDirectoryPath, GetPackageDirectoryName(package), "SqlScripts",
				GetPackageElementDirectoryName(sqlScript), GetPackageElementFileName(sqlScript));
		}

		private string GetSchemaPropertiesFilePath(Package package, SchemaDescriptor schema) {
			return Path.Combine(StorageDirectoryPath, GetPackageDirectoryName(package), "Schemas",
				GetPackageElementDirectoryName(schema), "properties.json");
		}

		/// <summary>
		/// Returns an empty string for any name that does not fit the data.&lt;culture&gt;.json
		/// pattern, and callers treat that as a signal to skip the file.
		/// </summary>
		private string GetCultureFromDataFileName(string fileName) {
			Match match = _cultureFromDataFileName.Match(fileName);
			if (match.Success) {
				return match.Groups["Culture"].Value;
			}
			return string.Empty;
		}

		/// <summary>
		/// Files whose name yields no culture are ignored. A later file with the same culture
		/// overwrites an earlier one, and each stream is disposed once its bytes are copied.
		/// </summary>
		private void AddFileToPackageResource(IDictionary<string, byte[]> resources, IFileInfo file) {
			string cultureName = ResourceNameParser.FindCultureNameFromResourceFileName(file.Name);
			if (StringUtilities.IsNullOrEmpty(cultureName)) {
				return;
			}
			using (Stream xmlStream = ReadTextFile(file.FullName)) {
				resources[cultureName] = PackageResourceXmlSerializer.StreamToByteArray(xmlStream);
			}
		}

		/// <summary>
		/// Keeps the text before the first dot, so "Account.Mgr" and "Account" both map to
		/// "Account". A name without a dot is returned unchanged.
		/// </summary>
		private string GetSchemaNameFromDirectoryName(string directoryName) {
			if (!directoryName.Contains(".")) {
				return directoryName;
			}
			return directoryName.Split(new char[] { '.' })[0];
		}

		/// <summary>
		/// Reads the package-level Resources layout, where each subfolder is named &lt;schema&gt;
		/// or &lt;schema&gt;.&lt;manager&gt;. The resource bytes are grouped first by schema name
		/// and then by culture.
		/// </summary>
		private Dictionary<string, IDictionary<string, byte[]>> GetPackageResourcesFromNewPath(string directoryPath) {
			var packageResources = new Dictionary<string, IDictionary<string, byte[]>>();
			IDirectoryInfo packageResourcesDirectory = IOFactory.Instance.GetDirectoryInfoWrapper(directoryPath);
			foreach (var schemaResources in packageResourcesDirectory.EnumerateDirectories("*", SearchOption.TopDirectoryOnly)) {
				string directoryName = schemaResources.Name;
				string schemaName = GetSchemaNameFromDirectoryName(directoryName);
				// Add throws if two subfolders reduce to the same schema name, such as "Account"
				// and "Account.Mgr", because the dot suffix is dropped before the key is added.
				packageResources.Add(schemaName, new Dictionary<string, byte[]>());
				foreach (var file in schemaResources.EnumerateFiles("*", SearchOption.TopDirectoryOnly)) {
					AddFileToPackageResource(packageResources[schemaName], file);
				}
			}
			return packageResources;
		}

		/// <summary>
		/// Looks up a single file in the package-level layout. Without a manager name the folder is
		/// the schema folder; otherwise it is "&lt;schema&gt;.&lt;short manager name&gt;". Returns
		/// null if the file is absent.
		/// </summary>
		private byte[] GetPackageResourceFromNewPath(string directoryPath, string schemaName, string cultureName, string managerName) {
			string resourceFilePath;
			string resourceFileName = FileSystemSchemaResourceSaver.GetResourceFileName(cultureName, "resource");
			if (StringUtilities.IsNullOrEmpty(managerName)) {
				resourceFilePath = Path.Combine(directoryPath, GetPackageElementDirectoryName(schemaName), resourceFileName);
			} else {
				string managerShortName = ResourceNameParser.GetShortManagerName(managerName);
				string schemaResourcesDirectoryName = string.Format("{0}.{1}", GetPackageElementDirectoryName(schemaName), managerShortName);
				resourceFilePath = Path.Combine(directoryPath, schemaResourcesDirectoryName, resourceFileName);
			}
			if (!FileWrapper.Exists(resourceFilePath)) {
				return null;
			}
			using (Stream xmlStream = ReadTextFile(resourceFilePath)) {
				return PackageResourceXmlSerializer.StreamToByteArray(xmlStream);
			}
		}

		/// <summary>
		/// Reads the older Schemas/&lt;schema&gt;/Resources layout, skipping schema folders that
		/// have no Resources subfolder. Folder names are used as keys exactly as they are.
		/// </summary>
		private Dictionary<string, IDictionary<string, byte[]>> GetPackageResourcesFromOldPath(string directoryPath) {
			var packageResources = new Dictionary<string, IDictionary<string, byte[]>>();
			IDirectoryInfo schemasDirectory = IOFactory.Instance.GetDirectoryInfoWrapper(directoryPath);
			foreach (var schemaDirectory in schemasDirectory.EnumerateDirectories("*", SearchOption.TopDirectoryOnly)) {
				string resourcesDirectoryPath = Path.Combine(directoryPath, schemaDirectory.Name, "Resources");
				if (DirectoryWrapper.Exists(resourcesDirectoryPath)) {
					string schemaName = schemaDirectory.Name;
					packageResources.Add(schemaName, new Dictionary<string, byte[]>());
					IDirectoryInfo schemaResourcesDirectory = IOFactory.Instance.GetDirectoryInfoWrapper(resourcesDirectoryPath);
					foreach (var file in schemaResourcesDirectory.EnumerateFiles("*", SearchOption.TopDirectoryOnly)) {
						AddFileToPackageResource(packageResources[schemaName], file);
					}
				}
			}
			return packageResources;
		}

		/// <summary>
		/// In this older layout the manager name plays no part, so only the schema and the culture
		/// select the file.
		/// </summary>
		private byte[] GetPackageResourceFromOldPath(string directoryPath, string schemaName, string cultureName) {
			string schemaResourceFileName =
					FileSystemSchemaResourceSaver.GetResourceFileName(cultureName, "resource");
			string schemaResourceFilePath = Path.Combine(directoryPath, GetPackageElementDirectoryName(schemaName),
				"Resources", schemaResourceFileName);
			if (!FileWrapper.Exists(schemaResourceFilePath)) {
				return null;
			}
			using (Stream xmlStream = ReadTextFile(schemaResourceFilePath)) {
				return PackageResourceXmlSerializer.StreamToByteArray(xmlStream);
			}
		}

		/// <summary>
		/// The Filters property is dropped only for schemas whose manager is DcmSchemaManager.
		/// </summary>
		private bool IsPropertyDeprecated(string propertyName, string managerName) {
			return managerName == "DcmSchemaManager" && propertyName == "Filters";
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// By default the package name is used as is; overriding this changes every path this class
		/// builds for a package.
		/// </summary>
		protected virtual string GetPackageDirectoryName(string packageName) {
			return packageName;
		}

		protected virtual string GetPackageElementDirectoryName(string packageElementName) {
			return packageElementName;
		}

		/// <summary>
		/// For example, a script named "Init.sql" is placed in the folder "Init".
		/// </summary>
		protected virtual string GetPackageElementDirectoryName(SqlScriptDescriptor sqlScript) {
			return Path.GetFileNameWithoutExtension(sqlScript.Name);
		}

		protected virtual string GetPackageElementFileName(SqlScriptDescriptor sqlScript) {
			return PackageFileStorage.GetSqlScriptFileName(sqlScript.Name);
		}

		/// <summary>
		/// Opens the file read-only with FileShare.ReadWrite, so a file already open for writing
		/// elsewhere can still be read. The caller owns the returned stream, and callers that must
		/// return null for a missing file check existence before calling this.
		/// </summary>
		protected virtual Stream ReadTextFile(string filePath) {
			return FileStreamWrapper.Create(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		}

		#endregion

		#region Properties: Protected

		/// <summary>
		/// Root of the package tree; every path builder in this class starts from here.
		/// </summary>
		protected string StorageDirectoryPath { get; set; }

		/// <summary>
		/// When no reader was injected, a FileSchemaContentProvider over StorageDirectoryPath is
		/// created once and cached.
		/// </summary>
		protected ISchemaContentReader SchemaContentReader {
			get {
				return _schemaContentReader ?? (_schemaContentReader = new FileSchemaContentProvider(StorageDirectoryPath));
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Performs no existence check, unlike the schema data readers below.
		/// </summary>
		public virtual Stream GetSchemaMetaData(Package package, SchemaDescriptor schema) {
			return ReadTextFile(GetSchemaMetaDataFilePath(package, schema));
		}

		/// <summary>
		/// Returns a one-entry map under "MetaData". The stream is opened immediately, and the
		/// caller is responsible for disposing it.
		/// </summary>
		public virtual IDictionary<string, Stream> GetSchemaStreamValues(Package package, SchemaDescriptor schema) {
			return new Dictionary<string, Stream> {
				{ SchemaMetaDataColumnName, GetSchemaMetaData(package, schema) },
			};
		}

		/// <summary>
		/// Returns null, not an empty stream, when data.json is absent.
		/// </summary>
		public virtual Stream GetPackageSchemaData(Package package, PackageSchemaDataDescriptor dataDescriptor) {
			string schemaDataDirectoryPath = GetPackageSchemaDataFilePath(package, dataDescriptor);
			if (!FileWrapper.Exists(schemaDataDirectoryPath)) {
				return null;
			}
			return ReadTextFile(schemaDataDirectoryPath);
		}

		/// <summary>
		/// Same contract as GetPackageSchemaData, applied to filter.json.
		/// </summary>
		public virtual Stream GetPackageSchemaDataFilter(Package package, PackageSchemaDataDescriptor dataDescriptor) {
			string schemaDataDirectoryPath = GetPackageSchemaDataFilterFilePath(package, dataDescriptor);
			if (!FileWrapper.Exists(schemaDataDirectoryPath)) {
				return null;
			}
			return ReadTextFile(schemaDataDirectoryPath);
		}

		/// <summary>
		/// Maps each culture to an open stream for every data.&lt;culture&gt;.json file in the
		/// Localization folder, skipping other files. A missing folder gives an empty map, and the
		/// caller must dispose all returned streams.
		/// </summary>
		public virtual Dictionary<string, Stream> GetPackageSchemaDataLocalization(Package package,
			PackageSchemaDataDescriptor dataDescriptor) {
			var localizationDictionary = new Dictionary<string, Stream>();
			string lczDirectoryPath = GetPackageSchemaDataLczDirectoryPath(package, dataDescriptor);
			var lczDirectory = IOFactory.Instance.GetDirectoryInfoWrapper(lczDirectoryPath);
			if (lczDirectory.Exists) {
				foreach (var file in lczDirectory.EnumerateFiles("*", SearchOption.TopDirectoryOnly)) {
					string culture = GetCultureFromDataFileName(file.Name);
					if (!string.IsNullOrEmpty(culture)) {
						Stream lczFileStream = ReadTextFile(file.FullName);
						localizationDictionary.Add(culture, lczFileStream);
					}
				}
			}
			return localizationDictionary;
		}

		/// <summary>
		/// Groups core resource files in the package Resources folder by manager name and then by
		/// culture. Files that lack either part are skipped, and a missing folder yields an empty
		/// map.
		/// </summary>
		public virtual IDictionary<string, IDictionary<string, byte[]>> GetCoreResources(Package package) {
			var resources = new Dictionary<string, IDictionary<string, byte[]>>();
			string directoryPath = GetPackageResourcesDirectoryPath(package);
			if (!DirectoryWrapper.Exists(directoryPath)) {
				return resources;
			}
			IDirectoryInfo coreResourcesDirectory = IOFactory.Instance.GetDirectoryInfoWrapper(directoryPath);
			foreach (IFileInfo xmlFile in coreResourcesDirectory.EnumerateFiles("*", SearchOption.TopDirectoryOnly)) {
				string cultureName = ResourceNameParser.FindCultureNameFromResourceFileName(xmlFile.Name);
				string managerName = ResourceNameParser.FindManagerNameFromCoreResourceFileName(xmlFile.Name);
				if (string.IsNullOrEmpty(cultureName) || string.IsNullOrEmpty(managerName)) {
					continue;
				}
				if (!resources.ContainsKey(managerName)) {
					resources.Add(managerName, new Dictionary<string, byte[]>());
				}
				string filePath = xmlFile.FullName;
				using (Stream xmlStream = ReadTextFile(filePath)) {
					// The indexer lets a later file with the same manager and culture replace an
					// earlier one.
					resources[managerName][cultureName] = PackageResourceXmlSerializer.StreamToByteArray(xmlStream);
				}
			}
			return resources;
		}

		/// <summary>
		/// Returns an empty array, not null, when the folder or file is missing, unlike
		/// GetSchemaResource.
		/// </summary>
		public virtual byte[] GetCoreResource(Package package, string managerName, string cultureName) {
			byte[] resource = new byte[]{};
			string directoryPath = GetPackageResourcesDirectoryPath(package);
			if (!DirectoryWrapper.Exists(directoryPath)) {
				return resource;
			}
			string resourceFileName = FileSystemSchemaResourceSaver.GetResourceFileName(cultureName, managerName);
			string filePath = Path.Combine(directoryPath, resourceFileName);
			if (!FileWrapper.Exists(filePath)) {
				return resource;
			}
			using (var xmlStream = ReadTextFile(filePath)) {
				resource = PackageResourceXmlSerializer.StreamToByteArray(xmlStream);
			}
			return resource;
		}

		/// <summary>
		/// Prefers the package-level Resources folder and falls back to scanning
		/// Schemas/&lt;schema&gt;/Resources only when it is missing. If neither folder exists, the
		/// result is an empty map.
		/// </summary>
		public virtual IDictionary<string, IDictionary<string, byte[]>> GetPackageResources(Package package) {
			var packageResources = new Dictionary<string, IDictionary<string, byte[]>>();
			string directoryPath = GetPackageResourcesDirectoryPath(package);
			if (DirectoryWrapper.Exists(directoryPath)) {
				return GetPackageResourcesFromNewPath(directoryPath);
			} else {
				directoryPath = Path.Combine(StorageDirectoryPath, GetPackageDirectoryName(package), "Schemas");
				if (!DirectoryWrapper.Exists(directoryPath)) {
					return packageResources;
				}
				return GetPackageResourcesFromOldPath(directoryPath);
			}
		}

		/// <summary>
		/// Makes the same new-or-old layout choice as GetPackageResources, but for a single schema,
		/// culture and manager. Returns null when nothing is found.
		/// </summary>
		public virtual byte[] GetSchemaResource(string packageName, string schemaName, string cultureName, string managerName) {
			string packageDirectoryName = GetPackageDirectoryName(packageName);
			string packageResourcesDirectoryPath = GetPackageResourcesDirectoryPath(packageDirectoryName);
			if (DirectoryWrapper.Exists(packageResourcesDirectoryPath)) {
				return GetPackageResourceFromNewPath(packageResourcesDirectoryPath, schemaName, cultureName, managerName);
			} else {
				var packageResourcesDirectory = Path.Combine(StorageDirectoryPath, packageDirectoryName, "Schemas");
				if (!DirectoryWrapper.Exists(packageResourcesDirectory)) {
					return null;
				}
				return GetPackageResourceFromOldPath(packageResourcesDirectory, schemaName, cultureName);
			}
		}

		/// <summary>
		/// Opens the file through the stream wrapper directly rather than through ReadTextFile, so
		/// overriding ReadTextFile does not affect assemblies. Returns null if the file is missing.
		/// </summary>
		public virtual Stream GetReferenceAssembly(Package package, AssemblyDescriptor assembly) {
			string filePath = GetReferenceAssemblyFilePath(package, assembly);
			if (!FileWrapper.Exists(filePath)) {
				return null;
			}
			return FileStreamWrapper.Create(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		}

		/// <summary>
		/// Returns null when the script file is missing.
		/// </summary>
		public virtual Stream GetSqlScript(Package package, SqlScriptDescriptor sqlScript) {
			string filePath = GetSqlScriptFilePath(package, sqlScript);
			if (!FileWrapper.Exists(filePath)) {
				return null;
			}
			return ReadTextFile(filePath);
		}

		/// <summary>
		/// Reads properties.json into a name-to-string map, skipping deprecated properties. A
		/// missing file yields an empty map.
		/// </summary>
		public virtual IDictionary<string, string> GetSchemaProperties(Package package, SchemaDescriptor schema) {
			var schemaProperties = new Dictionary<string, string>();
			string filePath = GetSchemaPropertiesFilePath(package, schema);
			if (!FileWrapper.Exists(filePath)) {
				return schemaProperties;
			}
			using (var fileStream = FileStreamWrapper.Open(filePath, FileMode.Open)) {
				using (var reader = new JsonDataReader(fileStream)) {
					reader.Read();
					reader.ReadInto();
					// Each pass handles one member and advances with Read, and the loop stops once
					// CurrentName comes back empty.
					while (!string.IsNullOrEmpty(reader.CurrentName)) {
						string propertyName = reader.CurrentName;
						if (IsPropertyDeprecated(propertyName, schema.ManagerName)) {
							// Advancing without reading the value is what skips the deprecated
							// property.
							reader.Read();
							continue;
						}
						string value = reader.GetStringValue();
						// If a property name repeats, the last value is kept.
						schemaProperties[propertyName] = value;
						reader.Read();
					}
					reader.ReadOut();
					return schemaProperties;
				}
			}
		}

		public IEnumerable<string> GetFileContentStructure(string packageName) {
			return _fileContentProvider.GetFileContentStructure(packageName);
		}

		/// <summary>
		/// The source is fetched from SchemaContentReader by an ItemDescriptor built from the
		/// schema and the package name, not from a path built in this class.
		/// </summary>
		public virtual Stream GetSchemaCs(Package package, SchemaDescriptor schema) {
			ValidateUtilities.CheckArgumentNull(package, "package");
			ValidateUtilities.CheckArgumentNull(schema, "schema");
			ItemDescriptor schemaDescriptor = ItemDescriptor.GetFromSchemaDescriptor(schema, package.Name);
			return SchemaContentReader.ReadCs(schemaDescriptor);
		}

		/// <summary>
		/// Same lookup as GetSchemaCs, but for the JS source.
		/// </summary>
		public virtual Stream GetSchemaJs(Package package, SchemaDescriptor schema) {
			ValidateUtilities.CheckArgumentNull(package, "package");
			ValidateUtilities.CheckArgumentNull(schema, "schema");
			ItemDescriptor schemaDescriptor = ItemDescriptor.GetFromSchemaDescriptor(schema, package.Name);
			return SchemaContentReader.ReadJs(schemaDescriptor);
		}

		/// <summary>
		/// Same lookup as GetSchemaCs, but for the LESS source.
		/// </summary>
		public virtual Stream GetSchemaLess(Package package, SchemaDescriptor schema) {
			ValidateUtilities.CheckArgumentNull(package, "package");
			ValidateUtilities.CheckArgumentNull(schema, "schema");
			ItemDescriptor schemaDescriptor = ItemDescriptor.GetFromSchemaDescriptor(schema, package.Name);
			return SchemaContentReader.ReadLess(schemaDescriptor);
		}

		/// <summary>
		/// Returns the C# source of each schema of the package that has one, keyed by the source file
		/// name; client unit schemas are skipped.
		/// </summary>
		public virtual IEnumerable<KeyValuePair<string, string>> GetSchemasSources(Package package) {
			// Because this method is an iterator, the null check and all reads run only when the
			// sequence is enumerated.
			ValidateUtilities.CheckArgumentNull(package, "package");
			foreach (SchemaDescriptor schema in package.Schemas) {
				if (schema.ManagerName == "ClientUnitSchemaManager") {
					continue;
				}
				// Each schema's stream is disposed before the next schema is read. When
				// GetSchemaCs returns null, that schema is left out.
				using (Stream source = GetSchemaCs(package, schema)) {
					if (source != null) {
						yield return new KeyValuePair<string, string>(schema.OriginalName + ".cs",
							new StreamReader(source).ReadToEnd());
					}
				}
			}
		}

		#endregion

	}
}
