namespace DorraVex.Tests.Process
{
	using System;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.Process;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// A process of its own that waits at an intermediate message event goes on when the message is thrown to it.
	/// </summary>
	[Collection("AppConnection")]
	public class ProcessMessageTests : IDisposable
	{

		private readonly UserConnection _userConnection;

		public ProcessMessageTests(PostgreSqlApp app) {
			app.AppConnection.InitializeWorkspace("Default");
			_userConnection = app.UserConnection;
		}

		public void Dispose() {
			ProcessJobSchemas.DeletePackage(_userConnection);
		}

		[Fact]
		public void ThrowMessage_ProcessWaitingForIt_GoesOn() {
			string name = ProcessJobSchemas.Save(_userConnection, "UsrProcessMessageTest", null,
				schema => new ProcessSchemaFlowElement[] {
					new ProcessSchemaIntermediateCatchMessageEvent(schema) { Message = "UsrProcessMessageTestMessage" }
				}).Name;
			ProcessDescriptor descriptor = _userConnection.ProcessEngine.ProcessExecutor.Execute(name);
			Assert.Equal(ProcessStatus.Running, descriptor.ProcessStatus);
			_userConnection.ProcessEngine.ThrowMessage(descriptor.UId.ToString(), "UsrProcessMessageTestMessage");
			Assert.Equal("Done", new Select(_userConnection).Column("SysProcessStatus", "Name").From("SysProcessLog")
				.InnerJoin("SysProcessStatus").On("SysProcessStatus", "Id").IsEqual("SysProcessLog", "StatusId")
				.Where("SysProcessLog", "Id").IsEqual(Column.Parameter(descriptor.UId)).ExecuteScalar<string>());
		}

	}
}
