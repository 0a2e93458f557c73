/*
 * Each test saves its own process schema through ProcessJobSchemas, whose package Dispose deletes.
 * The tests cover disabling and enabling a process, element statistics after one run, the choice
 * between interpreting and compiling, an active version started by an inserted record, and
 * removing or cancelling a process that waits on a signal. SaveWaitingSchema and StartWaiting give
 * a process that stays Running, which the last two tests need.
 */
namespace DorraVex.Tests.Process
{
	using System;
	using System.Linq;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Process;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// Administration of a process of its own: disabling and enabling it, the run statistics of its elements, the
	/// validation of its design, its versions, and removing or cancelling it while it waits.
	/// </summary>
	[Collection("AppConnection")]
	public class ProcessAdministrationTests : IDisposable
	{

		private readonly UserConnection _userConnection;
		private readonly ProcessSchemaManager _manager;

		public ProcessAdministrationTests(PostgreSqlApp app) {
			_userConnection = app.UserConnection;
			_manager = _userConnection.ProcessSchemaManager;
		}

		public void Dispose() {
			ProcessJobSchemas.DeletePackage(_userConnection);
		}

		/// <summary>
		/// With no start element and no flow elements, the process runs straight to Done.
		/// </summary>
		private ProcessSchema SaveSchema() {
			return ProcessJobSchemas.Save(_userConnection, "UsrProcessAdministrationTest", null,
				schema => new ProcessSchemaFlowElement[0]);
		}

		[Fact]
		public void DisableProcess_ThenEnableProcess_SwitchesWhetherTheProcessIsEnabled() {
			ProcessSchema schema = SaveSchema();
			_manager.DisableProcess(_userConnection, schema.Id);
			Assert.False(_manager.GetIsProcessEnabled(schema.Id));
			_manager.EnableProcess(_userConnection, schema.Id);
			Assert.True(_manager.GetIsProcessEnabled(schema.Id));
		}

		[Fact]
		public void GetProcessStatisticInfo_RunProcess_CountsEachElementOnce() {
			ProcessSchema schema = SaveSchema();
			ProcessDescriptor descriptor = _userConnection.ProcessEngine.ProcessExecutor.Execute(schema.Name);
			Assert.Equal(ProcessStatus.Done, descriptor.ProcessStatus);
			// The statistics are keyed by element UId; the terminate event must count exactly one
			// pass.
			var statistics = _manager.GetProcessStatisticInfo(descriptor.UId, _userConnection);
			Guid endUId = schema.FlowElements.First(element => element is ProcessSchemaTerminateEvent).UId;
			Assert.Equal(1, statistics[endUId]);
		}

		[Fact]
		public void GetProcessValidationResult_OwnAndForceCompiledSchema_InterpretsOnlyTheOwn() {
			ProcessSchema schema = ProcessJobSchemas.Create(_userConnection, "UsrProcessValidationTest", null,
				s => new ProcessSchemaFlowElement[0]).Instance;
			// The schema is not saved; setting UseForceCompile alone switches the result from
			// Interpretable to Compile.
			Assert.Equal(ExecutionMode.Interpretable, _manager.GetProcessValidationResult(schema, _userConnection).ExecutionMode);
			schema.UseForceCompile = true;
			Assert.Equal(ExecutionMode.Compile, _manager.GetProcessValidationResult(schema, _userConnection).ExecutionMode);
		}

		private Guid StartWaiting(ProcessSchema schema) {
			ProcessDescriptor descriptor = _userConnection.ProcessEngine.ProcessExecutor.Execute(schema.Name);
			Assert.Equal(ProcessStatus.Running, descriptor.ProcessStatus);
			return descriptor.UId;
		}

		/// <summary>
		/// The catch event waits for a signal with this message, so a run stays Running until it is
		/// removed or cancelled.
		/// </summary>
		private ProcessSchema SaveWaitingSchema() {
			return ProcessJobSchemas.Save(_userConnection, "UsrProcessWaitingTest", null, schema => new[] {
				new ProcessSchemaIntermediateCatchSignalEvent(schema) {
					Message = "UsrProcessWaitingTest", WaitingRandomSignal = true
				}
			});
		}

		/// <summary>
		/// Counts the rows of a table whose column equals the value.
		/// </summary>
		private int Count(string tableName, string columnName, Guid value) {
			return new Select(_userConnection).Column(Func.Count("Id")).From(tableName)
				.Where(columnName).IsEqual(Column.Parameter(value)).ExecuteScalar<int>();
		}

		[Fact]
		public void SetActiveVersionItem_NewVersion_OnlyItStartsOnRecordInsert() {
			EntitySchema entitySchema = _userConnection.EntitySchemaManager.GetInstanceByName("SysProcessElementToDo");
			// The root process starts on the insert of a SysProcessElementToDo record.
			ProcessSchema root = ProcessJobSchemas.Save(_userConnection, "UsrProcessVersionTest",
				s => new ProcessSchemaStartSignalEvent(s) {
					WaitingEntitySignal = true, EntitySignal = EntityChangeType.Inserted, EntitySchemaUId = entitySchema.UId
				}, s => new ProcessSchemaFlowElement[0]);
			ISchemaManagerItem<ProcessSchema> version = _manager.CreateSchema(root.Name + "V", root, _userConnection,
				Guid.NewGuid(), false);
			version.PackageUId = root.PackageUId;
			// The version number is one above the package's current maximum, and after saving the
			// maximum must be 1.
			version.Instance.Version = _manager.GetMaxProcessVersionInPackage(_userConnection, root.Id, root.PackageUId) + 1;
			_manager.Save(_userConnection, version, true);
			Assert.Equal(1, _manager.GetMaxProcessVersionInPackage(_userConnection, root.Id, root.PackageUId));
			// Once the version is active, the insert must log one run of the version and none of
			// the root; the record is deleted so that no row remains.
			_manager.SetActiveVersionItem(version);
			Entity record = entitySchema.CreateEntity(_userConnection);
			record.SetDefColumnValues();
			record.Save();
			record.Delete();
			Assert.Equal(new[] { 0, 1 }, new[] { Count("SysProcessLog", "SysSchemaId", root.Id),
				Count("SysProcessLog", "SysSchemaId", version.Id) });
		}

		[Fact]
		public void RemoveRunningProcessDataByUId_WaitingProcess_RemovesItsData() {
			ProcessSchema schema = SaveWaitingSchema();
			Guid processId = StartWaiting(schema);
			// Removal by schema UId must clear the process row and all of its element rows.
			_manager.RemoveRunningProcessDataByUId(_userConnection, schema.UId);
			Assert.Equal(new[] { 0, 0 }, new[] { Count("SysProcessData", "Id", processId),
				Count("SysProcessElementData", "SysProcessId", processId) });
		}

		[Fact]
		public void CancelExecutionAsync_WaitingProcess_EndsCancelled() {
			Guid processId = StartWaiting(SaveWaitingSchema());
			// The status is read right after the call returns and must already be Cancelled.
			_userConnection.ProcessEngine.ProcessExecutor.CancelExecutionAsync(processId);
			Assert.Equal("Cancelled", new Select(_userConnection).Column("SysProcessStatus", "Name").From("SysProcessLog")
				.InnerJoin("SysProcessStatus").On("SysProcessStatus", "Id").IsEqual("SysProcessLog", "StatusId")
				.Where("SysProcessLog", "Id").IsEqual(Column.Parameter(processId)).ExecuteScalar<string>());
		}

	}
}
