namespace DorraVex.Tests.Process
{
	using System;
	using System.CodeDom.Compiler;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.Packages;
	using DorraVex.Core.Process;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// A process of its own with a user task of its own (compiled in the workspace assembly) waits at the task, and
	/// goes on when the task is completed through the engine.
	/// </summary>
	[Collection("AppConnection")]
	public class ProcessUserTaskTests : IDisposable
	{

		private readonly PostgreSqlApp _app;
		private Guid _packageUId;

		public ProcessUserTaskTests(PostgreSqlApp app) {
			app.AppConnection.InitializeWorkspace("Default");
			_app = app;
		}

		public void Dispose() {
			DorraVex.Tests.Core.SchemaDesignTests.DeletePackage(_app.UserConnection, _packageUId);
		}

		private Guid SaveUserTaskSchema(UserConnection userConnection, string name) {
			_packageUId = DorraVex.Tests.Core.SchemaDesignTests.CreatePackage(userConnection, "UsrProcessUserTask");
			ProcessUserTaskSchemaManager manager = userConnection.ProcessUserTaskSchemaManager;
			var item = manager.CreateDesignSchema(userConnection, Guid.Empty, _packageUId, false);
			item.Name = item.Instance.Name = name;
			item.Instance.ExecuteBody = "return false;";
			item.Instance.IsUserTask = item.Instance.SerializeToDB = true;
			Assert.True(manager.SaveSchema(item, userConnection));
			return item.UId;
		}

		[Fact]
		public void CompleteExecuting_WaitingUserTask_ProcessGoesOn() {
			Guid userTaskUId;
			using (GeneralResourceStorage.CreateCultureScope(_app.UserConnection.CurrentUser.Culture)) {
				userTaskUId = SaveUserTaskSchema(_app.UserConnection,
					"UsrWaitingTask" + Guid.NewGuid().ToString("N").Substring(0, 8));
			}
			CompilerErrorCollection errors = WorkspaceBuilderUtility.CreateWorkspaceBuilder(_app.AppConnection)
				.Build(_app.AppConnection.Workspace, out BuildResultType resultType);
			Assert.True(resultType == BuildResultType.Success,
				string.Join(Environment.NewLine, errors.Cast<CompilerError>().Where(e => !e.IsWarning)));
			var started = new PostgreSqlApp();
			try {
				started.AppConnection.InitializeWorkspace("Default");
				UserConnection userConnection = started.UserConnection;
				ProcessSchema processSchema = ProcessJobSchemas.Save(userConnection, "UsrProcessUserTaskTest", null,
					schema => new ProcessSchemaFlowElement[] { new ProcessSchemaUserTask(schema, userTaskUId) });
				ProcessDescriptor descriptor = userConnection.ProcessEngine.ProcessExecutor.Execute(processSchema.Name);
				Assert.Equal(ProcessStatus.Running, descriptor.ProcessStatus);
				Guid elementId = new Select(userConnection).Column("Id").From("SysProcessElementData")
					.Where("SysProcessId").IsEqual(Column.Parameter(descriptor.UId)).ExecuteScalar<Guid>();
				Assert.True(userConnection.ProcessEngine.CompleteExecuting(elementId));
				Assert.Equal("Done", new Select(userConnection).Column("SysProcessStatus", "Name").From("SysProcessLog")
					.InnerJoin("SysProcessStatus").On("SysProcessStatus", "Id").IsEqual("SysProcessLog", "StatusId")
					.Where("SysProcessLog", "Id").IsEqual(Column.Parameter(descriptor.UId)).ExecuteScalar<string>());
			} finally {
				ProcessJobSchemas.DeletePackage(started.UserConnection);
				_app.MakeCurrent();
			}
		}

	}
}
