/*
 * Implements IRetryOperation without retrying: each operation is invoked once on the caller's
 * thread, and its result, task or exception passes straight back.
 */
namespace DorraVex.Core
{
	using System;
	using System.Threading.Tasks;

	internal class NoRetryOperation : IRetryOperation
	{
		public void Execute(Action operation) {
			operation.Invoke();
		}

		public TResult Execute<TResult>(Func<TResult> operation) {
			return operation.Invoke();
		}

		public Task<TResult> ExecuteAsync<TResult>(Func<Task<TResult>> operation) {
			return operation.Invoke();
		}

		public Task ExecuteAsync(Func<Task> operation) {
			return operation.Invoke();
		}
	}
}
