/*
 * TestTask writes its parameters' Value, together with whatever connection it was given, into the
 * Completion source, and then throws when Fail is set. The test starts it twice: once through
 * StartNewWithUserConnection and once through StartNew. It awaits each Completion for up to ten
 * seconds; the first run sees the fixture's connection and the second sees none.
 */
namespace DorraVex.Tests.Tasks
{
	using System;
	using System.Threading.Tasks;
	using DorraVex.Core;
	using DorraVex.Core.Tasks;
	using DorraVex.Tests.PostgreSql;
	using Xunit;
	using Task = DorraVex.Core.Tasks.Task;

	/// <summary>
	/// Background tasks started through <see cref="Task"/>: the runner of the container creates the task, gives
	/// it the user connection and runs it with its parameters on another thread; a failing task does not reach
	/// the caller.
	/// </summary>
	[Collection("AppConnection")]
	public class BackgroundTaskTests
	{

		private readonly PostgreSqlApp _app;

		public BackgroundTaskTests(PostgreSqlApp app) {
			_app = app;
		}

		public class TestTaskParameters
		{
			public string Value { get; set; }
			public bool Fail { get; set; }
			/// <summary>
			/// Each parameters object carries its own Completion, so the test waits on exactly the
			/// run it started.
			/// </summary>
			public TaskCompletionSource<Tuple<string, UserConnection>> Completion { get; } =
				new TaskCompletionSource<Tuple<string, UserConnection>>(TaskCreationOptions.RunContinuationsAsynchronously);
		}

		public class TestTask : IBackgroundTask<TestTaskParameters>, IUserConnectionRequired
		{
			private UserConnection _userConnection;

			public void Run(TestTaskParameters parameters) {
				// The result is set before the throw, so the test sees the failing run's value
				// even though the exception stays inside the task.
				parameters.Completion.SetResult(Tuple.Create(parameters.Value, _userConnection));
				if (parameters.Fail) {
					throw new InvalidOperationException(parameters.Value);
				}
			}

			/// <summary>
			/// The task gets through this method the connection that Run reports; in the StartNew
			/// run it stays null, as the test asserts.
			/// </summary>
			public void SetUserConnection(UserConnection userConnection) {
				_userConnection = userConnection;
			}
		}

		[Fact]
		public async System.Threading.Tasks.Task StartNew_RunsTaskWithParametersAndUserConnection_FailureStaysInTask() {
			var parameters = new TestTaskParameters { Value = "first" };
			Task.StartNewWithUserConnection<TestTask, TestTaskParameters>(parameters);
			Tuple<string, UserConnection> result = await parameters.Completion.Task.WaitAsync(TimeSpan.FromSeconds(10));
			Assert.Equal("first", result.Item1);
			Assert.Same(_app.UserConnection, result.Item2);

			var failing = new TestTaskParameters { Value = "failing", Fail = true };
			// StartNew passes no connection, and the await below completes normally, so the
			// exception thrown in Run does not reach this thread.
			Task.StartNew<TestTask, TestTaskParameters>(failing);
			result = await failing.Completion.Task.WaitAsync(TimeSpan.FromSeconds(10));
			Assert.Equal("failing", result.Item1);
			Assert.Null(result.Item2);
		}

	}
}
