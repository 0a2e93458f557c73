/*
 * Periodically logs database diagnostics: operations held open past an age threshold and the
 * connection pool's usage. StartDbConnectionMonitoring builds a monitor only when at least one of
 * three logging settings is on and runs its Start loop on a background task. Each pass waits one
 * interval, then rereads the settings and runs the matching log methods, until Stop clears the
 * shared flag.
 */
using DorraVex.Core.DB;
using DorraVex.Core.DI;
using Common.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;
using DorraVex.Common;

namespace DorraVex.Core.Diagnostics {

	internal class DbConnectionMonitor {

		#region Fields: Private

		private readonly TimeSpan _logFrequency;
		private readonly ILog _logger;
		
		private UserConnection _userConnection;
		#endregion

		#region Constructor: Public

		/// <summary>
		/// A zero or negative interval is rejected, since the loop waits this long between passes.
		/// </summary>
		public DbConnectionMonitor(TimeSpan logFrequency, ILog logger) {
			if (logFrequency <= TimeSpan.Zero) {
				throw new ArgumentOutOfRangeException(nameof(logFrequency));
			}
			_logFrequency = logFrequency;
			_logger = logger;
		}

		public DbConnectionMonitor(UserConnection userConnection, TimeSpan logFrequency, ILog logger) {
			_userConnection = userConnection;
			if (logFrequency <= TimeSpan.Zero) {
				throw new ArgumentOutOfRangeException(nameof(logFrequency));
			}
			_logFrequency = logFrequency;
			_logger = logger;
		}
		#endregion

		#region Properties: Private

		/// <summary>
		/// Resolves the container's SystemUserConnection on first use and caches it, so a monitor
		/// built without a connection defers that lookup to its first pool check.
		/// </summary>
		private UserConnection UserConnection => _userConnection ?? (_userConnection = CoreApiContainer.Resolve<SystemUserConnection>());

		private bool _enabled = true;
		#endregion

		#region Methods: Private

		private void LogDbConnectionPoolStatus() {
			if (UserConnection == null) {
				return;
			}
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				try {
					// Item1 is the busy count and Item2 the maximum pool size; a failure here is
					// logged and does not end the loop.
					var status = dbExecutor.GetConnectionPoolInfo();
					_logger.WarnFormat("DbConnectionPool info. Busy: {0} MaxPoolSize: {1}", status.Item1, status.Item2);
				} catch (Exception ex) {
					_logger.ErrorFormat("An error occurred while getting the DB connection pool status." +
						"Exception:\r\n{0}", ex, ex);
				}
			}
		}

		private void LogLongLivedDbConnections() {
			int longLivedAgeThreashold = GlobalAppSettings.LongLivedDbOperationAgeThresholdMinutes;
			// An entry is long-lived once its open time plus the threshold is before now: with a
			// threshold of 10 and an open time of 10:00, it is logged with its call stack on every
			// pass after 10:10.
			DBExecutor.OpenedConnections.Values.Where(ensuredExecutor =>
				ensuredExecutor.Item1.AddMinutes(longLivedAgeThreashold) <	DateTime.Now)
					.ForEach(longLivedExecutor =>
						_logger.WarnFormat("DbConnection opened on: {0}. CallStack:\r\n{1}", longLivedExecutor.Item1, longLivedExecutor.Item2)
					);
		}

		private void LogLongLivedDbExecutors() {
			int longLivedAgeThreashold = GlobalAppSettings.LongLivedDbOperationAgeThresholdMinutes;
			DBExecutor.EnsuredExecutors.Values.Where(ensuredExecutor =>
				ensuredExecutor.Item1.AddMinutes(longLivedAgeThreashold) <
				DateTime.Now).ForEach(longLivedExecutor =>
					_logger.WarnFormat("DbExecutor ensured on: {0}. CallStack:\r\n{1}", longLivedExecutor.Item1, longLivedExecutor.Item2)
					);
		}

		private void LogLongLivedDbTransactions() {
			int longLivedAgeThreashold = GlobalAppSettings.LongLivedDbOperationAgeThresholdMinutes;
			DBExecutor.OpenedTransactions.Values.Where(openedTransaction =>
				openedTransaction.Item1.AddMinutes(longLivedAgeThreashold) <
					DateTime.Now).ForEach(longLivedTransaction =>
				_logger.WarnFormat("DbTransaction opened on: {0}. CallStack:\r\n{1}", longLivedTransaction.Item1, longLivedTransaction.Item2)
				);
		}

		internal static DbConnectionMonitor StartDbConnectionMonitoring() {
			if (GlobalAppSettings.EnableLongLivedDbConnectionsLogging ||
				GlobalAppSettings.EnableLongLivedDbTransactionsLogging ||
				GlobalAppSettings.EnableDbConnectionPoolStatusLogging) {
				// A setting of 5 gives a five-minute wait; 0 or less makes the constructor throw.
				var loggingFrequency = TimeSpan.FromMinutes(GlobalAppSettings.LongLivedDbOperationLoggingFrequencyMinutes);
				var monitor = new DbConnectionMonitor(loggingFrequency, DbConnectionLog.Logger);
				// The loop is not awaited; the caller keeps the returned monitor to call Stop.
				Task.Run(async () => await monitor.Start());
				return monitor;
			}
			return null;
		}
		#endregion

		#region Methods: Public

		public async Task Start() {
			try {
				// The flag is only checked here, so a pass already waiting when Stop is called
				// still runs its logging once.
				while (_enabled) {
					await Task.Delay(_logFrequency);
					if (GlobalAppSettings.EnableLongLivedDbTransactionsLogging) {
						LogLongLivedDbTransactions();
					}
					if (GlobalAppSettings.EnableLongLivedDbConnectionsLogging) {
						LogLongLivedDbExecutors();
						LogLongLivedDbConnections();
					}
					if (GlobalAppSettings.EnableDbConnectionPoolStatusLogging) {
						LogDbConnectionPoolStatus();
					}
				}
			} catch (Exception ex) {
				// An exception escaping a pass ends the loop for good after being logged.
				_logger.Error("StartLoggingError", ex);
			}
		}

		public void Stop() {
			_enabled = false;
		}
		#endregion
	}
}
