namespace DorraVex.Tests.Process
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Process;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// A process of its own (start, a formula task, an exclusive gateway whose condition leads to a second formula
	/// task, end) saved through <see cref="ProcessSchemaManager"/> and run through the process executor of the
	/// user connection.
	/// </summary>
	[Collection("AppConnection")]
	public class ProcessExecutorTests : IDisposable
	{

		private const string SchemaName = "UsrProcessExecutorTest";

		private readonly PostgreSqlApp _app;
		private readonly UserConnection _userConnection;
		private readonly ProcessSchemaManager _manager;

		public ProcessExecutorTests(PostgreSqlApp app) {
			_app = app;
			_userConnection = app.UserConnection;
			_manager = _userConnection.ProcessSchemaManager;
		}

		/// <summary>
		/// The package of the process goes: a package without a repository would stop a later clean-up of the workspace
		/// from source control.
		/// </summary>
		public void Dispose() {
			DorraVex.Tests.Packages.PackageInstallTests.DeletePackages(_userConnection, () => new Select(_userConnection)
				.Column("Id").From("SysPackage").Where("Name").IsEqual(Column.Parameter("UsrProcessTests")) as Select);
			ProcessJobSchemas.DeletePackage(_userConnection);
		}

		/// <summary>
		/// Result = Input * 2; when Result &gt; 10 a second formula task adds 1.
		/// </summary>
		private void SaveSchema(Guid packageId) {
			var item = (ISchemaManagerItem<ProcessSchema>)((ISchemaManager)_manager)
				.CreateSchema(SchemaName, null, _userConnection, true);
			ProcessSchema schema = item.Instance;
			schema.IsInterpretable = true;
			schema.CreatedInPackageId = packageId;
			schema.PackageUId = packageId;
			item.PackageUId = packageId;
			ProcessSchemaParameter inputParameter = ProcessJobSchemas.AddParameter(_userConnection, schema, "Input");
			string input = "[#" + inputParameter.GetMetaPath() + "#]";
			ProcessSchemaParameter result = ProcessJobSchemas.AddParameter(_userConnection, schema, "Result");
			string resultValue = "[#" + result.GetMetaPath() + "#]";
			Guid laneUId = ProcessJobSchemas.AddLane(schema);
			var start = ProcessJobSchemas.Add(schema, new ProcessSchemaStartEvent(schema), laneUId);
			var twice = ProcessJobSchemas.Add(schema, new ProcessSchemaFormulaTask(schema) {
				Body = input + " * 2", ResultParameterMetaPath = result.UId.ToString()
			}, laneUId);
			var gateway = ProcessJobSchemas.Add(schema, new ProcessSchemaExclusiveGateway(schema), laneUId);
			var addOne = ProcessJobSchemas.Add(schema, new ProcessSchemaFormulaTask(schema) {
				Body = resultValue + " + 1", ResultParameterMetaPath = result.UId.ToString()
			}, laneUId);
			var end = ProcessJobSchemas.Add(schema, new ProcessSchemaTerminateEvent(schema), laneUId);
			ProcessJobSchemas.AddFlow(schema, start, twice);
			ProcessJobSchemas.AddFlow(schema, twice, gateway);
			ProcessJobSchemas.AddFlow(schema, gateway, addOne, ProcessSchemaEditSequenceFlowType.Conditional,
				resultValue + " > 10");
			ProcessJobSchemas.AddFlow(schema, gateway, end, ProcessSchemaEditSequenceFlowType.Default);
			ProcessJobSchemas.AddFlow(schema, addOne, end);
			// As the designer does, the item takes the extra properties of the schema (it is interpreted).
			item.Assign(schema);
			_manager.Save(_userConnection, item, true);
		}

		[Fact]
		public void Execute_SavedProcess_ReturnsResultOfTheBranchTaken() {
			// As on a request thread of a host, the schema resources are saved in the culture of the application.
			GeneralResourceStorage.CurrentCulture = GeneralResourceStorage.DefCulture;
			if (_manager.FindItemByName(SchemaName) == null) {
				Guid packageId = Guid.NewGuid();
				new Insert(_userConnection).Into("SysPackage")
					.Set("Id", Column.Parameter(packageId)).Set("UId", Column.Parameter(packageId))
					.Set("Name", Column.Parameter("UsrProcessTests"))
					.Set("SysWorkspaceId", Column.Parameter(_userConnection.Workspace.Id))
					.Execute();
				SaveSchema(packageId);
			}
			IProcessExecutor executor = _userConnection.ProcessEngine.ProcessExecutor;
			var results = new List<object>();
			foreach (string input in new[] { "3", "10" }) {
				ProcessDescriptor descriptor = executor.Execute(SchemaName,
					new Dictionary<string, string> { ["Input"] = input }, new[] { "Result" });
				Assert.Equal(ProcessStatus.Done, descriptor.ProcessStatus);
				results.Add(descriptor.ResultParameterValues["Result"]);
			}
			Assert.Equal(new object[] { 6, 21 }, results);
			Assert.Throws<ItemNotFoundException>(() => executor.Execute("UsrNoSuchProcess"));
		}

		/// <summary>
		/// A value given for a parameter that no element reads is kept (the writer used to drop it as unmapped).
		/// </summary>
		[Fact]
		public void Execute_ParameterThatNoElementReads_ReturnsTheValueGiven() {
			string name = ProcessJobSchemas.Save(_userConnection, "UsrProcessExecutorInputTest", null, schema => {
				ProcessJobSchemas.AddParameter(_userConnection, schema, "Input");
				return new ProcessSchemaFlowElement[0];
			}).Name;
			ProcessDescriptor descriptor = _userConnection.ProcessEngine.ProcessExecutor.Execute(name,
				new Dictionary<string, string> { ["Input"] = "5" }, new[] { "Input" });
			Assert.Equal(5, descriptor.ResultParameterValues["Input"]);
		}

		/// <summary>
		/// A compiled process (forced to compile, built into the workspace assembly) takes the values given as strings,
		/// runs its elements and gives its result.
		/// </summary>
		[Fact]
		public void Execute_CompiledProcess_TakesTheValuesGiven() {
			ISchemaManagerItem<ProcessSchema> item = ProcessJobSchemas.Create(_userConnection,
				"UsrProcessCompiledTest" + Guid.NewGuid().ToString("N").Substring(0, 8), null, schema => {
					ProcessSchemaParameter input = ProcessJobSchemas.AddParameter(_userConnection, schema, "Input");
					ProcessSchemaParameter result = ProcessJobSchemas.AddParameter(_userConnection, schema, "Result");
					return new ProcessSchemaFlowElement[] { new ProcessSchemaFormulaTask(schema) {
						Body = "[#" + input.GetMetaPath() + "#]", ResultParameterMetaPath = result.UId.ToString()
					} };
				});
			PostgreSqlApp started = ProcessJobSchemas.StartCompiled(_app, item);
			try {
				Assert.Equal(5, started.UserConnection.ProcessEngine.ProcessExecutor.Execute<int>(item.Name, "Result",
					new Dictionary<string, string> { ["Input"] = "5" }));
			} finally {
				ProcessJobSchemas.DeletePackage(started.UserConnection);
				_app.MakeCurrent();
			}
		}

		/// <summary>
		/// A compiled process waiting at a signal is read back from the database in another session, keeps the value
		/// given at its start, goes on when the signal is thrown there, and logs its elements.
		/// </summary>
		[Fact]
		public void ThrowSignal_WaitingCompiledProcess_GoesOnInAnotherSessionWithTheValueGiven() {
			string signal = "UsrProcessCompiledSignal" + Guid.NewGuid().ToString("N");
			ISchemaManagerItem<ProcessSchema> item = ProcessJobSchemas.Create(_userConnection,
				"UsrProcessCompiledWaitTest" + Guid.NewGuid().ToString("N").Substring(0, 8), null, schema => {
					ProcessJobSchemas.AddParameter(_userConnection, schema, "Input");
					return new ProcessSchemaFlowElement[] {
						new ProcessSchemaIntermediateCatchSignalEvent(schema) { Message = signal, WaitingRandomSignal = true }
					};
				});
			PostgreSqlApp started = ProcessJobSchemas.StartCompiled(_app, item);
			try {
				Guid processId = started.UserConnection.ProcessEngine.ProcessExecutor.Execute(
					item.Name, new Dictionary<string, string> { ["Input"] = "5" }).UId;
				Entity user = started.CreateUser("CompiledSignal");
				var session = new UserConnection(started.AppConnection) { SessionId = Guid.NewGuid().ToString() };
				session.Initialize();
				session.Login(user.GetTypedColumnValue<string>("Name"), TimeZoneInfo.Utc, false);
				Assert.Equal(5, session.ProcessEngine.GetProcessByUId(processId.ToString(), true).GetPropertyValue("Input"));
				session.ProcessEngine.ThrowSignal(null, signal);
				Assert.Equal("Done", new Select(session).Column("SysProcessStatus", "Name").From("SysProcessLog")
					.InnerJoin("SysProcessStatus").On("SysProcessStatus", "Id").IsEqual("SysProcessLog", "StatusId")
					.Where("SysProcessLog", "Id").IsEqual(Column.Parameter(processId)).ExecuteScalar<string>());
				Assert.Equal(3, new Select(session).Column(Func.Count("Id")).From("SysProcessElementLog")
					.Where("SysProcessId").IsEqual(Column.Parameter(processId)).ExecuteScalar<int>());
			} finally {
				ProcessJobSchemas.DeletePackage(started.UserConnection);
				_app.MakeCurrent();
			}
		}

	}
}
