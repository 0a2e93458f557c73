/*
 * Declares a retry operation that runs sync or async work, with or without a result.
 */
namespace DorraVex.Core
{
	using System;
	using System.Threading.Tasks;

	internal interface IRetryOperation
	{
		void Execute(Action operation);
		TResult Execute<TResult>(Func<TResult> operation);
		Task ExecuteAsync(Func<Task> operation);
		Task<TResult> ExecuteAsync<TResult>(Func<Task<TResult>> operation);
	}
}
