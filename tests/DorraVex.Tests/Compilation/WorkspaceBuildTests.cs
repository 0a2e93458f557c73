namespace DorraVex.Tests.Compilation
{
	using System;
	using System.CodeDom.Compiler;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Compilation;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DesignMode;
	using DorraVex.Core.DI;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Factories;
	using DorraVex.Core.Packages;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// Builds the workspace assembly: schemas saved through their managers are compiled by the workspace builder
	/// with the shipped project template, and a new start loads the assembly.
	/// </summary>
	[Collection("AppConnection")]
	public class WorkspaceBuildTests : IDisposable
	{

		private const string PackageName = "UsrWorkspaceBuild";

		private readonly PostgreSqlApp _app;
		private readonly string _suffix = Guid.NewGuid().ToString("N").Substring(0, 8);
		private readonly string _rootPath = Path.Combine(Path.GetTempPath(), "dv-build-" + Guid.NewGuid().ToString("N"));

		public WorkspaceBuildTests(PostgreSqlApp app) {
			app.AppConnection.InitializeWorkspace("Default");
			_app = app;
		}

		public void Dispose() {
			if (Directory.Exists(_rootPath)) {
				Directory.Delete(_rootPath, true);
			}
		}

		private Guid GetPackageUId(UserConnection userConnection) {
			var package = new SysPackage(userConnection);
			var conditions = new Dictionary<string, object> {
				["Name"] = PackageName,
				["SysWorkspace"] = userConnection.Workspace.Id
			};
			if (!package.FetchFromDB(conditions)) {
				package.SetDefColumnValues();
				package.UId = Guid.NewGuid();
				package.Name = PackageName;
				package.SysWorkspaceId = userConnection.Workspace.Id;
				package.Maintainer = userConnection.Maintainer;
				package.InstallType = (int)SysPackageInstallType.SourceControl;
				package.Save();
			}
			return package.UId;
		}

		private void SaveSchemas(UserConnection userConnection, string entityName, string className) {
			Guid packageUId = GetPackageUId(userConnection);
			EntitySchemaManager entityManager = userConnection.EntitySchemaManager;
			var entityItem = entityManager.CreateDesignSchema(userConnection, Guid.Empty, packageUId, false);
			entityItem.Name = entityItem.Instance.Name = entityName;
			entityItem.Instance.PrimaryColumn = entityItem.Instance.AddColumn("Guid", "Id");
			entityItem.Instance.AddColumn("MediumText", "UsrName");
			Assert.True(entityManager.SaveSchema(entityItem, userConnection));
			var sourceManager = (SourceCodeSchemaManager)userConnection.GetSchemaManager("SourceCodeSchemaManager");
			var sourceItem = sourceManager.CreateDesignSchema(userConnection, Guid.Empty, packageUId, false);
			sourceItem.Name = sourceItem.Instance.Name = className;
			sourceItem.Instance.Body = "namespace DorraVex.Configuration\n{\n\tpublic interface I" + className + "\n\t{\n"
				+ "\t\tstring Greet(string name);\n\t}\n\n"
				+ "\t[DorraVex.Core.Factories.DefaultBinding(typeof(I" + className + "))]\n"
				+ "\tpublic class " + className + " : I" + className + "\n\t{\n"
				+ "\t\tpublic string Greet(string name) => \"Hello, \" + name;\n\t}\n}\n";
			Assert.True(sourceManager.SaveSchema(sourceItem, userConnection));
		}

		[Fact]
		public void Build_SavedSchemas_NewStartLoadsWorkspaceAssembly() {
			string entityName = "UsrBuilt" + _suffix;
			string className = "UsrGreeter" + _suffix;
			using (GeneralResourceStorage.CreateCultureScope(_app.UserConnection.CurrentUser.Culture)) {
				SaveSchemas(_app.UserConnection, entityName, className);
			}
			CompilerErrorCollection errors = WorkspaceBuilderUtility.CreateWorkspaceBuilder(_app.AppConnection)
				.Build(_app.AppConnection.Workspace, out BuildResultType resultType);
			Assert.True(resultType == BuildResultType.Success,
				string.Join(Environment.NewLine, errors.Cast<CompilerError>().Where(e => !e.IsWarning)));
			var started = new PostgreSqlApp();
			try {
				started.AppConnection.InitializeWorkspace("Default");
				SysWorkspace workspace = started.AppConnection.Workspace;
				Assert.True(workspace.IsWorkspaceAssemblyInitialized);
				UserConnection userConnection = started.UserConnection;
				Entity entity = userConnection.EntitySchemaManager.GetInstanceByName(entityName).CreateEntity(userConnection);
				Assert.Equal(entityName, entity.GetType().Name);
				Type greeterType = workspace.WorkspaceAssembly.GetType("DorraVex.Configuration." + className, true);
				Assert.True(ClassFactory.HasBinding(greeterType.GetInterfaces().Single()));
				object greeter = Activator.CreateInstance(greeterType);
				Assert.Equal("Hello, you", greeter.GetType().GetMethod("Greet").Invoke(greeter, new object[] { "you" }));
			} finally {
				CoreApiContainer.AppConnection = _app.AppConnection;
			}
		}

		[Fact]
		public void Build_ReportsCompilerErrorOfSource() {
			string configurationPath = Path.Combine(_rootPath, FileDesignModePathBuilder.RootConfigurationDirectoryName);
			string sourcesPath = Path.Combine(configurationPath, FileDesignModePathBuilder.WorkspaceAutogeneratedSourcesPath);
			Directory.CreateDirectory(sourcesPath);
			File.WriteAllText(Path.Combine(sourcesPath, "UsrBroken.cs"), "namespace DorraVex.Configuration\n{\n"
				+ "\tpublic class UsrBroken\n\t{\n\t\tpublic int Value => UsrMissing;\n\t}\n}\n");
			string projectPath = Path.Combine(configurationPath, FileDesignModePathBuilder.WorkspaceProjectPath);
			File.Copy(FileDesignModePathBuilder.GetDefaultWorkspaceProjectFilePath(), projectPath);
			var parameters = new BuildCommandParameters { WarningLevel = 4 };
			parameters.CustomProperties["CoreLibPath"] = AppContext.BaseDirectory;
			BuildResult result = CoreApiContainer.Resolve<IProjectBuilder>().Build(projectPath,
				Path.Combine(_rootPath, "temp"), parameters);
			Assert.True(result.HasErrors);
			CompilerError error = Assert.Single(result.Errors, e => !e.IsWarning);
			Assert.Equal("CS0103", error.ErrorNumber);
			Assert.Equal("UsrBroken.cs", Path.GetFileName(error.FileName));
			Assert.Equal(5, error.Line);
			Assert.Contains("UsrMissing", error.ErrorText);
		}

	}
}
