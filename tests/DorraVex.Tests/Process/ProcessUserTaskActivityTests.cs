namespace DorraVex.Tests.Process
{
	using System;
	using System.CodeDom.Compiler;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Packages;
	using DorraVex.Core.Process;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// A process with a user task of its own that creates its activity (in the "Activity" schema that a configuration
	/// package of its own designs) waits; saving the activity as completed goes on through the engine.
	/// </summary>
	[Collection("AppConnection")]
	public class ProcessUserTaskActivityTests : IDisposable
	{

		private const string TaskCode = "namespace DorraVex.Core.Process.Configuration\n{\n\tusing System;\n"
			+ "\tusing DorraVex.Core.Entities;\n\tusing DorraVex.Core.Process;\n\n"
			+ "\tpublic partial class TaskName : IUserTaskActivityInfo\n\t{\n"
			+ "\t\tprotected override bool InternalExecute(ProcessExecutingContext context) {\n"
			+ "\t\t\tCurrentActivityId = this.CreateUserTaskActivity(new UserTaskActivityInfo {\n"
			+ "\t\t\t\tTitle = \"Call\", CompletionFilter = DorraVex.Common.Option<string>.Some(string.Empty)\n"
			+ "\t\t\t}).PrimaryColumnValue;\n\t\t\treturn false;\n\t\t}\n\n"
			+ "\t\tpublic override bool CompleteExecuting(params object[] parameters) {\n"
			+ "\t\t\tthis.SynchronizeCompletedUserTaskActivity(new UserTaskActivitySyncOptions {\n"
			+ "\t\t\t\tActivity = (Entity)parameters[0], RemoveListener = true\n\t\t\t});\n"
			+ "\t\t\treturn IsActivityCompleted && base.CompleteExecuting(parameters);\n\t\t}\n\t}\n}\n";

		private readonly PostgreSqlApp _app;
		private readonly Guid _finalStatusId = Guid.NewGuid();
		private Guid _packageUId;

		public ProcessUserTaskActivityTests(PostgreSqlApp app) {
			app.AppConnection.InitializeWorkspace("Default");
			_app = app;
		}

		public void Dispose() {
			foreach (string table in new[] { "Activity", "ActivityStatus" }) {
				new CustomQuery(_app.UserConnection, "DROP TABLE IF EXISTS \"" + table + "\"").Execute();
			}
			DorraVex.Tests.Core.SchemaDesignTests.DeletePackage(_app.UserConnection, _packageUId);
		}

		private EntitySchema SaveEntitySchema(UserConnection userConnection, string name,
				Action<EntitySchema> addColumns) {
			EntitySchemaManager manager = userConnection.EntitySchemaManager;
			var item = manager.CreateDesignSchema(userConnection, Guid.Empty, _packageUId, false);
			item.Name = item.Instance.Name = name;
			item.Instance.PrimaryColumn = item.Instance.AddColumn("Guid", "Id");
			item.Instance.PrimaryColumn.DefValue = new EntitySchemaColumnDef {
				Source = EntitySchemaColumnDefSource.SystemValue,
				ValueSource = userConnection.SystemValueManager.GetInstanceByName("AutoGuid")
			};
			addColumns(item.Instance);
			Assert.True(manager.SaveSchema(item, userConnection));
			Assert.True(new PackageInstallUtilities(userConnection).SaveSchemaDBStructure(new[] { item.UId }, false));
			return item.Instance;
		}

		private Guid SaveSchemas(UserConnection userConnection, string taskName) {
			_packageUId = DorraVex.Tests.Core.SchemaDesignTests.CreatePackage(userConnection, "UsrUserTaskActivity");
			EntitySchema statusSchema = SaveEntitySchema(userConnection, "ActivityStatus",
				schema => schema.AddColumn("Boolean", "Finish"));
			new Insert(userConnection).Into("ActivityStatus").Set("Id", Column.Parameter(_finalStatusId))
				.Set("Finish", Column.Parameter(true)).Execute();
			SaveEntitySchema(userConnection, "Activity", schema => {
				schema.AddColumn("MediumText", "Title");
				schema.AddColumn("DateTime", "StartDate");
				schema.AddColumn("DateTime", "DueDate");
				schema.AddColumn("Lookup", "Status").ReferenceSchema = statusSchema;
				schema.AddColumn("Guid", "ResultId");
				schema.AddColumn("Guid", "ProcessElementId");
			});
			ProcessUserTaskSchemaManager taskManager = userConnection.ProcessUserTaskSchemaManager;
			var taskItem = taskManager.CreateDesignSchema(userConnection, Guid.Empty, _packageUId, false);
			taskItem.Name = taskItem.Instance.Name = taskName;
			taskItem.Instance.IsUserTask = taskItem.Instance.SerializeToDB = taskItem.Instance.IsPartial = true;
			foreach ((string name, string type) in new[] {
					("CurrentActivityId", "Guid"), ("ActivityResult", "Guid"), ("IsActivityCompleted", "Boolean") }) {
				taskItem.Instance.Parameters.Add(new ProcessSchemaParameter(
					userConnection.DataValueTypeManager.GetInstanceByName(type)) { UId = Guid.NewGuid(), Name = name });
			}
			Assert.True(taskManager.SaveSchema(taskItem, userConnection));
			var sourceManager = (SourceCodeSchemaManager)userConnection.GetSchemaManager("SourceCodeSchemaManager");
			var sourceItem = sourceManager.CreateDesignSchema(userConnection, Guid.Empty, _packageUId, false);
			sourceItem.Name = sourceItem.Instance.Name = taskName + "Code";
			sourceItem.Instance.Body = TaskCode.Replace("TaskName", taskName);
			Assert.True(sourceManager.SaveSchema(sourceItem, userConnection));
			return taskItem.UId;
		}

		[Fact]
		public void SaveActivityCompleted_WaitingUserTask_ProcessGoesOnWithResult() {
			Guid userTaskUId;
			using (GeneralResourceStorage.CreateCultureScope(_app.UserConnection.CurrentUser.Culture)) {
				userTaskUId = SaveSchemas(_app.UserConnection, "UsrActivityTask" + Guid.NewGuid().ToString("N")[..8]);
			}
			CompilerErrorCollection errors = WorkspaceBuilderUtility.CreateWorkspaceBuilder(_app.AppConnection)
				.Build(_app.AppConnection.Workspace, out BuildResultType resultType);
			Assert.True(resultType == BuildResultType.Success,
				string.Join(Environment.NewLine, errors.Cast<CompilerError>().Where(e => !e.IsWarning)));
			var started = new PostgreSqlApp();
			try {
				started.AppConnection.InitializeWorkspace("Default");
				UserConnection userConnection = started.UserConnection;
				ProcessSchema processSchema = ProcessJobSchemas.Save(userConnection, "UsrProcessUserTaskActivity", null,
					schema => new ProcessSchemaFlowElement[] {
						new ProcessSchemaUserTask(schema, userTaskUId), new ProcessSchemaUserTask(schema, userTaskUId)
					});
				var d = userConnection.ProcessEngine.ProcessExecutor.Execute(processSchema.Name);
				Guid processId = d.UId;
				var dbg = new System.Text.StringBuilder(d.ProcessStatus + ";");
				new Select(userConnection).Column("Id").Column("ProcessElementId").From("Activity").ExecuteReader(r => dbg.Append("A " + r.GetValue(0) + " " + r.GetValue(1) + ";"));
				new Select(userConnection).Column("Id").Column("SysProcessId").From("SysProcessElementData").ExecuteReader(r => dbg.Append("E " + r.GetValue(0) + " " + r.GetValue(1) + ";"));
				System.IO.File.WriteAllText("/tmp/i29c_dbg.txt", dbg.ToString() + " pid " + processId);
				Guid resultId = Guid.NewGuid();
				Entity activity = userConnection.EntitySchemaManager.GetInstanceByName("Activity")
					.CreateEntity(userConnection);
				Assert.True(activity.FetchFromDB(new Select(userConnection).Column("Id").From("Activity")
					.Where("ProcessElementId").In(new Select(userConnection).Column("Id").From("SysProcessElementData")
						.Where("SysProcessId").IsEqual(Column.Parameter(processId))).ExecuteScalar<Guid>()));
				activity.SetColumnValue("StatusId", _finalStatusId);
				activity.SetColumnValue("ResultId", resultId);
				activity.Save();
				var firstTask = (IUserTaskActivityInfo)userConnection.ProcessEngine
					.GetProcessByUId(processId.ToString(), true).FlowElements.Values.SelectMany(elements => elements)
					.Single(element => element.SchemaElementUId == processSchema.FlowElements
						.OfType<ProcessSchemaUserTask>().First().UId);
				Assert.Equal((resultId, true), (firstTask.ActivityResult, firstTask.IsActivityCompleted));
				Assert.Equal(2, new Select(userConnection).Column(Func.Count("Id")).From("Activity")
					.ExecuteScalar<int>());
			} finally {
				ProcessJobSchemas.DeletePackage(started.UserConnection);
				_app.MakeCurrent();
			}
		}

	}
}
