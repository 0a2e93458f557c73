/*
 * Registers a folder repository for a package with a random name, imports a written package into
 * it through the source control manager, and installs the package from it. An unknown repository
 * id makes the install fail. The test then commits changed metadata and updates the package, locks
 * the schema's files, overwrites the installed row, and cleans up the workspace. It expects the
 * committed metadata to be restored and no locks to remain. Dispose removes the database rows by
 * schema UId, package name and repository id, and the folders by path.
 */
namespace DorraVex.Tests.Packages
{
	using System;
	using System.IO;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.Packages;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	[Collection("AppConnection")]
	public class SourceControlPackageTests : IDisposable
	{

		private readonly UserConnection _userConnection;
		private readonly string _rootPath = Path.Combine(Path.GetTempPath(), "dv-svn-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// A random package name keeps runs apart, and cleanup by name reaches only this run's
		/// rows.
		/// </summary>
		private readonly string _packageName = "UsrVcs" + Guid.NewGuid().ToString("N").Substring(0, 8);
		private readonly Guid _schemaUId = Guid.NewGuid();
		/// <summary>
		/// Set by the test and used by Dispose; it stays Guid.Empty if the test stops before saving
		/// the repository.
		/// </summary>
		private Guid _repositoryId;

		public SourceControlPackageTests(PostgreSqlApp app) {
			_userConnection = app.UserConnection;
		}

		/// <summary>
		/// Hierarchy rows are found through a subquery on the package name, so they must be deleted
		/// while the package row still exists.
		/// </summary>
		public void Dispose() {
			new Delete(_userConnection).From("SysSchema").Where("UId").IsEqual(Column.Parameter(_schemaUId)).Execute();
			new Delete(_userConnection).From("SysPackageHierarchy").Where("BaseSysPackageId").In(new Select(_userConnection)
				.Column("Id").From("SysPackage").Where("Name").IsEqual(Column.Parameter(_packageName))).Execute();
			new Delete(_userConnection).From("SysPackage").Where("Name").IsEqual(Column.Parameter(_packageName)).Execute();
			new Delete(_userConnection).From("SysRepository").Where("Id").IsEqual(Column.Parameter(_repositoryId)).Execute();
			// Removes both the temporary root and the working copy under the workspace's
			// PackageCopyPath.
			foreach (string path in new[] { _rootPath, Path.Combine(_userConnection.Workspace.PackageCopyPath, _packageName) }) {
				if (Directory.Exists(path)) {
					Directory.Delete(path, true);
				}
			}
		}

		private string WritePackage() {
			string packagePath = Path.Combine(_rootPath, "source", _packageName);
			string schemaPath = Path.Combine(packagePath, "Schemas", "UsrVcsThing");
			Directory.CreateDirectory(schemaPath);
			File.WriteAllText(Path.Combine(packagePath, "descriptor.json"), "{\"Descriptor\": {"
				+ $"\"UId\": \"{Guid.NewGuid()}\", \"PackageVersion\": \"7.8\", \"Name\": \"{_packageName}\", \"Type\": 0,"
				+ "\"DorraVexVersion\": \"7.8.0.0\", \"ModifiedOnUtc\": \"2024-05-06T07:08:09\", \"DependsOn\": []}}");
			File.WriteAllText(Path.Combine(schemaPath, "descriptor.json"), "{\"Descriptor\": {"
				+ $"\"UId\": \"{_schemaUId}\", \"Name\": \"UsrVcsThing\", \"ManagerName\": \"EntitySchemaManager\","
				+ "\"Caption\": \"Thing\", \"ExtendParent\": false, \"DependsOn\": []}}");
			File.WriteAllText(Path.Combine(schemaPath, "metadata.json"), MetaData("UsrThing"));
			return packagePath;
		}

		private static string MetaData(string name) {
			return "{\"MetaData\":{\"Schema\":{\"A2\":\"" + name + "\"}}}";
		}

		/// <summary>
		/// Returns the first MetaData in the package with this name as UTF-8 text, or null when
		/// there is none.
		/// </summary>
		private string ReadInstalledMetaData() {
			byte[] metaData = new Select(_userConnection).Column("SysSchema", "MetaData").From("SysSchema")
				.InnerJoin("SysPackage").On("SysPackage", "Id").IsEqual("SysSchema", "SysPackageId")
				.Where("SysPackage", "Name").IsEqual(Column.Parameter(_packageName))
				.ExecuteScalar<byte[]>();
			return metaData == null ? null : System.Text.Encoding.UTF8.GetString(metaData);
		}

		[Fact]
		public void Package_InstalledFromFolderRepository_IsUpdatedFromIt() {
			string repositoryPath = Path.Combine(_rootPath, "repository");
			Directory.CreateDirectory(repositoryPath);
			var repositoryUri = new Uri(repositoryPath);
			_repositoryId = new SvnAuthManager(_userConnection).SaveRepository(
				new SourceControlDescriptor(Guid.Empty, _packageName, repositoryUri, true));
			ISourceControlManager manager = SourceControlUtilities.CreateSourceControlManager(_userConnection);
			string packagePath = WritePackage();
			// Import returns the revision that the commit below builds on.
			int revision = manager.Import(packagePath,
				PackageUriGeneratorFactory.CreateInstance().GetPackageUri(repositoryUri, _packageName, "7.8"));
			var messages = new ResultMessageCollection();
			// Installing with a repository id that was never saved throws ItemNotFoundException.
			Assert.Throws<ItemNotFoundException>(() =>
				PackageInstallUtilities.InstallPackage(_userConnection, _packageName, "7.8", Guid.NewGuid(), ref messages));
			PackageInstallUtilities.InstallPackage(_userConnection, _packageName, "7.8", _repositoryId, ref messages);
			Assert.Equal(MetaData("UsrThing"), ReadInstalledMetaData());
			File.WriteAllText(Path.Combine(packagePath, "Schemas", "UsrVcsThing", "metadata.json"), MetaData("UsrOtherThing"));
			// The commit must add exactly one revision; for example, an import at revision 5 leads
			// to a commit at 6.
			Assert.Equal(revision + 1, manager.Commit(packagePath, revision));
			PackageInstallUtilities.UpdatePackage(_userConnection, _packageName, ref messages);
			Assert.Equal(MetaData("UsrOtherThing"), ReadInstalledMetaData());
			string workingCopyPath = Path.Combine(_userConnection.Workspace.PackageCopyPath, _packageName);
			// Locks the schema's files in the working copy that the update created.
			Assert.True(manager.Lock(manager.GetLocalFilePathsForLock(workingCopyPath,
				Path.Combine(workingCopyPath, "Schemas", "UsrVcsThing"), "UsrVcsThing")));
			// Overwrites the checksum and empties the metadata so that the installed row no longer
			// matches the working copy.
			new Update(_userConnection, "SysSchema").Set("Checksum", Column.Parameter("changed"))
				.Set("MetaData", Column.Parameter(new byte[0]))
				.Where("UId").IsEqual(Column.Parameter(_schemaUId)).Execute();
			// Cleaning up must put the committed metadata back and release the current user's
			// locks.
			new WorkspaceUtilities(_userConnection.AppConnection).CleanUpWorkspace(_userConnection);
			Assert.Equal(MetaData("UsrOtherThing"), ReadInstalledMetaData());
			Assert.Empty(manager.GetLocalFilePathsLockedByCurrentUser(workingCopyPath));
		}

	}
}
