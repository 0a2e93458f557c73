/*
 * Runs synchronous and asynchronous database operations through one Polly policy, so retry
 * behaviour is whatever that policy defines. Each method passes the delegate on and returns its
 * result or task.
 */
using Polly;
using Polly.Wrap;
using System;
using System.Threading.Tasks;

namespace DorraVex.Core.DB
{
	/// <summary>
	/// Операция повторного выполнения запросов.
	/// </summary>
	internal class RetryDBOperation : IRetryOperation {

		#region Fields: Private

		/// <summary>
		/// Set once in the constructor and used by every Execute call.
		/// </summary>
		private readonly Policy _policy;

		#endregion

		#region Constructors: Ctor

		public RetryDBOperation(Policy policy) {
			_policy = policy;
		}

		#endregion

		#region Methods: Public

		/// <exclude />
		public void Execute(Action operation) {
			_policy.Execute(operation);
		}

		/// <exclude />
		public TResult Execute<TResult>(Func<TResult> operation) {
			return _policy.Execute(operation);
		}

		/// <exclude />
		public Task ExecuteAsync(Func<Task> operation) {
			return _policy.ExecuteAsync(operation);
		}

		/// <exclude />
		public Task<TResult> ExecuteAsync<TResult>(Func<Task<TResult>> operation) {
			return _policy.ExecuteAsync(operation);
		}
		
		#endregion
	}
}
