/*
 * Runs a process whose only element is an intermediate message catch event, once interpreted and
 * once compiled. Each run checks that the process ends Done once ThrowMessage is called with its
 * UId and the event's message text. Dispose deletes the tests' package with its schemas. The
 * compiled test works on the app returned by StartCompiled and makes the fixture app current again
 * in finally, so later tests run on it.
 */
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

		private readonly PostgreSqlApp _app;
		private readonly UserConnection _userConnection;

		public ProcessMessageTests(PostgreSqlApp app) {
			_app = app;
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
			// Execute stops at the message event; the descriptor's UId names the waiting process.
			ProcessDescriptor descriptor = _userConnection.ProcessEngine.ProcessExecutor.Execute(name);
			Assert.Equal(ProcessStatus.Running, descriptor.ProcessStatus);
			// The message goes to that process by UId, and its text must match the event's
			// Message.
			_userConnection.ProcessEngine.ThrowMessage(descriptor.UId.ToString(), "UsrProcessMessageTestMessage");
			Assert.Equal("Done", ReadStatus(descriptor.UId));
		}

		/// <summary>
		/// Both tests read through the fixture's connection, since the compiled app logs to the
		/// same database.
		/// </summary>
		private string ReadStatus(Guid processId) {
			return new Select(_userConnection).Column("SysProcessStatus", "Name").From("SysProcessLog")
				.InnerJoin("SysProcessStatus").On("SysProcessStatus", "Id").IsEqual("SysProcessLog", "StatusId")
				.Where("SysProcessLog", "Id").IsEqual(Column.Parameter(processId)).ExecuteScalar<string>();
		}

		/// <summary>
		/// A compiled process waiting at a message event goes on when the message is thrown to it.
		/// </summary>
		[Fact]
		public void ThrowMessage_WaitingCompiledProcess_GoesOn() {
			ISchemaManagerItem<ProcessSchema> item = ProcessJobSchemas.Create(_userConnection,
				"UsrProcessCompiledMessageTest" + Guid.NewGuid().ToString("N").Substring(0, 8), null,
				schema => new ProcessSchemaFlowElement[] {
					new ProcessSchemaIntermediateCatchMessageEvent(schema) { Message = "UsrProcessMessageTestMessage" }
				});
			PostgreSqlApp started = ProcessJobSchemas.StartCompiled(_app, item);
			try {
				IProcessEngine engine = started.UserConnection.ProcessEngine;
				// The compiled process is started through the engine of the app that loaded the
				// build.
				Guid processId = engine.ProcessExecutor.Execute(item.Name).UId;
				engine.ThrowMessage(processId.ToString(), "UsrProcessMessageTestMessage");
				Assert.Equal("Done", ReadStatus(processId));
			} finally {
				// The package is deleted through the started app before the fixture app is made
				// current again.
				ProcessJobSchemas.DeletePackage(started.UserConnection);
				_app.MakeCurrent();
			}
		}

	}
}
