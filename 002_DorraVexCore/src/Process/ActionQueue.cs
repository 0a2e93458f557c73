/*
 * Holds the actions queued for one element and runs them in first-in, first-out order when Invoke
 * is called. An exception from an action or from the predicate is logged. The remaining actions
 * are then dropped through Discard, with one warning each, and the exception is rethrown.
 */
using System;
using System.Collections.Generic;

namespace DorraVex.Core.Process {

	using global::Common.Logging;

	/// <summary>
	/// Defines queue of asynchronous action for specified DorraVex element, like process or process element.
	/// </summary>
	/// <typeparam name="TInstance">Type of current element.</typeparam>
	internal class ActionQueue<TInstance>
	{

		private Queue<Action<TInstance>> _queue;

		internal ActionQueue(ILog log) {
			Log = log;
			_queue = new Queue<Action<TInstance>>();
		}

		private ILog Log { get; }

		internal void Enqueue(Action<TInstance> action) {
			_queue.Enqueue(action);
		}

		internal void Invoke(TInstance instance, Func<TInstance, bool> predicate) {
			try {
				while (_queue.Count > 0) {
					var action = _queue.Dequeue();
					// The predicate is checked again before each action, so an earlier action can
					// change whether later ones run; a failed check skips only that action.
					if (!predicate.Invoke(instance)) {
						Log.Warn(
							$"Action '{action.Method}' won't be called for the element {{ {instance} }}" +
							" because condition was not met.");
						continue;
					}
					action(instance);
				}
			} catch (Exception ex) {
				Log.Error(ex.Message, ex);
				Discard(instance);
				throw;
			}
		}

		internal void Discard(TInstance instance) {
			var queue = _queue;
			_queue = new Queue<Action<TInstance>>();
			while (queue.Count > 0) {
				var action = queue.Dequeue();
				Log.Warn($"Action '{action.Method}' is not called for the element {{ {instance.ToString()} }}.");
			}
		}
	}
}
