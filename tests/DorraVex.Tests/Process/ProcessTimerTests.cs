/*
 * Saves process schemas with timers and checks how they are scheduled and how they fire. A start
 * timer's job is in the scheduler group named after the schema UId only while the process is
 * enabled, and running that job by hand starts one process per run, counted in SysProcessLog by
 * schema Id. A second test starts a process waiting at an intermediate timer and polls its log
 * status until it reads Done or thirty seconds pass. Dispose deletes the saved package.
 */
namespace DorraVex.Tests.Process
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.DI;
	using DorraVex.Core.Process;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// A process of its own with a start timer: saving or enabling it schedules the timer's job (disabling it
	/// removes the job), and the job starts the process through the engine.
	/// </summary>
	[Collection("AppConnection")]
	public class ProcessTimerTests : IDisposable
	{

		private readonly UserConnection _userConnection;

		public ProcessTimerTests(PostgreSqlApp app) {
			_userConnection = app.UserConnection;
		}

		public void Dispose() {
			ProcessJobSchemas.DeletePackage(_userConnection);
		}

		private int CountStartedProcesses(Guid schemaId) {
			return new Select(_userConnection).Column(Func.Count("Id")).From("SysProcessLog")
				.Where("SysSchemaId").IsEqual(Column.Parameter(schemaId)).ExecuteScalar<int>();
		}

		[Fact]
		public void StartTimerOfEnabledProcess_IsScheduledAndItsJobStartsTheProcess() {
			// The second argument builds the start element, here a daily cron timer, and no other
			// flow elements are added.
			ProcessSchema schema = ProcessJobSchemas.Save(_userConnection, "UsrProcessTimerTest",
				s => new ProcessSchemaStartTimerEvent(s) {
					ExpressionType = StartTimerEventExpresionType.Day, CronExpression = "0 0 3 * * ?",
					StartDateTime = "2026-01-01T00:00:00Z"
				}, s => new ProcessSchemaFlowElement[0]);
			Guid timerUId = schema.FlowElements.OfType<ProcessSchemaStartTimerEvent>().Single().UId;
			IAppSchedulerWraper scheduler = CoreApiContainer.Resolve<IAppSchedulerWraper>();
			ProcessSchemaManager manager = _userConnection.ProcessSchemaManager;
			// Disabling first empties the group, so the Contains check below shows that
			// EnableProcess itself added the job, keyed by the timer element's UId.
			manager.DisableProcess(_userConnection, schema.Id);
			Assert.Empty(scheduler.GetJobKeysForJobGroup(schema.UId.ToString()));
			manager.EnableProcess(_userConnection, schema.Id);
			Assert.Contains(timerUId.ToString(), scheduler.GetJobKeysForJobGroup(schema.UId.ToString()));
			int startedBefore = CountStartedProcesses(schema.Id);
			var job = new StartTimerEventJob();
			// The job runs twice, directly, with the process and element UIds it is scheduled
			// with; each run starts one process, so the count grows by two.
			foreach (int run in new[] { 1, 2 }) {
				job.Execute(_userConnection, new Dictionary<string, object> {
					["ProcessUId"] = schema.UId.ToString(), ["ElementUId"] = timerUId.ToString()
				});
			}
			Assert.Equal(startedBefore + 2, CountStartedProcesses(schema.Id));
		}

		private string ReadStatus(Guid processId) {
			return new Select(_userConnection).Column("SysProcessStatus", "Name").From("SysProcessLog")
				.InnerJoin("SysProcessStatus").On("SysProcessStatus", "Id").IsEqual("SysProcessLog", "StatusId")
				.Where("SysProcessLog", "Id").IsEqual(Column.Parameter(processId)).ExecuteScalar<string>();
		}

		[Fact]
		public void IntermediateTimerOfProcessStartedBySystemUser_FiresAndTheProcessEnds() {
			ProcessSchema schema = ProcessJobSchemas.Save(_userConnection, "UsrProcessIntermediateTimerTest", null,
				s => {
					var timer = new ProcessSchemaIntermediateCatchTimerEvent(s);
					// StartOffset is set on the timer as a constant 2 owned by the timer element.
					timer.Parameters.Add(new ProcessSchemaParameter {
						UId = Guid.NewGuid(), Name = "StartOffset", ContainerUId = timer.UId,
						DataValueType = _userConnection.DataValueTypeManager.GetInstanceByName("Integer"),
						SourceValue = { Source = ProcessSchemaParameterValueSource.ConstValue, Value = "2" }
					});
					return new ProcessSchemaFlowElement[] { timer };
				});
			ProcessDescriptor descriptor = _userConnection.ProcessEngine.ProcessExecutor.Execute(schema.Name);
			Assert.Equal(ProcessStatus.Running, descriptor.ProcessStatus);
			// Polls every 250 ms for up to 30 seconds, because the timer fires apart from this
			// thread; after the deadline, the final assert reports the last status read.
			DateTime deadline = DateTime.UtcNow.AddSeconds(30);
			while (ReadStatus(descriptor.UId) != "Done" && DateTime.UtcNow < deadline) {
				System.Threading.Thread.Sleep(250);
			}
			Assert.Equal("Done", ReadStatus(descriptor.UId));
		}

	}
}
