namespace DorraVex.Tests.Process
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.Process;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// Processes of their own that wait at an intermediate signal event go on when the signal is thrown, or when
	/// the waiting element is completed through the engine, with and without parameter values.
	/// </summary>
	[Collection("AppConnection")]
	public class ProcessSignalTests : IDisposable
	{

		private readonly UserConnection _userConnection;

		public ProcessSignalTests(PostgreSqlApp app) {
			app.AppConnection.InitializeWorkspace("Default");
			_userConnection = app.UserConnection;
		}

		public void Dispose() {
			ProcessJobSchemas.DeletePackage(_userConnection);
		}

		private Guid Start(string schemaName, Func<ProcessSchema, ProcessSchemaFlowElement> createWaiting) {
			ProcessJobSchemas.Save(_userConnection, schemaName, null,
				schema => new[] { createWaiting(schema) });
			ProcessDescriptor descriptor = _userConnection.ProcessEngine.ProcessExecutor.Execute(schemaName);
			Assert.Equal(ProcessStatus.Running, descriptor.ProcessStatus);
			return descriptor.UId;
		}

		private string ReadStatus(Guid processId) {
			return new Select(_userConnection).Column("SysProcessStatus", "Name").From("SysProcessLog")
				.InnerJoin("SysProcessStatus").On("SysProcessStatus", "Id").IsEqual("SysProcessLog", "StatusId")
				.Where("SysProcessLog", "Id").IsEqual(Column.Parameter(processId)).ExecuteScalar<string>();
		}

		private Guid ReadWaitingElementId(Guid processId) {
			return new Select(_userConnection).Column("Id").From("SysProcessElementData")
				.Where("SysProcessId").IsEqual(Column.Parameter(processId)).ExecuteScalar<Guid>();
		}

		private ProcessSchemaFlowElement CreateSignalEvent(ProcessSchema schema, string signal) {
			return new ProcessSchemaIntermediateCatchSignalEvent(schema) { Message = signal, WaitingRandomSignal = true };
		}

		[Fact]
		public void ThrowSignal_TwoProcessesWaitingForIt_BothGoOn() {
			const string signal = "UsrProcessSignalTestSignal";
			Guid first = Start("UsrProcessSignalTest", schema => CreateSignalEvent(schema, signal));
			Guid second = _userConnection.ProcessEngine.ProcessExecutor.Execute("UsrProcessSignalTest").UId;
			_userConnection.ProcessEngine.ThrowSignal(null, signal);
			Assert.Equal(new[] { "Done", "Done" }, new[] { ReadStatus(first), ReadStatus(second) });
		}

		[Fact]
		public void CompleteExecuting_WaitingElement_ProcessGoesOn() {
			Guid first = Start("UsrProcessCompleteTest", schema => CreateSignalEvent(schema, "UsrProcessCompleteTestSignal"));
			Guid second = _userConnection.ProcessEngine.ProcessExecutor.Execute("UsrProcessCompleteTest").UId;
			Assert.True(_userConnection.ProcessEngine.CompleteExecuting(ReadWaitingElementId(first)));
			ProcessDescriptor descriptor = _userConnection.ProcessEngine.CompleteExecuting(ReadWaitingElementId(second),
				new Dictionary<string, object>());
			Assert.Equal(new[] { "Done", "Done" }, new[] { ReadStatus(first), ReadStatus(second) });
			Assert.Equal(ProcessStatus.Done, descriptor.ProcessStatus);
		}

	}
}
