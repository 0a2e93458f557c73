/*
 * A static TaskCompletionSource carries a job run from the scheduler's thread to the test. Each
 * test puts a new source in place before it schedules, the recording job completes it with the
 * connection and parameters it received, and WaitRun blocks up to ten seconds for that result. The
 * group test waits for no run. Its triggers lie in the future, and it checks listing, single
 * removal and group removal.
 */
namespace DorraVex.Tests.Core
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using DorraVex.Core;
	using DorraVex.Core.Factories;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// Runs class jobs of <see cref="IJobExecutor"/> through the application scheduler (the in-memory Quartz scheduler
	/// that <see cref="AppSchedulerWraper"/> starts) and handles the jobs of a group as the start timer synchronizer
	/// does.
	/// </summary>
	[Collection("AppConnection")]
	public class AppSchedulerTests
	{

		/// <summary>
		/// Static because the job is scheduled by its type, not by an instance, so shared state is
		/// the only way for a run to reach the test.
		/// </summary>
		private static TaskCompletionSource<(UserConnection userConnection, IDictionary<string, object> parameters)> _run;

		private readonly PostgreSqlApp _app;

		private readonly AppSchedulerWraper _scheduler = new AppSchedulerWraper();

		public AppSchedulerTests(PostgreSqlApp app) {
			_app = app;
		}

		public class RecordingExecutor : IJobExecutor
		{
			public void Execute(UserConnection userConnection, IDictionary<string, object> parameters) {
				// TrySetResult ignores any run after the first instead of throwing, so the test
				// sees the values of the first run only.
				_run.TrySetResult((userConnection, parameters));
			}
		}

		private (UserConnection userConnection, IDictionary<string, object> parameters) WaitRun() {
			// Wait returns false after ten seconds, and the test then fails with this message
			// instead of hanging.
			Assert.True(_run.Task.Wait(TimeSpan.FromSeconds(10)), "The job did not run.");
			return _run.Task.Result;
		}

		[Fact]
		public void ImmediateClassJob_RunsWithParametersUnderSystemUser() {
			Assert.IsType<AppSchedulerWraper>(ClassFactory.Get<IAppSchedulerWraper>());
			// A new source for this test, so a result left from an earlier run cannot satisfy the
			// wait.
			_run = new TaskCompletionSource<(UserConnection, IDictionary<string, object>)>();
			_scheduler.ScheduleImmediateJob<RecordingExecutor>("TestImmediate", _app.UserConnection.Workspace.Name,
				"Supervisor", new Dictionary<string, object> { { "ProcessUId", "p1" }, { "Count", 3 } }, true);
			(UserConnection userConnection, IDictionary<string, object> parameters) = WaitRun();
			Assert.Same(_app.AppConnection.SystemUserConnection, userConnection);
			// Two entries show that the job receives exactly the dictionary's two parameters, with
			// the values and types checked below.
			Assert.Equal(2, parameters.Count);
			Assert.Equal("p1", parameters["ProcessUId"]);
			Assert.Equal(3, parameters["Count"]);
		}

		[Fact]
		public void GroupJobs_ListedAndRemoved() {
			const string group = "TestStartTimers";
			var parameters = new Dictionary<string, object> { { "ElementUId", "e1" } };
			// The first job's trigger starts one hour ahead and ends two hours ahead, and the
			// second uses a cron expression with a far-future year, so neither fires while the
			// test runs.
			_scheduler.CreateAndScheduleJob<RecordingExecutor>("e1", group, _app.UserConnection, parameters, false,
				null, true, DateTime.UtcNow.AddHours(1), DateTime.UtcNow.AddHours(2), null);
			_scheduler.CreateAndScheduleJob<RecordingExecutor>("e2", group, _app.UserConnection, parameters, true,
				null, false, DateTime.MinValue, DateTime.MinValue, "0 0 0 1 1 ? 2099");
			// Sorting keeps the check independent of the order in which the scheduler lists keys.
			Assert.Equal(new[] { "e1", "e2" }, _scheduler.GetJobKeysForJobGroup(group).OrderBy(name => name));
			Assert.True(_scheduler.RemoveJob("e1", group));
			Assert.Equal(new[] { "e2" }, _scheduler.GetJobKeysForJobGroup(group));
			Assert.True(_scheduler.DoesJobGroupExist(group));
			// Removing the group leaves it absent and its key list empty, as the two asserts below
			// check.
			_scheduler.RemoveGroupJobs(group);
			Assert.False(_scheduler.DoesJobGroupExist(group));
			Assert.Empty(_scheduler.GetJobKeysForJobGroup(group));
		}

	}
}
