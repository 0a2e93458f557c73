namespace DorraVex.Core.DesignMode
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.IO;
	using System.Text;
	using DorraVex.Common;
	using DorraVex.Common.IO;
	using DorraVex.Core.Packages;
	using DorraVex.Core.Configuration;
	using IOFile = DorraVex.IO.IFile;
	using IODirectory = DorraVex.IO.IDirectory;

	/// <summary>
	/// Provides access to schemas source files in local file system.
	/// </summary>
	internal class FileSchemaContentProvider : ISchemaContentReader, ISchemaContentSaver, ISchemaChanger,
			ISchemaTransaction, IDisposable {

		/// <summary>
		/// File name of the schema descriptor written by SaveItem into each schema folder.
		/// </summary>
		private const string DescriptorName = "descriptor.json";

		/// <summary>
		/// Descriptor properties names:
		/// </summary>
		private const string SchemaDescriptorPropertyName = "Descriptor";
		private const string SchemaPropertiesPropertyName = "Properties";
		private const string DescriptorUIdPropertyName = "UId";
		private const string DescriptorNamePropertyName = "Name";
		private const string DescriptorModifiedOnUtcPropertyName = "ModifiedOnUtc";
		private const string MetaDataFileName = "metadata.json";
		private const string SchemaParentPropertyName = "Parent";
		private const string SchemaExtendParentPropertyName = "ExtendParent";
		private const string SchemaDenyExtendingPropertyName = "DenyExtending";
		private const string SchemaManagerNamePropertyName = "ManagerName";
		private const string SchemaCaptionPropertyName = "Caption";
		private const string SchemaDescriptionPropertyName = "Description";
		private const string SchemasFolderName = "Schemas";

		private readonly AppConnection _appConnection;
		private readonly IODirectory _directoryWrapper;

		private JsonDataWriterSettings _dataWriterSettings;
		private IOFile _fileWrapper;

		#region Constructors: Public

		/// <summary>
		/// Package files target folder path. For unit tests.
		/// </summary>
		/// <param name="targetFolderPath">Package files target folder path.</param>
		public FileSchemaContentProvider(string targetFolderPath) {
			// Leaves the application connection and directory wrapper unset, so only members that
			// touch neither work on an instance built this way.
			this.TargetFolderPath = targetFolderPath;
		}

		/// <summary>
		/// Initializes a new instance of the class DorraVex.Core.DesignMode.FileSchemaContentProvider
		/// with specific application connection and local files directory wrapper.
		/// </summary>
		/// <param name="appConnection">Application connection.</param>
		/// <param name="directoryWrapper">Directory wrapper.</param>
		public FileSchemaContentProvider(AppConnection appConnection, IODirectory directoryWrapper) {
			ValidateUtilities.CheckDependencyNull(appConnection, "appConnection");
			ValidateUtilities.CheckDependencyNull(directoryWrapper, "directoryWrapper");
			this._appConnection = appConnection;
			// The provider starts out writing straight into the package copy path;
			// StartTransaction later redirects it to a staging subfolder.
			this.TargetFolderPath = this.PackageCopyPath;
			this._directoryWrapper = directoryWrapper;
		}

		#endregion

		#region Properties: Private

		private UserConnection SystemUserConnection {
			get {
				return this._appConnection.SystemUserConnection;
			}
		}

		#endregion

		#region Properties: Private

		/// <summary>
		/// Source files data writing settings.
		/// </summary>
		private JsonDataWriterSettings DataWriterSettings {
			get {
				// Built once on first use and shared by the descriptor and properties writers, so
				// both files come out indented.
				if (this._dataWriterSettings == null) {
					this._dataWriterSettings = new JsonDataWriterSettings {
						Formatting = Newtonsoft.Json.Formatting.Indented
					};
				}
				return this._dataWriterSettings;
			}
		}

		#endregion

		#region Properties: Internal

		internal IOFile FileWrapper {
			get {
				// Created lazily so a test can assign its own wrapper through the setter before
				// first use.
				return this._fileWrapper ?? (this._fileWrapper = new FileWrapper());
			}
			set {
				this._fileWrapper = value;
			}
		}

		#endregion

		#region Methods: Private

		private void SaveDescriptor(Configuration.SysSchema schema, string filepath) {
			var descriptor = new SchemaDescriptor(schema.UId, schema.Name) {
				ExtendParent = schema.ExtendParent,
				DenyExtending = schema.DenyExtending,
				ManagerName = schema.ManagerName,
				Caption = schema.Caption,
				ModifiedOnUtc = DateTime.UtcNow,
				Description = schema.Description
			};
			// The parent is written as a nested UId and Name pair, and only when its record can be
			// fetched; an empty ParentId or a failed fetch leaves Parent out.
			Guid schemaParentId = schema.ParentId;
			if (GuidUtilities.IsNotEmpty(schemaParentId)) {
				var parentSchema = new Configuration.SysSchema(_appConnection.SystemUserConnection);
				if (parentSchema.FetchFromDB(schemaParentId, true)) {
					descriptor.Parent = new SchemaDescriptor(parentSchema.UId, parentSchema.Name);
				}
			}
			// FileMode.Create truncates an existing descriptor, so each save fully replaces the
			// previous one.
			using (var stream = new FileStream(filepath, FileMode.Create)) {
				using (var writer = new JsonDataWriter(DataWriterSettings, stream)) {
					writer.WriteStartObject(SchemaDescriptorPropertyName);
					Write(writer, descriptor);
					writer.WriteFinishObject();
				}
			}
		}

		private string GetPackageName(Guid packageId) {
			Guid packageUId = WorkspaceUtilities.GetPackageUIdById(packageId, SystemUserConnection);
			return WorkspaceUtilities.GetPackageNameByUId(SystemUserConnection, packageUId);
		}

		private void CreateDirectory(string directoryPath) {
			// Any existing folder at this path is removed first, so the result is always an empty
			// directory.
			DeleteDirectory(directoryPath);
			Directory.CreateDirectory(directoryPath);
		}

		private void CreateSchemaDirectory(string directoryPath) {
			// An existing schema folder is kept as is, so sibling files such as scripts and styles
			// survive a save of another part.
			if (!Directory.Exists(directoryPath)) {
				CreateDirectory(directoryPath);
			}
		}

		private void MoveDirectory(string sourceDirectoryPath, string targetDirectoryPath) {
			if (!Directory.Exists(sourceDirectoryPath)) {
				throw new DirectoryNotFoundException(string.Format(new LocalizableString("DorraVex.Core", "DesignMode.Exception.DirectoryNotExists"), sourceDirectoryPath));
			}
			// Builds the folder tree first so that every file copy below has an existing target
			// directory.
			string[] directories = Directory.GetDirectories(sourceDirectoryPath, "*", SearchOption.AllDirectories);
			foreach (var directory in directories) {
				// Replace swaps every occurrence of the source path, which maps each subfolder
				// onto the same relative place under the target.
				Directory.CreateDirectory(directory.Replace(sourceDirectoryPath, targetDirectoryPath));
			}
			string[] files = Directory.GetFiles(sourceDirectoryPath, "*.*", SearchOption.AllDirectories);
			foreach (var srcPath in files) {
				var targetPath = srcPath.Replace(sourceDirectoryPath, targetDirectoryPath);
				// Existing files in the target are overwritten, while target files with no
				// counterpart in the source are kept.
				File.Copy(srcPath, targetPath, true);
			}
		}

		private void DeleteDirectory(string directoryPath) {
			if (Directory.Exists(directoryPath)) {
				// Attributes are reset first so read-only files do not block the recursive delete.
				FileUtilities.ResetAllAttributes(directoryPath);
				FileUtilities.DeleteDirectory(directoryPath, true);
			}
		}

		#region Write in file system

		private void WritePrimaryInfo(DataWriter writer, SchemaDescriptor schema) {
			// The default arguments let the writer omit a value equal to Guid.Empty or an empty
			// string.
			writer.WriteValue(DescriptorUIdPropertyName, schema.UId, Guid.Empty);
			writer.WriteValue(DescriptorNamePropertyName, schema.Name, string.Empty);
		}

		/// <summary>
		/// Writes specific properties to descriptor.
		/// </summary>
		/// <param name="writer">Data writer <see cref="DorraVex.Common.DataWriter"/>.</param>
		private void Write(DataWriter writer, IDictionary<string, string> properties) {
			// Callers pass a SortedDictionary, so keys come out in ordinal order and the file
			// stays stable between saves.
			foreach (var pair in properties) {
				writer.WriteValue(pair.Key, pair.Value, string.Empty);
			}
		}

		private void Write(DataWriter writer, SchemaDescriptor schema) {
			WritePrimaryInfo(writer, schema);
			// ModifiedOnUtc is written as UTC; DateTime.MinValue serves as the default value.
			writer.WriteValue(DescriptorModifiedOnUtcPropertyName, schema.ModifiedOnUtc, DateTime.MinValue);
			if (schema.Parent != null) {
				writer.WriteStartObject(SchemaParentPropertyName);
				WritePrimaryInfo(writer, schema.Parent);
				writer.WriteFinishObject();
			}
			writer.WriteValue(SchemaExtendParentPropertyName, schema.ExtendParent, false);
			writer.WriteValue(SchemaDenyExtendingPropertyName, schema.DenyExtending, false);
			// Null checks drop absent optional fields, while an empty string still reaches the
			// writer along with its default.
			if (schema.ManagerName != null) {
				writer.WriteValue(SchemaManagerNamePropertyName, schema.ManagerName, string.Empty);
			}
			if (schema.Caption != null) {
				writer.WriteValue(SchemaCaptionPropertyName, schema.Caption, string.Empty);
			}
			if (schema.Description != null) {
				writer.WriteValue(SchemaDescriptionPropertyName, schema.Description, string.Empty);
			}
		}

		/// <summary>
		/// Saving schema content in file system.
		/// </summary>
		/// <param name="schema"> Schema container.</param>
		/// <param name="contentStream"> Schema content input stream.</param>
		/// <param name="extention"> File extension.</param>
		private void SaveSchemaContent(ItemDescriptor schema, Stream contentStream, string extention) {
			var packageName = schema.PackageName;
			var schemaName = schema.Name;
			string packageSchemaFolderPath = GetTargetPath(packageName, schemaName);
			// Creates the folder only when it is missing, so other files already in it are kept.
			CreateSchemaDirectory(packageSchemaFolderPath);
			string schemaFilePath = Path.Combine(packageSchemaFolderPath, schemaName + extention);
			// FileMode.Create truncates the file, so an empty or null stream leaves a zero-length
			// file rather than the previous content.
			using (var stream = new FileStream(schemaFilePath, FileMode.Create, FileAccess.ReadWrite)) {
				if (!StreamUtilities.IsNullOrEmpty(contentStream)) {
					contentStream.WriteTo(stream);
				}
			}
		}

		/// <summary>
		/// Gets schema old folder path (for setting renamed and/or moved schemas).
		/// </summary>
		/// <param name="schema">Schema container.</param>
		/// <param name="packageName">Current package name.</param>
		/// <returns>Schema old folder path.</returns>
		private string GetSchemaOldDirectoryPath(Configuration.SysSchema schema, string packageName) {
			// With a rename only, the old name and current package give the old path; with a move,
			// the old package is looked up.
			string oldSchemaName = schema.GetTypedOldColumnValue<string>(DescriptorNamePropertyName);
			string oldPackageName = packageName;
			if (schema.IsMoved) {
				Guid oldPackageId = schema.GetTypedOldColumnValue<Guid>("SysPackageId");
				oldPackageName = GetPackageName(oldPackageId);
				// When a schema is moved without a rename, the current name already matches the
				// old folder name, so it is used with the old package.
				if (!schema.IsRenamed) {
					oldSchemaName = schema.GetTypedColumnValue<string>(DescriptorNamePropertyName);
				}
			}
			return GetTargetPath(oldPackageName, oldSchemaName);
		}

		private void DeleteSchemaOldDirectory(Configuration.SysSchema schema, string packageName) {
			string oldSchemaFolderPath = GetSchemaOldDirectoryPath(schema, packageName);
			// Goes through the injected wrapper, unlike the System.IO calls elsewhere in this
			// class.
			if (_directoryWrapper.Exists(oldSchemaFolderPath)) {
				_directoryWrapper.Delete(oldSchemaFolderPath, true);
			}
		}

		#endregion

		#region Decorator methods

		/// <summary>
		/// Gets the current exists less file flag.
		/// </summary>
		/// <param name="schema">Schema container.</param>
		/// <returns>The current exists less file flag.</returns>
		private bool GetLessFileExists(ItemDescriptor schema) {
			var packageName = schema.PackageName;
			var schemaName = schema.Name;
			string fileFolderPath = GetTargetPath(packageName, schemaName);
			// The styles file sits beside the other parts as the schema name plus ".less".
			string fileName = Path.Combine(fileFolderPath, schemaName + ".less");
			return FileWrapper.Exists(fileName);
		}

		/// <summary>
		/// Returns path to specific schema file.
		/// </summary>
		/// <param name="packageName">Package name.</param>
		/// <param name="schemaName">Schema name.</param>
		/// <returns>File path.</returns>
		protected virtual string GetTargetPath(string packageName, string schemaName) {
			// Layout is target/package/Schemas/schema; for example, package "Pkg" and schema "Acc"
			// give target/Pkg/Schemas/Acc.
			return Path.Combine(TargetFolderPath, packageName, SchemasFolderName, schemaName);
		}

		/// <summary>
		/// Returns schema file name in file system.
		/// </summary>
		/// <param name="schema">Schema object.</param>
		/// <returns>File name.</returns>
		protected virtual string GetSchemaFileName(ItemDescriptor schema) {
			return schema.Name;
		}

		protected virtual Stream GetFileContent(ItemDescriptor schema, string extension) {
			var packagePath = GetTargetPath(schema.PackageName, schema.Name);
			var schemaFileName = GetSchemaFileName(schema) + extension;
			var fullpath = Path.Combine(packagePath, schemaFileName);
			// A missing file returns null instead of throwing, so callers can tell an absent part
			// from an empty one.
			if (File.Exists(fullpath)) {
				// The returned stream keeps the file open until the caller disposes it.
				return new StreamReader(fullpath, Encoding.UTF8).BaseStream;
			}
			return null;
		}

		#endregion

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns name of file with schemas metadata.
		/// </summary>
		/// <returns>File name.</returns>
		public static string GetMetaDataFileName() {
			return MetaDataFileName;
		}

		public bool ReadDependencies(MetaItem item, ClientUnitSchemaDependencyCollection dependencies) {
			// Dependencies are not stored by this provider; false reports that none were read.
			return false;
		}

		public void SaveDependencies(IManagerItem item, ClientUnitSchemaDependencyCollection dependencies) {}

		/// <summary>
		/// Saves schema JS part in target file location.
		/// </summary>
		/// <param name="schema">Schema container.</param>
		/// <param name="content">Input stream with schema JS part source code.</param>
		public void SaveJs(ItemDescriptor schema, Stream content) {
			// Both names are part of the target path, so an empty one is rejected before anything
			// is written.
			ValidateUtilities.CheckArgumentNullOrEmpty(schema.Name, "schema.Name");
			ValidateUtilities.CheckArgumentNullOrEmpty(schema.PackageName, "schema.PackageName");
			SaveSchemaContent(schema, content, ".js");
		}

		/// <summary>
		/// Saves schema CSS part in target file location.
		/// </summary>
		/// <param name="schema">Schema container.</param>
		/// <param name="content">Input stream with schema CSS part source code.</param>
		public void SaveLess(ItemDescriptor schema, Stream content) {
			ValidateUtilities.CheckArgumentNullOrEmpty(schema.Name, "schema.Name");
			ValidateUtilities.CheckArgumentNullOrEmpty(schema.PackageName, "schema.PackageName");
			// An empty styles part writes no file, unless a file already exists; in that case it
			// is truncated so stale styles do not remain.
			if (!content.IsNullOrEmpty() || this.GetLessFileExists(schema)) {
				this.SaveSchemaContent(schema, content, ".less");
			}
		}

		/// <summary>
		/// Saves schema C# part in target file location.
		/// </summary>
		/// <param name="schema">Schema container.</param>
		/// <param name="content">Input stream with schema C# part source code.</param>
		public void SaveCs(ItemDescriptor schema, Stream content) {
			ValidateUtilities.CheckArgumentNullOrEmpty(schema.Name, "schema.Name");
			ValidateUtilities.CheckArgumentNullOrEmpty(schema.PackageName, "schema.PackageName");
			SaveSchemaContent(schema, content, ".cs");
		}

		/// <summary>
		/// Reads JS file from specific target file location.
		/// </summary>
		/// <param name="schema">Schema container.</param>
		/// <returns>Input stream with specific schema JS part source code.</returns>
		public Stream ReadJs(ItemDescriptor schema) {
			ValidateUtilities.CheckArgumentNullOrEmpty(schema.Name, "schema.Name");
			// Without a package name there is no folder to look in, so null is returned rather
			// than an exception.
			return schema.PackageName.IsNotNullOrEmpty() ? GetFileContent(schema, ".js") : null;
		}

		/// <summary>
		/// Reads CSS file from specific target file location.
		/// </summary>
		/// <param name="schema">Schema container.</param>
		/// <returns>Input stream with specific schema CSS part source code.</returns>
		public Stream ReadLess(ItemDescriptor schema) {
			ValidateUtilities.CheckArgumentNullOrEmpty(schema.Name, "schema.Name");
			return schema.PackageName.IsNotNullOrEmpty() ? GetFileContent(schema, ".less") : null;
		}

		/// <summary>
		/// Reads CS file from specific target file location.
		/// </summary>
		/// <param name="schema">Schema container.</param>
		/// <returns>Input stream with specific schema C# part source code.</returns>
		public Stream ReadCs(ItemDescriptor schema) {
			ValidateUtilities.CheckArgumentNullOrEmpty(schema.Name, "schema.Name");
			return schema.PackageName.IsNotNullOrEmpty() ? GetFileContent(schema, ".cs") : null;
		}

		/// <summary>
		/// Saves schema entity (descriptor) in specific target file location.
		/// </summary>
		/// <param name="schema">Schema entity.</param>
		public void SaveItem(Configuration.SysSchema schema) {
			ValidateUtilities.CheckArgumentNull(schema, "schema");
			// The package name is resolved from the package Id through the database each time.
			string packageName = this.GetPackageName(schema.SysPackageId);
			string packageSchemaFolderPath = GetTargetPath(packageName, schema.Name);
			string descriptorFilePath = Path.Combine(packageSchemaFolderPath, DescriptorName);
			// The old folder is removed before the new one is created, so a renamed or moved
			// schema does not leave a duplicate folder behind.
			if (schema.IsRenamed || schema.IsMoved) {
				this.DeleteSchemaOldDirectory(schema, packageName);
			}
			this.CreateSchemaDirectory(packageSchemaFolderPath);
			this.SaveDescriptor(schema, descriptorFilePath);
		}

		/// <summary>
		/// Saves metadata content for specific schema in target file location.
		/// </summary>
		/// <param name="metaData">Input stream with metadata source code.</param>
		public void SaveMetaData(Stream metaData, Configuration.SysSchema sysSchema) {
			ValidateUtilities.CheckArgumentNull(metaData, "metaData");
			ValidateUtilities.CheckArgumentNull(sysSchema, "sysSchema");
			// Unlike SaveItem, the package name comes from the schema record itself rather than
			// being looked up.
			var packageName = sysSchema.SysPackageName;
			var packageSchemaFolderPath = this.GetTargetPath(packageName, sysSchema.Name);
			this.CreateSchemaDirectory(packageSchemaFolderPath);
			using (var stream = new FileStream(Path.Combine(packageSchemaFolderPath, MetaDataFileName), FileMode.Create, FileAccess.Write)) {
				metaData.WriteTo(stream);
			}
		}

		/// <summary>
		/// Saves extra properties for specific schema entity in target file.
		/// </summary>
		/// <param name="item">Schema entity.</param>
		public void SaveExtraProperties(ISchemaManagerItem item) {
			ValidateUtilities.CheckArgumentNull(item, "item");
			ExtraPropertyCollection extraProperties = item.ExtraProperties;
			// With no extra properties the call returns early, so any properties.json already
			// present is left untouched.
			if (extraProperties.Count == 0) {
				return;
			}
			string packageName = WorkspaceUtilities.GetPackageNameByUId(this._appConnection.SystemUserConnection,item.PackageUId);
			var dictionary = new SortedDictionary<string, string>();
			foreach (var extraProperty in extraProperties) {
				// Add throws on a duplicate property name, and Value.ToString throws when a value
				// is null.
				dictionary.Add(extraProperty.Name, extraProperty.Value.ToString());
			}
			string packageSchemaFolderPath = this.GetTargetPath(packageName, item.Name);
			this.CreateSchemaDirectory(packageSchemaFolderPath);
			using (var stream = new FileStream(Path.Combine(packageSchemaFolderPath, "properties.json"), FileMode.Create)) {
				using (var writer = new JsonDataWriter(DataWriterSettings, stream)) {
					writer.WriteStartObject(SchemaPropertiesPropertyName);
					Write(writer, dictionary);
					writer.WriteFinishObject();
				}
			}
		}


		#endregion
		public void Dispose() {
			// Deletes the whole target folder, unless it is still the package copy path itself.
			if (this._appConnection == null || !string.Equals(this.TargetFolderPath, this.PackageCopyPath)) {
				this.DeleteDirectory(this.TargetFolderPath);
			}
		}


		#region Interface: ISchemaTransaction

		/// <summary>
		/// Starts the transaction.
		/// </summary>
		public void StartTransaction() {
			string fileName = Path.GetRandomFileName();
			// A random subfolder under the package copy path keeps staged writes apart from
			// committed files until commit.
			this.TargetFolderPath = Path.Combine(PackageCopyPath, fileName);
			this.CreateDirectory(this.TargetFolderPath);
		}

		/// <summary>
		/// Commits the transaction.
		/// </summary>
		public void CommitTransaction() {
			// Staged files are copied over the package copy path and the staging folder is then
			// deleted.
			MoveDirectory(this.TargetFolderPath, PackageCopyPath);
			// The staging folder lies inside the package copy path, so the copy above also puts a
			// copy of it there, and that is removed here as well.
			DeleteDirectory(TargetFolderPath);
		}

		/// <summary>
		/// The rollback transaction.
		/// </summary>
		public void RollbackTransaction() {
			// Only the staging folder is deleted; committed files under the package copy path
			// stay.
			this.DeleteDirectory(this.TargetFolderPath);
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Application package directory.
		/// </summary>
		public string PackageCopyPath {
			get {
				return _appConnection.Workspace.PackageCopyPath;
			}
		}

		/// <summary>
		/// Package files target folder path.
		/// </summary>
		public string TargetFolderPath {
			get;
			private set;
		}

		#endregion
	}
}
