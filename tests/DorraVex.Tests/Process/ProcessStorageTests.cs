/*
 * Builds and saves an interpretable process schema in a package row inserted by hand, unless the
 * manager already has it. It then starts the process as a freshly inserted user with Input 6 and
 * checks where its state landed. With Result 12, the gateway takes the conditional flow to the
 * signal event, so the process stays running. ReadRows then checks, through raw SQL, the process
 * data, element data, process log and element log rows, and a second login finds the process by
 * UId. A separate test stores an enum parameter through the flow engine state service and reads it
 * back typed.
 */
namespace DorraVex.Tests.Process
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;
	using DorraVex.Core.Process;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// A process of its own (start, a formula task, an exclusive gateway whose condition leads to an intermediate
	/// signal event, end) that waits at the event: its process data, element data and log rows are in the database,
	/// and a new user connection finds the process through its UId.
	/// </summary>
	[Collection("AppConnection")]
	public class ProcessStorageTests : IDisposable
	{

		private const string SchemaName = "UsrProcessStorageTest";

		private readonly PostgreSqlApp _app;
		private readonly UserConnection _userConnection;
		private readonly ProcessSchemaManager _manager;

		public ProcessStorageTests(PostgreSqlApp app) {
			_app = app;
			_userConnection = app.UserConnection;
			_manager = _userConnection.ProcessSchemaManager;
		}

		/// <summary>
		/// The package of the process goes: a package without a repository would stop a later clean-up of the workspace
		/// from source control.
		/// </summary>
		public void Dispose() {
			// Deletes the packages picked by the query, which selects every SysPackage row named
			// UsrProcessStorageTests.
			DorraVex.Tests.Packages.PackageInstallTests.DeletePackages(_userConnection, () => new Select(_userConnection)
				.Column("Id").From("SysPackage").Where("Name").IsEqual(Column.Parameter("UsrProcessStorageTests")) as Select);
		}

		/// <summary>
		/// Result = Input * 2; when Result &gt; 10 the process waits for a signal, else it ends.
		/// </summary>
		private void SaveSchema() {
			// When the manager already holds the schema, nothing is built or saved again and the
			// existing schema is run.
			if (_manager.FindItemByName(SchemaName) != null) {
				return;
			}
			// As on a request thread of a host, the schema resources are saved in the culture of the application.
			GeneralResourceStorage.CurrentCulture = GeneralResourceStorage.DefCulture;
			Guid packageId = Guid.NewGuid();
			// A bare package row in the current workspace, with Id equal to UId; the schema and
			// the item are tied to it through the three package fields set below.
			new Insert(_userConnection).Into("SysPackage")
				.Set("Id", Column.Parameter(packageId)).Set("UId", Column.Parameter(packageId))
				.Set("Name", Column.Parameter("UsrProcessStorageTests"))
				.Set("SysWorkspaceId", Column.Parameter(_userConnection.Workspace.Id))
				.Execute();
			var item = (ISchemaManagerItem<ProcessSchema>)((ISchemaManager)_manager)
				.CreateSchema(SchemaName, null, _userConnection, true);
			ProcessSchema schema = item.Instance;
			schema.CreatedInPackageId = packageId;
			schema.PackageUId = packageId;
			item.PackageUId = packageId;
			schema.IsInterpretable = true;
			schema.SerializeToDB = true;
			ProcessSchemaParameter inputParameter = ProcessJobSchemas.AddParameter(_userConnection, schema, "Input");
			// The meta path in [# #] brackets lets the formula read Input; with Input 6, the body
			// yields 12.
			string input = "[#" + inputParameter.GetMetaPath() + "#]";
			ProcessSchemaParameter result = ProcessJobSchemas.AddParameter(_userConnection, schema, "Result");
			Guid laneUId = ProcessJobSchemas.AddLane(schema);
			var start = ProcessJobSchemas.Add(schema, new ProcessSchemaStartEvent(schema), laneUId);
			var twice = ProcessJobSchemas.Add(schema, new ProcessSchemaFormulaTask(schema) {
				Body = input + " * 2", ResultParameterMetaPath = result.UId.ToString()
			}, laneUId);
			var gateway = ProcessJobSchemas.Add(schema, new ProcessSchemaExclusiveGateway(schema), laneUId);
			var wait = ProcessJobSchemas.Add(schema, new ProcessSchemaIntermediateCatchSignalEvent(schema) {
				Message = "UsrProcessStorageTestSignal"
			}, laneUId);
			var end = ProcessJobSchemas.Add(schema, new ProcessSchemaTerminateEvent(schema), laneUId);
			ProcessJobSchemas.AddFlow(schema, start, twice, ProcessSchemaEditSequenceFlowType.Sequence);
			ProcessJobSchemas.AddFlow(schema, twice, gateway, ProcessSchemaEditSequenceFlowType.Sequence);
			// Only the flow to the signal carries a condition. For Result 12, 12 > 10 holds and
			// the process waits. For Input 5, Result 10 fails the check and the default flow leads
			// to the terminate event.
			ProcessJobSchemas.AddFlow(schema, gateway, wait, ProcessSchemaEditSequenceFlowType.Conditional,
				"[#" + result.GetMetaPath() + "#] > 10");
			ProcessJobSchemas.AddFlow(schema, gateway, end, ProcessSchemaEditSequenceFlowType.Default);
			ProcessJobSchemas.AddFlow(schema, wait, end, ProcessSchemaEditSequenceFlowType.Sequence);
			// As the designer does, the item takes the extra properties of the schema (it is interpreted).
			item.Assign(schema);
			_manager.Save(_userConnection, item, true);
		}

		private List<string> ReadRows(string sql, Guid processId) {
			var rows = new List<string>();
			var query = new CustomQuery(_userConnection, sql.Replace("@Id", "'" + processId + "'"));
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection())
			using (IDataReader reader = query.ExecuteReader(dbExecutor)) {
				while (reader.Read()) {
					rows.Add(string.Join("|", reader.GetValue(0), reader.GetValue(1)));
				}
			}
			return rows;
		}

		private UserConnection LogIn(string userName) {
			// Each call opens a separate session for the user, with a new session id and the UTC
			// time zone.
			var userConnection = new UserConnection(_app.AppConnection) { SessionId = Guid.NewGuid().ToString() };
			userConnection.Initialize();
			userConnection.Login(userName, TimeZoneInfo.Utc, false);
			return userConnection;
		}

		[Fact]
		public void Execute_ProcessWaitingAtSignal_StoresStateAndLogThatANewConnectionFinds() {
			string userName = PostgreSqlApp.NamePrefix + "Process " + Guid.NewGuid();
			// A user of its own that shares the current user's contact; the process is started and
			// found again under this user.
			new Insert(_userConnection).Into("SysAdminUnit")
				.Set("Id", Column.Parameter(Guid.NewGuid()))
				.Set("Name", Column.Parameter(userName))
				.Set("SysAdminUnitTypeValue", Column.Parameter((int)SysAdminUnitType.User))
				.Set("ContactId", Column.Parameter(_userConnection.CurrentUser.ContactId))
				.Set("SysCultureId", Column.Parameter(new Guid("a5420246-0a8e-e111-84a3-00155d054c03")))
				.Set("TimeZoneId", Column.Parameter("UTC"))
				.Execute();
			IProcessExecutor executor = LogIn(userName).ProcessEngine.ProcessExecutor;
			// The schema is saved after the login, and the executor taken from that connection
			// still finds it by name.
			SaveSchema();
			ProcessDescriptor descriptor = executor.Execute(SchemaName,
				new Dictionary<string, string> { ["Input"] = "6" }, new[] { "Result" });
			Guid processId = descriptor.UId;
			// Result is requested as an output value and comes back as the boxed integer 12 while
			// the process is still running at the signal.
			Assert.Equal((ProcessStatus.Running, (object)12),
				(descriptor.ProcessStatus, descriptor.ResultParameterValues["Result"]));
			Assert.Equal(new[] { "Running|" + SchemaName }, ReadRows(
				"SELECT s.\"Name\", c.\"Name\" FROM \"SysProcessData\" d " +
				"JOIN \"SysProcessStatus\" s ON s.\"Id\" = d.\"StatusId\" JOIN \"SysSchema\" c ON c.\"Id\" = d.\"SysSchemaId\" " +
				"WHERE d.\"Id\" = @Id", processId));
			Assert.Equal(new[] { "Running|" + processId }, ReadRows(
				"SELECT s.\"Name\", e.\"SysProcessId\" FROM \"SysProcessElementData\" e " +
				"JOIN \"SysProcessStatus\" s ON s.\"Id\" = e.\"StatusId\" WHERE e.\"SysProcessId\" = @Id", processId));
			Assert.Equal(new[] { "Running|" + SchemaName }, ReadRows(
				"SELECT s.\"Name\", c.\"Name\" FROM \"SysProcessLog\" l " +
				"JOIN \"SysProcessStatus\" s ON s.\"Id\" = l.\"StatusId\" JOIN \"SysSchema\" c ON c.\"Id\" = l.\"SysSchemaId\" " +
				"WHERE l.\"Id\" = @Id", processId));
			// Element log rows are ordered by Type, and each type name is cut to its last run of
			// letters. Exactly two rows are expected: the formula task, done, and the waiting
			// signal event, running.
			Assert.Equal(new[] { "Done|ProcessSchemaFormulaTask", "Running|ProcessSchemaIntermediateCatchSignalEvent" },
				ReadRows("SELECT s.\"Name\", substring(l.\"Type\" from '[A-Za-z]+$') FROM \"SysProcessElementLog\" l " +
					"JOIN \"SysProcessStatus\" s ON s.\"Id\" = l.\"StatusId\" WHERE l.\"SysProcessId\" = @Id " +
					"ORDER BY l.\"Type\"", processId));
			// A login of its own, not the one that started the process, finds it by UId with its
			// schema name and running status.
			Process process = LogIn(userName).ProcessEngine.FindProcessByUId(processId.ToString(), true);
			Assert.Equal((SchemaName, ProcessStatus.Running), (process.Schema.Name, process.Status));
		}

		[Fact]
		public void SetParameterValue_ConcreteEnumValue_IsStoredAsEnum() {
			var stateService = new FlowEngineStateService(null, DorraVex.Core.Store.Store.Cache,
				new PersistentStoreDBProvider(_userConnection, "SysPrcPersistentStore"));
			Guid processUId = Guid.NewGuid();
			stateService.SetParameterValue(processUId, "Status", ProcessStatus.Done);
			// Reading back as Enum returns the stored ProcessStatus value, so the concrete enum
			// type was kept.
			Assert.True(stateService.TryGetParameterValue(processUId, "Status", out Enum value));
			Assert.Equal(ProcessStatus.Done, value);
		}

	}
}
