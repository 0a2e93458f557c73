/*
 * Writes a base package and a dependent package as files in a temporary folder and loads them into
 * the database through the package storages. The dependent package's entity schema structure, SQL
 * script and data are then installed, and the tests check export, hierarchy, editing, import,
 * deletion and workspace copy on the result. Each instance draws its own suffix and UIds, so one
 * run's names and rows differ from another's. The suffix also lets Dispose find everything the run
 * made with a LIKE pattern. WritePackageFolder writes the files, SavePackage composes them into
 * the database, and Install adds structure, script and data.
 */
namespace DorraVex.Tests.Packages
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using DorraVex.Core.PackageHierarchy;
	using DorraVex.Core.Packages;
	using DorraVex.Core.Process;
	using DorraVex.Tests.PostgreSql;
	using Microsoft.Extensions.DependencyInjection;
	using Xunit;

	/// <summary>
	/// Installs a package folder into the database of the workspace and applies its structure, script and data.
	/// </summary>
	[Collection("AppConnection")]
	public class PackageInstallTests : IDisposable
	{

		/// <summary>
		/// Passed with an en-US CultureInfo to SetDefCulture while data installs.
		/// </summary>
		private static readonly Guid EnglishCultureId = new Guid("a5420246-0a8e-e111-84a3-00155d054c03");
		private readonly UserConnection _userConnection;
		/// <summary>
		/// A fresh temporary root per instance. The source folder holds the package folders, and
		/// the export test adds folder and zip beside it.
		/// </summary>
		private readonly string _rootPath = Path.Combine(Path.GetTempPath(), "dv-install-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Appended to every package, schema, script and data name; Dispose's pattern Usr%suffix%
		/// matches them all.
		/// </summary>
		private readonly string _suffix = Guid.NewGuid().ToString("N").Substring(0, 8);
		private readonly Guid _packageUId = Guid.NewGuid();
		private readonly Guid _basePackageUId = Guid.NewGuid();
		private readonly Guid _schemaUId = Guid.NewGuid();
		private readonly Guid _scriptUId = Guid.NewGuid();
		private readonly Guid _dataUId = Guid.NewGuid();
		/// <summary>
		/// Row Ids: one inserted by the SQL script, two by the package data.
		/// </summary>
		private readonly Guid _scriptRowId = Guid.NewGuid();
		private readonly Guid _dataRowId = Guid.NewGuid();
		private readonly Guid _secondDataRowId = Guid.NewGuid();

		public PackageInstallTests(PostgreSqlApp app) {
			_userConnection = app.UserConnection;
		}

		private string PackageName => "UsrInstall" + _suffix;

		private string BasePackageName => "UsrInstallBase" + _suffix;

		private string SchemaName => "UsrInstalled" + _suffix;

		public void Dispose() {
			if (Directory.Exists(_rootPath)) {
				Directory.Delete(_rootPath, true);
			}
			// The packages of this test (in every workspace) and of the copied workspace, their schemas and the copied
			// workspace are removed: a package without a repository would stop a later clean-up of the workspace from
			// source control.
			Select CopyIds() => new Select(_userConnection).Column("Id").From("SysWorkspace")
				.Where("Name").IsEqual(Column.Parameter("UsrCopy" + _suffix)) as Select;
			// packageIds is a function so each Delete gets its own new Select; CopyIds is likewise
			// rebuilt for each use.
			DeletePackages(_userConnection, () => new Select(_userConnection).Column("Id").From("SysPackage")
				.Where("Name").IsLike(Column.Parameter("Usr%" + _suffix + "%"))
				.Or("SysWorkspaceId").In(CopyIds()) as Select);
			// The copied workspace is deleted after its packages, whose SysWorkspaceId points at
			// it.
			new Delete(_userConnection).From("SysWorkspace").Where("Id").In(CopyIds()).Execute();
			// Dropped by the schema name, quoted to keep its case.
			new CustomQuery(_userConnection, "DROP TABLE IF EXISTS \"" + SchemaName + "\"").Execute();
		}

		/// <summary>
		/// Deletes the packages that <paramref name="packageIds"/> selects, with their schemas and the rows of both
		/// (the start events of their processes too).
		/// </summary>
		internal static void DeletePackages(UserConnection userConnection, Func<Select> packageIds) {
			// Rows are removed from the dependent ones up: schema data, schema properties and
			// localized values, process start events, then schemas, dependencies, hierarchy rows
			// and finally SysPackage.
			new Delete(userConnection).From("SysPackageSchemaData").Where("SysPackageId").In(packageIds()).Execute();
			foreach (string table in new[] { "SysSchemaProperty", "SysLocalizableValue" }) {
				new Delete(userConnection).From(table).Where("SysSchemaId").In(new Select(userConnection)
					.Column("Id").From("SysSchema").Where("SysPackageId").In(packageIds())).Execute();
			}
			// Start events are matched by ProcessSchemaId against the packages' schemas.
			new Delete(userConnection).From("SysEntityPrcStartEvent").Where("ProcessSchemaId").In(new Select(userConnection)
				.Column("Id").From("SysSchema").Where("SysPackageId").In(packageIds())).Execute();
			// SysLocalizableValue is cleared twice: above by schema, here by package.
			foreach (string table in new[] { "SysLocalizableValue", "SysSchema", "SysPackageDependency" }) {
				new Delete(userConnection).From(table).Where("SysPackageId").In(packageIds()).Execute();
			}
			// Only hierarchy rows that name a selected package as the base are removed.
			new Delete(userConnection).From("SysPackageHierarchy").Where("BaseSysPackageId").In(packageIds()).Execute();
			new Delete(userConnection).From("SysPackage").Where("Id").In(packageIds()).Execute();
		}

		private string WriteSchemaMetaData() {
			var manager = (EntitySchemaManager)_userConnection.GetSchemaManager("EntitySchemaManager");
			// Created through the ISchemaManager interface and given fixed UIds below, so the
			// package and data descriptors written later refer to this same schema and its
			// columns.
			var schema = (EntitySchema)((ISchemaManager)manager).CreateSchema(SchemaName, null, _userConnection, true)
				.Instance;
			schema.UId = _schemaUId;
			schema.PackageUId = _packageUId;
			schema.PrimaryColumn = schema.AddColumn("Guid", "Id");
			// The Id and UsrTitle column UIds reappear literally in the data descriptor and data
			// rows of WritePackageFolder; changing one means changing the other.
			schema.PrimaryColumn.UId = new Guid("ae0e45ca-c495-4fe7-a39d-3ab7278e1617");
			schema.AddColumn("MediumText", "UsrTitle").UId = new Guid("a5c1e1d4-0c3c-4b33-9ad0-6e0f0d6f4c21");
			EmbeddedProcessSchema defProcessSchema = _userConnection.ProcessSchemaManager.DefEmbeddedProcessSchema;
			// An events process schema derived from the default embedded process is attached, so
			// the serialized metadata includes one named after the schema.
			schema.EventsProcessSchema = new EmbeddedProcessSchema(defProcessSchema) {
				UId = Guid.NewGuid(), OwnerSchema = schema, Name = SchemaName + "EventsProcess", ParentSchema = defProcessSchema
			};
			using (var writer = new StringWriter()) {
				manager.GetMetaDataSerializer(_userConnection).Serialize(schema, writer);
				return writer.ToString();
			}
		}

		private void Write(string relativePath, string text, string packageName = null) {
			// packageName defaults to the dependent package; the base package passes its own name.
			// Missing folders are created first.
			string path = Path.Combine(_rootPath, "source", packageName ?? PackageName, relativePath);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
		}

		private static string PackageDescriptor(Guid uid, string name, string dependsOn) {
			// dependsOn is inserted raw into the array, so an empty string gives an empty list.
			// Doubled braces in the interpolated parts produce literal braces.
			return "{\"Descriptor\": {" + $"\"UId\": \"{uid}\", \"PackageVersion\": \"7.8\", \"Name\": \"{name}\","
				+ $"\"Type\": 0, \"ModifiedOnUtc\": \"2024-05-06T07:08:09\", \"Maintainer\": \"Customer\", \"DependsOn\": [{dependsOn}]}}}}";
		}

		private string WritePackageFolder() {
			Write("descriptor.json", PackageDescriptor(_basePackageUId, BasePackageName, string.Empty), BasePackageName);
			// The dependent package lists the base package in DependsOn, which the hierarchy and
			// deletion tests rely on.
			Write("descriptor.json", PackageDescriptor(_packageUId, PackageName,
				$"{{\"UId\": \"{_basePackageUId}\", \"PackageVersion\": \"7.8\", \"Name\": \"{BasePackageName}\"}}"));
			Write(Path.Combine("Schemas", SchemaName, "descriptor.json"), "{\"Descriptor\": {"
				+ $"\"UId\": \"{_schemaUId}\", \"Name\": \"{SchemaName}\", \"ManagerName\": \"EntitySchemaManager\","
				+ "\"Caption\": \"Installed\", \"ExtendParent\": false, \"DependsOn\": []}}");
			Write(Path.Combine("Schemas", SchemaName, "metadata.json"), WriteSchemaMetaData());
			Write(Path.Combine("SqlScripts", "UsrFill" + _suffix, "descriptor.json"), "{\"SqlScript\": {"
				+ $"\"UId\": \"{_scriptUId}\", \"Name\": \"UsrFill{_suffix}\", \"DBEngineType\": 3, \"InstallType\": 0,"
				+ "\"DependsOn\": []}}");
			// The script inserts one row titled By script into the schema's table, so it must run
			// after the structure is saved.
			Write(Path.Combine("SqlScripts", "UsrFill" + _suffix, "UsrFill" + _suffix + ".sql"),
				$"INSERT INTO \"{SchemaName}\"(\"Id\", \"UsrTitle\") VALUES ('{_scriptRowId}', 'By script');");
			// Columns are mapped by UId. Id is the key and UsrTitle is force-updated, so
			// installing the data again overwrites a changed title.
			Write(Path.Combine("Data", "UsrData" + _suffix, "descriptor.json"), "{\"Descriptor\": {"
				+ $"\"UId\": \"{_dataUId}\", \"Name\": \"UsrData{_suffix}\","
				+ $"\"Schema\": {{\"UId\": \"{_schemaUId}\", \"Name\": \"{SchemaName}\"}},"
				+ "\"Columns\": [{\"ColumnUId\": \"ae0e45ca-c495-4fe7-a39d-3ab7278e1617\", \"IsKey\": true, \"ColumnName\": \"Id\"},"
				+ "{\"ColumnUId\": \"a5c1e1d4-0c3c-4b33-9ad0-6e0f0d6f4c21\", \"IsKey\": false, \"IsForceUpdate\": true,"
				+ "\"ColumnName\": \"UsrTitle\"}]}}");
			// Two rows, By data and Also by data, each giving its Id and UsrTitle value by column
			// UId.
			Write(Path.Combine("Data", "UsrData" + _suffix, "data.json"), "{\"PackageData\": [{\"Row\": ["
				+ $"{{\"SchemaColumnUId\": \"ae0e45ca-c495-4fe7-a39d-3ab7278e1617\", \"Value\": \"{_dataRowId}\"}},"
				+ "{\"SchemaColumnUId\": \"a5c1e1d4-0c3c-4b33-9ad0-6e0f0d6f4c21\", \"Value\": \"By data\"}]}, {\"Row\": ["
				+ $"{{\"SchemaColumnUId\": \"ae0e45ca-c495-4fe7-a39d-3ab7278e1617\", \"Value\": \"{_secondDataRowId}\"}},"
				+ "{\"SchemaColumnUId\": \"a5c1e1d4-0c3c-4b33-9ad0-6e0f0d6f4c21\", \"Value\": \"Also by data\"}]}]}");
			// Returns the source folder, which holds both package folders.
			return Path.Combine(_rootPath, "source");
		}

		private PackageDBStorage SavePackage() {
			var source = new PackageFileStorage(WritePackageFolder());
			var target = new PackageDBStorage(_userConnection.AppConnection);
			// Composes the folder storage into the database storage, loading the target first and
			// keeping packages that are missing from the folder. Save then writes contents taken
			// from the folder's content provider.
			new PackageStorageComposer(SourceControlUtilities.CreateDescriptorComparer(_userConnection.AppConnection))
				.Compose(source, target, new ComposeOptions { LoadBeforeCompose = true, MarkMissingPackagesAsDeleted = false });
			Assert.True(target.Save(source.GetPackageContentProvider()));
			// The entity schema manager is refreshed so the connection sees the schema just saved.
			_userConnection.Workspace.SchemaManagerProvider.RefreshManager("EntitySchemaManager");
			return target;
		}

		private PackageDBStorage Install() {
			PackageDBStorage target = SavePackage();
			var install = new PackageInstallUtilities(_userConnection);
			// Order matters: the script and the data both write into the table that the structure
			// step creates.
			Assert.True(install.SaveSchemaDBStructure(new[] { _schemaUId }, false));
			Assert.True(install.InstallSqlScripts(new[] { _scriptUId }, false));
			InstallData(install);
			return target;
		}

		private void InstallData(PackageInstallUtilities install, bool isAppInstalling = false) {
			// Package data is written in the primary culture; the database names none yet (no PrimaryCulture setting
			// before the resource texts ship), so the start falls back to a culture that it does not hold.
			System.Globalization.CultureInfo primaryCulture = GeneralResourceStorage.DefCulture;
			// The current default culture is kept and restored in finally, so other tests see it
			// unchanged.
			Guid primaryCultureId = GeneralResourceStorage.DefCultureId;
			GeneralResourceStorage.SetDefCulture(EnglishCultureId, new System.Globalization.CultureInfo("en-US"));
			try {
				// isAppInstalling selects InstallSortedData, which also records the installed
				// rows, instead of plain InstallData.
				Assert.True(isAppInstalling ? install.InstallSortedData(new[] { _dataUId }, false, isAppInstalling: true)
					: install.InstallData(new[] { _dataUId }, false));
			} finally {
				GeneralResourceStorage.SetDefCulture(primaryCultureId, primaryCulture);
			}
		}

		[Fact]
		public void Install_PackageFolderAppliesStructureScriptAndData() {
			Install();
			var titles = new Select(_userConnection).Column("UsrTitle").From(SchemaName).OrderByAsc("UsrTitle") as Select;
			Assert.Equal(new[] { "Also by data", "By data", "By script" }, Read<string>(titles));
			// A package of a folder has no repository: its row names none by null, which a key of SysRepository takes.
			Assert.Equal(1, new Select(_userConnection).Column(Func.Count("Id")).From("SysPackage")
				.Where("UId").IsEqual(Column.Parameter(_packageUId)).And("SysRepositoryId").IsNull().ExecuteScalar<int>());
		}

		[Fact]
		public void InstallData_DefaultInstallTypeInsertsRowsAndRestoresForceUpdateColumns() {
			Install();
			var titles = new Select(_userConnection).Column("UsrTitle").From(SchemaName).OrderByAsc("UsrTitle") as Select;
			Assert.Equal(new[] { "Also by data", "By data", "By script" }, Read<string>(titles));
			// A data row's title is changed by hand. The second install must restore By data
			// because UsrTitle is force-updated.
			new Update(_userConnection, SchemaName).Set("UsrTitle", Column.Parameter("Changed"))
				.Where("Id").IsEqual(Column.Parameter(_dataRowId)).Execute();
			// The package is saved from its folder again, its structure saved and its data installed again; its table and
			// the script's row are there already.
			SavePackage();
			var install = new PackageInstallUtilities(_userConnection);
			Assert.True(install.SaveSchemaDBStructure(new[] { _schemaUId }, false));
			InstallData(install);
			// The same three titles again: the script is not run again, and the data rows are
			// neither duplicated nor left changed.
			Assert.Equal(new[] { "Also by data", "By data", "By script" }, Read<string>(titles));
		}

		[Fact]
		public void InstallSortedData_AppInstallingSavesHistoryOfNewRecords() {
			// No script is installed here, so the recorded history can hold only the two data
			// rows.
			SavePackage();
			var install = new PackageInstallUtilities(_userConnection);
			Assert.True(install.SaveSchemaDBStructure(new[] { _schemaUId }, false));
			InstallData(install, true);
			// The rows are selected by the package's database Id, looked up from its UId.
			var records = new Select(_userConnection).Column("RecordId").From("SysInstalledPackageData")
				.Where("SysPackageId").IsEqual(Column.Parameter(PackageId(_packageUId))) as Select;
			Assert.Equal(new[] { _dataRowId, _secondDataRowId }.OrderBy(id => id), Read<Guid>(records).OrderBy(id => id));
		}

		/// <summary>
		/// Reads the first column of each row, by its name, into a list of T.
		/// </summary>
		private static List<T> Read<T>(Select select) {
			var values = new List<T>();
			select.ExecuteReader(reader => values.Add(reader.GetColumnValue<T>(reader.GetName(0))));
			return values;
		}

		[Fact]
		public void Export_InstalledPackageToFolderAndZip() {
			Install();
			var storage = new PackageDBStorage(_userConnection.AppConnection);
			// A fresh load of the installed packages; the dependent package is found by name.
			storage.Load();
			Package package = storage.Packages.Single(item => item.Name == PackageName);
			// Marking the package and its schemas, scripts and data as New makes each target
			// storage write all of them.
			foreach (Descriptor item in new Descriptor[] { package }.Concat(package.Schemas).Concat(package.SqlScripts)
					.Concat(package.PackageData)) {
				item.State = PackageStorageObjectState.New;
			}
			string folderPath = Path.Combine(_rootPath, "folder");
			string zipPath = Path.Combine(_rootPath, "zip");
			var folder = new PackageFileStorage(folderPath);
			var zip = new PackageZipFileStorage(zipPath, new Uri(zipPath));
			foreach (PackageStorage target in new PackageStorage[] { folder, zip }) {
				// Each target's directory has to exist before Save.
				Directory.CreateDirectory(target == folder ? folderPath : zipPath);
				target.Add(package);
				Assert.True(target.Save(storage.GetPackageContentProvider()));
			}
			Assert.Contains("By script", File.ReadAllText(Path.Combine(folderPath, PackageName, "SqlScripts",
				"UsrFill" + _suffix, "UsrFill" + _suffix + ".sql")));
			Assert.Contains("By data", File.ReadAllText(Path.Combine(folderPath, PackageName, "Data", "UsrData" + _suffix,
				"data.json")));
			Assert.True(File.Exists(Path.Combine(folderPath, PackageName, "Schemas", SchemaName, "metadata.json")));
			// The zip storage writes one gzip file named after the package.
			Assert.True(File.Exists(Path.Combine(zipPath, PackageName + ".gz")));
		}

		[Fact]
		public void UpdatePackageHierarchy_PackageDependsOnItsBasePackage() {
			Install();
			// Rebuilds hierarchy rows for the current workspace. The dependent package must then
			// depend on its base at level 1.
			new PackageHierarchyManager(_userConnection, _userConnection.Workspace.Id).UpdatePackageHierarchy();
			var level = new Select(_userConnection).Column("Level").From("SysPackageHierarchy")
				.Where("BaseSysPackageId").IsEqual(Column.Parameter(PackageId(_packageUId)))
				.And("DependOnPackageId").IsEqual(Column.Parameter(PackageId(_basePackageUId))) as Select;
			Assert.Equal(new[] { 1 }, Read<int>(level));
		}

		private Guid PackageId(Guid packageUId) {
			return WorkspaceUtilities.GetPackageIdByUId(packageUId, _userConnection);
		}

		[Fact]
		public void PackageElementUtilities_EditsScriptAndDataBinding() {
			PackageDBStorage storage = Install();
			Package package = storage.Packages.Single(item => item.Name == PackageName);
			var utilities = new PackageElementUtilities(_userConnection);
			SqlScriptDescriptor script = package.SqlScripts.Single();
			// The new script text is stored as bytes in Body and read back as UTF-8.
			utilities.SaveSqlScript(script, "SELECT 'Edited';");
			var body = new Select(_userConnection).Column("Body").From("SysPackageSqlScript")
				.Where("UId").IsEqual(Column.Parameter(_scriptUId)) as Select;
			Assert.Equal("SELECT 'Edited';", System.Text.Encoding.UTF8.GetString(Read<byte[]>(body).Single()));
			// The installed schema is read from metadata by its UId and its package's UId, then
			// queried for UsrTitle to build new package data.
			EntitySchema schema = _userConnection.EntitySchemaManager.FindInstanceFromMetaDataByPackageUId(_schemaUId,
				_packageUId, _userConnection);
			var query = new EntitySchemaQuery(schema);
			query.AddColumn("UsrTitle");
			// The saved data holds the table's current rows, so the titles from both the script
			// and the package data appear in it.
			Guid dataId = utilities.SavePackageSchemaData("UsrData" + _suffix, PackageId(_packageUId), query);
			var data = new Select(_userConnection).Column("Data").From("SysPackageSchemaData")
				.Where("Id").IsEqual(Column.Parameter(dataId)) as Select;
			string text = System.Text.Encoding.UTF8.GetString(Read<byte[]>(data).Single());
			Assert.Contains("By script", text);
			Assert.Contains("By data", text);
		}

		[Fact]
		public void SchemaImporter_ExportsSchemaAndImportsItIntoAnotherPackage() {
			Install();
			var schemaIds = new Select(_userConnection).Column("Id").From("SysSchema")
				.Where("UId").IsEqual(Column.Parameter(_schemaUId)) as Select;
			// The schema's database Id is looked up by UId, and the export runs under the system
			// user connection.
			string exported = SchemaImporter.ExportSchema(Read<Guid>(schemaIds).Single(),
				(SystemUserConnection)_userConnection.AppConnection.SystemUserConnection);
			// The copy gets its own UId and name: a schema of the workspace is updated in its own package.
			Guid copyUId = Guid.NewGuid();
			Guid packageUId = DorraVex.Tests.Core.SchemaDesignTests.CreatePackage(_userConnection, "UsrImport" + _suffix);
			// The import generates the schema's source, whose events process reads the process engine; the host's thread
			// works in the primary culture.
			using (GeneralResourceStorage.CreateCultureScope(GeneralResourceStorage.DefCulture)) {
				// Replacing the UId and the name in the exported text yields a separate schema.
				// The name UsrCopy plus suffix also matches the pattern Dispose removes.
				SchemaImporter.ImportSchemaToWorkspace(exported.Replace(_schemaUId.ToString(), copyUId.ToString())
					.Replace(SchemaName, "UsrCopy" + _suffix), packageUId, _userConnection);
			}
			var packages = new Select(_userConnection).Column("SysPackageId").From("SysSchema")
				.Where("UId").IsEqual(Column.Parameter(copyUId)) as Select;
			// The copy belongs to the new package only.
			Assert.Equal(new[] { PackageId(packageUId) }, Read<Guid>(packages));
		}

		[Fact]
		public void DeletePackage_WithDependencyAndSchema_ThroughStorage_BasePackageIsRefused() {
			Install();
			Guid packageId = PackageId(_packageUId);
			var basePackage = new DorraVex.Core.Configuration.SysPackage(_userConnection);
			Assert.True(basePackage.FetchFromDB(PackageId(_basePackageUId)));
			// The base package cannot be deleted while the dependent package depends on it, and
			// the message names the dependent package.
			Assert.False(new PackageManager(_userConnection).CanDeletePackages(new[] { basePackage }, out string message));
			Assert.Contains(PackageName, message);
			var storage = new PackageDBStorage(_userConnection.AppConnection);
			storage.Load();
			// Deleting through the storage: marking the package Deleted and saving removes its
			// row, its schema and its dependency rows.
			storage.Packages.Single(item => item.Name == PackageName).State = PackageStorageObjectState.Deleted;
			Assert.True(storage.Save(storage.GetPackageContentProvider()));
			Assert.Empty(Read<Guid>(new Select(_userConnection).Column("Id").From("SysPackage")
				.Where("Id").IsEqual(Column.Parameter(packageId)) as Select));
			Assert.Empty(Read<Guid>(new Select(_userConnection).Column("Id").From("SysSchema")
				.Where("UId").IsEqual(Column.Parameter(_schemaUId)) as Select));
			Assert.Empty(Read<Guid>(new Select(_userConnection).Column("Id").From("SysPackageDependency")
				.Where("SysPackageId").IsEqual(Column.Parameter(packageId)) as Select));
		}

		[Fact]
		public void CanDeletePackages_KeepsRunningProcessDataOfThePackagesSchemas() {
			// A bare package with one schema row and one SysProcessData row pointing at that
			// schema.
			Guid packageId = PackageId(DorraVex.Tests.Core.SchemaDesignTests.CreatePackage(_userConnection,
				"UsrCheck" + _suffix));
			Guid schemaId = Guid.NewGuid();
			Guid processDataId = Guid.NewGuid();
			new Insert(_userConnection).Into("SysSchema").Set("Id", Column.Parameter(schemaId))
				.Set("UId", Column.Parameter(Guid.NewGuid())).Set("Name", Column.Parameter("UsrCheckCase" + _suffix))
				.Set("ManagerName", Column.Parameter("DcmSchemaManager")).Set("SysPackageId", Column.Parameter(packageId))
				.Execute();
			new Insert(_userConnection).Into("SysProcessData").Set("Id", Column.Parameter(processDataId))
				.Set("SysSchemaId", Column.Parameter(schemaId)).Set("ManagerName", Column.Parameter("DcmSchemaManager"))
				.Execute();
			try {
				var package = new DorraVex.Core.Configuration.SysPackage(_userConnection);
				Assert.True(package.FetchFromDB(packageId));
				// Deletion is allowed, and the check itself changes nothing: the schema and its
				// process data are still there.
				Assert.True(new PackageManager(_userConnection).CanDeletePackages(new[] { package }, out string message),
					message);
				Assert.Equal(new[] { schemaId }, Read<Guid>(new Select(_userConnection).Column("Id").From("SysSchema")
					.Where("SysPackageId").IsEqual(Column.Parameter(packageId)) as Select));
				Assert.Equal(new[] { processDataId }, Read<Guid>(new Select(_userConnection).Column("Id")
					.From("SysProcessData").Where("SysSchemaId").IsEqual(Column.Parameter(schemaId)) as Select));
			} finally {
				// The process data row is removed here; the package and schema go in Dispose
				// through the suffix pattern.
				new Delete(_userConnection).From("SysProcessData").Where("Id").IsEqual(Column.Parameter(processDataId))
					.Execute();
			}
		}

		[Fact]
		public void CopyWorkspace_CopiesPackagesIntoAnotherWorkspace() {
			Install();
			Guid targetId = Guid.NewGuid();
			// The target workspace row is inserted by hand as UsrCopy plus suffix, the name
			// Dispose uses to find it and its packages.
			new Insert(_userConnection).Into("SysWorkspace").Set("Id", Column.Parameter(targetId))
				.Set("Name", Column.Parameter("UsrCopy" + _suffix)).Execute();
			// Copies the current workspace's packages into the target, acting as the current user.
			new WorkspaceUtilities(_userConnection.AppConnection).CopyWorkspace(_userConnection.Workspace.Id, targetId,
				_userConnection.CurrentUser.Id);
			var names = new Select(_userConnection).Column("Name").From("SysPackage")
				.Where("SysWorkspaceId").IsEqual(Column.Parameter(targetId)) as Select;
			Assert.Contains(PackageName, Read<string>(names));
		}

	}
}
