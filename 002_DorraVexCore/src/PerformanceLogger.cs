/*
 * Measures how long nested blocks of code run and logs the slow ones through Common.Logging. When
 * logging is enabled, Start pushes a timed entry onto a stack held in an AsyncLocal and returns
 * one shared disposer. That disposer's Dispose pops the top entry, stops its stopwatch and logs
 * the entry if the elapsed milliseconds reach the threshold. Each entry records a parent Id: the
 * entry below it, or the top entry seen when the execution context last switched. Each disposer
 * must be disposed once, in reverse order of the Start calls, because Dispose always removes
 * whatever entry is on top.
 */
namespace DorraVex.Core
{

	#region Classes: PerformanceLogger

	using System;
	using System.Diagnostics;
	using System.Collections.Immutable;
	using System.Runtime.CompilerServices;
	using System.Threading;
	using global::Common.Logging;
	using Newtonsoft.Json;

	/// <summary>
	/// Represents executing time logger.
	/// </summary>
	public static class PerformanceLogger
	{
		#region Constants: Private

		/// <summary>
		/// The Threshold setter enables logging only for values above 50, so 50 itself leaves
		/// logging off.
		/// </summary>
		private const int _minThreshold = 50;

		#endregion

		#region Fields: Private

		private static readonly IDisposable _emptyLogger = new EmptyDisposer();
		private static readonly LoggingDisposer _logger = new LoggingDisposer();
		private static ILog _log;
		/// <summary>
		/// Entries whose elapsed milliseconds fall below this value are popped without being
		/// logged.
		/// </summary>
		private static int _threshold = _minThreshold;
		private static bool _isEnabled;

		#endregion

		#region Properties: Internal

		internal static ILog Log {
			get {
				return _log ?? (_log = LogManager.GetLogger(typeof(PerformanceLogger)));
			}
			set {
				_log = value;
			}
		}

		internal static int Threshold {
			set {
				// The value is stored even when it turns logging off: 30 disables logging, while
				// 200 enables it and drops blocks shorter than 200 ms.
				_isEnabled = value > _minThreshold;
				_threshold = value;
			}
		}

		internal static bool IsEnabled {
			get {
				return _isEnabled;
			}
		}

		#endregion

		#region Constructors: Static

		static PerformanceLogger() {
			// The configured threshold is read once, on first use of the class, so IsEnabled
			// changes only if Threshold is set later.
			Threshold = GlobalAppSettings.PerformanceLoggerThreshold;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Starts a logger.
		/// </summary>
		public static IDisposable Start(string code, Func<object> logDataFactory) {
			if (_isEnabled) {
				LoggingDisposer.Enqueue(code, logDataFactory);
				return _logger;
			}
			return _emptyLogger;
		}

		/// <summary>
		/// Starts a logger.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static IDisposable Start(string code) {
			return Start(code, null);
		}

		#endregion

		#region Classes: Private

		/// <summary>
		/// Represents one timed block. Stopwatch is a reference type, so the copy popped in Stop
		/// still stops the timer that Enqueue started.
		/// </summary>
		private struct LogMetaItem
		{

			#region Fields: Internal

			internal Guid Id;
			internal string Code;
			internal Guid ParentId;
			internal Stopwatch Stopwatch;
			internal DateTime StartedOn;
			internal Func<object> DataFunction;

			#endregion

			#region Constructors: Internal

			internal LogMetaItem(Guid id, Guid parentId, string code, DateTime startedOn, Stopwatch stopwatch, 
				Func<object> dataFunction) {
				Id = id;
				ParentId = parentId;
				Code = code;
				Stopwatch = stopwatch;
				DataFunction = dataFunction;
				StartedOn = startedOn;
			}

			#endregion
		}

		private sealed class LogItem
		{

			#region Constructors: Public

			public LogItem() {
				// No need
			}

			#endregion

			#region Fields: Public

			public Guid Id;
			public Guid ParentId;
			public long Duration;
			public string Code;
			public object Data;
			public DateTime StartedOn;

			#endregion
		}

		private class EmptyDisposer: IDisposable
		{

			#region Methods: Public

			public void Dispose() {
				// No need to dispose
			}

			#endregion
		}

		private class LoggingDisposer: IDisposable
		{

			#region Fields: Private

			private const string ItemsToLogContextKey = "PerformanceLogger_ItemsToLog";
			/// <summary>
			/// Holds the Id of the top entry at the last context switch. GetParentId uses it when
			/// the current stack is empty, and it is Guid.Empty if it was never set.
			/// </summary>
			private static readonly AsyncLocal<Guid> _parentContextId = new();

			/// <summary>
			/// The stack is immutable, so each asynchronous flow that captures the context keeps
			/// its own snapshot, and a push or pop in one flow replaces only that flow's value.
			/// </summary>
			private static readonly AsyncLocal<ImmutableStack<LogMetaItem>> _logMetaItems =
				new(OnLogMetaItemsChanged);

			#endregion

			#region Properties: Private

			private static ImmutableStack<LogMetaItem> LogMetaItems {
				get {
					var logMetaItems = _logMetaItems.Value;
					if (logMetaItems == null) {
						logMetaItems = ImmutableStack<LogMetaItem>.Empty;
						_logMetaItems.Value = logMetaItems;
					}
					return logMetaItems;
				}
				set {
					_logMetaItems.Value = value;
				}
			}

			#endregion

			#region Methods: Private

			private static void OnLogMetaItemsChanged(AsyncLocalValueChangedArgs<ImmutableStack<LogMetaItem>> args) {

				// Sets logging parent context
				if (args.ThreadContextChanged) {
					var logMetaItems = args.CurrentValue;
					// Switching to a null or empty stack keeps the previous parent Id rather than
					// clearing it.
					if (logMetaItems != null && !logMetaItems.IsEmpty) {
						_parentContextId.Value = logMetaItems.Peek().Id;
					}
				}
			}

			private static void Stop() {
				// This pops the top entry no matter which block is being disposed. On an empty
				// stack, ImmutableStack.Pop throws InvalidOperationException.
				LogMetaItems = LogMetaItems.Pop(out LogMetaItem item);
				Stopwatch stopwatch = item.Stopwatch;
				stopwatch.Stop();
				long duration = stopwatch.ElapsedMilliseconds;
				// Fast blocks return here before the data factory runs, so the factory's cost is
				// paid only for logged entries. For example, with a threshold of 200, a block
				// taking 150 ms logs nothing, while one taking 250 ms logs Duration 250.
				if (duration < _threshold) {
					return;
				}
				object data = GetLogData(item);
				Log.Info(new LogItem {
					Id = item.Id,
					ParentId = item.ParentId,
					Code = item.Code,
					Data = data,
					StartedOn = item.StartedOn,
					Duration = duration
				});
			}

			private static object GetLogData(LogMetaItem logMetaItem) {
				if (logMetaItem.DataFunction == null) {
					return null;
				}
				try {
					// A throwing factory doesn't prevent the entry from being logged; the
					// exception text is logged in an Error property instead.
					return logMetaItem.DataFunction();
				} catch (Exception exception) {
					return new { Error = exception.ToString() };
				}
			}

			private static void LogParentItems(ImmutableStack<LogMetaItem> value) {
				foreach (LogMetaItem item in value) {
					Log.Info(new LogItem {
						Id = item.Id,
						ParentId = item.ParentId,
						Code = item.Code
					});
				}
			}

			#endregion

			#region Methods: Public

			private static Guid GetParentId() {
				Guid parentId = _parentContextId.Value;
				if (!LogMetaItems.IsEmpty) {
					// The innermost open block in this flow takes precedence over the parent Id
					// recorded at a context switch.
					parentId = LogMetaItems.Peek().Id;
				}
				return parentId;
			}

			public static void Enqueue(string code, Func<object> dataFactory) {
				Guid parentId = GetParentId();
				Guid id = Guid.NewGuid();
				var logMetaItem = new LogMetaItem(id, parentId, code, DateTime.UtcNow, Stopwatch.StartNew(),
					dataFactory);
				LogMetaItems = LogMetaItems.Push(logMetaItem);
			}

			public void Dispose() {
				Stop();
			}

			#endregion
		}

		#endregion
	}

	#endregion
}
