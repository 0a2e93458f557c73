/*
 * Watches an application-level cache entry that holds a timestamp and runs a callback each time
 * that timestamp moves past the last value seen. RaiseEvent stamps the entry with the current UTC
 * time. Each watcher checks the entry on a one-shot timer: first after dueTime, then every
 * checkInterval, re-arming the timer after each check. The re-arm and Dispose take the same lock,
 * so a check that ends during disposal finds a null timer instead of changing a disposed one.
 */
namespace DorraVex.Core
{
	#region Using directives

	using System;
	using System.Threading;
	using DorraVex.Core.Store;
	using global::Common.Logging;

	#endregion

	public class ApplicationWideEventWatcher : IDisposable
	{
		#region Fields: Private

		public const string WorkspaceChangedEventCacheItemName = "BPMCRM.Events.WorkspaceChanged";
		/// <summary>
		/// A period of -1 ms is an infinite period, so the timer fires once per Change call and
		/// callbacks never overlap.
		/// </summary>
		private static readonly TimeSpan _infiniteTimeout = new TimeSpan(0, 0, 0, 0, -1);
		private static readonly ILog _log = LogManager.GetLogger(typeof(ApplicationWideEventWatcher));
		private readonly string _eventName;
		private readonly TimeSpan _checkInterval;
		private readonly object _syncObject = new object();
		private readonly Action _action;
		private Timer _timer;
		private DateTime _lastValue = DateTime.MinValue;

		#endregion

		#region Constructors: Public

		public ApplicationWideEventWatcher(string eventName, TimeSpan dueTime,
				TimeSpan checkInterval, Action action) {
			if (eventName == null) {
				throw new ArgumentNullException("eventName");
			}
			if (action == null) {
				throw new ArgumentNullException("action");
			}
			_eventName = eventName;
			_checkInterval = checkInterval;
			_action = action;
			_timer = new Timer(CheckEvent, null, dueTime, _infiniteTimeout);
		}

		#endregion

		#region Methods: Private

		private void CheckEvent(object state) {
			try {
				object obj = Store.Store.Cache[CacheLevel.Application][_eventName];
				// A missing entry reads as DateTime.MinValue, which does not exceed the initial
				// _lastValue, so nothing runs until the first RaiseEvent.
				DateTime date = obj == null ? DateTime.MinValue : (DateTime)obj;
				if (_lastValue >= date) {
					return;
				}
				_action.Invoke();
				// The timestamp is stored only after the action returns, so an action that throws
				// is retried with the same timestamp on the next check.
				_lastValue = date;
			} catch (ThreadAbortException) {
			} catch (Exception  exc) {
				_log.Error($"Error ApplicationWideEventWatcher(\"{_eventName}\")", exc);
			} finally {
				lock (_syncObject) {
					// This runs in finally, so polling continues after an error; once Dispose has
					// nulled the timer, polling stops.
					_timer?.Change(_checkInterval, _infiniteTimeout);
				}
			}
		}

		#endregion

		#region Methods: Public

		public static void RaiseEvent(string eventName) {
			Store.Store.Cache[CacheLevel.Application][eventName] = DateTime.UtcNow;
		}

		#endregion

		#region IDisposable Members

		public void Dispose() {
			if (_timer == null) {
				return;
			}
			lock (_syncObject) {
				_timer.Dispose();
				_timer = null;
			}
		}

		#endregion

	}
	
}
