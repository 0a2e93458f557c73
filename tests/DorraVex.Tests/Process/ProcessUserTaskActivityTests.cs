/*
 * Designs an Activity entity schema and a partial user task schema with hand-written code in a new
 * package, builds the workspace, and runs a process of two such user tasks. The task code creates
 * an activity when the task runs and returns false, so the process waits. On completion, the code
 * syncs the completed activity, removes its listener and then calls the base method. The test
 * changes the activity's result, then sets its status to the engine's done status, and checks that
 * the first task holds the result and completion flag and that a second activity now exists.
 */
namespace DorraVex.Tests.Process
{
	using System;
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
	/// package of its own designs) waits: saving the activity in no final status leaves it waiting, saving it completed
	/// goes on through the engine, and the task holds the activity's result.
	/// </summary>
	[Collection("AppConnection")]
	public class ProcessUserTaskActivityTests : IDisposable
	{

		/// <summary>
		/// Source of the partial task class, with TaskName as a placeholder for the real schema
		/// name. CompleteExecuting expects the activity entity as its first parameter.
		/// </summary>
		private const string TaskCode = "namespace DorraVex.Core.Process.Configuration\n{\n"
			+ "\tusing DorraVex.Core.Entities;\n\tusing DorraVex.Core.Process;\n\n"
			+ "\tpublic partial class TaskName : IUserTaskActivityInfo\n\t{\n"
			+ "\t\tprotected override bool InternalExecute(ProcessExecutingContext context) {\n"
			+ "\t\t\tCurrentActivityId = this.CreateUserTaskActivity(new UserTaskActivityInfo {\n"
			+ "\t\t\t\tTitle = \"Call\"\n"
			+ "\t\t\t}).PrimaryColumnValue;\n\t\t\treturn false;\n\t\t}\n\n"
			+ "\t\tpublic override bool CompleteExecuting(params object[] parameters) {\n"
			+ "\t\t\tthis.SynchronizeCompletedUserTaskActivity(new UserTaskActivitySyncOptions {\n"
			+ "\t\t\t\tActivity = (Entity)parameters[0], RemoveListener = true\n\t\t\t});\n"
			+ "\t\t\treturn base.CompleteExecuting(parameters);\n\t\t}\n\t}\n}\n";

		private readonly PostgreSqlApp _app;
		/// <summary>
		/// Set by SaveSchemas and used by Dispose to delete the package; it is still Guid.Empty if
		/// the test failed before that.
		/// </summary>
		private Guid _packageUId;

		public ProcessUserTaskActivityTests(PostgreSqlApp app) {
			_app = app;
		}

		public void Dispose() {
			new CustomQuery(_app.UserConnection, "DROP TABLE IF EXISTS \"Activity\"").Execute();
			DorraVex.Tests.Core.SchemaDesignTests.DeletePackage(_app.UserConnection, _packageUId);
		}

		private void SaveActivitySchema(UserConnection userConnection) {
			EntitySchemaManager manager = userConnection.EntitySchemaManager;
			var item = manager.CreateDesignSchema(userConnection, Guid.Empty, _packageUId, false);
			item.Name = item.Instance.Name = "Activity";
			// Id gets an AutoGuid default, so a new activity has a key without the task code
			// setting one.
			item.Instance.PrimaryColumn = item.Instance.AddColumn("Guid", "Id");
			item.Instance.PrimaryColumn.DefValue = new EntitySchemaColumnDef {
				Source = EntitySchemaColumnDefSource.SystemValue,
				ValueSource = userConnection.SystemValueManager.GetInstanceByName("AutoGuid")
			};
			// Columns that the task code and this test read or write: the status and result carry
			// the completion, and ProcessElementId ties an activity to an element data row of the
			// process.
			foreach ((string type, string name) in new[] { ("MediumText", "Title"), ("DateTime", "StartDate"),
					("DateTime", "DueDate"), ("Guid", "StatusId"), ("Guid", "ResultId"), ("Guid", "ProcessElementId") }) {
				item.Instance.AddColumn(type, name);
			}
			Assert.True(manager.SaveSchema(item, userConnection));
			Assert.True(new PackageInstallUtilities(userConnection).SaveSchemaDBStructure(new[] { item.UId }, false));
		}

		private Guid SaveSchemas(UserConnection userConnection, string taskName) {
			_packageUId = DorraVex.Tests.Core.SchemaDesignTests.CreatePackage(userConnection, "UsrUserTaskActivity");
			SaveActivitySchema(userConnection);
			ProcessUserTaskSchemaManager taskManager = userConnection.ProcessUserTaskSchemaManager;
			var taskItem = taskManager.CreateDesignSchema(userConnection, Guid.Empty, _packageUId, false);
			taskItem.Name = taskItem.Instance.Name = taskName;
			// IsPartial lets the source code schema saved below add InternalExecute and
			// CompleteExecuting to the generated class.
			taskItem.Instance.IsUserTask = taskItem.Instance.SerializeToDB = taskItem.Instance.IsPartial = true;
			// Parameters read or set through IUserTaskActivityInfo: the created activity's Id, its
			// result and whether it is done.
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

		private static int CountActivities(UserConnection userConnection) {
			return new Select(userConnection).Column(Func.Count("Id")).From("Activity").ExecuteScalar<int>();
		}

		[Fact]
		public void SaveActivityCompleted_WaitingUserTask_ProcessGoesOnWithResult() {
			Guid userTaskUId;
			// Schemas are saved in the current user's culture scope, then BuildWorkspaceAndStart
			// builds them into a newly started app.
			using (GeneralResourceStorage.CreateCultureScope(_app.UserConnection.CurrentUser.Culture)) {
				userTaskUId = SaveSchemas(_app.UserConnection, "UsrActivityTask" + Guid.NewGuid().ToString("N")[..8]);
			}
			var started = _app.BuildWorkspaceAndStart();
			try {
				UserConnection userConnection = started.UserConnection;
				ProcessSchema processSchema = ProcessJobSchemas.Save(userConnection, "UsrProcessUserTaskActivity", null,
					schema => new ProcessSchemaFlowElement[] {
						new ProcessSchemaUserTask(schema, userTaskUId), new ProcessSchemaUserTask(schema, userTaskUId)
					});
				ProcessDescriptor descriptor = userConnection.ProcessEngine.ProcessExecutor.Execute(processSchema.Name);
				Assert.Equal(ProcessStatus.Running, descriptor.ProcessStatus);
				Guid processId = descriptor.UId;
				// The engine's done activity status is set to a new Guid, and the activity is
				// later saved with that id as its StatusId.
				Guid doneStatusId = userConnection.ProcessEngine.ProcessActivityStatus[ProcessStatus.Done] = Guid.NewGuid();
				Guid resultId = Guid.NewGuid();
				Entity activity = userConnection.EntitySchemaManager.GetInstanceByName("Activity")
					.CreateEntity(userConnection);
				// Fetches the one activity whose ProcessElementId is among the process's element
				// data rows.
				Assert.True(activity.FetchFromDB(new Select(userConnection).Column("Id").From("Activity")
					.Where("ProcessElementId").In(new Select(userConnection).Column("Id").From("SysProcessElementData")
						.Where("SysProcessId").IsEqual(Column.Parameter(processId))).ExecuteScalar<Guid>()));
				activity.SetColumnValue("ResultId", resultId);
				activity.Save();
				// Saving the result alone leaves the task waiting, so there is still only one
				// activity.
				Assert.Equal(1, CountActivities(userConnection));
				activity.SetColumnValue("StatusId", doneStatusId);
				activity.Save();
				// The first task is found among the process's flow element instances by the UId of
				// the schema's first user task.
				var firstTask = (IUserTaskActivityInfo)userConnection.ProcessEngine
					.GetProcessByUId(processId.ToString(), true).FlowElements.Values.SelectMany(elements => elements)
					.Single(element => element.SchemaElementUId == processSchema.FlowElements
						.OfType<ProcessSchemaUserTask>().First().UId);
				Assert.Equal((resultId, true), (firstTask.ActivityResult, firstTask.IsActivityCompleted));
				// The second task has run and created its own activity.
				Assert.Equal(2, CountActivities(userConnection));
			} finally {
				// Cleanup uses the started app's connection; then the original app is made current
				// again for later tests.
				ProcessJobSchemas.DeletePackage(started.UserConnection);
				_app.MakeCurrent();
			}
		}

	}
}
