/*
 * Writes a package folder into a temporary directory: a descriptor with one dependency, one schema
 * with metadata, one SQL script, one resource and one data binding. It loads the folder with
 * PackageFileStorage and checks every part. It then exports the package either to another folder
 * storage or to a zip repository, and loads it again from there. The package and its parts are
 * marked New before Add so that Save writes them. No database is used, and Dispose removes the
 * temporary root.
 */
namespace DorraVex.Tests.Packages
{
	using System;
	using System.IO;
	using System.Linq;
	using DorraVex.Core.Packages;
	using Xunit;

	public class PackageFileStorageTests : IDisposable
	{

		/// <summary>
		/// These fixed ids are written into the descriptors and checked again after each load.
		/// </summary>
		private static readonly Guid PackageUId = new Guid("8a1f6c3e-2b4d-4e5f-9a6b-7c8d9e0f1a2b");
		private static readonly Guid BasePackageUId = new Guid("1b2c3d4e-5f60-4718-8293-a4b5c6d7e8f9");
		private static readonly Guid SchemaUId = new Guid("c0ffee00-1234-4abc-8def-0123456789ab");
		private static readonly Guid SqlScriptUId = new Guid("5e7a9b1c-3d2f-4a6b-8c0d-e1f2a3b4c5d6");
		/// <summary>
		/// The metadata is compared verbatim after export, so the file content must be copied
		/// unchanged.
		/// </summary>
		private const string MetaData = "{\"MetaData\":{\"Schema\":{\"A2\":\"UsrThing\"}}}";

		/// <summary>
		/// The root path is unique per test class instance, so parallel tests do not share folders.
		/// </summary>
		private readonly string _rootPath = Path.Combine(Path.GetTempPath(), "dv-packages-" + Guid.NewGuid().ToString("N"));

		public void Dispose() {
			if (Directory.Exists(_rootPath)) {
				Directory.Delete(_rootPath, true);
			}
		}

		/// <summary>
		/// Lays out source/UsrCustom with Schemas, SqlScripts, Resources and Data subfolders, and
		/// returns the storage root that holds the package folder, not the package folder itself.
		/// </summary>
		private string WritePackageFolder() {
			string storagePath = Path.Combine(_rootPath, "source");
			string packagePath = Path.Combine(storagePath, "UsrCustom");
			string schemaPath = Path.Combine(packagePath, "Schemas", "UsrThing");
			Directory.CreateDirectory(schemaPath);
			File.WriteAllText(Path.Combine(packagePath, "descriptor.json"), "{\"Descriptor\": {"
				+ $"\"UId\": \"{PackageUId}\", \"PackageVersion\": \"7.8\", \"Name\": \"UsrCustom\", \"Type\": 0,"
				+ "\"DorraVexVersion\": \"7.8.0.0\", \"ModifiedOnUtc\": \"2024-05-06T07:08:09\","
				+ "\"Maintainer\": \"Customer\", \"Description\": \"Custom package\","
				+ $"\"DependsOn\": [{{\"UId\": \"{BasePackageUId}\", \"PackageVersion\": \"7.8.0\", \"Name\": \"Base\"}}]"
				+ "}}");
			File.WriteAllText(Path.Combine(schemaPath, "descriptor.json"), "{\"Descriptor\": {"
				+ $"\"UId\": \"{SchemaUId}\", \"Name\": \"UsrThing\", \"ManagerName\": \"EntitySchemaManager\","
				+ "\"Caption\": \"Thing\", \"ExtendParent\": false, \"DependsOn\": []"
				+ "}}");
			File.WriteAllText(Path.Combine(schemaPath, "metadata.json"), MetaData);
			string sqlScriptPath = Path.Combine(packagePath, "SqlScripts", "UsrInit");
			Directory.CreateDirectory(sqlScriptPath);
			// The script's DBEngineType is written as a number and checked after load as
			// DBEngineType.PostgreSql.
			File.WriteAllText(Path.Combine(sqlScriptPath, "descriptor.json"), "{\"SqlScript\": {"
				+ $"\"UId\": \"{SqlScriptUId}\", \"Name\": \"UsrInit\", \"DBEngineType\": 3, \"InstallType\": 0,"
				+ "\"DependsOn\": []}}");
			File.WriteAllText(Path.Combine(sqlScriptPath, "UsrInit.sql"), "SELECT 1;");
			string resourcePath = Path.Combine(packagePath, "Resources", "UsrThing.Entity");
			Directory.CreateDirectory(resourcePath);
			File.WriteAllText(Path.Combine(resourcePath, "resource.en-US.xml"),
				"<?xml version=\"1.0\" encoding=\"utf-8\"?><Resources Culture=\"en-US\"><Item Name=\"Caption\" Value=\"Thing\" /></Resources>");
			string dataPath = Path.Combine(packagePath, "Data", "UsrThingData");
			Directory.CreateDirectory(dataPath);
			// The data descriptor refers to the schema by its UId, and after load its Schema must
			// be the same object as the package's schema.
			File.WriteAllText(Path.Combine(dataPath, "descriptor.json"), "{\"Descriptor\": {"
				+ "\"UId\": \"9d8c7b6a-5f4e-4d3c-8b2a-192837465564\", \"Name\": \"UsrThingData\", \"InstallType\": 0,"
				+ $"\"Schema\": {{\"UId\": \"{SchemaUId}\", \"Name\": \"UsrThing\"}},"
				+ "\"Columns\": [{\"ColumnUId\": \"ae0e45ca-c495-4fe7-a39d-3ab7278e1617\", \"IsKey\": true, \"ColumnName\": \"Id\"}]}}");
			File.WriteAllText(Path.Combine(dataPath, "data.json"), "{\"PackageData\": []}");
			return storagePath;
		}

		/// <summary>
		/// The same checks run after the first load, after export and after the reload, so no part
		/// may be lost; each Assert.Single requires exactly one item.
		/// </summary>
		private static void AssertLoaded(PackageStorage storage) {
			Package package = Assert.Single(storage.Packages);
			Assert.Equal("UsrCustom", package.Name);
			Assert.Equal(PackageUId, package.UId);
			Assert.Equal("Customer", package.Maintainer);
			Assert.Equal("Custom package", package.Description);
			Package dependency = Assert.Single(package.DependsOn);
			Assert.Equal(BasePackageUId, dependency.UId);
			Assert.Equal("Base", dependency.Name);
			SchemaDescriptor schema = Assert.Single(package.Schemas);
			Assert.Equal(SchemaUId, schema.UId);
			Assert.Equal("UsrThing", schema.Name);
			Assert.Equal("EntitySchemaManager", schema.ManagerName);
			Assert.Equal("Thing", schema.Caption);
			Assert.Same(package, schema.Package);
			// The checksum is computed during load; only its presence is checked.
			Assert.False(string.IsNullOrEmpty(schema.Checksum));
			SqlScriptDescriptor sqlScript = Assert.Single(package.SqlScripts);
			Assert.Equal(SqlScriptUId, sqlScript.UId);
			Assert.Equal(DorraVex.Common.DBEngineType.PostgreSql, sqlScript.DBEngineType);
			SchemaResourceDescriptor resource = Assert.Single(package.SchemaResources);
			Assert.Equal("UsrThing", resource.Name);
			Assert.Equal("EntitySchemaManager", resource.ManagerName);
			Assert.Equal("en-US", resource.CultureName);
			PackageSchemaDataDescriptor data = Assert.Single(package.PackageData);
			Assert.Same(schema, data.Schema);
			Assert.Equal("Id", Assert.Single(data.Columns).ColumnName);
		}

		/// <summary>
		/// Single throws unless the package has exactly one item of each kind, so this matches the
		/// folder that WritePackageFolder writes.
		/// </summary>
		private static void MarkAsNew(Package package) {
			package.State = PackageStorageObjectState.New;
			package.Schemas.Single().State = PackageStorageObjectState.New;
			package.SqlScripts.Single().State = PackageStorageObjectState.New;
			package.SchemaResources.Single().State = PackageStorageObjectState.New;
			package.PackageData.Single().State = PackageStorageObjectState.New;
		}

		[Fact]
		public void Load_ReadsPackageFolder_AndSaveExportsItToAnotherStorage() {
			var source = new PackageFileStorage(WritePackageFolder());
			source.Load();
			AssertLoaded(source);
			Assert.Empty(source.ItemErrors);
			string targetPath = Path.Combine(_rootPath, "target");
			Directory.CreateDirectory(targetPath);
			var target = new PackageFileStorage(targetPath);
			Package package = source.Packages.Single();
			MarkAsNew(package);
			target.Add(package);
			// Save reads the file contents through the source storage's content provider.
			Assert.True(target.Save(source.GetPackageContentProvider()));
			Assert.Empty(target.ItemErrors);
			Assert.Equal(MetaData, File.ReadAllText(
				Path.Combine(targetPath, "UsrCustom", "Schemas", "UsrThing", "metadata.json")));
			var reloaded = new PackageFileStorage(targetPath);
			reloaded.Load();
			AssertLoaded(reloaded);
		}

		[Fact]
		public void ZipStorage_SavesPackageArchive_AndLoadsItFromRepository() {
			var source = new PackageFileStorage(WritePackageFolder());
			source.Load();
			string repositoryPath = Path.Combine(_rootPath, "repository");
			Directory.CreateDirectory(repositoryPath);
			var repository = new PackageZipFileStorage(repositoryPath, new Uri(repositoryPath));
			Package package = source.Packages.Single();
			MarkAsNew(package);
			repository.Add(package);
			Assert.True(repository.Save(source.GetPackageContentProvider()));
			// The zip repository holds only the UsrCustom.gz archive, with no unpacked folder
			// beside it.
			Assert.True(File.Exists(Path.Combine(repositoryPath, "UsrCustom.gz")));
			Assert.False(Directory.Exists(Path.Combine(repositoryPath, "UsrCustom")));
			// A second storage at another path loads from the repository Uri, and the package it
			// loads has the Zip install type.
			var installed = new PackageZipFileStorage(Path.Combine(_rootPath, "installed"), new Uri(repositoryPath));
			installed.Load();
			AssertLoaded(installed);
			Assert.Empty(installed.ItemErrors);
			Assert.Equal(DorraVex.Common.SysPackageInstallType.Zip, installed.Packages.Single().InstallType);
		}

	}
}
