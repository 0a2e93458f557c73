using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DorraVex.Common.Threading
{
	/// <summary>
	/// Runs an asynchronous method to its end on the calling thread, pumping its continuations there.
	/// </summary>
	public static class AsyncPump
	{

		#region Class: SingleThreadSynchronizationContext

		private sealed class SingleThreadSynchronizationContext : SynchronizationContext
		{
			private readonly BlockingCollection<KeyValuePair<SendOrPostCallback, object>> _queue =
				new BlockingCollection<KeyValuePair<SendOrPostCallback, object>>();

			public override void Post(SendOrPostCallback d, object state) {
				_queue.Add(new KeyValuePair<SendOrPostCallback, object>(d, state));
			}

			public override void Send(SendOrPostCallback d, object state) {
				throw new NotSupportedException("Synchronously sending is not supported.");
			}

			public void RunOnCurrentThread() {
				foreach (KeyValuePair<SendOrPostCallback, object> workItem in _queue.GetConsumingEnumerable()) {
					workItem.Key(workItem.Value);
				}
			}

			public void Complete() {
				_queue.CompleteAdding();
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Runs the asynchronous method and returns when its task has completed, rethrowing its exception.
		/// </summary>
		/// <param name="func">Asynchronous method to run.</param>
		public static void Run(Func<Task> func) {
			ValidateUtilities.CheckArgumentNull(func, "func");
			SynchronizationContext previousContext = SynchronizationContext.Current;
			var context = new SingleThreadSynchronizationContext();
			SynchronizationContext.SetSynchronizationContext(context);
			try {
				Task task = func();
				if (task == null) {
					throw new InvalidOperationException("No task provided.");
				}
				task.ContinueWith(t => context.Complete(), TaskScheduler.Default);
				context.RunOnCurrentThread();
				task.GetAwaiter().GetResult();
			} finally {
				SynchronizationContext.SetSynchronizationContext(previousContext);
			}
		}

		#endregion

	}
}
