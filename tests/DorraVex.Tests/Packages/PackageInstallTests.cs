namespace DorraVex.Tests.Packages
{
	using System;
	using System.IO;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Packages;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// Installs a package folder into the database of the workspace and applies its structure, script and data.
	/// </summary>
	[Collection("AppConnection")]
	public class PackageInstallTests : IDisposable
	{

		private static readonly Guid EnglishCultureId = new Guid("a5420246-0a8e-e111-84a3-00155d054c03");
		private readonly UserConnection _userConnection;
		private readonly string _rootPath = Path.Combine(Path.GetTempPath(), "dv-install-" + Guid.NewGuid().ToString("N"));
		private readonly string _suffix = Guid.NewGuid().ToString("N").Substring(0, 8);
		private readonly Guid _packageUId = Guid.NewGuid();
		private readonly Guid _schemaUId = Guid.NewGuid();
		private readonly Guid _scriptUId = Guid.NewGuid();
		private readonly Guid _dataUId = Guid.NewGuid();
		private readonly Guid _scriptRowId = Guid.NewGuid();
		private readonly Guid _dataRowId = Guid.NewGuid();

		public PackageInstallTests(PostgreSqlApp app) {
			app.AppConnection.InitializeWorkspace("Default");
			_userConnection = app.UserConnection;
		}

		private string PackageName => "UsrInstall" + _suffix;

		private string SchemaName => "UsrInstalled" + _suffix;

		public void Dispose() {
			if (Directory.Exists(_rootPath)) {
				Directory.Delete(_rootPath, true);
			}
		}

		private string WriteSchemaMetaData() {
			var manager = (EntitySchemaManager)_userConnection.GetSchemaManager("EntitySchemaManager");
			var schema = (EntitySchema)((ISchemaManager)manager).CreateSchema(SchemaName, null, _userConnection, true)
				.Instance;
			schema.UId = _schemaUId;
			schema.PackageUId = _packageUId;
			schema.PrimaryColumn = schema.AddColumn("Guid", "Id");
			schema.PrimaryColumn.UId = new Guid("ae0e45ca-c495-4fe7-a39d-3ab7278e1617");
			schema.AddColumn("MediumText", "UsrTitle").UId = new Guid("a5c1e1d4-0c3c-4b33-9ad0-6e0f0d6f4c21");
			using (var writer = new StringWriter()) {
				manager.GetMetaDataSerializer(_userConnection).Serialize(schema, writer);
				return writer.ToString();
			}
		}

		private void Write(string relativePath, string text) {
			string path = Path.Combine(_rootPath, "source", PackageName, relativePath);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
		}

		private string WritePackageFolder() {
			Write("descriptor.json", "{\"Descriptor\": {" + $"\"UId\": \"{_packageUId}\", \"PackageVersion\": \"7.8\","
				+ $"\"Name\": \"{PackageName}\", \"Type\": 0, \"ModifiedOnUtc\": \"2024-05-06T07:08:09\","
				+ "\"Maintainer\": \"Customer\", \"DependsOn\": []}}");
			Write(Path.Combine("Schemas", SchemaName, "descriptor.json"), "{\"Descriptor\": {"
				+ $"\"UId\": \"{_schemaUId}\", \"Name\": \"{SchemaName}\", \"ManagerName\": \"EntitySchemaManager\","
				+ "\"Caption\": \"Installed\", \"ExtendParent\": false, \"DependsOn\": []}}");
			Write(Path.Combine("Schemas", SchemaName, "metadata.json"), WriteSchemaMetaData());
			Write(Path.Combine("SqlScripts", "UsrFill" + _suffix, "descriptor.json"), "{\"SqlScript\": {"
				+ $"\"UId\": \"{_scriptUId}\", \"Name\": \"UsrFill{_suffix}\", \"DBEngineType\": 3, \"InstallType\": 0,"
				+ "\"DependsOn\": []}}");
			Write(Path.Combine("SqlScripts", "UsrFill" + _suffix, "UsrFill" + _suffix + ".sql"),
				$"INSERT INTO \"{SchemaName}\"(\"Id\", \"UsrTitle\") VALUES ('{_scriptRowId}', 'By script');");
			Write(Path.Combine("Data", "UsrData" + _suffix, "descriptor.json"), "{\"Descriptor\": {"
				+ $"\"UId\": \"{_dataUId}\", \"Name\": \"UsrData{_suffix}\", \"InstallType\": 2,"
				+ $"\"Schema\": {{\"UId\": \"{_schemaUId}\", \"Name\": \"{SchemaName}\"}},"
				+ "\"Columns\": [{\"ColumnUId\": \"ae0e45ca-c495-4fe7-a39d-3ab7278e1617\", \"IsKey\": true, \"ColumnName\": \"Id\"},"
				+ "{\"ColumnUId\": \"a5c1e1d4-0c3c-4b33-9ad0-6e0f0d6f4c21\", \"IsKey\": false, \"ColumnName\": \"UsrTitle\"}]}}");
			Write(Path.Combine("Data", "UsrData" + _suffix, "data.json"), "{\"PackageData\": [{\"Row\": ["
				+ $"{{\"SchemaColumnUId\": \"ae0e45ca-c495-4fe7-a39d-3ab7278e1617\", \"Value\": \"{_dataRowId}\"}},"
				+ "{\"SchemaColumnUId\": \"a5c1e1d4-0c3c-4b33-9ad0-6e0f0d6f4c21\", \"Value\": \"By data\"}]}]}");
			return Path.Combine(_rootPath, "source");
		}

		private PackageDBStorage Install() {
			var source = new PackageFileStorage(WritePackageFolder());
			var target = new PackageDBStorage(_userConnection.AppConnection);
			new PackageStorageComposer(SourceControlUtilities.CreateDescriptorComparer(_userConnection.AppConnection))
				.Compose(source, target, new ComposeOptions { LoadBeforeCompose = true, MarkMissingPackagesAsDeleted = false });
			Assert.True(target.Save(source.GetPackageContentProvider()));
			_userConnection.Workspace.SchemaManagerProvider.RefreshManager("EntitySchemaManager");
			var install = new PackageInstallUtilities(_userConnection);
			Assert.True(install.SaveSchemaDBStructure(new[] { _schemaUId }, false));
			Assert.True(install.InstallSqlScripts(new[] { _scriptUId }, false));
			// Package data is written in the primary culture, which the database names in the PrimaryCulture setting.
			System.Globalization.CultureInfo primaryCulture = GeneralResourceStorage.DefCulture;
			Guid primaryCultureId = GeneralResourceStorage.DefCultureId;
			GeneralResourceStorage.SetDefCulture(EnglishCultureId, new System.Globalization.CultureInfo("en-US"));
			try {
				Assert.True(install.InstallData(new[] { _dataUId }, false));
			} finally {
				GeneralResourceStorage.SetDefCulture(primaryCultureId, primaryCulture);
			}
			return target;
		}

		[Fact]
		public void Install_PackageFolderAppliesStructureScriptAndData() {
			Install();
			var titles = new Select(_userConnection).Column("UsrTitle").From(SchemaName).OrderByAsc("UsrTitle") as Select;
			var read = new System.Collections.Generic.List<string>();
			titles.ExecuteReader(reader => read.Add(reader.GetString(0)));
			Assert.Equal(new[] { "By data", "By script" }, read);
		}

	}
}
