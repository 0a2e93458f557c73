/*
 * Stores packages as a tree of folders and JSON descriptor files under one storage root, and
 * rebuilds the in-memory package model from that tree. Loading treats each subfolder of the root
 * as a package. It reads descriptor.json into a Package, then, as LoadOptions allow, reads the
 * schema, assembly, data, SQL script and resource subfolders into child descriptors. An item whose
 * descriptor fails is routed to HandleItemOperationException and skipped instead of ending the
 * load. Saving runs deletions first, then writes each New or Modified package and child item from
 * streams supplied by an IPackageContentProvider. A rename is handled by moving the old folder to
 * the new path before it is cleared and rewritten, and the file, directory, stream, hash and
 * parser helpers are created lazily and can be replaced through their setters.
 */
namespace DorraVex.Core.Packages
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Common.Hash;
	using DorraVex.Common.IO;
	using DorraVex.Core.Packages.Exceptions;

	#endregion

	/// <summary>
	/// Файловое хранилище пакетов, которое работает непосредственно с файловым диском.
	/// </summary>
	public class PackageFileStorage: PackageStorage
	{

		#region Constants: Private

		/// <summary>
		/// JSON property names shared by descriptor and dependency entries. They are matched
		/// literally when reading and used as keys when writing, so renaming one makes files
		/// written earlier unreadable.
		/// </summary>
		private const string DescriptorUIdPropertyName = "UId";
		private const string DescriptorCreatedInSchemaUIdPropertyName = "CreatedInSchemaUId";
		private const string DescriptorModifiedInSchemaUIdPropertyName = "ModifiedInSchemaUId";
		private const string DescriptorSchemaUIdPropertyName = "SchemaUId";
		private const string DescriptorManagerNamePropertyName = "ManagerName";
		private const string DescriptorModifiedOnUtcPropertyName = "ModifiedOnUtc";

		/// <summary>
		/// Keys of a package's descriptor.json. The root object is named Descriptor, and DependsOn
		/// holds one object per dependent package.
		/// </summary>
		private const string PackageDescriptorPropertyName = "Descriptor";
		private const string VersionPropertyName = "Version";
		private const string PackageVersionPropertyName = "PackageVersion";
		private const string DorraVexVersionPropertyName = "DorraVexVersion";
		private const string PackageProjectPathPropertyName = "ProjectPath";
		private const string PackageTypePropertyName = "Type";
		private const string PackageMaintainerPropertyName = "Maintainer";
		private const string PackageDescriptionPropertyName = "Description";
		private const string PackageAnnotationPropertyName = "Annotation";
		private const string PackageDependsOnPropertyName = "DependsOn";

		/// <summary>
		/// Keys of a schema's descriptor.json. Several literals repeat constants from other groups,
		/// and each reader switches only on the group for its own descriptor kind.
		/// </summary>
		private const string SchemaDescriptorPropertyName = "Descriptor";
		private const string SchemaDescriptionPropertyName = "Description";
		private const string SchemaParentPropertyName = "Parent";
		private const string SchemaExtendParentPropertyName = "ExtendParent";
		private const string SchemaDenyExtendingPropertyName = "DenyExtending";
		private const string SchemaIncludeDependenciesSourcePropertyName = "IncludeDependenciesSource";
		private const string SchemaManagerNamePropertyName = "ManagerName";
		private const string SchemaCaptionPropertyName = "Caption";
		private const string SchemaPropertiesPropertyName = "Properties";
		private const string SchemaDependsOnPropertyName = "DependsOn";
		private const string SchemaIsNetStandardPropertyName = "IsNetStandard";

		/// <summary>
		/// Keys of an assembly's descriptor.json, checked by Read(reader, AssemblyDescriptor) and
		/// written by Write(writer, AssemblyDescriptor).
		/// </summary>
		private const string AssemblyDescriptorPropertyName = "Descriptor";
		private const string AssemblyFullNamePropertyName = "FullName";
		private const string AssemblyLoadOnAppStartPropertyName = "LoadOnAppStart";
		private const string AssemblyIsNetStandardPropertyName = "IsNetStandard";

		/// <summary>
		/// A SQL script descriptor file is wrapped in a root object named SqlScript rather than
		/// Descriptor. Its DependsOn lists the scripts this one depends on.
		/// </summary>
		private const string PackageSqlScriptDescriptorPropertyName = "SqlScript";
		private const string PackageSqlScriptDBEngineTypePropertyName = "DBEngineType";
		private const string PackageSqlScriptInstallTypePropertyName = "InstallType";
		private const string PackageSqlScriptDependsOnPropertyName = "DependsOn";

		/// <summary>
		/// Keys of a schema data descriptor. Schema holds a nested schema object, and Columns holds
		/// one object per column, keyed by the column constants below.
		/// </summary>
		private const string PackageSchemaDataDescriptorPropertyName = "Descriptor";
		private const string PackageSchemaDataSchemaPropertyName = "Schema";
		private const string PackageSchemaDataInstallTypePropertyName = "InstallType";
		private const string PackageSchemaDataColumnsPropertyName = "Columns";
		private const string PackageSchemaDataColumnUIdPropertyName = "ColumnUId";
		private const string PackageSchemaDataColumnIsForceUpdatePropertyName = "IsForceUpdate";
		private const string PackageSchemaDataColumnIsKeyPropertyName = "IsKey";
		private const string PackageSchemaDataColumnColumnNamePropertyName = "ColumnName";
		private const string PackageSchemaDataColumnDataTypeValueUIdPropertyName = "DataTypeValueUId";

		/// <summary>
		/// Keys of app-descriptor.json. App is the fallback object name that Write(writer, AppInfo)
		/// uses when opening an object named after the app code throws.
		/// </summary>
		private const string AppDescriptorPropertyName = "AppDescriptor";
		private const string AppDescriptorCodeFallbackPropertyName = "App";
		private const string AppNamePropertyName = "Name";
		private const string AppCodePropertyName = "Code";
		private const string AppMaintainerPropertyName = "Maintainer";
		private const string AppIconPropertyName = "Icon";
		private const string AppIconTypePropertyName = "IconType";
		private const string AppIconBackgroundPropertyName = "IconBackground";
		private const string AppLastUpdateUtcPropertyName = "LastUpdateUtc";
		private const string AppMarketplaceLinkPropertyName = "MarketplaceLink";
		private const string AppHelpLinkPropertyName = "HelpLink";
		private const string AppOrderLinkPropertyName = "OrderLink";
		private const string AppSupportEmailPropertyName = "SupportEmail";

		#endregion

		#region Constants: Protected

		/// <summary>
		/// Имя свойства, хранящего имя дескриптора.
		/// </summary>
		protected const string DescriptorNamePropertyName = "Name";

		/// <summary>
		/// Имя файла, хранящего данные о дескрипторе.
		/// </summary>
		internal const string DescriptorFileName = "descriptor.json";

		/// <summary>
		/// Имя файла, хранящего данные о дескрипторе.
		/// </summary>
		internal const string AppDescriptorFileName = "app-descriptor.json";

		/// <summary>
		/// Имя файла, хранящего данные по умолчанию.
		/// </summary>
		internal const string MetaDataFileName = "metadata.json";

		/// <summary>
		/// Имя файла, хранящего данные данные схемы.
		/// </summary>
		internal const string SchemaDataFileName = "data.json";

		/// <summary>
		/// Шаблон имени файла, хранящего локализованные данные схемы.
		/// </summary>
		internal const string SchemaDataLocalizedFileNameTemplate = "data.{0}.json";

		/// <summary>
		/// Имя файла, хранящего фильтр схемы.
		/// </summary>
		internal const string SchemaDataFilterFileName = "filter.json";

		/// <summary>
		/// Имя файла, хранящего дополнительные свойства схемы.
		/// </summary>
		internal const string PropertiesFileName = "properties.json";

		/// <summary>
		/// Имя директории, которая содержит файлы схем пакета.
		/// </summary>
		internal const string SchemasDirectoryName = "Schemas";

		/// <summary>
		/// Имя директории, содержащей файлы сборок пакета.
		/// </summary>
		internal const string AssembliesDirectoryName = "Assemblies";

		/// <summary>
		/// Имя директории, содержащей файлы срипта БД.
		/// </summary>
		internal const string SqlScriptsDirectoryName = "SqlScripts";

		/// <summary>
		/// Имя директории, содержащей файлы данных схем.
		/// </summary>
		internal const string DataDirectoryName = "Data";

		/// <summary>
		/// Имя директории, содержащей файлы ресурсов.
		/// </summary>
		internal const string ResourcesDirectoryName = "Resources";

		/// <summary>
		/// Имя схемы конфигурации - клиентских страниц пользовательской разработки.
		/// </summary>
		internal const string ClientUnitSchemaManagerName = "ClientUnitSchemaManager";

		/// <summary>
		/// Имя схемы конфигурации - Класс C#.
		/// </summary>
		internal const string SourceCodeSchemaManagerName = "SourceCodeSchemaManager";

		/// <summary>
		/// Имя схемы конфигурации - Sys Schema.
		/// </summary>
		internal const string EntitySchemaManagerName = "EntitySchemaManager";

		/// <summary>
		/// Имя схемы конфигурации - Process schedule user task schema.
		/// </summary>
		internal const string ProcessUserTaskSchemaManagerName = "ProcessUserTaskSchemaManager";

		/// <summary>
		/// Имя директории, содержащей файлы локализованных данных.
		/// </summary>
		internal const string LocalizationDirectoryName = "Localization";

		#endregion

		#region Fields: Private

		/// <summary>
		/// Set only by the internal constructor, so it stays null after the protected parameterless
		/// one. LoadPackage and SavePackageInternal hand it to LoadFileContent and SaveFileContent.
		/// </summary>
		private readonly IFileContentStorage _fileContentStorage;

		#endregion

		#region Properties: Private

		/// <summary>
		/// Backing fields for lazily created helpers. Each getter below builds its value on first
		/// read and keeps it, and a setter replaces it for every later call.
		/// </summary>
		private DorraVex.Common.JsonDataWriterSettings _dataWriterSettings;

		private DorraVex.Common.JsonDataWriterSettings _dataWriterWriteDefValuesSettings;

		private DorraVex.Common.Hash.IHashProvider _hashProvider;

		private IResourceNameParser _resourceNameParser;

		private DorraVex.IO.IFile _fileWrapper;

		private DorraVex.IO.IDirectory _directoryWrapper;

		private DorraVex.Common.IO.IFileStream _fileStreamWrapper;

		private IStandalonePackage _standalonePackage;

		/// <summary>
		/// None means no override, so the matching property reads the global feature flag on every
		/// access instead of a stored value.
		/// </summary>
		private DorraVex.Common.Option<bool> _useNewEmbeddedProcessDesigner = DorraVex.Common.Option<bool>.None;

		private DorraVex.Common.Option<bool> _useNewProcessUserTaskSchemaDesigner
			= DorraVex.Common.Option<bool>.None;

		#endregion

		#region Constructors: Protected

		/// <summary>
		/// Создает пустой экземпляр класса <see cref="PackageFileStorage"/>.
		/// </summary>
		protected PackageFileStorage()
		{

		}

		#endregion

		#region Constructors: Internal

		/// <summary>
		/// Создает новый экземпляр файлового хранилища пакетов приложения.
		/// </summary>
		/// <param name="storageDirectoryPath">Полный путь к файловой структуре хранилища пакетов</param>
		/// <param name="fileContentStorage">The file content storage.</param>
		internal PackageFileStorage(string storageDirectoryPath, IFileContentStorage fileContentStorage) {
			// The argument check runs before any state is assigned, so a null content storage
			// fails construction with nothing half set up.
			ValidateUtilities.CheckArgumentNull(fileContentStorage, "fileContentStorage");
			StorageDirectoryPath = storageDirectoryPath;
			// Schema JS, LESS and C# content is written through this provider rooted at the same
			// storage path. SaveSchemaContent reads it through the virtual SchemaContentSaver
			// property, so a subclass can substitute its own saver.
			SchemaContentSaver = new DorraVex.Core.DesignMode.FileSchemaContentProvider(storageDirectoryPath);
			_fileContentStorage = fileContentStorage;
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Создает новый экземпляр класса <see cref="PackageFileStorage"/>.
		/// </summary>
		/// <param name="storageDirectoryPath">Полный путь к файловой структуре хранилища пакетов.</param>
		public PackageFileStorage(string storageDirectoryPath)
		: this(storageDirectoryPath, CreateFileContentStorage(storageDirectoryPath)){
		}

		#endregion

		#region Properties: Protected

		/// <summary>
		/// Полный путь к файловой структуре хранилища пакетов.
		/// </summary>
		protected string StorageDirectoryPath { get; set; }

		/// <summary>
		/// Gets or sets the schema content saver.
		/// </summary>
		/// <value>
		/// The schema content saver.
		/// </value>
		protected virtual DorraVex.Core.DesignMode.ISchemaContentSaver SchemaContentSaver { get; set; }

		#endregion

		#region Properties: Protected

		/// <summary>
		/// Данные о записи в строковый формат.
		/// </summary>
		protected DorraVex.Common.JsonDataWriterSettings DataWriterSettings =>
			_dataWriterSettings ?? (_dataWriterSettings = new DorraVex.Common.JsonDataWriterSettings() {
				Formatting = Newtonsoft.Json.Formatting.Indented
			});

		/// <summary>
		/// Данные о записи в строковый формат, записываются значения по умольчанию.
		/// </summary>
		protected DorraVex.Common.JsonDataWriterSettings DataWriterWriteDefValuesSettings =>
			_dataWriterWriteDefValuesSettings ?? (_dataWriterWriteDefValuesSettings = new DorraVex.Common.JsonDataWriterSettings {
				Formatting = Newtonsoft.Json.Formatting.Indented,
				WriteDefValues = true
			});

		#endregion

		#region Properties: Internal

		/// <summary>
		/// Поставщик хешей для расчета контрольных сумм файлов.
		/// </summary>
		internal DorraVex.Common.Hash.IHashProvider HashProvider {
			// The default provider is built over whatever DirectoryWrapper returns at that moment.
			// A directory wrapper injected before the first hash request is therefore the one it
			// receives, and a later replacement does not reach it.
			get { return _hashProvider ?? (_hashProvider = new DorraVex.Common.Hash.HashProvider(DirectoryWrapper)); }
			set { _hashProvider = value; }
		}

		/// <summary>
		/// Extracts culture, schema and manager names from resource file and folder names. Resource
		/// loading uses it, and deletion uses it to shorten manager names.
		/// </summary>
		internal virtual IResourceNameParser ResourceNameParser {
			get { return _resourceNameParser ?? (_resourceNameParser = new ResourceNameParser()); }
			set { _resourceNameParser = value; }
		}


		/// <summary>
		/// Returns the explicit value when the setter has been used, otherwise
		/// GlobalAppSettings.FeatureUseNewEmbeddedProcessDesigner. CanSaveCsEntitySchemaContent
		/// reads it to decide whether an EntitySchemaManager schema gets its C# content saved.
		/// </summary>
		internal bool UseNewEmbeddedProcessDesigner {
			get {
				return _useNewEmbeddedProcessDesigner.HasValue
					? _useNewEmbeddedProcessDesigner.Value
					: GlobalAppSettings.FeatureUseNewEmbeddedProcessDesigner;
			}
			// The setter always stores Some, so once assigned this property no longer follows the
			// global flag.
			set { _useNewEmbeddedProcessDesigner = Option<bool>.Some(value); }
		}

		/// <summary>
		/// Same override pattern as above, falling back to
		/// FeatureUseNewProcessUserTaskSchemaDesigner. It gates C# content for
		/// ProcessUserTaskSchemaManager schemas.
		/// </summary>
		internal bool UseNewProcessUserTaskSchemaDesigner {
			get {
				return _useNewProcessUserTaskSchemaDesigner.HasValue
					? _useNewProcessUserTaskSchemaDesigner.Value
					: GlobalAppSettings.FeatureUseNewProcessUserTaskSchemaDesigner;
			}
			set { _useNewProcessUserTaskSchemaDesigner = Option<bool>.Some(value); }
		}

		/// <summary>
		/// Обертка над объектом файл.
		/// </summary>
		internal virtual DorraVex.IO.IFile FileWrapper {
			// Comes from IOFactory.Instance on first access. CheckFileExist, ClearDirectory,
			// DeleteFileIfExists and LoadAppDescriptor all go through it, so assigning a
			// substitute redirects all of their file checks and deletions.
			get { return _fileWrapper ?? (_fileWrapper = DorraVex.Common.IO.IOFactory.Instance.GetFileWrapper()); }
			set { _fileWrapper = value; }
		}

		/// <summary>
		/// Обертка над объектом директория.
		/// </summary>
		internal virtual DorraVex.IO.IDirectory DirectoryWrapper {
			get {
				// All folder existence checks, listing, creation, moves and deletes in this class
				// go through this wrapper, apart from the few calls in CreateFileContentStorage.
				return _directoryWrapper
					?? (_directoryWrapper = DorraVex.Common.IO.IOFactory.Instance.GetDirectoryWrapper());
			}
			set { _directoryWrapper = value; }
		}

		/// <summary>
		/// Обертка над объектом файловый поток.
		/// </summary>
		internal virtual DorraVex.Common.IO.IFileStream FileStreamWrapper {
			get {
				// Used by SaveToFile and CreateFile to open output files, so replacing it
				// redirects every file this storage writes directly.
				return _fileStreamWrapper
					?? (_fileStreamWrapper = DorraVex.Common.IO.IOFactory.Instance.GetFileStreamWrapper());
			}
			set { _fileStreamWrapper = value; }
		}

		internal IStandalonePackage StandalonePackage {
			get {
				// Resolved from CoreApiContainer on first access. In this class it is read only by
				// SaveStandalonePackageSpecificFiles, so the registration is needed only when a
				// standalone package is saved.
				return _standalonePackage ?? (_standalonePackage = DorraVex.Core.DI.CoreApiContainer.Resolve<IStandalonePackage>());
			}
			set { _standalonePackage = value; }
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Создает файловое хранилище содержимого пакетов.
		/// </summary>
		/// <param name="storageDirectoryPath">Полный путь к файловой структуре хранилища пакетов.</param>
		private static FileContentStorage CreateFileContentStorage(string storageDirectoryPath) {
			// Builds its own helper chain: the combiner wraps the same hash provider, and both
			// wrappers are fresh instances rather than the ones exposed by this storage's
			// properties or IOFactory.
			var directoryWrapper = new DorraVex.Common.IO.DirectoryWrapper();
			var fileWrapper = new DorraVex.Common.IO.FileWrapper();
			var hashProvider = new DorraVex.Common.Hash.HashProvider(directoryWrapper);
			var hashCombiner = new DorraVex.Common.Hash.HashCombiner(hashProvider);
			return new FileContentStorage(storageDirectoryPath, hashProvider, hashCombiner, directoryWrapper, fileWrapper);
		}

		/// <summary>
		/// Объединить имя файла и расширение.
		/// </summary>
		/// <param name="fileName">Имя файла.</param>
		/// <param name="extension">Расширение.</param>
		private static string AddFileExtension(string fileName, string extension) {
			// Plain concatenation, so the extension must carry its dot: "Init" and ".sql" give
			// "Init.sql". A name that already has an extension gets a second one.
			return fileName + extension;
		}

		/// <summary>
		/// The action runs only for a non-null descriptor. The Load helpers return null for items
		/// whose descriptor failed or was rejected, and this keeps those out of the package.
		/// </summary>
		private static void ExecuteIfNotEmpty(Descriptor descriptor, Action action) {
			if (descriptor != null) {
				action.Invoke();
			}
		}

		/// <summary>
		/// C# content is saved for every SourceCodeSchemaManager schema. Entity and process user
		/// task schemas get it only while the matching designer feature is on.
		/// </summary>
		private bool CanSaveCsSchemaContent(string managerName) {
			return managerName == SourceCodeSchemaManagerName ||
				CanSaveCsEntitySchemaContent(managerName) ||
				CanSaveCsProcessUserTaskSchemaContent(managerName);
		}

		private bool CanSaveCsProcessUserTaskSchemaContent(string managerName) {
			return managerName == ProcessUserTaskSchemaManagerName && UseNewProcessUserTaskSchemaDesigner;
		}

		private bool CanSaveCsEntitySchemaContent(string managerName) {
			return managerName == EntitySchemaManagerName && UseNewEmbeddedProcessDesigner;
		}

		private void SaveCsSchemaContent(IPackageContentProvider contentProvider, Package package,
				SchemaDescriptor schema, DesignMode.ItemDescriptor item) {
			// The stream obtained from the provider is disposed as soon as SaveCs returns, so the
			// saver must finish reading it inside that call.
			using (var content = contentProvider.GetSchemaCs(package, schema)) {
				SchemaContentSaver.SaveCs(item, content);
			}
		}

		/// <summary>
		/// Создать директорию пакета.
		/// </summary>
		/// <param name="package">Экземпляр класса с информацией о пакете.</param>
		/// <param name="clearContent">Очистить содержимое.</param>
		/// <returns>Возвращает полный путь к создаваемому пакету.</returns>
		private string CreatePackageDirectory(Package package, bool clearContent = true) {
			// Package folders sit under the path from the overridable GetPackageDirectoryPath,
			// which by default is the storage root joined with the package name.
			var packageDirectoryPath = GetPackageDirectoryPath(package.Name);
			if (!DirectoryWrapper.Exists(packageDirectoryPath)) {
				CreateDirectory(packageDirectoryPath);
			} else if (clearContent) {
				DirectoryWrapper.Delete(packageDirectoryPath, true);
				DirectoryWrapper.CreateDirectory(packageDirectoryPath);
			}
			return packageDirectoryPath;
		}

		/// <summary>
		/// Читает данные необходимые для зависимости пакета из хранилища.
		/// </summary>
		/// <param name="reader">Объект, из которого необходимо прочитать данные.</param>
		/// <param name="package">Объект назначения.</param>
		private void ReadPackageDependency(DorraVex.Common.DataReader reader, Package package) {
			// A failure is wrapped in InvalidPackageDependencyException carrying the owning
			// package's name. It is passed to HandleItemOperationException together with that
			// package instead of being thrown from this method.
			try {
				var packageDependency = new Package();
				// The dependency goes through the full package reader. Each entry must therefore
				// have a non-empty UId and contain only property names that ReadProperties
				// accepts.
				Read(reader, packageDependency);
				package.AddDependency(packageDependency);
			} catch (Exception e) {
				var ex = new InvalidPackageDependencyException(e, package.Name);
				HandleItemOperationException(package, ex);
			}
		}

		/// <summary>
		/// Читает данные необходимые для зависимостей пакета из хранилища.
		/// </summary>
		/// <param name="reader">Объект, из которого необходимо прочитать данные.</param>
		/// <param name="package">Объект назначения.</param>
		private void ReadPackageDependencies(DorraVex.Common.DataReader reader, Package package) {
			// ReadInto enters the DependsOn array, and ReadNextCollectionItem moves onto each
			// element in turn. ReadOut leaves the array so the caller's loop continues at the
			// level of the sibling properties.
			reader.ReadInto();
			while (reader.ReadNextCollectionItem()) {
				ReadPackageDependency(reader, package);
			}
			reader.ReadOut();
		}

		/// <summary>
		/// Читает данные необходимые для зависимостей схемы из хранилища.
		/// </summary>
		/// <param name="reader">Объект, из которого необходимо прочитать данные.</param>
		/// <param name="package">Объект назначения.</param>
		private void ReadSchemaDependencies(DorraVex.Common.DataReader reader, SchemaDescriptor package) {
			// Same array walk as for package dependencies. Each element is parsed by
			// ReadSchemaDependency into a fresh SchemaDependencyItem before it is added.
			reader.ReadInto();
			while (reader.ReadNextCollectionItem()) {
				SchemaDependencyItem schemaDependency = new SchemaDependencyItem();
				ReadSchemaDependency(reader, schemaDependency);
				package.AddDependency(schemaDependency);
			}
			reader.ReadOut();
		}

		/// <summary>
		/// Чтение данных, необходимых для зависимостей sql-скрипта из хранилища.
		/// </summary>
		/// <param name="reader">Объект, из которого необходимо прочитать данные.</param>
		/// <param name="sqlScript">Объект назначения.</param>
		private void ReadSqlScriptDependencies(DorraVex.Common.DataReader reader,
			SqlScriptDescriptor sqlScript) {
			// Each element is read with the full SQL script reader, so a dependency can carry its
			// own DependsOn list, which is read recursively. It also needs its own UId.
			reader.ReadInto();
			while (reader.ReadNextCollectionItem()) {
				var dependency = new SqlScriptDescriptor();
				Read(reader, dependency);
				sqlScript.AddDependency(dependency);
			}
			reader.ReadOut();
		}

		/// <summary>
		/// Читает данные необходимые для зависимости схемы из хранилища.
		/// </summary>
		/// <param name="reader">Объект, из которого необходимо прочитать данные.</param>
		/// <param name="dependency">Объект назначения.</param>
		private void ReadSchemaDependency(DorraVex.Common.DataReader reader, SchemaDependencyItem dependency) {
			// Property names outside the six listed are skipped silently here, unlike the
			// descriptor readers, which throw on them. An entry with an empty UId is accepted.
			reader.ReadInto();
			while (!String.IsNullOrEmpty(reader.CurrentName)) {
				switch (reader.CurrentName) {
					case DescriptorUIdPropertyName:
						dependency.UId = ReadGuidValue(reader);
						break;
					case "Name":
						dependency.Name = ReadStringValue(reader);
						break;
					case DescriptorCreatedInSchemaUIdPropertyName:
						dependency.CreatedInSchemaUId = ReadGuidValue(reader);
						break;
					case DescriptorModifiedInSchemaUIdPropertyName:
						dependency.ModifiedInSchemaUId = ReadGuidValue(reader);
						break;
					case DescriptorSchemaUIdPropertyName:
						dependency.SchemaUId = ReadGuidValue(reader);
						break;
					case DescriptorManagerNamePropertyName:
						dependency.ManagerName = ReadStringValue(reader);
						break;
				}
				reader.Read();
			}
			reader.ReadOut();
		}

		/// <summary>
		/// Читает данные необходимые для дескриптора объекта из хранилища.
		/// </summary>
		/// <param name="reader">Объект, из которого необходимо прочитать данные.</param>
		/// <param name="descriptor">Объект назначения.</param>
		/// <returns>Признак, была ли обработана конкретная операция со свойством.</returns>
		private bool ReadDescriptor(DorraVex.Common.DataReader reader, Descriptor descriptor) {
			// Handles the fields shared by all descriptors. Returning false tells the caller to
			// try its own property names next.
			switch (reader.CurrentName) {
				case DescriptorUIdPropertyName:
					descriptor.UId = ReadGuidValue(reader);
					return true;
				case "Name":
					descriptor.Name = ReadDescriptorName(reader);
					return true;
				case DescriptorModifiedOnUtcPropertyName:
					// SpecifyKind only relabels the value as UTC and does not shift it, so a time
					// stored without a zone keeps its clock reading.
					descriptor.ModifiedOnUtc = DateTime.SpecifyKind(ReadDateTimeValue(reader), DateTimeKind.Utc);
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Write required package information to file system.
		/// </summary>
		/// <param name="writer">Object to which the data should be written.</param>
		/// <param name="packages">Source object.</param>
		private void WritePrimaryInfo(DorraVex.Common.DataWriter writer, IEnumerable<Package> packages) {
			// With FeatureSortPackageDependenciesByUId on, dependencies are written in UId order,
			// so the written list does not depend on the order they were added in. Otherwise the
			// collection's own order is kept.
			var sortedPackages = GlobalAppSettings.FeatureSortPackageDependenciesByUId ?
				packages.OrderBy(p => p.UId) : packages;
			foreach (var package in sortedPackages) {
				writer.WriteStartObject();
				WritePrimaryInfo(writer, package);
				writer.WriteFinishObject();
			}
		}

		/// <summary>
		/// Write required sql scripts links information to file system.
		/// </summary>
		/// <param name="writer">Object to which the data should be written.</param>
		/// <param name="sqlScripts">Source object.</param>
		private void WritePrimaryInfo(DorraVex.Common.DataWriter writer, IEnumerable<SqlScriptDescriptor> sqlScripts) {
			foreach (var sqlScript in sqlScripts) {
				writer.WriteStartObject();
				// The cast selects the Descriptor overload, so each dependent script is stored by
				// UId and Name only. Read(reader, SqlScriptDescriptor) reads these entries back as
				// full script descriptors.
				WritePrimaryInfo(writer, (Descriptor)sqlScript);
				writer.WriteFinishObject();
			}
		}

		/// <summary>
		/// Write required package information to file system.
		/// </summary>
		/// <param name="writer">Object to which the data should be written.</param>
		/// <param name="package">Source object.</param>
		private void WritePrimaryInfo(DorraVex.Common.DataWriter writer, Package package) {
			// Writes the fields that identify a package dependency. PackageType is cast to its
			// integer value, and ReadProperties turns it back into the enum through ReadEnumValue.
			writer.WriteValue(DescriptorUIdPropertyName, package.UId, Guid.Empty);
			writer.WriteValue(PackageVersionPropertyName, package.PackageVersion, String.Empty);
			writer.WriteValue("Name", package.Name, String.Empty);
			writer.WriteValue(PackageTypePropertyName, (int)package.PackageType, 0);
		}

		/// <summary>
		/// Write required descriptor information to file system.
		/// </summary>
		/// <param name="writer">Object to which the data should be written.</param>
		/// <param name="descriptor">Source object.</param>
		private void WritePrimaryInfo(DorraVex.Common.DataWriter writer, Descriptor descriptor) {
			// Identity fields shared by all descriptors. Schema parents, SQL script dependencies
			// and the Schema of a data descriptor are all stored in this reduced form.
			writer.WriteValue(DescriptorUIdPropertyName, descriptor.UId, Guid.Empty);
			writer.WriteValue("Name", descriptor.Name, String.Empty);
		}

		/// <summary>
		/// Write required schema dependency information to file system.
		/// </summary>
		/// <param name="writer">Object to which the data should be written.</param>
		/// <param name="schemaDependency">Source object.</param>
		private void WritePrimaryInfo(DorraVex.Common.DataWriter writer, SchemaDependencyItem schemaDependency) {
			// Mirrors the six names accepted by ReadSchemaDependency, so each dependency
			// round-trips through the same keys.
			writer.WriteValue(DescriptorUIdPropertyName, schemaDependency.UId, Guid.Empty);
			writer.WriteValue("Name", schemaDependency.Name, String.Empty);
			writer.WriteValue(DescriptorCreatedInSchemaUIdPropertyName, schemaDependency.CreatedInSchemaUId, Guid.Empty);
			writer.WriteValue(DescriptorModifiedInSchemaUIdPropertyName, schemaDependency.ModifiedInSchemaUId, Guid.Empty);
			writer.WriteValue(DescriptorSchemaUIdPropertyName, schemaDependency.SchemaUId, Guid.Empty);
			writer.WriteValue(DescriptorManagerNamePropertyName, schemaDependency.ManagerName, String.Empty);
		}

		/// <summary>
		/// Write required schemas dependencies information to file system.
		/// </summary>
		/// <param name="writer">Object to which the data should be written.</param>
		/// <param name="schemasDependencies">Source object.</param>
		private void WritePrimaryInfo(DorraVex.Common.DataWriter writer, IEnumerable<SchemaDependencyItem> schemasDependencies) {
			// Each dependency becomes an anonymous object inside the collection that the caller
			// has already opened.
			foreach (var schemaDependency in schemasDependencies) {
				writer.WriteStartObject();
				WritePrimaryInfo(writer, schemaDependency);
				writer.WriteFinishObject();
			}
		}

		/// <summary>
		/// Writes a collection of properties.
		/// </summary>
		/// <param name="writer">Object to which the data should be written.</param>
		/// <param name="properties">Source object.</param>
		private void Write(DorraVex.Common.DataWriter writer, IDictionary<string, string> properties) {
			// Keys become JSON property names in enumeration order. SaveSchemaProperties passes a
			// SortedDictionary, so there they come out sorted by key.
			foreach (KeyValuePair<string, string> item in properties) {
				writer.WriteValue(item.Key, item.Value, String.Empty);
			}
		}

		/// <summary>
		/// Each subfolder of Schemas is one schema. A schema whose descriptor cannot be read
		/// produces null and is left out of the package.
		/// </summary>
		private void LoadPackageSchemas(string packageDirectoryPath, Package package) {
			LoadPackageItems(packageDirectoryPath, GetSchemasDirectoryPath, itemDirectoryPath => {
				SchemaDescriptor schemaDescriptor = LoadSchemaDescriptor(itemDirectoryPath);
				ExecuteIfNotEmpty(schemaDescriptor, () => {
					string managerName = schemaDescriptor.ManagerName;
					// In .NET Standard compatibility mode, schemas whose manager is listed in
					// SkippedManagers are dropped while loading, even though their folders remain
					// on disk.
					if (GlobalAppSettings.NetStandardCompatibilityMode &&
						SkippedManagers.Contains(managerName)) {
						return;
					}
					package.AddSchema(schemaDescriptor);
				});
			});
		}

		/// <summary>
		/// Each subfolder of Assemblies holds one assembly and its descriptor.json. Unreadable ones
		/// are skipped the same way as schemas.
		/// </summary>
		private void LoadPackageAssemblies(string packageDirectoryPath, Package package) {
			LoadPackageItems(packageDirectoryPath, GetReferenceAssembliesDirectoryPath, itemDirectoryPath => {
				AssemblyDescriptor assemblyDescriptor = LoadAssemblyDescriptor(itemDirectoryPath);
				ExecuteIfNotEmpty(assemblyDescriptor, () => {
					package.AddReferenceAssembly(assemblyDescriptor);
				});
			});
		}

		private AssemblyDescriptor LoadAssemblyDescriptor(string assemblyDirectoryPath) {
			// The method group selects the Read overload for AssemblyDescriptor through the
			// generic Action<JsonDataReader, T> parameter.
			return CreateDescriptor<AssemblyDescriptor>(assemblyDirectoryPath, Read);
		}

		/// <summary>
		/// Each subfolder of SqlScripts becomes one SqlScriptDescriptor. Failed reads are skipped
		/// through ExecuteIfNotEmpty.
		/// </summary>
		private void LoadPackageSqlScripts(string packageDirectoryPath, Package package) {
			LoadPackageItems(packageDirectoryPath, GetSqlScriptsDirectoryPath, itemDirectoryPath => {
				SqlScriptDescriptor sqlScriptDescriptor = LoadSqlScriptDescriptor(itemDirectoryPath);
				ExecuteIfNotEmpty(sqlScriptDescriptor, () => {
					package.AddSqlScript(sqlScriptDescriptor);
				});
			});
		}

		private SqlScriptDescriptor LoadSqlScriptDescriptor(string sqlScriptDirectoryPath) {
			return CreateDescriptor<SqlScriptDescriptor>(sqlScriptDirectoryPath, Read);
		}

		private void LoadPackageData(string packageDirectoryPath, Package package) {
			// Each subfolder of Data becomes a PackageSchemaDataDescriptor. Its descriptor must
			// carry both a UId and a Schema, or the item is dropped.
			LoadPackageItems(packageDirectoryPath, GetSchemaDatasDirectoryPath, itemDirectoryPath => {
				PackageSchemaDataDescriptor dataDescriptor = LoadPackageSchemaDataDescriptor(itemDirectoryPath);
				ExecuteIfNotEmpty(dataDescriptor, () => {
					package.AddPackageSchemaData(dataDescriptor);
				});
			});
		}

		private PackageSchemaDataDescriptor LoadPackageSchemaDataDescriptor(string packageSchemaDataDirectoryPath) {
			return CreateDescriptor<PackageSchemaDataDescriptor>(packageSchemaDataDirectoryPath, Read);
		}

		/// <summary>
		/// Schema resources are read from subfolders of Resources and core resources from files
		/// directly in Resources, so both passes scan the same folder at different depths.
		/// </summary>
		private void LoadPackageResources(string packageDirectoryPath, Package package) {
			LoadPackageSchemaResources(packageDirectoryPath, package);
			LoadPackageCoreResources(packageDirectoryPath, package);
		}

		private void LoadPackageSchemaResources(string packageDirectoryPath, Package package) {
			LoadPackageItems(packageDirectoryPath, GetResourcesDirectoryPath, itemDirectoryPath => {
				// Every file in a resource subfolder is treated as one culture's resources for the
				// schema named by that folder.
				foreach (string fullResourcePath in DirectoryWrapper.GetFiles(itemDirectoryPath)) {
					SchemaResourceDescriptor resource = LoadSchemaResourceDescriptor(fullResourcePath);
					ExecuteIfNotEmpty(resource, () => {
						package.AddSchemaResource(resource);
					});
				}
			});
		}

		private SchemaResourceDescriptor LoadSchemaResourceDescriptor(string resourcePath) {
			var schemaResource = new SchemaResourceDescriptor();
			// Parsing and hashing run inside SafeItemOperation, so failures are attributed to this
			// resource. The return statement below then decides whether the result is kept.
			SafeItemOperation(schemaResource, () => {
				string fileName = Path.GetFileName(resourcePath);
				// The schema and manager names come from the name of the folder that holds the
				// file, while the culture comes from the file name.
				string directoryName = Path.GetFileName(Path.GetDirectoryName(resourcePath));
				string cultureName = ResourceNameParser.FindCultureNameFromResourceFileName(fileName);
				string schemaName = ResourceNameParser.FindSchemaNameFromDirectoryName(directoryName);
				string managerName = ResourceNameParser.FindManagerNameFromDirectoryName(directoryName);
				// Manager names taken from folder names are expanded to full names.
				// DeletePackageSchemaResources applies GetShortManagerName for the reverse
				// direction when it builds folder paths.
				if (managerName.IsNotNullOrEmpty()) {
					managerName = ResourceNameParser.GetFullManagerName(managerName);
				}
				schemaResource.Name = schemaName;
				schemaResource.ManagerName = managerName;
				schemaResource.CultureName = cultureName;
				schemaResource.Checksum = HashProvider.GetMD5HashByFile(resourcePath);
				schemaResource.IsLocalChanged = false;
			});
			// Returns null when either the culture or the schema name is empty, whether the parser
			// found none or the block above stopped early. ExecuteIfNotEmpty then skips it.
			return (schemaResource.CultureName.IsNullOrEmpty() || schemaResource.Name.IsNullOrEmpty()) ? null : schemaResource;
		}

		private void LoadPackageCoreResources(string packageDirectoryPath, Package package) {
			string resourcesDir = GetResourcesDirectoryPath(packageDirectoryPath);
			if (!DirectoryWrapper.Exists(resourcesDir)) {
				return;
			}
			foreach (string fullResourcePath in DirectoryWrapper.GetFiles(resourcesDir)) {
				CoreResourceDescriptor resource = LoadCoreResourceDescriptor(fullResourcePath);
				ExecuteIfNotEmpty(resource, () => {
					package.AddCoreResource(resource);
				});
			}
		}

		/// <summary>
		/// Core resource files must yield both a culture and a manager name; when either is missing
		/// the file is ignored and null is returned. Here the whole path, not only the file name,
		/// is passed to the parser.
		/// </summary>
		private CoreResourceDescriptor LoadCoreResourceDescriptor(string resourcePath) {
			var coreResource = new CoreResourceDescriptor();
			string cultureName = ResourceNameParser.FindCultureNameFromResourceFileName(resourcePath);
			if (cultureName.IsNullOrEmpty()) {
				return null;
			}
			var managerName = ResourceNameParser.FindManagerNameFromCoreResourceFileName(resourcePath);
			if (managerName.IsNullOrEmpty()) {
				return null;
			}
			coreResource.CultureName = cultureName;
			coreResource.Name = managerName;
			// The checksum is an MD5 hash of the file content. Like schema resources, it is loaded
			// as not changed locally.
			coreResource.Checksum = HashProvider.GetMD5HashByFile(resourcePath);
			coreResource.IsLocalChanged = false;
			return coreResource;
		}

		/// <summary>
		/// Shared loader. It resolves the category folder under the package and calls the callback
		/// once per immediate subfolder. A missing category folder simply yields no items.
		/// </summary>
		private void LoadPackageItems(string packageDirectoryPath, Func<string, string> getItemsDirectoryPath,
				Action<string> loadPackageItem) {
			string itemsPath = getItemsDirectoryPath(packageDirectoryPath);
			if (DirectoryWrapper.Exists(itemsPath)) {
				foreach (string itemDirectoryName in DirectoryWrapper.GetDirectories(itemsPath)) {
					// Path.Combine returns its second argument unchanged when that argument is
					// rooted, so this gives the right path whether GetDirectories returns full
					// paths or bare names.
					string itemDirectoryPath = Path.Combine(itemsPath, itemDirectoryName);
					loadPackageItem.Invoke(itemDirectoryPath);
				}
			}
		}

		/// <summary>
		/// The descriptor is first named after its folder, then descriptor.json is read over it,
		/// and a Name in the file replaces the folder name. Any failure, including a missing file,
		/// is reported with the folder path, and the method returns null.
		/// </summary>
		private T CreateDescriptor<T>(string directoryPath, Action<JsonDataReader, T> initializeDescriptor)
				where T : Descriptor, new() {
			var descriptor = new T();
			try {
				SetDescriptorNameBasedOnDirectory(descriptor, directoryPath);
				string packageDescriptorFilePath = Path.Combine(directoryPath, DescriptorFileName);
				CheckFileExist(packageDescriptorFilePath);
				InitializeDescriptor(initializeDescriptor, packageDescriptorFilePath, descriptor);
			} catch (Exception e) {
				var ex = new InvalidDescriptorInFileSystemException(e, directoryPath);
				HandleItemOperationException(descriptor, ex);
				return default(T);
			}
			return descriptor;
		}

		private Package CreatePackageDescriptorBasedOnDirectory(string directoryPath,
				Action<JsonDataReader, Package> initializeDescriptor) {
			// The package is named after its folder first, so a failure report still identifies
			// it.
			var package = new Package();
			try {
				SetDescriptorNameBasedOnDirectory(package, directoryPath);
				// With LoadPackagesWithoutDescriptors set, descriptor.json is not read at all. The
				// package then carries only its folder name and whatever defaults Package has.
				if (!LoadOptions.LoadPackagesWithoutDescriptors) {
					string packageDescriptorFilePath = Path.Combine(directoryPath, DescriptorFileName);
					CheckFileExist(packageDescriptorFilePath);
					InitializeDescriptor(initializeDescriptor, packageDescriptorFilePath, package);
				}
			} catch (Exception e) {
				var ex = new InvalidDescriptorInFileSystemException(e, directoryPath);
				HandleItemOperationException(package, ex);
				return null;
			}
			return package;
		}

		private void SavePackageSchema(Package package, SchemaDescriptor descriptor, string descriptorDirectoryPath,
				IPackageContentProvider contentProvider) {
			// Without a content provider only descriptor.json is written. With one, the metadata,
			// source content and properties come first and the descriptor is written last.
			LogDebugOperationStart(descriptor, "SavePackageSchema");
			CreateDirectory(descriptorDirectoryPath);
			if (contentProvider != null) {
				SaveSchemaMetaData(descriptorDirectoryPath, package, descriptor, contentProvider);
				SaveSchemaContent(package, descriptor, contentProvider);
				SaveSchemaProperties(descriptorDirectoryPath, package, descriptor, contentProvider);
			}
			SaveDescriptor(descriptorDirectoryPath, descriptor);
			LogDebugOperationEnd(descriptor, "SavePackageSchema");
		}

		private void SaveSchemaMetaData(string schemaDirectoryPath, Package package, SchemaDescriptor schema,
				IPackageContentProvider contentProvider) {
			// The provider's metadata stream becomes metadata.json in the schema folder. A null
			// stream leaves any existing file untouched.
			string metaDataPath = Path.Combine(schemaDirectoryPath, MetaDataFileName);
			using (Stream metaDataContent = contentProvider.GetSchemaMetaData(package, schema)){
				SaveToFile(metaDataPath, metaDataContent);
			}
		}

		private void SaveSchemaProperties(string schemaDirectoryPath, Package package, SchemaDescriptor schema,
				IPackageContentProvider contentProvider) {
			// A null property set writes no properties.json. Updated schemas are cleared before
			// saving, so for them an older properties.json is gone as well.
			IDictionary<string, string> properties = contentProvider.GetSchemaProperties(package, schema);
			if (properties == null) {
				return;
			}
			// Copying into a SortedDictionary makes the key order in properties.json independent
			// of the provider's dictionary order.
			var sortedProperties = new SortedDictionary<string, string>(properties);
			string propertiesPath = Path.Combine(schemaDirectoryPath, PropertiesFileName);
			CreateFile(propertiesPath, DataWriterSettings, SchemaPropertiesPropertyName, 
				writer => Write(writer, sortedProperties));
		}

		private void SavePackageReferenceAssembly(Package package, AssemblyDescriptor descriptor,
			string descriptorDirectoryPath, IPackageContentProvider contentProvider) {
			// Without a content provider nothing is written for an assembly, not even its folder
			// or descriptor, whereas a schema still gets its descriptor.
			if (contentProvider == null) {
				return;
			}
			CreateDirectory(descriptorDirectoryPath);
			using (Stream packageContent = contentProvider.GetReferenceAssembly(package, descriptor)) {
				// The file keeps the descriptor's full Name while the folder drops the extension.
				// For example, Name "Foo.dll" gives Assemblies/Foo/Foo.dll.
				SaveToFile(Path.Combine(descriptorDirectoryPath, descriptor.Name), packageContent);
			}
			SaveDescriptor(descriptorDirectoryPath, descriptor);
		}

		private void SavePackageSqlScript(Package package, SqlScriptDescriptor descriptor,
				string descriptorDirectoryPath, IPackageContentProvider contentProvider) {
			if (contentProvider == null) {
				return;
			}
			CreateDirectory(descriptorDirectoryPath);
			// A script named "Init" is stored as SqlScripts/Init/Init.sql. The folder name comes
			// from GetSqlScriptDirectoryPath, which strips any extension from the name.
			string fileName = GetSqlScriptFileName(descriptor.Name);
			using (Stream packageContent = contentProvider.GetSqlScript(package, descriptor)) {
				SaveToFile(Path.Combine(descriptorDirectoryPath, fileName), packageContent);
			}
			SaveDescriptor(descriptorDirectoryPath, descriptor);
		}

		private void SavePackageSchemaData(Package package, PackageSchemaDataDescriptor descriptor,
				string descriptorDirectoryPath, IPackageContentProvider contentProvider) {
			// Writes data.json and filter.json from the provider, then the localized data files,
			// then the descriptor. SaveToFile skips any null stream.
			CreateDirectory(descriptorDirectoryPath);
			string dataPath = Path.Combine(descriptorDirectoryPath, SchemaDataFileName);
			using (Stream dataContent = contentProvider.GetPackageSchemaData(package, descriptor)) {
				SaveToFile(dataPath, dataContent);
			}
			string filterPath = Path.Combine(descriptorDirectoryPath, SchemaDataFilterFileName);
			using (Stream packageSchemaDataFilter = contentProvider.GetPackageSchemaDataFilter(package, descriptor)) {
				SaveToFile(filterPath, packageSchemaDataFilter);
			}
			// The Localization folder sits inside this schema data item's own folder, not at
			// package level.
			string localizationDirPath = GetSchemaDataLocalizationPath(descriptorDirectoryPath,
				LocalizationDirectoryName);
			SavePackageSchemaDataLocalization(localizationDirPath, package, descriptor, contentProvider);
			SaveDescriptor(descriptorDirectoryPath, descriptor);
		}

		private void SavePackageSchemaDataLocalization(string packageSchemaDataDirPath, Package package,
				PackageSchemaDataDescriptor dataDescriptor, IPackageContentProvider contentProvider) {
			CreateDirectory(packageSchemaDataDirPath);
			// The template is joined to the folder path before formatting. For example, culture
			// "en-US" yields Localization/data.en-US.json inside the data item's folder.
			var localizationData = contentProvider.GetPackageSchemaDataLocalization(package, dataDescriptor);
			foreach (var cultureName in localizationData.Keys) {
				string fileName = string.Format(Path.Combine(packageSchemaDataDirPath, SchemaDataLocalizedFileNameTemplate),
					cultureName);
				// Each localized stream is disposed right after it is copied, so the provider's
				// dictionary values cannot be reused after this call.
				using (var dataContent = localizationData[cultureName]) {
					SaveToFile(fileName, dataContent);
				}
			}
		}

		private void SavePackageResources(string packageDirectoryPath, Package package,
				IPackageContentProvider contentProvider) {
			// Resource saving is delegated to a separate resources storage. Its item errors are
			// appended to this storage's ItemErrors so callers see one combined list.
			IPackageResourcesStorage fileResourcesStorage = GetPackageFileResourcesStorage(packageDirectoryPath, 
				package, contentProvider);
			fileResourcesStorage.Save();
			ItemErrors.AddRange(fileResourcesStorage.ItemErrors);
		}

		private void SaveDescriptor(string path, SchemaDescriptor descriptor) {
			// Schema and assembly descriptors use the plain indented settings, while SQL script
			// and schema data descriptors below use the settings that also write default values.
			SaveDescriptor(path, DataWriterSettings, PackageDescriptorPropertyName, writer => Write(writer, descriptor));
		}

		private void SaveDescriptor(string path, AssemblyDescriptor descriptor) {
			SaveDescriptor(path, DataWriterSettings, PackageDescriptorPropertyName, writer => Write(writer, descriptor));
		}

		private void SaveDescriptor(string path, SqlScriptDescriptor descriptor) {
			// The SqlScript root name and WriteDefValues settings are specific to script
			// descriptors. The file name is still descriptor.json.
			SaveDescriptor(path, DataWriterWriteDefValuesSettings, PackageSqlScriptDescriptorPropertyName,
				writer => Write(writer, descriptor));
		}

		private void SaveDescriptor(string path, PackageSchemaDataDescriptor descriptor) {
			// A data descriptor without a Schema is rejected before anything is deleted or
			// written, because Write dereferences descriptor.Schema to record its UId and Name.
			if (descriptor.Schema == null) {
				throw new InvalidObjectStateException(string.Format(
					(string)new LocalizableString(ResourceManagerName, "PackageFileStorage.Exception.CannotInitializeProperty"),
					PackageSchemaDataSchemaPropertyName));
			}
			FileUtilities.Delete(Path.Combine(path, DescriptorFileName));
			SaveDescriptor(path, DataWriterWriteDefValuesSettings, PackageDescriptorPropertyName,
				writer => Write(writer, descriptor));
		}

		/// <summary>
		/// Every descriptor file passes through here. descriptorFileName defaults to
		/// descriptor.json, and SaveAppDescriptor passes app-descriptor.json instead.
		/// </summary>
		private void SaveDescriptor(string path, DorraVex.Common.JsonDataWriterSettings jsonDataWriterSettings, string startObjectName,
				Action<JsonDataWriter> writeDescriptor, string descriptorFileName = DescriptorFileName) {
			string filePath = Path.Combine(path, descriptorFileName);
			CreateFile(filePath, jsonDataWriterSettings, startObjectName, writeDescriptor);
		}

		private void SaveToFile(string filePath, Stream sourceStream) {
			// A null stream means the provider has no content of that kind. The target file is
			// then left exactly as it was, neither deleted nor truncated.
			if (sourceStream == null) {
				return;
			}
			FileUtilities.Delete(filePath);
			// The target is recreated for writing, and FileShare.Read lets other readers open it
			// while the copy is in progress.
			using (Stream destinationStream = FileStreamWrapper.Create(filePath, FileMode.Create, FileAccess.Write,
					FileShare.Read)) {
				// Rewinding copies the whole stream no matter where the provider left its
				// position. This requires a seekable stream, because setting Position on a
				// non-seekable one throws.
				sourceStream.Position = 0;
				StreamUtilities.Write(sourceStream, destinationStream);
				destinationStream.Flush();
			}
		}

		private void UpdatePackage(Package package, IPackageContentProvider contentProvider) {
			LogInfoOperationStart(package, "UpdatePackage");
			// A renamed package's folder is moved from OldName to Name first, so the following
			// save writes into the existing content at the new location.
			if (package.IsRenamed) {
				string currentPackagePath = Path.Combine(StorageDirectoryPath, package.OldName);
				string newPackagePath = Path.Combine(StorageDirectoryPath, package.Name);
				MoveDirectory(currentPackagePath, newPackagePath);
			}
			SavePackage(package, contentProvider);
			LogInfoOperationEnd(package, "UpdatePackage");
		}

		private void UpdatePackageSchema(Package package, string packageDirectoryPath, SchemaDescriptor descriptor, string descriptorDirectoryPath,
				IPackageContentProvider contentProvider) {
			LogDebugOperationStart(descriptor, "UpdatePackageSchema");
			// Moves the schema folder when the schema came from another package or was renamed,
			// then empties the folder and rewrites it completely.
			MoveDirectory(packageDirectoryPath, descriptor, descriptorDirectoryPath);
			// Clearing keeps the folder itself but deletes its files and subfolders, so files this
			// save does not produce do not survive an update.
			ClearDirectory(descriptorDirectoryPath);
			SavePackageSchema(package, descriptor, descriptorDirectoryPath, contentProvider);
			LogDebugOperationEnd(descriptor, "UpdatePackageSchema");
		}

		private void UpdatePackageReferenceAssembly(Package package, AssemblyDescriptor descriptor,
		string descriptorDirectoryPath, IPackageContentProvider contentProvider) {
			// Assembly updates clear the folder at the path for the current name and then write
			// the assembly and descriptor again.
			ClearDirectory(descriptorDirectoryPath);
			SavePackageReferenceAssembly(package, descriptor, descriptorDirectoryPath, contentProvider);
		}

		private void UpdatePackageSqlScript(Package package, SqlScriptDescriptor descriptor,
				string descriptorDirectoryPath, IPackageContentProvider contentProvider) {
			// A renamed script's old folder is located by the package name and OldName, and is
			// moved to the new path before it is cleared.
			if (descriptor.IsRenamed) {
				string oldSqlScriptDirectory = GetFullSqlScriptDirectoryPath(package.Name, descriptor.OldName);
				MoveDirectory(oldSqlScriptDirectory, descriptorDirectoryPath);
			}
			ClearDirectory(descriptorDirectoryPath);
			SavePackageSqlScript(package, descriptor, descriptorDirectoryPath, contentProvider);
		}

		private void UpdatePackageSchemaData(Package package, PackageSchemaDataDescriptor descriptor,
				string descriptorDirectoryPath, IPackageContentProvider contentProvider) {
			// After a possible rename move the folder is not cleared. Files the provider supplies
			// overwrite their counterparts, and other files stay in place.
			if (descriptor.IsRenamed) {
				string oldPackageSchemaDataDirectoryPath = GetFullSchemaDataDirectoryPath(package.Name, descriptor.OldName);
				MoveDirectory(oldPackageSchemaDataDirectoryPath, descriptorDirectoryPath);
			}
			SavePackageSchemaData(package, descriptor, descriptorDirectoryPath, contentProvider);
		}

		/// <summary>
		/// Runs at the start of Save. Deleted packages lose their whole folder, while modified
		/// packages lose only the child items marked Deleted.
		/// </summary>
		private void DeleteItems() {
			foreach (var package in Packages) {
				switch (package.State) {
					case PackageStorageObjectState.Modified:
						DeletePackageItems(package);
						break;
					case PackageStorageObjectState.Deleted:
						DeletePackage(package);
						// OnPackageSaved is raised here for deleted packages because Save's own
						// switch does nothing for the Deleted state.
						OnPackageSaved(package);
						break;
				}
			}
		}

		private void DeletePackage(Package package) {
			LogInfoOperationStart(package, "DeletePackage");
			string packageDirectoryPath = Path.Combine(StorageDirectoryPath, package.Name);
			DeleteDirectory(packageDirectoryPath);
			LogInfoOperationEnd(package, "DeletePackage");
		}

		/// <summary>
		/// Removes deleted schemas, assemblies, scripts, data and resources in that order, then
		/// raises OnResourceSaved once for the package.
		/// </summary>
		private void DeletePackageItems(Package package) {
			LogInfoOperationStart(package, "DeletePackageItems");
			string packageDirectoryPath = GetPackageDirectoryPath(package.Name);
			DeletePackageSchemas(packageDirectoryPath, package);
			DeletePackageReferenceAssemblies(packageDirectoryPath, package);
			DeletePackageSqlScripts(packageDirectoryPath, package);
			DeletePackageSchemaData(packageDirectoryPath, package);
			DeletePackageSchemaResources(packageDirectoryPath, package);
			DeletePackageCoreResources(packageDirectoryPath, package);
			OnResourceSaved(package);
			LogInfoOperationEnd(package, "DeletePackageItems");
		}

		private void DeletePackageSchemas(string packageDirectoryPath, Package package) {
			DeletePackageItems(packageDirectoryPath, package, package.Schemas, GetSchemaDirectoryPath,
				OnSchemaSaved);
		}

		private void DeletePackageReferenceAssemblies(string packageDirectoryPath, Package package) {
			DeletePackageItems(packageDirectoryPath, package, package.ReferenceAssemblies,
				GetReferenceAssemblyDirectoryPath, OnAssemblySaved);
		}

		private void DeletePackageSqlScripts(string packageDirectoryPath, Package package) {
			DeletePackageItems(packageDirectoryPath, package, package.SqlScripts,
				GetSqlScriptDirectoryPath, OnSqlScriptSaved);
		}

		private void DeletePackageSchemaData(string packageDirectoryPath, Package package) {
			DeletePackageItems(packageDirectoryPath, package, package.PackageData,
				GetSchemaDataDirectoryPath, OnSchemaDataSaved);
		}

		private void DeletePackageItems<T>(string packagePath, Package package, IEnumerable<T> items, Func<string, string, string> getItemPath,
				Action<Package, T> processSavedItem) where T : Descriptor {
			// Each item runs inside its own SafeItemOperation, so a failed deletion is attributed
			// to that item. The saved callback is reached only after its folder has been deleted.
			foreach (T item in items) {
				SafeItemOperation(item, () => {
					if (item.State == PackageStorageObjectState.Deleted) {
						// Folder paths come from the same getters used for saving, so a deleted
						// item's folder is looked up under its current Name.
						string directoryPath = getItemPath(packagePath, item.Name);
						DeleteDirectory(directoryPath);
						processSavedItem(package, item);
					}
				});
			}
		}

		private void DeletePackageSchemaResources(string packageDirectoryPath, Package package) {
			foreach (SchemaResourceDescriptor descriptor in package.SchemaResources) {
				SafeItemOperation(descriptor, () => {
					if (descriptor.State == PackageStorageObjectState.Deleted) {
						// Schema resource folders may be named with the schema name alone or as
						// name.shortManagerName. Both forms are removed when a manager name is
						// known.
						string resourcePath = GetResourcesDirectoryPath(packageDirectoryPath, descriptor.Name);
						DeleteDirectory(resourcePath);
						string managerName = descriptor.ManagerName;
						if (managerName.IsNotNullOrEmpty()) {
							var shortManagerName = ResourceNameParser.GetShortManagerName(managerName);
							resourcePath = $"{resourcePath}.{shortManagerName}";
							DeleteDirectory(resourcePath);
						}
					}
				});
			}
		}

		private void DeletePackageCoreResources(string packageDirectoryPath, Package package) {
			foreach (CoreResourceDescriptor descriptor in package.CoreResources) {
				SafeItemOperation(descriptor, () => {
					if (descriptor.State == PackageStorageObjectState.Deleted) {
						string name = descriptor.Name;
						string cultureName = descriptor.CultureName;
						// The file name comes from
						// PackageFileResourcesStorage.GetCultureCoreResourceFileName for this name
						// and culture. A missing file is skipped rather than treated as an error.
						string resourceFileName = PackageFileResourcesStorage.GetCultureCoreResourceFileName(name, cultureName);
						string resourceFilePath = Path.Combine(GetResourcesDirectoryPath(packageDirectoryPath), resourceFileName);
						DeleteFileIfExists(resourceFilePath);
					}
				});
			}
		}

		private void SavePackageItems<T>(string packagePath, Package package, IPackageContentProvider contentProvider, IEnumerable<T> packageItems,
				Func<string, string, string> getDescriptorPath, Action<IPackageContentProvider, Package, T, string, string> processChangedItem,
				Action<IPackageContentProvider, Package, T, string> processNewItem) where T : Descriptor{
			// Dispatches by state: Modified goes to the changed-item handler with the package
			// path, New goes to the new-item handler, and Default, Deleted and ModifiedLocally
			// items are left untouched.
			foreach (T descriptor in packageItems) {
				// The path is computed before SafeItemOperation. For assemblies, scripts and data,
				// an item with an empty Name makes the path getter throw
				// ArgumentNullOrEmptyException outside that guard.
				string descriptorPath = getDescriptorPath(packagePath, descriptor.Name);
				SafeItemOperation(descriptor, () => {
					switch (descriptor.State) {
						case PackageStorageObjectState.Modified:
							processChangedItem(contentProvider, package, descriptor, packagePath, descriptorPath);
							break;
						case PackageStorageObjectState.New:
							processNewItem(contentProvider, package, descriptor, descriptorPath);
							break;
						case PackageStorageObjectState.Default:
						case PackageStorageObjectState.Deleted:
						case PackageStorageObjectState.ModifiedLocally:
							break;
						default:
							// Any state outside the listed values raises UnsupportedTypeException
							// inside SafeItemOperation, so it is attributed to that item.
							throw new UnsupportedTypeException(descriptor.State.ToString());
					}
				});
			}
		}

		/// <summary>
		/// The five-argument overload serves as the Modified handler. SavePackageSchemas passes the
		/// same method group twice, and overload resolution picks each overload by the delegate's
		/// shape.
		/// </summary>
		private void ProcessChangedSchema(IPackageContentProvider contentProvider, Package package, SchemaDescriptor descriptor, 
				string packagePath, string descriptorPath) {
			UpdatePackageSchema(package, packagePath, descriptor, descriptorPath, contentProvider);
			OnSchemaSaved(package, descriptor);
		}

		/// <summary>
		/// Serves as the New handler: no move or clearing happens, and the schema is written
		/// straight into its folder.
		/// </summary>
		private void ProcessChangedSchema(IPackageContentProvider contentProvider, Package package, SchemaDescriptor descriptor, string descriptorPath) {
			SavePackageSchema(package, descriptor, descriptorPath, contentProvider);
			OnSchemaSaved(package, descriptor);
		}

		/// <summary>
		/// Changed and new handlers differ only in whether the folder is cleared first. Both raise
		/// OnAssemblySaved once the write returns.
		/// </summary>
		private void ProcessChangedAssembly(IPackageContentProvider contentProvider, Package package, 
				AssemblyDescriptor descriptor, string packagePath, string descriptorPath) {
			UpdatePackageReferenceAssembly(package, descriptor, descriptorPath, contentProvider);
			OnAssemblySaved(package, descriptor);
		}

		private void ProcessNewAssembly(IPackageContentProvider contentProvider, Package package, AssemblyDescriptor descriptor, string descriptorPath) {
			SavePackageReferenceAssembly(package, descriptor, descriptorPath, contentProvider);
			OnAssemblySaved(package, descriptor);
		}

		/// <summary>
		/// Updates go through the rename-aware path. New items write directly, and both raise
		/// OnSchemaDataSaved afterwards.
		/// </summary>
		private void ProcessChangedPackageSchemaData(IPackageContentProvider contentProvider, Package package, PackageSchemaDataDescriptor descriptor, string packagePath,
				string descriptorPath) {
			UpdatePackageSchemaData(package, descriptor, descriptorPath, contentProvider);
			OnSchemaDataSaved(package, descriptor);
		}

		private void ProcessNewPackageSchemaData(IPackageContentProvider contentProvider, Package package, PackageSchemaDataDescriptor descriptor, string descriptorPath) {
			SavePackageSchemaData(package, descriptor, descriptorPath, contentProvider);
			OnSchemaDataSaved(package, descriptor);
		}

		/// <summary>
		/// The descriptor path passed in is already built from the new name, which is the target of
		/// any rename move.
		/// </summary>
		private void ProcessChangedSqlScript(IPackageContentProvider contentProvider, Package package, SqlScriptDescriptor descriptor, string packagePath,
				string descriptorPath) {
			UpdatePackageSqlScript(package, descriptor, descriptorPath, contentProvider);
			OnSqlScriptSaved(package, descriptor);
		}

		private void ProcessNewSqlScript(IPackageContentProvider contentProvider, Package package, SqlScriptDescriptor descriptor, string descriptorPath) {
			SavePackageSqlScript(package, descriptor, descriptorPath, contentProvider);
			OnSqlScriptSaved(package, descriptor);
		}

		/// <summary>
		/// Existence is checked first, so an already missing file is not an error.
		/// </summary>
		private void DeleteFileIfExists(string path) {
			if (FileWrapper.Exists(path)) {
				FileWrapper.Delete(path);
			}
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Загружает все доступные пакеты из хранилища.
		/// </summary>
		protected override void LoadInternal() {
			// Each storage subfolder is tried as a package, and a null from LoadPackage means the
			// folder was skipped. An exception thrown from LoadPackage ends the whole load.
			foreach (string directoryName in GetStorageDirectories()) {
				string directoryPath = Path.Combine(StorageDirectoryPath, directoryName);
				Package package = LoadPackage(directoryPath);
				if (package != null) {
					Add(package, true);
				}
			}
			// SpecifyDependencies and SpecifyPackageSchemaData run once after the loop, when every
			// loadable package has been added.
			SpecifyDependencies();
			SpecifyPackageSchemaData();
		}

		/// <summary>
		/// Возвращает имя по папке
		/// </summary>
		/// <param name="directoryPath">Полный путь к папке</param>
		/// <returns>Имя по папке</returns>
		protected virtual string GetDescriptorNameBasedOnDirectory(string directoryPath) {
			// Path.GetFileName of a folder path gives its last segment, so ".../Packages/Base"
			// gives "Base". A path ending in a separator gives an empty name.
			return Path.GetFileName(directoryPath);
		}

		/// <summary>
		/// Устанавливает имя объекта метаинформации пакета по папке
		/// </summary>
		/// <param name="descriptor">Метаинформации пакета</param>
		/// <param name="directoryPath">Путь к папке</param>
		protected virtual void SetDescriptorNameBasedOnDirectory(Descriptor descriptor, string directoryPath) {
			descriptor.Name = GetDescriptorNameBasedOnDirectory(directoryPath);
		}

		/// <summary>
		/// Читает логическое значение из источника данных.
		/// </summary>
		/// <param name="reader">Источник данных.</param>
		protected bool ReadBoolValue(DorraVex.Common.DataReader reader) {
			return reader.GetBoolValue();
		}

		/// <summary>
		/// Читает строковое значение из источника данных.
		/// </summary>
		/// <param name="reader">Источник данных.</param>
		protected virtual string ReadStringValue(DorraVex.Common.DataReader reader) {
			return reader.GetStringValue();
		}

		/// <summary>
		/// Читает значение уникального идентификатора из источника данных.
		/// </summary>
		/// <param name="reader">Источник данных.</param>
		protected virtual Guid ReadGuidValue(DorraVex.Common.DataReader reader) {
			return reader.GetGuidValue();
		}

		/// <summary>
		/// Читает значение перечисления из источника данных.
		/// </summary>
		/// <typeparam name="TValue">Тип перечисления.</typeparam>
		/// <param name="reader">Источник данных.</param>
		protected TValue ReadEnumValue<TValue>(DorraVex.Common.DataReader reader)
				where TValue : struct {
			return reader.GetEnumValue<TValue>();
		}

		/// <summary>
		/// Читает значение даты и времени из источника данных.
		/// </summary>
		/// <param name="reader">Источник данных</param>
		protected DateTime ReadDateTimeValue(DorraVex.Common.DataReader reader) {
			return reader.GetDateTimeValue();
		}

		/// <summary>
		/// Читает значение имени дескриптора из источника данных.
		/// </summary>
		/// <param name="reader">Источник данных</param>
		protected virtual string ReadDescriptorName(DorraVex.Common.DataReader reader) {
			return ReadStringValue(reader);
		}

		/// <summary>
		/// Every immediate subfolder of the storage root is a package candidate. Overriding this
		/// changes which folders LoadInternal tries.
		/// </summary>
		protected virtual IEnumerable<string> GetStorageDirectories() {
			return DirectoryWrapper.GetDirectories(StorageDirectoryPath);
		}

		protected virtual SchemaDescriptor LoadSchemaDescriptor(string schemaDirectoryPath) {
			// The checksum is calculated only after the descriptor has been read successfully, by
			// hashing the schema folder through HashProvider.
			return CreateDescriptor<SchemaDescriptor>(schemaDirectoryPath, (reader, descriptor) => {
				Read(reader, descriptor);
				CalculateSchemaChecksum(descriptor, schemaDirectoryPath);
			});
		}

		protected virtual Package LoadPackage(string packageDirectoryPath) {
			// A null descriptor means the failure has already been reported, so the folder is
			// skipped without loading any items.
			Package package = LoadPackageDescriptor(packageDirectoryPath);
			if (package == null) {
				return null;
			}
			// An empty version raises from LoadPackage itself rather than being reported per item.
			// LoadPackageDescriptor fills an empty version with "1.0.0" when it reads the file, so
			// this mainly fires when the descriptor is not read or SetOrUpdateDorraVexVersion is
			// overridden.
			if (String.IsNullOrEmpty(package.DorraVexVersion)) {
				throw new InvalidObjectStateException(string.Format(
					(string)new LocalizableString(ResourceManagerName, "PackageStorage.Exception.PackageForObsoleteSystemVersion"),
					package.Name));
			}
			// Each item category loads only when its LoadOptions flag is set.
			if (LoadOptions.LoadSchemas) {
				LoadPackageSchemas(packageDirectoryPath, package);
			}
			if (LoadOptions.LoadReferenceAssemblies) {
				LoadPackageAssemblies(packageDirectoryPath, package);
			}
			if (LoadOptions.LoadPackageData) {
				LoadPackageData(packageDirectoryPath, package);
			}
			if (LoadOptions.LoadSqlScripts) {
				LoadPackageSqlScripts(packageDirectoryPath, package);
			}
			if (LoadOptions.LoadResources) {
				LoadPackageResources(packageDirectoryPath, package);
			}
			// File content is loaded for every package whatever the LoadOptions flags say, using
			// the storage created in the constructor.
			LoadFileContent(_fileContentStorage, package);
			return package;
		}

		/// <summary>
		/// SavePackageInternal and DeletePackageItems resolve package folders through this method,
		/// so an override moves where they read and write.
		/// </summary>
		protected virtual string GetPackageDirectoryPath(string packageName) {
			return Path.Combine(StorageDirectoryPath, packageName);
		}

		/// <summary>
		/// Returns the full path to the schema data directory.
		/// </summary>
		/// <param name="packageName">Package name.</param>
		/// <param name="name">Schema data name.</param>
		protected virtual string GetFullSchemaDataDirectoryPath(string packageName, string name) {
			// GetSchemaDataDirectoryPath receives the package name here, so the result is
			// root/package/Data/name-without-extension.
			return Path.Combine(StorageDirectoryPath, GetSchemaDataDirectoryPath(packageName, name));
		}

		/// <summary>
		/// Returns the full path to the sql script directory.
		/// </summary>
		/// <param name="packageName">Package name.</param>
		/// <param name="name">Script name.</param>
		/// <returns></returns>
		protected virtual string GetFullSqlScriptDirectoryPath(string packageName, string name) {
			return Path.Combine(StorageDirectoryPath, GetSqlScriptDirectoryPath(packageName, name));
		}

		/// <summary>
		/// Creates the package schemas directory.
		/// </summary>
		/// <param name="parentDirectoryPath">The parent directory path.</param>
		/// <returns>The package schemas directory.</returns>
		protected virtual string CreateSchemasDirectory(string parentDirectoryPath) {
			// The Create*Directory helpers make the category folder only when it is missing and
			// return its path. The matching Save methods call them before looping over items.
			var schemaPath = GetSchemasDirectoryPath(parentDirectoryPath);
			CreateDirectoryIfNotExists(schemaPath);
			return schemaPath;
		}

		/// <summary>
		/// Creates a directory for assemblies.
		/// </summary>
		/// <param name="parentDirectoryPath">Path to the parent directory.</param>
		/// <returns>The package assemblies directory.</returns>
		protected virtual string CreateAssembliesDirectory(string parentDirectoryPath) {
			// Uses the same Assemblies name as GetReferenceAssembliesDirectoryPath, so saving and
			// loading agree on the folder.
			var assemblyPath = Path.Combine(parentDirectoryPath, AssembliesDirectoryName);
			CreateDirectoryIfNotExists(assemblyPath);
			return assemblyPath;
		}

		/// <summary>
		/// Creates the package sql scripts directory.
		/// </summary>
		/// <param name="parentDirectoryPath">The parent directory path.</param>
		/// <returns>The package sql scripts directory path.</returns>
		protected virtual string CreateSqlScriptsDirectory(string parentDirectoryPath) {
			var sqlScriptPath = Path.Combine(parentDirectoryPath, SqlScriptsDirectoryName);
			CreateDirectoryIfNotExists(sqlScriptPath);
			return sqlScriptPath;
		}
		
		/// <summary>
		/// Creates a directory for package data files.
		/// </summary>
		/// <param name="parentDirectoryPath">Path to the parent directory.</param>
		/// <returns>The package data directory.</returns>
		protected virtual string CreatePackageDataDirectory(string parentDirectoryPath) {
			var dataDirectoryPath = Path.Combine(parentDirectoryPath, DataDirectoryName);
			CreateDirectoryIfNotExists(dataDirectoryPath);
			return dataDirectoryPath;
		}

		/// <summary>
		/// Создает указанную директорию.
		/// </summary>
		/// <param name="directoryPath">Путь к создаваемой директории.</param>
		protected virtual void CreateDirectory(string directoryPath) {
			// The single point where this class creates folders, apart from the recreate step in
			// CreatePackageDirectory.
			DirectoryWrapper.CreateDirectory(directoryPath);
		}

		/// <summary>
		/// Returns the directory's files to be deleted.
		/// </summary>
		/// <param name="directoryPath">Directory path.</param>
		/// <returns>The list of the directory's files to be deleted.</returns>
		protected virtual IEnumerable<string> GetDirectoryFilesToDelete(string directoryPath) {
			// ClearDirectory deletes exactly the files returned here, so an override that leaves a
			// file out keeps that file through updates.
			var files = DirectoryWrapper.GetFiles(directoryPath);
			return files;
		}

		/// <summary>
		/// Удаляет указанную директорию.
		/// </summary>
		/// <param name="directoryPath">Путь к удаляемой директории.</param>
		protected virtual void DeleteDirectory(string directoryPath) {
			// Missing folders are ignored, and existing ones are removed recursively together with
			// their contents.
			if (DirectoryWrapper.Exists(directoryPath)) {
				DirectoryWrapper.Delete(directoryPath, true);
			}
		}

		/// <summary>
		/// Перемещает указанную директорию в новое место.
		/// </summary>
		/// <param name="sourceDirectoryPath">Путь к перемещаемой директории.</param>
		/// <param name="targetDirectoryPath">Путь для перемещения директорию.</param>
		protected virtual void MoveDirectory(string sourceDirectoryPath, string targetDirectoryPath) {
			// Delegates straight to DirectoryWrapper.Move without checking either path.
			DirectoryWrapper.Move(sourceDirectoryPath, targetDirectoryPath);
		}

		/// <summary>
		/// Очищает содержимое указанной директории.
		/// </summary>
		/// <param name="directoryPath">Путь к директории, содержимое которой необходимо очистить.</param>
		protected virtual void ClearDirectory(string directoryPath) {
			// Empties the folder but keeps it: files come from GetDirectoryFilesToDelete, and then
			// every subfolder is deleted recursively.
			if (DirectoryWrapper.Exists(directoryPath)) {
				var filesToDelete = GetDirectoryFilesToDelete(directoryPath);
				foreach (var file in filesToDelete) {
					FileWrapper.Delete(file);
				}
				foreach (var directory in DirectoryWrapper.GetDirectories(directoryPath)) {
					DeleteDirectory(directory);
				}
			}
		}

		/// <summary>
		/// Write required package information to file system.
		/// </summary>
		/// <param name="writer">Object to which the data should be written.</param>
		/// <param name="package">Source object.</param>
		protected virtual void Write(DorraVex.Common.DataWriter writer, Package package) {
			WritePrimaryInfo(writer, package);
			// The version is stamped from the executing assembly on every save rather than copied
			// from package.DorraVexVersion, so any save updates the recorded version.
			writer.WriteValue(DorraVexVersionPropertyName, AssemblyUtilities.GetExecutionAssemblyVersionBuildString(),
				String.Empty);
			// ModifiedOnUtc is passed DateTime.MinValue as its default. Maintainer, ProjectPath,
			// Description and Annotation are written only when they are not null.
			writer.WriteValue(DescriptorModifiedOnUtcPropertyName, package.ModifiedOnUtc, DateTime.MinValue);
			if (package.Maintainer != null) {
				writer.WriteValue(PackageMaintainerPropertyName, package.Maintainer, String.Empty);
			}
			if (package.ProjectPath != null) {
				writer.WriteValue(PackageProjectPathPropertyName, package.ProjectPath, String.Empty);
			}
			if (package.Description != null) {
				writer.WriteValue(PackageDescriptionPropertyName, package.Description, String.Empty);
			}
			if (package.Annotation != null) {
				writer.WriteValue(PackageAnnotationPropertyName, package.Annotation, String.Empty);
			}
			// DependsOn is written as a collection, which stays empty when the package has no
			// dependencies.
			writer.WriteStartCollection(PackageDependsOnPropertyName);
			WritePrimaryInfo(writer, package.DependsOn);
			writer.WriteFinishCollection();
		}

		/// <summary>
		/// Reads the data required for the package descriptor from the data source.
		/// </summary>
		/// <param name="reader">The object from which the data should be read.</param>
		/// <param name="package">Source object.</param>
		/// <returns>What operation flag was handled.</returns>
		protected virtual bool ReadProperties(DorraVex.Common.DataReader reader, Package package) {
			// Shared fields are tried first. Each other known name sets one property, DependsOn
			// consumes its whole array, and false lets Read throw for an unknown name.
			if (ReadDescriptor(reader, package)) {
				return true;
			}
			switch (reader.CurrentName) {
				case PackageProjectPathPropertyName:
					package.ProjectPath = ReadStringValue(reader);
					return true;
				case PackageTypePropertyName:
					package.PackageType = ReadEnumValue<PackageType>(reader);
					return true;
				case PackageVersionPropertyName:
					package.PackageVersion = ReadStringValue(reader);
					return true;
				case DorraVexVersionPropertyName:
					package.DorraVexVersion = ReadStringValue(reader);
					return true;
				case PackageMaintainerPropertyName:
					package.Maintainer = ReadStringValue(reader);
					return true;
				case PackageDescriptionPropertyName:
					package.Description = ReadStringValue(reader);
					return true;
				case PackageAnnotationPropertyName:
					package.Annotation = ReadStringValue(reader);
					return true;
				case PackageDependsOnPropertyName:
					ReadPackageDependencies(reader, package);
					return true;
			}
			return false;
		}

		/// <summary>
		/// Reads the data required for the App package descriptor from the data source.
		/// </summary>
		/// <param name="reader">The object from which the data should be read.</param>
		/// <param name="package">Source object.</param>
		/// <returns>What operation flag was handled.</returns>
		protected virtual bool ReadAppProperties(DorraVex.Common.DataReader reader, Package package) {
			package.AppInfo = package.AppInfo ?? new AppInfo();
			// AppInfo is created on the first property read. "IconId" is accepted as another name
			// for Icon, and any name not listed returns false.
			switch (reader.CurrentName) {
				case AppNamePropertyName:
					package.AppInfo.Name = ReadStringValue(reader);
					break;
				case AppCodePropertyName:
					package.AppInfo.Code = ReadStringValue(reader);
					break;
				case AppMaintainerPropertyName:
					package.AppInfo.Maintainer = ReadStringValue(reader);
					break;
				case "IconId":
				case AppIconPropertyName:
					package.AppInfo.Icon = ReadStringValue(reader);
					break;
				case AppIconBackgroundPropertyName:
					package.AppInfo.IconBackground = ReadStringValue(reader);
					break;
				default:
					return false;
			}
			return true;
		}

		/// <summary>
		/// Moves the directory.
		/// </summary>
		/// <param name="packageDirectoryPath">The package directory path.</param>
		/// <param name="schema">The schema.</param>
		/// <param name="schemaDirectoryPath">The schema directory path.</param>
		protected virtual void MoveDirectory(string packageDirectoryPath, SchemaDescriptor schema, string schemaDirectoryPath) {
			// A schema moved from another package has PreviousPackageName set. Its folder is moved
			// from that package's Schemas using OldName, and its resource folder is moved to the
			// path for the new package, name and manager.
			if(!string.IsNullOrEmpty(schema.PreviousPackageName)) {
				string oldDirectoryPath = Path.Combine(StorageDirectoryPath, schema.PreviousPackageName, SchemasDirectoryName, schema.OldName);
				MoveDirectory(oldDirectoryPath, schemaDirectoryPath);
				string oldResourceDirectoryPath = DesignMode.FileDesignModePathBuilder.GetResourceDirectoryPath(schema.PreviousPackageName, schema.OldName, schema.ManagerName);
				string newResourceDirectoryPath = DesignMode.FileDesignModePathBuilder.GetResourceDirectoryPath(schema.Package.Name, schema.Name, schema.ManagerName);
				MoveDirectory(oldResourceDirectoryPath, newResourceDirectoryPath);
				// The early return means the rename branch below runs only for schemas that stayed
				// in the same package.
				return;
			}
			if (schema.IsRenamed) {
				string oldDirectoryPath = Path.Combine(packageDirectoryPath, SchemasDirectoryName, schema.OldName);
				MoveDirectory(oldDirectoryPath, schemaDirectoryPath);
			}
		}

		protected virtual void SaveSchemaContent(Package package, SchemaDescriptor schema, IPackageContentProvider contentProvider) {
			// Client unit schemas get both JS and LESS written, C# schemas follow
			// CanSaveCsSchemaContent, and other managers get no content files from this method.
			var item = DesignMode.ItemDescriptor.GetFromSchemaDescriptor(schema, package.Name);
			if (schema.ManagerName == ClientUnitSchemaManagerName) {
				using (var jsContent = contentProvider.GetSchemaJs(package, schema)) {
					SchemaContentSaver.SaveJs(item, jsContent);
				}
				using (var lessContent = contentProvider.GetSchemaLess(package, schema)) {
					SchemaContentSaver.SaveLess(item, lessContent);
				}
			} else if (CanSaveCsSchemaContent(schema.ManagerName)) {
				SaveCsSchemaContent(contentProvider, package, schema, item);
			}
		}

		/// <summary>
		/// Проверяет существует ли файл.
		/// </summary>
		/// <param name="filePath">Путь к файлу.</param>
		/// <param name="throwException">генерировать ли исключение/возвращать значение.</param>
		protected bool CheckFileExist(string filePath, bool throwException = true) {
			// With throwException false it reports absence as false. CreateDescriptor uses the
			// default, so a missing descriptor.json throws a localized FileNotFoundException.
			if (FileWrapper.Exists(filePath)) {
				return true;
			}
			if (throwException) {
				throw new FileNotFoundException(
					string.Format((string)new LocalizableString(ResourceManagerName, "PackageFileStorage.Exception.FileNotFound"),
					filePath));
			}
			return false;
		}

		/// <summary>
		/// Создает директорию, если она ещё не создана.
		/// </summary>
		/// <param name="directoryPath">Путь к создаваемой директории.</param>
		protected void CreateDirectoryIfNotExists(string directoryPath) {
			// Goes through the overridable CreateDirectory, so subclasses see every folder
			// creation the storage makes.
			if (!DirectoryWrapper.Exists(directoryPath)) {
				CreateDirectory(directoryPath);
			}
		}

		/// <summary>
		/// Загружает дескриптор пакета.
		/// </summary>
		/// <param name="directoryPath">Путь к папке, содержащей дескриптор пакета.</param>
		/// <returns>Дескриптор пакета.</returns>
		protected virtual Package LoadPackageDescriptor(string directoryPath) {
			// After the file is read, the install type is set from GetPackageInstallType and the
			// version is normalized, so both override whatever the file contains.
			return CreatePackageDescriptorBasedOnDirectory(directoryPath, (reader, package) => {
				Read(reader, package);
				package.InstallType = GetPackageInstallType();
				package.DorraVexVersion = SetOrUpdateDorraVexVersion(package.DorraVexVersion);
			});
		}

		protected virtual string SetOrUpdateDorraVexVersion(string version) {
			var result = version;
			// A null or empty version becomes "1.0.0", and any non-empty value is kept unchanged.
			if (string.IsNullOrEmpty(result)) {
				result = "1.0.0";
			}
			return result;
		}

		protected void LoadAppDescriptor(string directoryPath, Package package) {
			// app-descriptor.json is optional. When present it is read into the same Package
			// instance that descriptor.json filled.
			string appDescriptorFilePath = Path.Combine(directoryPath, AppDescriptorFileName);
			if (!FileWrapper.Exists(appDescriptorFilePath)) {
				return;
			}
			InitializeDescriptor<Package>(ReadAppMetadata, appDescriptorFilePath, package);
		}

		/// <summary>
		/// Read App package descriptor.
		/// </summary>
		/// <param name="reader">Object from which package should be read.</param>
		/// <param name="package">Destination object.</param>
		protected void ReadAppMetadata(DorraVex.Common.DataReader reader, Package package) {
			// ReadOut runs in finally, so the reader leaves the object even when a property
			// throws. Afterwards an empty UId raises, which means the package must already have
			// its UId from descriptor.json.
			reader.ReadInto();
			try {
				while (!String.IsNullOrEmpty(reader.CurrentName)) {
					bool handled = ReadAppProperties(reader, package);
					if (!handled) {
						throw new InvalidObjectStateException(
								string.Format((string)new LocalizableString(ResourceManagerName, "PackageFileStorage.Exception.UnsupportedReadProperty"),
								reader.CurrentName));
					}
					reader.Read();
				}
			} finally {
				reader.ReadOut();
			}
			if (GuidUtilities.IsEmpty(package.UId)) {
				throw new InvalidObjectStateException(
					string.Format(
						(string)new LocalizableString(ResourceManagerName, "PackageFileStorage.Exception.CannotInitializeProperty"),
						DescriptorUIdPropertyName));
			}
		}

		/// <summary>
		/// Читает метаинформацию пакета из дескриптора <paramref name="package"/>, прочитанную объектом <paramref name="reader"/>.
		/// </summary>
		/// <param name="reader">Объект, из которого читают метаинформацию пакета.</param>
		/// <param name="package">Объект назначения метаинформации пакета.</param>
		protected void Read(DorraVex.Common.DataReader reader, Package package) {
			// Every property must be recognized by ReadProperties, or the read stops with an
			// UnsupportedReadProperty error. ReadOut in finally keeps the reader's nesting
			// balanced on failure.
			reader.ReadInto();
			try {
				while (!String.IsNullOrEmpty(reader.CurrentName)) {
					bool handled = ReadProperties(reader, package);
					if (!handled) {
						throw new InvalidObjectStateException(
								string.Format((string)new LocalizableString(ResourceManagerName, "PackageFileStorage.Exception.UnsupportedReadProperty"),
								reader.CurrentName));
					}
					reader.Read();
				}
			} finally {
				reader.ReadOut();
			}
			// The UId check runs only after the whole object has been consumed, so a file that
			// omits UId fails after all its other fields are read.
			if (GuidUtilities.IsEmpty(package.UId)) {
				throw new InvalidObjectStateException(
					string.Format(
						(string)new LocalizableString(ResourceManagerName, "PackageFileStorage.Exception.CannotInitializeProperty"),
						DescriptorUIdPropertyName));
			}
		}

		protected virtual void ReadSchemaProperties(DorraVex.Common.DataReader reader, SchemaDescriptor schema) {
			// Unlike the other readers this method advances the reader itself, so Read(reader,
			// SchemaDescriptor) loops without calling reader.Read.
			if (!ReadDescriptor(reader, schema)) {
				switch (reader.CurrentName) {
					//ignore
					case SchemaIncludeDependenciesSourcePropertyName:
						break;
					case SchemaExtendParentPropertyName:
						schema.ExtendParent = ReadBoolValue(reader);
						break;
					case SchemaDenyExtendingPropertyName:
						schema.DenyExtending = ReadBoolValue(reader);
						break;
					case SchemaParentPropertyName:
						// Parent goes through the full schema reader, so the nested object needs
						// its own non-empty UId or the whole schema fails.
						schema.Parent = new SchemaDescriptor();
						Read(reader, schema.Parent);
						break;
					case SchemaManagerNamePropertyName:
						schema.ManagerName = ReadStringValue(reader);
						break;
					case SchemaCaptionPropertyName:
						schema.Caption = ReadStringValue(reader);
						break;
					case SchemaDescriptionPropertyName:
						schema.Description = ReadStringValue(reader);
						break;
					case SchemaDependsOnPropertyName:
						ReadSchemaDependencies(reader, schema);
						break;
					case SchemaIsNetStandardPropertyName:
						schema.IsNetStandard = ReadBoolValue(reader);
						break;
					default:
						throw new InvalidObjectStateException(
							string.Format((string)new LocalizableString(ResourceManagerName, "PackageFileStorage.Exception.UnsupportedReadProperty"),
							reader.CurrentName));
				}
			}
			reader.Read();
		}

		/// <summary>
		/// Читает метаинформацию схемы из дескриптора <paramref name="schema"/>, прочитанную объектом <paramref name="reader"/>.
		/// </summary>
		/// <param name="reader">Объект, из которого читают параметры схемы.</param>
		/// <param name="schema">Объект назначения параметров схемы.</param>
		protected void Read(DorraVex.Common.DataReader reader, SchemaDescriptor schema) {
			reader.ReadInto();
			// The loop ends when CurrentName is empty, which happens once the reader reaches the
			// end of the current object.
			while (!String.IsNullOrEmpty(reader.CurrentName)) {
				ReadSchemaProperties(reader, schema);
			}
			reader.ReadOut();
			if (GuidUtilities.IsEmpty(schema.UId)) {
				throw new InvalidObjectStateException(
						string.Format(
							(string)new LocalizableString(ResourceManagerName, "PackageFileStorage.Exception.CannotInitializeProperty"),
							DescriptorUIdPropertyName));
			}
		}

		/// <summary>
		/// Читает метаинформацию сборки из дескриптора <paramref name="assemblyDescriptor"/>,
		/// прочитанную объектом <paramref name="reader"/>.
		/// </summary>
		/// <param name="reader">Объект, из которого читают данные дескриптора сборки.</param>
		/// <param name="assemblyDescriptor">Объект назначения.</param>
		protected void Read(DorraVex.Common.DataReader reader, AssemblyDescriptor assemblyDescriptor) {
			reader.ReadInto();
			while (!String.IsNullOrEmpty(reader.CurrentName)) {
				// Shared fields first, then the assembly's own three. Any other name throws, which
				// makes CreateDescriptor drop the assembly.
				bool handled = ReadDescriptor(reader, assemblyDescriptor);
				if (!handled) {
					switch (reader.CurrentName) {
						case AssemblyFullNamePropertyName:
							assemblyDescriptor.FullName = ReadStringValue(reader);
							break;
						case AssemblyLoadOnAppStartPropertyName:
							assemblyDescriptor.LoadOnAppStart = ReadBoolValue(reader);
							break;
						case AssemblyIsNetStandardPropertyName:
							assemblyDescriptor.IsNetStandard = ReadBoolValue(reader);
							break;
						default:
							throw new InvalidObjectStateException(
								string.Format((string)new LocalizableString(ResourceManagerName, "PackageFileStorage.Exception.UnsupportedReadProperty"),
								reader.CurrentName));
					}
				}
				reader.Read();
			}
			reader.ReadOut();
			if (GuidUtilities.IsEmpty(assemblyDescriptor.UId)) {
				throw new InvalidObjectStateException(
					string.Format(
						(string)new LocalizableString(ResourceManagerName, "PackageFileStorage.Exception.CannotInitializeProperty"),
						DescriptorUIdPropertyName));
			}
		}

		/// <summary>
		/// Чтение метаинформации sql-скрипта из дескриптора <paramref name="sqlScriptDescriptor"/>,
		/// прочитанную объектом <paramref name="reader"/>.
		/// </summary>
		/// <param name="reader">Объект, из которого читают данные дескриптора.</param>
		/// <param name="sqlScriptDescriptor">Объект назначения.</param>
		protected void Read(DorraVex.Common.DataReader reader, SqlScriptDescriptor sqlScriptDescriptor) {
			reader.ReadInto();
			while (!String.IsNullOrEmpty(reader.CurrentName)) {
				// InstallType and DBEngineType are read as enums, and DependsOn recurses into
				// further script descriptors.
				bool handled = ReadDescriptor(reader, sqlScriptDescriptor);
				if (!handled) {
					switch (reader.CurrentName) {
						case PackageSqlScriptDBEngineTypePropertyName:
							sqlScriptDescriptor.DBEngineType = ReadEnumValue<DBEngineType>(reader);
							break;
						case PackageSqlScriptInstallTypePropertyName:
							sqlScriptDescriptor.InstallType = ReadEnumValue<SysPackageSqlScriptInstallType>(
								reader);
							break;
						case PackageSqlScriptDependsOnPropertyName:
							ReadSqlScriptDependencies(reader, sqlScriptDescriptor);
							break;
						default:
							throw new InvalidObjectStateException(
								string.Format((string)new LocalizableString(ResourceManagerName, "PackageFileStorage.Exception.UnsupportedReadProperty"),
								reader.CurrentName));
					}
				}
				reader.Read();
			}
			reader.ReadOut();
			if (GuidUtilities.IsEmpty(sqlScriptDescriptor.UId)) {
				throw new InvalidObjectStateException(
					string.Format(
						(string)new LocalizableString(ResourceManagerName, "PackageFileStorage.Exception.CannotInitializeProperty"),
						DescriptorUIdPropertyName));
			}
		}

		/// <summary>
		/// Чтение метаинформации данных схемы из дескриптора <paramref name="dataDescriptor"/>,
		/// прочитанную объектом <paramref name="reader"/>.
		/// </summary>
		/// <param name="reader">Объект, из которого читают данные дескриптора.</param>
		/// <param name="dataDescriptor">Объект назначения.</param>
		protected void Read(DorraVex.Common.DataReader reader, PackageSchemaDataDescriptor dataDescriptor) {
			reader.ReadInto();
			while (!String.IsNullOrEmpty(reader.CurrentName)) {
				if (!ReadDescriptor(reader, dataDescriptor)) {
					switch (reader.CurrentName) {
						case DescriptorNamePropertyName:
							dataDescriptor.Name = ReadDescriptorName(reader);
							break;
						case PackageSchemaDataSchemaPropertyName:
							// The nested Schema is read with the full schema reader and must have
							// its own UId.
							dataDescriptor.Schema = new SchemaDescriptor();
							Read(reader, dataDescriptor.Schema);
							break;
						case PackageSchemaDataInstallTypePropertyName:
							dataDescriptor.InstallType = ReadEnumValue<SysPackageSchemaDataInstallType>(reader);
							break;
						case PackageSchemaDataColumnsPropertyName:
							ReadPackageSchemaColumns(reader, dataDescriptor);
							break;
						default:
							throw new InvalidObjectStateException(
								string.Format((string)new LocalizableString(ResourceManagerName, "PackageFileStorage.Exception.UnsupportedReadProperty"),
								reader.CurrentName));
					}
				}
				reader.Read();
			}
			reader.ReadOut();
			if (GuidUtilities.IsEmpty(dataDescriptor.UId)) {
				throw new InvalidObjectStateException(
					string.Format(
						(string)new LocalizableString(ResourceManagerName, "PackageFileStorage.Exception.CannotInitializeProperty"),
						DescriptorUIdPropertyName));
			}
			// A data descriptor is valid only with both a UId and a Schema. The second check
			// mirrors the one SaveDescriptor makes before writing.
			if (dataDescriptor.Schema == null) {
				throw new InvalidObjectStateException(
					string.Format(
						(string)new LocalizableString(ResourceManagerName, "PackageFileStorage.Exception.CannotInitializeProperty"),
						PackageSchemaDataSchemaPropertyName));
			}
		}

		/// <summary>
		/// Чтение данных о колонках схемы в пакете из хранилища.
		/// </summary>
		/// <param name="reader">Объект, из которого требуется прочитать данные.</param>
		/// <param name="dataDescriptor">Объект назначения.</param>
		protected void ReadPackageSchemaColumns(DorraVex.Common.DataReader reader, PackageSchemaDataDescriptor dataDescriptor) {
			reader.ReadInto();
			// Each array element becomes a new column descriptor, added in file order.
			while (reader.ReadNextCollectionItem()) {
				PackageSchemaDataColumnDescriptor packageSchemaColumn = new PackageSchemaDataColumnDescriptor();
				Read(reader, packageSchemaColumn);
				dataDescriptor.AddColumn(packageSchemaColumn);
			}
			reader.ReadOut();
		}

		/// <summary>
		/// Чтение данных о колонках схемы в пакете из хранилища.
		/// </summary>
		/// <param name="reader">Объект, из которого требуется прочитать данные.</param>
		/// <param name="dataColumn">Объект назначения.</param>
		protected void Read(DorraVex.Common.DataReader reader, PackageSchemaDataColumnDescriptor dataColumn) {
			reader.ReadInto();
			while (!String.IsNullOrEmpty(reader.CurrentName)) {
				// Unknown column properties throw, and a column without ColumnUId is rejected. The
				// file key DataTypeValueUId maps to DataValueTypeUId on the object.
				switch (reader.CurrentName) {
					case PackageSchemaDataColumnUIdPropertyName:
						dataColumn.ColumnUId = ReadGuidValue(reader);
						break;
					case PackageSchemaDataColumnIsForceUpdatePropertyName:
						dataColumn.IsForceUpdate = ReadBoolValue(reader);
						break;
					case PackageSchemaDataColumnIsKeyPropertyName:
						dataColumn.IsKey = ReadBoolValue(reader);
						break;
					case PackageSchemaDataColumnColumnNamePropertyName:
						dataColumn.ColumnName = ReadStringValue(reader);
						break;
					case PackageSchemaDataColumnDataTypeValueUIdPropertyName:
						dataColumn.DataValueTypeUId = ReadGuidValue(reader);
						break;
					default:
						throw new InvalidObjectStateException(
							string.Format((string)new LocalizableString(ResourceManagerName, "PackageFileStorage.Exception.UnsupportedReadProperty"), 
							reader.CurrentName));
				}
				reader.Read();
			}
			reader.ReadOut();
			if (GuidUtilities.IsEmpty(dataColumn.ColumnUId)) {
				throw new InvalidObjectStateException(
					string.Format(
						(string)new LocalizableString(ResourceManagerName, "PackageFileStorage.Exception.CannotInitializeProperty"), 
						PackageSchemaDataColumnUIdPropertyName));
			}
		}

		/// <summary>
		/// Записывает метаинформацию схемы <paramref name="descriptor"/>, используя объект <paramref name="writer"/>.
		/// </summary>
		/// <param name="writer">Объект, с помощью которого записывали метаинформацию схемы.</param>
		/// <param name="descriptor">Объект метаинформации схемы.</param>
		protected void Write(DorraVex.Common.DataWriter writer, SchemaDescriptor descriptor) {
			WritePrimaryInfo(writer, descriptor);
			writer.WriteValue(DescriptorModifiedOnUtcPropertyName, descriptor.ModifiedOnUtc, DateTime.MinValue);
			if (descriptor.Parent != null) {
				writer.WriteStartObject(SchemaParentPropertyName);
				// The parent is stored as UId and Name only, which Read(reader, SchemaDescriptor)
				// accepts for the nested object.
				WritePrimaryInfo(writer, descriptor.Parent);
				writer.WriteFinishObject();
			}
			writer.WriteValue(SchemaExtendParentPropertyName, descriptor.ExtendParent, false);
			writer.WriteValue(SchemaDenyExtendingPropertyName, descriptor.DenyExtending, false);
			// IsNetStandard is passed true as its default here, while the assembly writer passes
			// false for the same key.
			writer.WriteValue(SchemaIsNetStandardPropertyName, descriptor.IsNetStandard, true);
			if (descriptor.ManagerName != null) {
				writer.WriteValue(SchemaManagerNamePropertyName, descriptor.ManagerName, String.Empty);
			}
			if (descriptor.Caption != null) {
				writer.WriteValue(SchemaCaptionPropertyName, descriptor.Caption, String.Empty);
			}
			if (descriptor.Description != null) {
				writer.WriteValue(SchemaDescriptionPropertyName, descriptor.Description, String.Empty);
			}
			writer.WriteStartCollection(SchemaDependsOnPropertyName);
			WritePrimaryInfo(writer, descriptor.DependsOn);
			writer.WriteFinishCollection();
		}

		/// <summary>
		/// Writes the descriptor.
		/// </summary>
		/// <param name="writer">Writter.</param>
		/// <param name="descriptor">Assembly descriptor.</param>
		protected void Write(DorraVex.Common.DataWriter writer, AssemblyDescriptor descriptor) {
			// Writes the identity, the three assembly fields and the modification time, matching
			// the names Read(reader, AssemblyDescriptor) accepts.
			WritePrimaryInfo(writer, descriptor);
			writer.WriteValue(AssemblyFullNamePropertyName, descriptor.FullName, String.Empty);
			writer.WriteValue(AssemblyLoadOnAppStartPropertyName, descriptor.LoadOnAppStart, false);
			writer.WriteValue(AssemblyIsNetStandardPropertyName, descriptor.IsNetStandard, false);
			writer.WriteValue(DescriptorModifiedOnUtcPropertyName, descriptor.ModifiedOnUtc, DateTime.MinValue);
		}

		/// <summary>
		/// Записывает метаинформацию sql-скрипта <paramref name="descriptor"/>, используя объект <paramref name="writer"/>.
		/// </summary>
		/// <param name="writer">Объект, с помощью которого записывается метаинформация sql-скрипта.</param>
		/// <param name="descriptor">Объект метаинформации sql-скрипта.</param>
		protected void Write(DorraVex.Common.DataWriter writer, SqlScriptDescriptor descriptor) {
			WritePrimaryInfo(writer, descriptor);
			// DBEngineType.All and SysPackageSqlScriptInstallType.Admin are the defaults handed to
			// the writer for these fields.
			writer.WriteValue(PackageSqlScriptDBEngineTypePropertyName, descriptor.DBEngineType,
				DBEngineType.All);
			writer.WriteValue(PackageSqlScriptInstallTypePropertyName, descriptor.InstallType,
				SysPackageSqlScriptInstallType.Admin);
			writer.WriteValue(DescriptorModifiedOnUtcPropertyName, descriptor.ModifiedOnUtc, DateTime.MinValue);
			writer.WriteStartCollection(PackageSqlScriptDependsOnPropertyName);
			WritePrimaryInfo(writer, descriptor.DependsOnScripts);
			writer.WriteFinishCollection();
		}

		/// <summary>
		/// Записывает метаинформацию данных схемы <paramref name="descriptor"/>, используя объект <paramref name="writer"/>.
		/// </summary>
		/// <param name="writer">Объект, с помощью которого записывается метаинформация данных схемы.</param>
		/// <param name="descriptor">Объект метаинформации данных схемы.</param>
		protected void Write(DorraVex.Common.DataWriter writer, PackageSchemaDataDescriptor descriptor) {
			// Written field by field rather than through WritePrimaryInfo. The Schema object gets
			// only UId and Name, and each column becomes an object in Columns.
			writer.WriteValue(DescriptorUIdPropertyName, descriptor.UId, Guid.Empty);
			writer.WriteValue(DescriptorNamePropertyName, descriptor.Name, String.Empty);
			writer.WriteValue(DescriptorModifiedOnUtcPropertyName, descriptor.ModifiedOnUtc, DateTime.MinValue);
			writer.WriteValue(PackageSchemaDataInstallTypePropertyName, descriptor.InstallType,
				SysPackageSchemaDataInstallType.Default);
			writer.WriteStartObject(PackageSchemaDataSchemaPropertyName);
			WritePrimaryInfo(writer, descriptor.Schema);
			writer.WriteFinishObject();
			writer.WriteStartCollection(PackageSchemaDataColumnsPropertyName);
			foreach (PackageSchemaDataColumnDescriptor packageSchemaDataColumn in descriptor.Columns) {
				writer.WriteStartObject();
				writer.WriteValue(PackageSchemaDataColumnUIdPropertyName, packageSchemaDataColumn.ColumnUId, Guid.Empty);
				writer.WriteValue(PackageSchemaDataColumnIsForceUpdatePropertyName, packageSchemaDataColumn.IsForceUpdate, 
					false);
				writer.WriteValue(PackageSchemaDataColumnIsKeyPropertyName, packageSchemaDataColumn.IsKey, false);
				writer.WriteValue(PackageSchemaDataColumnColumnNamePropertyName, packageSchemaDataColumn.ColumnName, 
					String.Empty);
				writer.WriteValue(PackageSchemaDataColumnDataTypeValueUIdPropertyName, 
					packageSchemaDataColumn.DataValueTypeUId, Guid.Empty);
				writer.WriteFinishObject();
			}
			writer.WriteFinishCollection();
		}

		protected virtual void Write(DorraVex.Common.DataWriter writer, AppInfo appInfo) {
			// The object is first opened under the app code as its key. If that throws for any
			// reason, the fixed name App is used instead.
			try{
				writer.WriteStartObject(appInfo.Code);
			} catch {
				writer.WriteStartObject(AppDescriptorCodeFallbackPropertyName);
			}
			writer.WriteValue(AppNamePropertyName, appInfo.Name, null);
			writer.WriteValue(AppCodePropertyName, appInfo.Code, null);
			// Name and Code are written unconditionally, while the remaining fields are written
			// only when non-empty.
			if (appInfo.Maintainer.IsNotNullOrEmpty()) {
				writer.WriteValue(AppMaintainerPropertyName, appInfo.Maintainer, null);
			}
			if (appInfo.Icon.IsNotNullOrEmpty()) {
				writer.WriteValue(AppIconPropertyName, appInfo.Icon, null);
			}
			if (appInfo.IconType.IsNotNullOrEmpty()) {
				writer.WriteValue(AppIconTypePropertyName, appInfo.IconType, null);
			}
			if (appInfo.IconBackground.IsNotNullOrEmpty()) {
				writer.WriteValue(AppIconBackgroundPropertyName, appInfo.IconBackground, null);
			}
			if (appInfo.LastUpdate.HasValue) {
				// LastUpdate is relabelled as UTC without shifting its value before it is written
				// under LastUpdateUtc.
				writer.WriteValue(AppLastUpdateUtcPropertyName,
					DateTime.SpecifyKind(appInfo.LastUpdate.Value, DateTimeKind.Utc), default(DateTime));
			}
			if (appInfo.MarketplaceLink.IsNotNullOrEmpty()) {
				writer.WriteValue(AppMarketplaceLinkPropertyName, appInfo.MarketplaceLink, null);
			}
			if (appInfo.HelpLink.IsNotNullOrEmpty()) {
				writer.WriteValue(AppHelpLinkPropertyName, appInfo.HelpLink, null);
			}
			if (appInfo.OrderLink.IsNotNullOrEmpty()) {
				writer.WriteValue(AppOrderLinkPropertyName, appInfo.OrderLink, null);
			}
			if (appInfo.SupportEmail.IsNotNullOrEmpty()) {
				writer.WriteValue(AppSupportEmailPropertyName, appInfo.SupportEmail, null);
			}
			writer.WriteFinishObject();
		}

		/// <summary>
		/// Returns the schemas' directory path for the specified package.
		/// </summary>
		/// <param name="packageDirectoryPath">Package directory path.</param>
		protected string GetSchemasDirectoryPath(string packageDirectoryPath) {
			return Path.Combine(packageDirectoryPath, SchemasDirectoryName);
		}

		/// <summary>
		/// Returns the resources' directory path for the specified package.
		/// </summary>
		/// <param name="packageDirectoryPath">Package directory path.</param>
		protected string GetResourcesDirectoryPath(string packageDirectoryPath) {
			return Path.Combine(packageDirectoryPath, ResourcesDirectoryName);
		}

		/// <summary>
		/// Возвращает папку ресурсов пакета по указанному пути к пакету и имени ресурса.
		/// </summary>
		/// <param name="packageDirectoryPath">Путь к папке пакета.</param>
		/// <param name="resourceName">Имя ресурса.</param>
		protected string GetResourcesDirectoryPath(string packageDirectoryPath, string resourceName) {
			// For example, resource "Foo" in package folder P gives P/Resources/Foo. Deletion
			// appends ".shortManager" to this path for the second form.
			return Path.Combine(packageDirectoryPath, ResourcesDirectoryName, resourceName);
		}

		/// <summary>
		/// Formates the path to directory with schema files.
		/// </summary>
		/// <param name="packageDirectoryPath">Path to directory with schemas files.</param>
		/// <param name="schemaName">Schema name.</param>
		/// <returns>Path to directory with schema files.</returns>
		protected string GetSchemaDirectoryPath(string packageDirectoryPath, string schemaName) {
			// Unlike the other item path getters, this one does not check the name, so an empty
			// schema name yields the Schemas folder itself.
			return Path.Combine(GetSchemasDirectoryPath(packageDirectoryPath), schemaName);
		}

		/// <summary>
		/// Formates the path to a directory with package assemblies.
		/// </summary>
		/// <param name="parentDirectoryPath">Path to the parent directory.</param>
		/// <returns>Path to a directory with package assemblies.</returns>
		protected string GetReferenceAssembliesDirectoryPath(string parentDirectoryPath) {
			// An empty parent path throws ArgumentNullOrEmptyException instead of producing a
			// relative path.
			if (String.IsNullOrEmpty(parentDirectoryPath)) {
				throw new ArgumentNullOrEmptyException("parentDirectoryPath");
			}
			return Path.Combine(parentDirectoryPath, AssembliesDirectoryName);
		}

		protected string GetSqlScriptsDirectoryPath(string parentDirectoryPath)
		{
			if (String.IsNullOrEmpty(parentDirectoryPath)) {
				throw new ArgumentNullOrEmptyException("parentDirectoryPath");
			}
			return Path.Combine(parentDirectoryPath, SqlScriptsDirectoryName);
		}

		/// <summary>
		/// Formates the path to a directory with assembly files.
		/// </summary>
		/// <param name="packageDirectoryPath">Path to directory with packages directories.</param>
		/// <param name="assemblyName">Assembly name.</param>
		/// <returns>Path to a directory with assembly files.</returns>
		protected string GetReferenceAssemblyDirectoryPath(string packageDirectoryPath, string assemblyName) {
			if (String.IsNullOrEmpty(assemblyName)) {
				throw new ArgumentNullOrEmptyException("assemblyName");
			}
			// The folder name drops the extension, so "Foo.dll" under package P gives
			// P/Assemblies/Foo.
			return Path.Combine(GetReferenceAssembliesDirectoryPath(packageDirectoryPath),
				Path.GetFileNameWithoutExtension(assemblyName));
		}

		/// <summary>
		/// Returns the sql script directory path by the package directory path and the sql script name.
		/// </summary>
		/// <param name="packageDirectoryPath">The package directory path.</param>
		/// <param name="sqlScriptName">The sql script name.</param>
		protected string GetSqlScriptDirectoryPath(string packageDirectoryPath, string sqlScriptName) {
			if (string.IsNullOrEmpty(sqlScriptName)) {
				throw new ArgumentNullOrEmptyException("sqlScriptName");
			}
			return Path.Combine(GetSqlScriptsDirectoryPath(packageDirectoryPath),
				Path.GetFileNameWithoutExtension(sqlScriptName));
		}

		/// <summary>
		/// Returns the package schema data directory path by the package directory path and the package schema data name.
		/// </summary>
		/// <param name="packageDirectoryPath">The package directory path.</param>
		/// <param name="schemaDataName">The package schema data name.</param>
		/// <returns></returns>
		protected string GetSchemaDataDirectoryPath(string packageDirectoryPath, string schemaDataName) {
			if (String.IsNullOrEmpty(schemaDataName)) {
				throw new ArgumentNullOrEmptyException("schemaDataName");
			}
			// As with scripts and assemblies, the data item's folder is named after its Name
			// without the extension.
			return Path.Combine(GetSchemaDatasDirectoryPath(packageDirectoryPath), Path.GetFileNameWithoutExtension(schemaDataName));
		}

		/// <summary>
		/// Returns the schema data's directory path.
		/// </summary>
		/// <param name="packageDirectoryPath">Package directory path.</param>
		/// <param name="directoryName">Directory name.</param>
		protected string GetSchemaDataLocalizationPath(string packageDirectoryPath, string directoryName) {
			// Only the folder name is validated. The parent path is combined as given.
			ValidateUtilities.CheckArgumentNullOrEmpty(directoryName, "directoryName");
			return Path.Combine(packageDirectoryPath, directoryName);
		}

		protected string GetSchemaDatasDirectoryPath(string parentDirectoryPath)
		{
			if (String.IsNullOrEmpty(parentDirectoryPath)) {
				throw new ArgumentNullOrEmptyException("parentDirectoryPath");
			}
			return Path.Combine(parentDirectoryPath, DataDirectoryName);
		}

		/// <summary>
		/// Вычисляет контрольную сумму схемы
		/// </summary>
		/// <param name="schema">Схема пакета</param>
		/// <param name="schemaDirectoryPath">Путь к папке схемы</param>
		protected void CalculateSchemaChecksum(SchemaDescriptor schema, string schemaDirectoryPath) {
			// The folder hash replaces any checksum already on the descriptor.
			string checksum = HashProvider.GetMD5HashByFolder(schemaDirectoryPath, false);
			schema.Checksum = checksum;
		}

		#endregion

		#region Methods: Internal

		internal static string GetSqlScriptFileName(string fileName) {
			// Appends ".sql" to the script name. SavePackageSqlScript uses this to name the script
			// file inside its folder.
			return AddFileExtension(fileName, ".sql");
		}


		internal virtual IPackageResourcesStorage GetPackageFileResourcesStorage(string packageDirectoryPath,
				Package package, IPackageContentProvider contentProvider) {
			// A new resources storage is created for each save, bound to this package folder,
			// package and provider.
			return new PackageFileResourcesStorage(packageDirectoryPath, package, contentProvider, null);
		}

		/// <summary>
		/// Handles package content save operation.
		/// </summary>
		/// <param name="package">Package.</param>
		/// <param name="contentProvider"></param>
		internal virtual void SavePackageInternal(Package package, IPackageContentProvider contentProvider) {
			// The folder is created without clearing, so existing item folders survive and only
			// changed items are rewritten. Writes follow a fixed order: descriptor, app
			// descriptor, standalone files, schemas, resources, assemblies, scripts, data, then
			// file content.
			string packageDirectoryPath = CreatePackageDirectory(package, false);
			SavePackageDescriptor(packageDirectoryPath, package);
			SaveAppDescriptor(packageDirectoryPath, package);
			if (package.IsStandalone) {
				SaveStandalonePackageSpecificFiles(package);
			}
			SavePackageSchemas(packageDirectoryPath, package, contentProvider);
			SavePackageResources(packageDirectoryPath, package, contentProvider);
			SavePackageReferenceAssemblies(packageDirectoryPath, package, contentProvider);
			SavePackageSqlScripts(packageDirectoryPath, package, contentProvider);
			SavePackageData(packageDirectoryPath, package, contentProvider);
			SaveFileContent(package, contentProvider, _fileContentStorage);
		}

		/// <summary>
		/// Reads the package's descriptor.
		/// </summary>
		/// <param name="descriptorFilePath">The package's descriptor file path.</param>
		/// <param name="descriptor">The package's descriptor instance.</param>
		internal virtual void InitializeDescriptor<T>(Action<JsonDataReader, T> initializeDescriptor,
				string descriptorFilePath, T descriptor) {
			// The first Read positions the reader on the root before the callback's ReadInto
			// enters it. Both readers are disposed when the callback returns or throws.
			using (var fileReader = CreateStreamReader(descriptorFilePath)) {
				using (var reader = CreateJsonDataReader(fileReader)) {
					reader.Read();
					initializeDescriptor(reader, descriptor);
				}
			}
		}

		internal virtual JsonDataReader CreateJsonDataReader(StreamReader streamReader)
			=> new JsonDataReader(streamReader);

		internal virtual StreamReader CreateStreamReader(string path)
			=> new StreamReader(path);

		internal virtual void CreateFile(string filePath, DorraVex.Common.JsonDataWriterSettings jsonDataWriterSettings,
				string startObjectName, Action<JsonDataWriter> writeDescriptor) {
			// FileMode.Create truncates an existing file. The root object named startObjectName
			// wraps whatever writeDescriptor writes.
			using (Stream descriptorStream = FileStreamWrapper.Open(filePath, FileMode.Create)){
				using (DorraVex.Common.JsonDataWriter writer = new DorraVex.Common.JsonDataWriter(jsonDataWriterSettings,
						descriptorStream)) {
					writer.WriteStartObject(startObjectName);
					writeDescriptor(writer);
					writer.WriteFinishObject();
				}
			}
		}

		/// <summary>
		/// Packages read from this storage get SysPackageInstallType.None unless a subclass
		/// overrides this.
		/// </summary>
		protected internal virtual DorraVex.Common.SysPackageInstallType GetPackageInstallType()
			=> DorraVex.Common.SysPackageInstallType.None;

		/// <summary>
		/// Handles package content save operation.
		/// </summary>
		/// <param name="package">Package.</param>
		/// <param name="contentProvider"></param>
		protected internal virtual void SavePackage(Package package, IPackageContentProvider contentProvider) {
			LogInfoOperationStart(package, "SavePackage");
			SavePackageInternal(package, contentProvider);
			LogInfoOperationEnd(package, "SavePackage");
		}

		/// <summary>
		/// Saves standalone application-specific files.
		/// </summary>
		/// <param name="package">Standalone package.</param>
		protected internal virtual void SaveStandalonePackageSpecificFiles(Package package) {
			LogInfoOperationStart(package, "SaveStandalonePackageSpecificFiles");
			// Standalone-specific files are produced by the resolved IStandalonePackage, not by
			// this storage.
			StandalonePackage.Apply(package);
			LogInfoOperationEnd(package, "SaveStandalonePackageSpecificFiles");
		}

		/// <summary>
		/// Save required package information to file system.
		/// </summary>
		/// <param name="path">Package directory path.</param>
		/// <param name="descriptor">Source object.</param>
		protected internal virtual void SavePackageDescriptor(string path, Package descriptor) {
			LogInfoOperationStart(descriptor, "SavePackageDescriptor");
			// The package descriptor is written as descriptor.json in the package folder under a
			// Descriptor root.
			SaveDescriptor(path, DataWriterSettings, PackageDescriptorPropertyName, writer => Write(writer, descriptor));
			LogInfoOperationEnd(descriptor, "SavePackageDescriptor");
		}

		/// <summary>
		/// Handles package schemas save operation.
		/// </summary>
		/// <param name="package">Package.</param>
		/// <param name="contentProvider"></param>
		protected internal virtual void SavePackageSchemas(string packagePath, Package package, IPackageContentProvider contentProvider) {
			LogInfoOperationStart(package, "SavePackageSchemas");
			// The Schemas folder is ensured before the items are processed, so new schemas can
			// create their subfolders under it.
			CreateSchemasDirectory(packagePath);
			// The same method group is passed for both handlers; each parameter's delegate type
			// selects the matching overload.
			SavePackageItems(packagePath, package, contentProvider, package.Schemas, GetSchemaDirectoryPath, 
				ProcessChangedSchema, ProcessChangedSchema);
			LogInfoOperationEnd(package, "SavePackageSchemas");
		}

		/// <summary>
		/// Handles package reference assemblies save operation.
		/// </summary>
		/// <param name="package">Package.</param>
		/// <param name="contentProvider"></param>
		protected internal virtual void SavePackageReferenceAssemblies(string packagePath, Package package, 
				IPackageContentProvider contentProvider) {
			LogInfoOperationStart(package, "SavePackageReferenceAssemblies");
			// The Assemblies folder is created even when the package has no assemblies.
			CreateAssembliesDirectory(packagePath);
			SavePackageItems(packagePath, package, contentProvider, package.ReferenceAssemblies,
				GetReferenceAssemblyDirectoryPath, ProcessChangedAssembly, ProcessNewAssembly);
			LogInfoOperationEnd(package, "SavePackageReferenceAssemblies");
		}

		/// <summary>
		/// Handles package schema data save operation.
		/// </summary>
		/// <param name="package">Package.</param>
		/// <param name="contentProvider"></param>
		protected internal virtual void SavePackageData(string packagePath, Package package,
				IPackageContentProvider contentProvider) {
			LogInfoOperationStart(package, "SavePackageData");
			// Ensures the Data folder exists before any schema data item folder is created beneath
			// it.
			CreatePackageDataDirectory(packagePath);
			SavePackageItems(packagePath, package, contentProvider, package.PackageData,
				GetSchemaDataDirectoryPath, ProcessChangedPackageSchemaData, ProcessNewPackageSchemaData);
			LogInfoOperationEnd(package, "SavePackageData");
		}

		/// <summary>
		/// Handles package sql scripts save operation.
		/// </summary>
		/// <param name="package">Package.</param>
		/// <param name="contentProvider"></param>
		protected internal virtual void SavePackageSqlScripts(string packagePath, Package package, IPackageContentProvider contentProvider) {
			LogInfoOperationStart(package, "SavePackageSqlScripts");
			// Ensures SqlScripts exists, then saves each script through the state switch in
			// SavePackageItems.
			CreateSqlScriptsDirectory(packagePath);
			SavePackageItems(packagePath, package, contentProvider, package.SqlScripts, GetSqlScriptDirectoryPath,
				ProcessChangedSqlScript, ProcessNewSqlScript);
			LogInfoOperationEnd(package, "SavePackageSqlScripts");
		}

		protected internal virtual void SaveAppDescriptor(string path, Package descriptor) {
			// Nothing is written when AppInfo is null, and an existing app-descriptor.json is left
			// in place.
			if (descriptor.AppInfo == null) {
				return;
			}
			LogInfoOperationStart(descriptor, "SaveAppDescriptor");
			SaveDescriptor(path, DataWriterSettings, AppDescriptorPropertyName, 
				writer => Write(writer, descriptor.AppInfo), AppDescriptorFileName);
			LogInfoOperationEnd(descriptor, "SaveAppDescriptor");
		}
		#endregion

		#region Methods: Public

		/// <summary>
		/// Возвращает поставщика контента пакетов файлового хранилища пакетов приложения.
		/// </summary>
		public override IPackageContentProvider GetPackageContentProvider() {
			// Each call returns a new provider that reads content from the same storage root.
			return new PackageContentFileProvider(StorageDirectoryPath);
		}

		/// <summary>
		/// Сохраняет пакеты в хранилище.
		/// </summary>
		/// <param name="packageContentProvider">Объект, предоставляющий содержимое пакетов для сохранения в хранилище</param>
		public override bool Save(IPackageContentProvider packageContentProvider) {
			// Deletions run first across all packages. Then New packages are written, and Modified
			// or ModifiedLocally ones are updated, which includes a folder move on rename.
			DeleteItems();
			foreach (Package package in Packages) {
				SafeItemOperation(package, () => {
					switch (package.State) {
						case PackageStorageObjectState.Modified:
						case PackageStorageObjectState.ModifiedLocally:
							UpdatePackage(package, packageContentProvider);
							OnPackageSaved(package);
							break;
						case PackageStorageObjectState.New:
							SavePackage(package, packageContentProvider);
							OnPackageSaved(package);
							break;
						case PackageStorageObjectState.Default:
						case PackageStorageObjectState.Deleted:
							break;
						default:
							throw new UnsupportedTypeException(package.State.ToString());
					}
				});
			}
			// The result is true whenever the loop finishes. Per-item outcomes are not reflected
			// in the return value.
			return true;
		}

		#endregion

	}
}
