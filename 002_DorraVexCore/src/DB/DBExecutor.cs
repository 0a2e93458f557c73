/*
 * Wraps one database connection and at most one open transaction for a user connection, and leaves
 * provider-specific work to subclasses through abstract methods: creating connections and
 * commands, converting parameters, and splitting SQL batches. Every query goes through the private
 * ExecuteCommandAsync. It builds a command bound to the lazily opened connection and the current
 * transaction, then passes it to a callback that wraps the provider call in retry logic from
 * RetryDBOperationFactory. Afterwards it copies output parameters back and writes optional SQL and
 * performance logs. Connection and transaction lifetimes are counted as nesting depths:
 * EnsureDBConnection and StartTransaction raise them, while Dispose, CommitTransaction and
 * RollbackTransaction lower or reset them. The connection strings, the per-QueryKind map and the
 * debug tracking dictionaries are static and shared by all instances.
 */
namespace DorraVex.Core.DB
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.Common;
	using System.Diagnostics;
	using System.Linq;
	using System.Security;
	using System.Threading;
	using System.Threading.Tasks;
	using DorraVex.Common;
	using DorraVex.Common.Json;
	using DorraVex.Common.Logging;
	using DorraVex.Core.PerfLogger;
	using global::Common.Logging;

	/// <summary>
	/// Members that change the connection, the transaction or the depth counters take _lock. Query
	/// execution itself does not take it, so commands run outside the lock on whatever connection
	/// and transaction are current when CreateCommand is called.
	/// </summary>
	public abstract class DBExecutor: IDisposable
	{
		/// <summary>
		/// Строка подключения к БД.
		/// </summary>
		public static string ConnectionString { get; set; }

		/// <summary>
		/// Строка подключения к БД-реплике.
		/// </summary>
		public static string ReplicaConnectionString { get; set; }

		#region Fields: Private

		/// <summary>
		/// Both handlers are kept in fields so that LoggingDataReaderDestroyed can detach the same
		/// delegate instances that GetDataReader attached.
		/// </summary>
		private readonly EventHandler<LoggingDataReaderEventArgs> _loggingDataReaderDestroyedHandler;
		private readonly EventHandler<LoggingDataReaderEventArgs> _loggingDataReaderRequestLogHandler;
		/// <summary>
		/// The single open transaction. CreateCommand attaches it to every new command, and Dispose
		/// closes the connection only while it is null.
		/// </summary>
		private DbTransaction _dbTransaction;
		private readonly object _lock = new object();
		/// <summary>
		/// Created on first use through PerfLogger. The log file name is fixed at that moment.
		/// </summary>
		private static IPerfLogger _perfLogger;
		/// <summary>
		/// Maps each QueryKind to a connection string. The ConnectionStrings getter refills it
		/// through InitConnectionStrings when it is null or empty.
		/// </summary>
		private static Dictionary<QueryKind, string> _connectionStrings;
		private DbConnection _dbConnection;
		/// <summary>
		/// Only written through the QueryKind property, so it keeps its default while
		/// GlobalAppSettings.UseQueryKinds is off.
		/// </summary>
		private QueryKind _queryKind;
		private readonly global::Common.Logging.ILog _log = LogManager.GetLogger(typeof(DBExecutor));
		private readonly global::Common.Logging.ILog _loggingDataReaderLog = LogManager.GetLogger(typeof(LoggingDataReader));

		/// <summary>
		/// Keyed by an executor's GetHashCode. Dispose removes the entry when the connection depth
		/// drops to zero and long-lived connection logging is enabled.
		/// </summary>
		private static ConcurrentDictionary<int, (DateTime DebugTimestamp, string StackTrace)> _ensuredExecutors;
		//debugging feature: used to find out when or from where the code opens a connection without closing it.
		private static ConcurrentDictionary<int, (DateTime DebugTimestamp, string StackTrace)> _openedConnections;
		//debugging feature: used to find out when or from where the code opens a transaction without closing it.
		private static ConcurrentDictionary<int, (DateTime DebugTimestamp, string StackTrace)> _openedTransactions;

		#endregion

		#region Constructors: Protected

		/// <summary>
		/// default(QueryKind) is the enum member whose value is zero.
		/// </summary>
		protected DBExecutor(UserConnection userConnection) : this(userConnection, default(QueryKind)) {}

		protected DBExecutor(UserConnection userConnection, QueryKind queryKind)
		{
			_userConnection = userConnection;
			QueryKind = queryKind;
			// The handlers are bound only if EnableSqlLog is already true at construction. Turning
			// the flag on later leaves them null for this instance, although GetDataReader will
			// still wrap readers.
			if (EnableSqlLog)
			{
				_loggingDataReaderDestroyedHandler = LoggingDataReaderDestroyed;
				_loggingDataReaderRequestLogHandler = LoggingDataReaderRequestLog;
			}
		}

		#endregion

		#region Abstract methods

		/// <summary>
		/// Must return an unopened connection. DBConnection sets its connection string and opens
		/// it, and the credential overload of PingDB uses it for a separate connection.
		/// </summary>
		protected abstract DbConnection NewConnection();

		protected abstract DbCommand NewCommand();

		protected abstract string BuildConnectionString(string userName, string password);

		/// <summary>
		/// Called before execution to fill the new command's parameters. The reverse conversion
		/// below runs only after a successful call, so output values flow back into the caller's
		/// collection.
		/// </summary>
		protected abstract void QueryParametersToDBParameters(QueryParameterCollection queryParameters, DbParameterCollection dbParameters);

		protected abstract void InitilizeConnectionAfterOpen(DbConnection dbConnection);

		protected abstract void DBParametersToQueryParameters(DbParameterCollection dbParameters, QueryParameterCollection queryParameters);

		/// <summary>
		/// InternalExecuteBatches runs each returned piece separately and skips null, empty or
		/// whitespace-only pieces.
		/// </summary>
		protected abstract IEnumerable<string> SplitBatches(string sqlText);

		/// <summary>
		/// The public ValidateBatches overload supplies a command created on the current connection
		/// and transaction.
		/// </summary>
		protected abstract bool ValidateBatches(DbCommand command, string sqlText, out string message);

		#endregion

		#region Properties: Private

		/// <summary>
		/// Таймаут выполнения любых запросов. Время в секундах после которого запрос считается залипшим и подлежит уничтожению.
		/// </summary>
		public int CommandTimeout { get; set; } = 500;

		/// <summary>
		/// Lazily creates the shared perf logger. Its file depends on GlobalAppSettings.IsLoader at
		/// first access.
		/// </summary>
		private static IPerfLogger PerfLogger => _perfLogger ?? (_perfLogger = new PerfLogger(LogFileName));

		private static string LogFileName => GlobalAppSettings.IsLoader ? "sqlLoader.log" : "sql.log";

		/// <summary>
		/// On read, a null or empty map is rebuilt from the static ConnectionString and
		/// ReplicaConnectionString. Assigning an empty dictionary through the setter therefore gets
		/// refilled on the next read.
		/// </summary>
		protected static Dictionary<QueryKind, string> ConnectionStrings
		{
			get
			{
				if (_connectionStrings.IsNullOrEmpty())
				{
					InitConnectionStrings();
				}
				return _connectionStrings;
			}
			set => _connectionStrings = value;
		}


		/// <summary>
		/// Creates the connection on first use, with the string for the current QueryKind. It
		/// reopens the connection whenever its state is not Open, and the open runs through
		/// RetryOnFailure. All of this holds _lock, so two callers cannot both create or open it.
		/// The connection string is set only when the connection is created, so changing QueryKind
		/// later does not affect an existing connection.
		/// </summary>
		protected DbConnection DBConnection
		{
			get
			{
				lock (_lock)
				{
					if (_dbConnection == null)
					{
						_dbConnection = NewConnection();
						_dbConnection.ConnectionString = GetConnectionString(QueryKind);
					}
					if (_dbConnection.State != ConnectionState.Open)
					{
						RetryOnFailure(() =>
						{
							_dbConnection.Open();

							if (GlobalAppSettings.EnableLongLivedDbConnectionsLogging)
							{
								// Records the opened connection with a timestamp and stack trace.
								// Dispose removes the entry when it closes the connection, so
								// leftover entries show where connections were opened and never
								// closed.
								OpenedConnections.TryAdd(_dbConnection.GetHashCode(), (DateTime.Now, Environment.StackTrace));
							}

							// Runs after every successful open, including reopens. It is inside
							// the action given to RetryOnFailure, so it is part of what gets
							// retried.
							InitilizeConnectionAfterOpen(_dbConnection);
						});
					}
				}
				return _dbConnection;
			}
		}

		protected QueryKind QueryKind
		{
			get => _queryKind;
			set
			{
				// With query kinds disabled, the assignment is ignored, so every executor keeps
				// the default kind and its connection string.
				if (GlobalAppSettings.UseQueryKinds)
				{
					_queryKind = value;
				}
			}
		}

		protected ILog Logger => _log;

		#endregion

		#region Properties: Internal

		/// <summary>
		/// Raised by StartTransaction when BeginTransaction throws. GetDataReader subscribes each
		/// wrapped LoggingDataReader to it, and LoggingDataReaderDestroyed unsubscribes it.
		/// </summary>
		internal event EventHandler<TransactionErrorEventArgs> TransactionStartError;

		internal class TransactionErrorEventArgs: EventArgs
		{
			public TransactionErrorEventArgs(Exception exception)
			{
				Exception = exception;
			}

			public Exception Exception { get; private set; }
		}

		/// <summary>
		/// LogQueryExecutingComplete writes a debug record only when elapsed milliseconds reach
		/// this value. At its default of 0, every logged query passes.
		/// </summary>
		internal static int SqlLogQueryTimeElapsedThreshold { get; set; }

		/// <summary>
		/// LoggingDataReaderDestroyed logs a reader only when its summed affected rows are strictly
		/// greater than this value.
		/// </summary>
		internal static int SqlLogRowsThreshold { get; set; }

		/// <summary>
		/// Each of these tracking maps is created on first access.
		/// </summary>
		protected internal static ConcurrentDictionary<int, (DateTime DebugTimestamp, string StackTrace)> EnsuredExecutors =>
			_ensuredExecutors ?? (_ensuredExecutors = new ConcurrentDictionary<int, (DateTime DebugTimestamp, string StackTrace)>());

		protected internal static ConcurrentDictionary<int, (DateTime DebugTimestamp, string StackTrace)> OpenedConnections =>
			_openedConnections ?? (_openedConnections = new ConcurrentDictionary<int, (DateTime DebugTimestamp, string StackTrace)>());

		protected internal static ConcurrentDictionary<int, (DateTime DebugTimestamp, string StackTrace)> OpenedTransactions =>
			_openedTransactions ?? (_openedTransactions = new ConcurrentDictionary<int, (DateTime DebugTimestamp, string StackTrace)>());

		/// <summary>
		/// Base defaults, which provider subclasses may override.
		/// </summary>
		protected internal virtual Version ServerVersion => new Version(0, 0, 0);

		protected internal virtual bool IsOffsetPagingFeatureEnabled => false;

		protected internal virtual bool UseDaylightSavingTimeSupport => false;

		#endregion

		#region Properties: Public

		public static int BinaryPackageSize { get; set; }

		public static string CurrentSchemaName { get; set; }

		// Indicates whether to log all queries run against the database.
		public static bool EnableSqlLog { get; set; }

		public static DBSectionCollection DBSessionSettings { get; set; }

		public static DBSectionCollection DBCommandSettings { get; set; }

		/// <summary>
		/// Nesting count for StartTransaction. Only the call that finds it at zero begins a
		/// DbTransaction, and commit or rollback act only when it is exactly 1.
		/// </summary>
		private int _transactionDepth;

		public int TransactionDepth => _transactionDepth;

		/// <summary>
		/// Raised by EnsureDBConnection and lowered by Dispose. When it reaches zero with no
		/// transaction open, the connection is closed and released.
		/// </summary>
		private int _connetionDepth;

		public int ConnetionDepth => _connetionDepth;

		private readonly UserConnection _userConnection;

		/// <summary>
		/// Пользовательское подключение.
		/// </summary>
		public UserConnection UserConnection
		{
			get
			{
				return _userConnection;
			}
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Disposes any parameter that implements IDisposable, then the command itself. A null
		/// command is ignored, so finally blocks may call this even when CreateCommand threw.
		/// </summary>
		private static void DisposeCommand(DbCommand command)
		{
			if (command == null)
			{
				return;
			}
			if (command.Parameters != null)
			{
				foreach (var parameter in command.Parameters)
				{
					var disposable = parameter as IDisposable;
					if (disposable != null)
					{
						disposable.Dispose();
					}
				}
			}
			command.Dispose();
		}

		/// <summary>
		/// Builds one anonymous object per parameter, holding the value, DbType and name, for log
		/// output. Binary parameters and byte[] values are replaced by a placeholder text, and
		/// values of parameters with Scale above zero are JSON-serialized. A null source yields an
		/// empty list, which LogQueryExecutingFailed uses to omit parameters.
		/// </summary>
		private static IEnumerable<object> ToLoggingParameters(DbParameterCollection source)
		{
			var results = new List<object>();
			if (source == null)
			{
				return results;
			}
			foreach (DbParameter parameter in source)
			{
				var value = parameter.Value;
				if (parameter.DbType == DbType.Binary || value is byte[])
				{
					value = "binary data";
				} else if (parameter.Scale > 0)
				{
						value = Json.Serialize(value);
				}
				results.Add(new {value, parameter.DbType, parameter.ParameterName});
			}
			return results;
		}

		/// <summary>
		/// Each call creates a fresh retry operation from the shared factory instance. The retry
		/// policy itself lives in that factory.
		/// </summary>
		private TResult RetryOnFailure<TResult>(Func<TResult> func)
		{
			return RetryDBOperationFactory.Instance.Create().Execute(func);
		}

		private Task<TResult> RetryOnFailureAsync<TResult>(Func<Task<TResult>> func)
		{
			return RetryDBOperationFactory.Instance.CreateAsync().ExecuteAsync(func);
		}

		private void RetryOnFailure(Action action)
		{
			RetryDBOperationFactory.Instance.Create().Execute(action);
		}
			
		/// <summary>
		/// DBConnection is read twice here. The first read may create and open the connection, and
		/// the second returns the same instance. The current transaction, or null when there is
		/// none, is attached so that commands issued after StartTransaction join it.
		/// </summary>
		private DbCommand CreateCommand()
		{
			var command = NewCommand();
			command.Connection = DBConnection;
			command.CommandTimeout = GetCommandTimeout(DBConnection);
			command.Transaction = _dbTransaction;
			return command;
		}

		/// <summary>
		/// Zero on either side means no timeout, and zero wins. Otherwise the larger value is used.
		/// For example, CommandTimeout 500 with a connection timeout of 15 gives 500, and
		/// CommandTimeout 10 with 30 gives 30.
		/// </summary>
		private int GetCommandTimeout(DbConnection dbConnection)
		{
			var connectionTimeout = dbConnection.ConnectionTimeout;
			if (CommandTimeout == 0 || connectionTimeout == 0)
			{
				return 0;
			}
			return Math.Max(CommandTimeout, connectionTimeout);
		}
		
		/// <summary>
		/// Logs when either failed-query logging or full SQL logging is on. With EnableSqlLog the
		/// full exception text and the parameters are written; otherwise only the exception message
		/// and an empty parameter list are written.
		/// </summary>
		private void LogQueryExecutingFailed(string sqlTextWithParametersAsValue, DbParameterCollection parameters, Exception exception)
		{
			if (GlobalAppSettings.FeatureLogFailedQueries || EnableSqlLog)
			{
				Logger.Warn(new
				{
					SqlText = sqlTextWithParametersAsValue,
					Exception = EnableSqlLog ? exception.ToString() : exception.Message,
					Parameters = ToLoggingParameters(EnableSqlLog ? parameters : null)
				});
			}
		}

		/// <summary>
		/// Writes a perf record only when perf SQL logging is enabled and the elapsed time is at
		/// least the threshold. For example, a threshold of 1000 skips a 999 ms query and logs a
		/// 1000 ms one. It reads the stopwatch while it is still running, before
		/// LogQueryExecutingComplete stops it.
		/// </summary>
		private void LogQueryWithContextPrincipalHash(string sqlText, DbParameterCollection parameters,
			Stopwatch watchQueryExecuting)
		{
			if (!GlobalAppSettings.FeatureEnablePerfSqlLog || watchQueryExecuting == null)
			{
				return;
			}
			var elapsedMilliseconds = watchQueryExecuting.ElapsedMilliseconds;
			if (GlobalAppSettings.PerfSqlLogTimeElapsedThreshold > elapsedMilliseconds)
			{
				return;
			}
			PerfLogger.Log(new {
					Time = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff"),
					PrincipalHashCode = Thread.CurrentPrincipal?.GetHashCode() ?? 0,
					ElapsedMilliseconds = elapsedMilliseconds,
					SqlText = sqlText,
					Parameters = ToLoggingParameters(parameters),
					Callstack = GlobalAppSettings.EnablePerfSqlLogWriteCallstack
						? Environment.StackTrace
						: "EnablePerfSqlLogWriteCallstack is disabled",
					MachineName = Environment.MachineName
				});
		}

		/// <summary>
		/// Stops the stopwatch only when EnableSqlLog is on. The threshold comparison is inclusive.
		/// </summary>
		private void LogQueryExecutingComplete(string sqlText, DbParameterCollection parameters,
			Stopwatch watchQueryExecuting)
		{
			if (EnableSqlLog && watchQueryExecuting != null)
			{
				watchQueryExecuting.Stop();
				var elapsedMilliseconds = watchQueryExecuting.ElapsedMilliseconds;
				if (SqlLogQueryTimeElapsedThreshold <= elapsedMilliseconds)
				{
					Logger.Debug(new
					{
						ElapsedMilliseconds = elapsedMilliseconds,
						SqlText = sqlText,
						Parameters = ToLoggingParameters(parameters),
						StackTrace = Environment.StackTrace
					});
				}
			}
		}

		/// <summary>
		/// Handles a LoggingDataReader's RequestLogging event by writing a record that also carries
		/// the reader's message.
		/// </summary>
		private void LoggingDataReaderRequestLog(object sender, LoggingDataReaderEventArgs args)
		{
			Logger.Debug(new ReaderRequestLogRecord(args));
		}

        /// <summary>
        /// IsSystemConnection is set only for system connections and otherwise stays null rather
        /// than false.
        /// </summary>
        private class ErrorLogRecord
        {
			public string Message { get; set; }
			public string StackTrace { get; set; }
			public bool? IsSystemConnection { get; set; }
        }

		/// <summary>
		/// A snapshot of a reader's event data for debug logging. Parameters pass through
		/// ToLoggingParameters, so binary values are replaced by the placeholder.
		/// </summary>
		private class ReaderLogRecord
		{
			public ReaderLogRecord(LoggingDataReaderEventArgs args)
			{
				RowsAffected = args.RowsAffected;
				StackTrace = args.StackTrace.ToString();
				Sql = args.DbCommand.CommandText;
				Parameters = ToLoggingParameters(args.Parameters);
				CreatedInThread = args.CreatedInThread;
			}

			public List<int> RowsAffected { get; private set; }

			public string StackTrace { get; private set; }

			public string Sql { get; private set; }

			public IEnumerable<object> Parameters { get; private set; }

			public int CreatedInThread { get; private set; }
		}

		private class ReaderRequestLogRecord: ReaderLogRecord
		{
			public ReaderRequestLogRecord(LoggingDataReaderEventArgs args) : base(args)
			{
				Message = args.Message;
			}

			public string Message { get; private set; }
		}

		/// <summary>
		/// Detaches the three subscriptions made by GetDataReader so the executor no longer
		/// references a finished reader. It then logs only when the reader's total affected rows
		/// exceed SqlLogRowsThreshold. For example, counts [3, 4] with a threshold of 5 sum to 7
		/// and are logged.
		/// </summary>
		private void LoggingDataReaderDestroyed(object sender, LoggingDataReaderEventArgs args)
		{
			var reader = (LoggingDataReader)sender;
			TransactionStartError -= reader.OnTransactionStartError;
			reader.Destroyed -= _loggingDataReaderDestroyedHandler;
			reader.RequestLogging -= _loggingDataReaderRequestLogHandler;
			if (args.RowsAffected.Sum() > SqlLogRowsThreshold)
			{
				_loggingDataReaderLog.Debug(new ReaderLogRecord(args));
			}
		}

		/// <summary>
		/// Runs the commit or rollback action, disposes the transaction, drops its debug entry and
		/// clears the field. It returns false without throwing when no transaction exists, and
		/// callers use that result to decide whether to reset the depth. If the action throws, the
		/// error is logged and rethrown, and the field keeps its value.
		/// </summary>
		private bool CloseTransaction(Action<DbTransaction> action)
		{
			if (_dbTransaction == null)
			{
				LogError("An attempt to close a non-existent transaction");
				return false;
			}
			try
			{
				action(_dbTransaction);
				_dbTransaction.Dispose();

				if (GlobalAppSettings.EnableLongLivedDbTransactionsLogging)
				{
					// The transaction object is the same one registered in BeginTransaction, so
					// its hash code matches the key added there.
					OpenedTransactions.TryRemove(_dbTransaction.GetHashCode(), out var debugInfo);
				}

				_dbTransaction = null;
			}
			catch (Exception e)
			{
				LogError(e.Message);
				throw;
			}
			return true;
		}

		/// <summary>
		/// Writes an error record with the current stack trace, and flags the record when this
		/// executor belongs to a SystemUserConnection.
		/// </summary>
		private void LogError(string message)
		{
			if (Logger.IsErrorEnabled)
			{
				var record = new ErrorLogRecord()
				{
					Message = message,
					StackTrace = Environment.StackTrace
				};

				if (UserConnection is SystemUserConnection)
				{
					record.IsSystemConnection = true;
				}
				Logger.ErrorObject(record);
			}
		}

		/// <summary>
		/// Shared body for both modes. When sync is true, it calls commandExecutionCallback
		/// directly without awaiting, so the returned task is already complete when ExecuteCommand
		/// unwraps it. When sync is false, it awaits commandExecutionCallbackAsync. The stopwatch
		/// starts before CreateCommand, so logged times include any connection opening. When
		/// FeatureHideDbExceptionDetails is on, failures are rethrown as a generic localized
		/// CommonDbException instead of the original exception.
		/// </summary>
		private async Task<TResult> ExecuteCommandAsync<TResult>(Func<DbCommand, TResult> commandExecutionCallback,
			Func<DbCommand, Task<TResult>> commandExecutionCallbackAsync,
			string sqlText, QueryParameterCollection queryParameters, CancellationToken cancellationToken, bool sync)
		{
			DbCommand command = null;
			var queryExecutingWatch = Stopwatch.StartNew();
			// A default registration lets the finally block dispose it safely when a failure
			// happens before Register is reached.
			var cancellationTokenRegistration = new CancellationTokenRegistration();
			try
			{
				command = CreateCommand();
				command.CommandText = sqlText;
				QueryParametersToDBParameters(queryParameters, command.Parameters);
				// While the call runs, cancelling the token calls command.Cancel on the executing
				// command.
				cancellationTokenRegistration = cancellationToken.Register(command.Cancel);
				TResult result;
				if (sync)
				{
					result = commandExecutionCallback(command);
				}
				else
				{
					result = await commandExecutionCallbackAsync(command).ConfigureAwait(false);
				}
				// Copies output parameter values back to the caller's collection only after a
				// successful call.
				DBParametersToQueryParameters(command.Parameters, queryParameters);
				LogQueryWithContextPrincipalHash(sqlText, command.Parameters, queryExecutingWatch);
				LogQueryExecutingComplete(sqlText, command.Parameters, queryExecutingWatch);
				return result;
			}
			catch (Exception exception)
			{
				// If CreateCommand failed, command is null and the parameter list logged is empty.
				LogQueryExecutingFailed(sqlText, command?.Parameters, exception);
				if (GlobalAppSettings.FeatureHideDbExceptionDetails)
				{
					throw new CommonDbException((string)new LocalizableString("DorraVex.Core", "DbExecutor.CommonDbOperationException"));
				}
				else
				{
					throw;
				}
			}
			finally
			{
				cancellationTokenRegistration.Dispose();
				DisposeCommand(command);
			}
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Maps every QueryKind to ConnectionString, except Replica, which gets
		/// ReplicaConnectionString when that is non-empty. The strings are copied at call time, so
		/// later changes to the static properties are not seen until the map is emptied or
		/// replaced.
		/// </summary>
		protected static void InitConnectionStrings()
		{
			_connectionStrings = new Dictionary<QueryKind, string>();
			foreach (QueryKind queryKind in Enum.GetValues(typeof(QueryKind)))
			{
				if (queryKind == QueryKind.Replica
					&& StringUtilities.IsNotNullOrEmpty(ReplicaConnectionString))
				{
					_connectionStrings[QueryKind.Replica] = ReplicaConnectionString;
				}
				else
				{
					_connectionStrings[queryKind] = ConnectionString;
				}
			}
		}

		/// <summary>
		/// Goes through DBConnection, so starting a transaction opens the connection if needed.
		/// With long-lived transaction logging on, it records the transaction for CloseTransaction
		/// to remove.
		/// </summary>
		protected virtual DbTransaction BeginTransaction(IsolationLevel isolationLevel)
		{
			var dbTransaction = DBConnection.BeginTransaction(isolationLevel);

			if (GlobalAppSettings.EnableLongLivedDbTransactionsLogging)
			{
				OpenedTransactions.TryAdd(dbTransaction.GetHashCode(), (DateTime.Now, Environment.StackTrace));
			}

			return dbTransaction;
		}

		/// <summary>
		/// Falls back to the static ConnectionString when the kind has no entry in the map.
		/// </summary>
		protected virtual string GetConnectionString(QueryKind kind)
		{
			return ConnectionStrings.TryGetValue(kind, out var serviceValue) ? serviceValue : ConnectionString;
		}

		/// <summary>
		/// Releases one level of use. Close passes true, which forces the connection depth to 1 and
		/// the transaction depth to 1 if a transaction is open, or to 0 otherwise, so that a
		/// single call rolls back any open transaction and closes the connection whatever the
		/// nesting. Dispose passes false and undoes only one EnsureDBConnection.
		/// </summary>
		protected void Dispose(bool disposing)
		{
			lock (_lock)
			{
				if (disposing)
				{
					_transactionDepth = _dbTransaction != null ? 1 : 0;
					_connetionDepth = 1;
				}
				// Example: after two EnsureDBConnection calls and one StartTransaction, the
				// connection depth is 2 and the transaction depth is 1. The first Dispose(false)
				// only lowers the connection depth to 1. The second finds both depths at 1, drops
				// the transaction depth to 0, rolls back the uncommitted transaction and then
				// closes the connection.
				if (_connetionDepth == _transactionDepth && _dbTransaction != null)
				{
					_transactionDepth -= 1;
					if (_transactionDepth == 0)
					{
						CloseTransaction(transaction =>
						{
							// Rollback is attempted only while the transaction still reports a
							// connection.
							if (transaction.Connection != null)
							{
								transaction.Rollback();
							}
						});
					}
				}
				_connetionDepth -= 1;
				if (_connetionDepth == 0)
				{
					if (GlobalAppSettings.EnableLongLivedDbConnectionsLogging)
					{
						EnsuredExecutors.TryRemove(GetHashCode(), out _);
					}

					// While a transaction is still set, the connection is kept open even at
					// connection depth zero.
					if (_dbTransaction == null && _dbConnection != null)
					{
						if (_dbConnection.State == ConnectionState.Open)
						{
							_dbConnection.Close();

							if (GlobalAppSettings.EnableLongLivedDbConnectionsLogging)
							{
								OpenedConnections.TryRemove(_dbConnection.GetHashCode(), out _);
							}
						}
						_dbConnection.Dispose();
						_dbConnection = null;
					}
				}
			}
		}
		#endregion

		#region Methods: Protected internal

		[Obsolete("7.12.3 | Method is not in use and will be removed in upcoming builds")]
		protected virtual TResult FailoverExecute<TResult>(DbCommand command, Func<CommandBehavior, TResult> func, CommandBehavior behavior)
		{
			// Binds the behavior into a parameterless call and forwards to the overload below.
			return FailoverExecute(command, () => func(behavior));
		}

		protected virtual TResult FailoverExecute<TResult>(DbCommand command, Func<TResult> func)
		{
			// The base version simply delegates to RetryOnFailure, and subclasses may override it
			// to use the command.
			return RetryOnFailure(func);
		}

		protected virtual Task<TResult> FailoverExecuteAsync<TResult>(DbCommand command, Func<Task<TResult>> func)
		{
			return RetryOnFailureAsync(func);
		}

		/// <summary>
		/// Runs the reader call with retry, then passes the result through GetDataReader for
		/// optional logging.
		/// </summary>
		protected virtual IDataReader FailoverExecuteReader(DbCommand command, Func<IDataReader> func)
		{
			var result = FailoverExecute(command, func);
			return GetDataReader(result, command);
		}

		protected virtual IDataReader FailoverExecuteReader(DbCommand command, Func<CommandBehavior, IDataReader> func, CommandBehavior behavior)
		{
			return FailoverExecuteReader(command, () => func(behavior));
		}

		protected virtual async Task<IDataReader> FailoverExecuteReaderAsync(DbCommand command, Func<Task<IDataReader>> func)
		{
			var result = await FailoverExecuteAsync(command, func).ConfigureAwait(false);
			return GetDataReader(result, command);
		}

		/// <summary>
		/// Without EnableSqlLog, the provider reader is returned unchanged. Otherwise it is wrapped
		/// in a LoggingDataReader, subscribed to this executor's handlers, and subscribed to
		/// TransactionStartError.
		/// </summary>
		protected IDataReader GetDataReader(IDataReader dataReader, DbCommand command)
		{
			if (!EnableSqlLog)
			{
				return dataReader;
			}
			var loggingDataReader = new LoggingDataReader(dataReader, command);
			loggingDataReader.Destroyed += _loggingDataReaderDestroyedHandler;
			loggingDataReader.RequestLogging += _loggingDataReaderRequestLogHandler;
			TransactionStartError += loggingDataReader.OnTransactionStartError;
			return loggingDataReader;
		}

		protected TResult ExecuteCommand<TResult>(Func<DbCommand, TResult> commandExecutionCallback, string sqlText, QueryParameterCollection queryParameters)
		{
			return ExecuteCommand(commandExecutionCallback, sqlText, queryParameters, CancellationToken.None);
		}

		protected async Task<TResult> ExecuteCommandAsync<TResult>(Func<DbCommand, Task<TResult>> commandExecutionCallback, string sqlText, QueryParameterCollection queryParameters)
		{
			return await ExecuteCommandAsync(commandExecutionCallback, sqlText, queryParameters, CancellationToken.None).ConfigureAwait(false);
		}

		/// <summary>
		/// Runs the shared path in sync mode. The task is complete on return, so GetResult does not
		/// wait, and it rethrows the original exception rather than an AggregateException.
		/// </summary>
		protected TResult ExecuteCommand<TResult>(Func<DbCommand, TResult> commandExecutionCallback, string sqlText, QueryParameterCollection queryParameters, CancellationToken cancellationToken)
		{
			var result = ExecuteCommandAsync(commandExecutionCallback, null, sqlText, queryParameters, cancellationToken, true);
			return result.GetAwaiter().GetResult();
		}

		protected Task<TResult> ExecuteCommandAsync<TResult>(Func<DbCommand, Task<TResult>> commandExecutionCallbackAsync,
			string sqlText, QueryParameterCollection queryParameters, CancellationToken cancellationToken)
		{
			return ExecuteCommandAsync(null, commandExecutionCallbackAsync, sqlText, queryParameters, cancellationToken, false);
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Only raises the depth, because the connection opens lazily on first use of DBConnection.
		/// Each call needs a matching Dispose.
		/// </summary>
		internal void EnsureDBConnection()
		{
			lock (_lock)
			{
				_connetionDepth++;
			}
		}

		/// <summary>
		/// Runs each non-blank batch in order as its own parameterless InternalExecute call. An
		/// exception stops the loop, and batches already run stay executed unless an enclosing
		/// transaction is rolled back.
		/// </summary>
		internal void InternalExecuteBatches(string sqlText)
		{
			var batches = SplitBatches(sqlText);
			foreach (var batch in batches)
			{
				if (string.IsNullOrWhiteSpace(batch)) continue;
				InternalExecute(batch);
			}
		}

		#endregion

		#region Methods: Protected internal

		/// <summary>
		/// ExecuteCommand disposes the command as soon as the callback returns, while the reader
		/// stays open and is owned by the caller.
		/// </summary>
		protected internal virtual IDataReader InternalExecuteReader(string sqlText, QueryParameterCollection queryParameters, CommandBehavior behavior, CancellationToken cancellationToken)
		{
			return ExecuteCommand(
					command => FailoverExecuteReader(command, command.ExecuteReader, behavior),
					sqlText, queryParameters, cancellationToken
				);
		}

		protected internal virtual async Task<IDataReader> InternalExecuteReaderAsync(string sqlText,
			QueryParameterCollection queryParameters, CommandBehavior behavior, CancellationToken cancellationToken)
		{
			// Passes the behavior into ExecuteReaderAsync inside the retry wrapper, and
			// FailoverExecuteReaderAsync then applies GetDataReader.
			return await ExecuteCommandAsync(async command =>
				await FailoverExecuteReaderAsync(command, async() => await command.ExecuteReaderAsync(behavior).ConfigureAwait(false)).ConfigureAwait(false),
				sqlText, queryParameters, cancellationToken).ConfigureAwait(false);
		}


		protected internal virtual IDataReader InternalExecuteReader(string sqlText)
		{
			return InternalExecuteReader(sqlText, null, CommandBehavior.Default, CancellationToken.None);
		}

		protected internal virtual async Task<IDataReader> InternalExecuteReaderAsync(string sqlText)
		{
			return await InternalExecuteReaderAsync(sqlText, null, CommandBehavior.Default, CancellationToken.None).ConfigureAwait(false);
		}

		protected internal virtual IDataReader InternalExecuteReader(string sqlText, CancellationToken cancellationToken)
		{
			return InternalExecuteReader(sqlText, null, CommandBehavior.Default, cancellationToken);
		}
		protected internal virtual async Task<IDataReader> InternalExecuteReaderAsync(string sqlText, CancellationToken cancellationToken)
		{
			return await InternalExecuteReaderAsync(sqlText, null, CommandBehavior.Default, cancellationToken).ConfigureAwait(false);
		}

		protected internal virtual IDataReader InternalExecuteReader(string sqlText, QueryParameterCollection queryParameters)
		{
			return InternalExecuteReader(sqlText, queryParameters, CommandBehavior.Default, CancellationToken.None);
		}

		protected internal virtual async Task<IDataReader> InternalExecuteReaderAsync(string sqlText, QueryParameterCollection queryParameters)
		{
			return await InternalExecuteReaderAsync(sqlText, queryParameters, CommandBehavior.Default, CancellationToken.None).ConfigureAwait(false);
		}

		protected internal virtual IDataReader InternalExecuteReader(string sqlText, QueryParameterCollection queryParameters, CancellationToken cancellationToken)
		{
			return InternalExecuteReader(sqlText, queryParameters, CommandBehavior.Default, cancellationToken);
		}

		protected internal virtual async Task<IDataReader> InternalExecuteReaderAsync(string sqlText, QueryParameterCollection queryParameters, CancellationToken cancellationToken)
		{
			return await InternalExecuteReaderAsync(sqlText, queryParameters, CommandBehavior.Default, cancellationToken).ConfigureAwait(false);
		}

		protected internal virtual IDataReader InternalExecuteReader(string sqlText, QueryParameterCollection queryParameters, CommandBehavior behavior)
		{
			return InternalExecuteReader(sqlText, queryParameters, behavior, CancellationToken.None);
		}

		protected internal virtual async Task<IDataReader> InternalExecuteReaderAsync(string sqlText, QueryParameterCollection queryParameters, CommandBehavior behavior)
		{
			return await InternalExecuteReaderAsync(sqlText, queryParameters, behavior, CancellationToken.None).ConfigureAwait(false);
		}

		protected internal virtual TResult InternalExecuteScalar<TResult>(string sqlText, QueryParameterCollection queryParameters)
		{
			// The raw scalar object is converted with DataTypeUtilities.ValueAsType only after
			// execution, parameter copy-back and logging have finished.
			return DataTypeUtilities.ValueAsType<TResult>(ExecuteCommand(command => FailoverExecute(command, command.ExecuteScalar), sqlText, queryParameters));
		}

		protected internal virtual async Task<TResult> InternalExecuteScalarAsync<TResult>(string sqlText, QueryParameterCollection queryParameters)
		{
			var result = await ExecuteCommandAsync(async command =>
				await FailoverExecuteAsync(command, command.ExecuteScalarAsync).ConfigureAwait(false),
				sqlText, queryParameters).ConfigureAwait(false);
			return DataTypeUtilities.ValueAsType<TResult>(result);
		}

		protected internal virtual TResult InternalExecuteScalar<TResult>(string sqlText)
		{
			return InternalExecuteScalar<TResult>(sqlText, null);
		}

		protected internal virtual async Task<TResult> InternalExecuteScalarAsync<TResult>(string sqlText)
		{
			return await InternalExecuteScalarAsync<TResult>(sqlText, null).ConfigureAwait(false);
		}

		protected internal virtual int InternalExecute(string sqlText, QueryParameterCollection queryParameters)
		{
			// Returns the provider's affected-rows count from ExecuteNonQuery.
			return ExecuteCommand(command => FailoverExecute(command, command.ExecuteNonQuery), sqlText, queryParameters);
		}

		protected internal virtual async Task<int> InternalExecuteAsync(string sqlText, QueryParameterCollection queryParameters)
		{
			return await ExecuteCommandAsync(async command => await FailoverExecuteAsync(command, command.ExecuteNonQueryAsync).ConfigureAwait(false),
				sqlText, queryParameters).ConfigureAwait(false);
		}

		protected internal virtual int InternalExecute(string sqlText)
		{
			return InternalExecute(sqlText, null);
		}

		protected internal virtual async Task<int> InternalExecuteAsync(string sqlText)
		{
			return await InternalExecuteAsync(sqlText, null).ConfigureAwait(false);
		}

		/// <summary>
		/// The base version reports (0, 0), and providers with pooling may override it.
		/// </summary>
		protected internal virtual (int Busy, int Free) GetConnectionPoolInfo()
		{
			return (0, 0);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Reading DBConnection opens the connection if needed. Any failure there becomes a
		/// SecurityException with a localized login-failure message and the original exception as
		/// its inner exception.
		/// </summary>
		public static bool PingDB(UserConnection userConnection)
		{
			using (DBExecutor dbexec = userConnection.EnsureDBConnection())
			{
				try
				{
					return dbexec.DBConnection.State == ConnectionState.Open;
				}
				catch (Exception e)
				{
					throw new SecurityException((string)new LocalizableString("DorraVex.Core", "UserConnection.Exception.Failed.Login"), e);
				}
			}
		}

		/// <summary>
		/// The executor is used only as a factory for the connection type and connection string
		/// format. A true result means the given credentials could open their own connection, and
		/// any failure becomes a SecurityException.
		/// </summary>
		public static bool PingDB(UserConnection userConnection, string userName, string password)
		{
			using (DBExecutor dbexec = userConnection.EnsureDBConnection())
			{
				try
				{
					// Opens a separate connection built from the given credentials and reads its
					// state.
					string connString = dbexec.BuildConnectionString(userName, password);
					using (DbConnection connection = dbexec.NewConnection())
					{
						connection.ConnectionString = connString;
						connection.Open();
						return connection.State == ConnectionState.Open;
					}
				}
				catch (Exception e)
				{
					throw new SecurityException((string)new LocalizableString("DorraVex.Core", "UserConnection.Exception.Failed.Login"), e);
				}
			}
		}

		public virtual void StartTransaction()
		{
			StartTransaction(IsolationLevel.ReadCommitted);
		}

		/// <summary>
		/// Only the outermost call begins a real transaction, and nested calls just raise the
		/// depth. A transaction still set while the depth is zero is rejected as a parallel
		/// transaction. If BeginTransaction fails, the depth is left unchanged, the error is
		/// logged, wrapped readers are notified through TransactionStartError, and the exception is
		/// rethrown.
		/// </summary>
		public void StartTransaction(IsolationLevel isolationLevel)
		{
			lock (_lock)
			{
				if (_transactionDepth == 0)
				{
					if (_dbTransaction != null)
					{
						throw new InvalidOperationException((string)new LocalizableString("DorraVex.Core", "DBExecutor.Exception.ParallelTransactionsNotSuported"));
					}
					try
					{
						_dbTransaction = BeginTransaction(isolationLevel);
					}
					catch (Exception e)
					{
						LogError(e.Message);
						TransactionStartError?.Invoke(this, new TransactionErrorEventArgs(e));
						throw;
					}
				}
				_transactionDepth++;
			}
		}

		/// <summary>
		/// Acts only when the depth is exactly 1. At any other depth it returns without committing
		/// or changing the depth, and a successful close resets the depth to 0.
		/// </summary>
		public virtual void CommitTransaction()
		{
			lock (_lock)
			{
				if (_transactionDepth != 1)
				{
					return;
				}
				if (CloseTransaction(dbTransaction => dbTransaction.Commit()))
				{
					_transactionDepth = 0;
				}
			}
		}

		/// <summary>
		/// Follows the same depth-1 rule as CommitTransaction, but rolls back instead of
		/// committing.
		/// </summary>
		public virtual void RollbackTransaction()
		{
			lock (_lock)
			{
				if (_transactionDepth != 1)
				{
					return;
				}
				if (CloseTransaction(dbTransaction => dbTransaction.Rollback()))
				{
					_transactionDepth = 0;
				}
			}
		}

		/// <summary>
		/// Each public SQL-text entry point throws SecurityException while DenySqlTextApiUsage is
		/// set. The Internal methods it forwards to skip this check, and the shorter overloads
		/// below all funnel into this one.
		/// </summary>
		[Obsolete("This method is obsolete. Use IDBReadableCommand.ExecuteReader instead.")]
		public virtual IDataReader ExecuteReader(string sqlText, QueryParameterCollection queryParameters, CommandBehavior behavior, CancellationToken cancellationToken)
		{
			if (GlobalAppSettings.DenySqlTextApiUsage)
			{
				throw new SecurityException(string.Format((string)new LocalizableString("DorraVex.Core", "SecurityException.UsageIsDenied"), "DBExecutor.ExecuteReader"));
			}
			return InternalExecuteReader(sqlText, queryParameters, behavior, cancellationToken);
		}

		[Obsolete("This method is obsolete. Use IDBReadableCommand.ExecuteReader instead.")]
		public virtual IDataReader ExecuteReader(string sqlText)
		{
			return ExecuteReader(sqlText, null, CommandBehavior.Default, CancellationToken.None);
		}

		[Obsolete("This method is obsolete. Use IDBReadableCommand.ExecuteReader instead.")]
		public virtual IDataReader ExecuteReader(string sqlText, CancellationToken cancellationToken)
		{
			return ExecuteReader(sqlText, null, CommandBehavior.Default, cancellationToken);
		}

		[Obsolete("This method is obsolete. Use IDBReadableCommand.ExecuteReader instead.")]
		public virtual IDataReader ExecuteReader(string sqlText, QueryParameterCollection queryParameters)
		{
			return ExecuteReader(sqlText, queryParameters, CommandBehavior.Default, CancellationToken.None);
		}

		[Obsolete("This method is obsolete. Use IDBReadableCommand.ExecuteReader instead.")]
		public virtual IDataReader ExecuteReader(string sqlText, QueryParameterCollection queryParameters, CancellationToken cancellationToken)
		{
			return ExecuteReader(sqlText, queryParameters, CommandBehavior.Default, cancellationToken);
		}

		[Obsolete("This method is obsolete. Use IDBReadableCommand.ExecuteReader instead.")]
		public virtual IDataReader ExecuteReader(string sqlText, QueryParameterCollection queryParameters, CommandBehavior behavior)
		{
			return ExecuteReader(sqlText, queryParameters, behavior, CancellationToken.None);
		}

		[Obsolete("This method is obsolete. Use IDBReadableCommand.ExecuteScalar instead.")]
		public virtual TResult ExecuteScalar<TResult>(string sqlText, QueryParameterCollection queryParameters)
		{
			if (GlobalAppSettings.DenySqlTextApiUsage)
			{
				throw new SecurityException(string.Format((string)new LocalizableString("DorraVex.Core", "SecurityException.UsageIsDenied"), "DBExecutor.ExecuteScalar"));
			}
			return InternalExecuteScalar<TResult>(sqlText, queryParameters);
		}

		[Obsolete("This method is obsolete. Use IDBReadableCommand.ExecuteScalar instead.")]
		public virtual TResult ExecuteScalar<TResult>(string sqlText)
		{
			return ExecuteScalar<TResult>(sqlText, null);
		}

		[Obsolete("This method is obsolete. Use IDBCommand.Execute instead.")]
		public virtual int Execute(string sqlText, QueryParameterCollection queryParameters)
		{
			if (GlobalAppSettings.DenySqlTextApiUsage)
			{
				throw new SecurityException(string.Format((string)new LocalizableString("DorraVex.Core", "SecurityException.UsageIsDenied"), "DBExecutor.Execute"));
			}
			return InternalExecute(sqlText, queryParameters);
		}

		[Obsolete("This method is obsolete. Use IDBCommand.Execute instead.")]
		public virtual int Execute(string sqlText)
		{
			return Execute(sqlText, null);
		}

		[Obsolete("This method is obsolete. Use IDBCommand.Execute instead.")]
		public void ExecuteBatches(string sqlText)
		{
			if (GlobalAppSettings.DenySqlTextApiUsage)
			{
				throw new SecurityException(string.Format((string)new LocalizableString("DorraVex.Core", "SecurityException.UsageIsDenied"), "DBExecutor.ExecuteBatches"));
			}
			InternalExecuteBatches(sqlText);
		}

		/// <summary>
		/// Creates a command on the current connection, opening it if needed, only to hand it to
		/// the provider validator, and always disposes it afterwards.
		/// </summary>
		public virtual bool ValidateBatches(string sqlText, out string message)
		{
			DbCommand command = null;
			try
			{
				command = CreateCommand();
				return ValidateBatches(command, sqlText, out message);
			}
			finally
			{
				DisposeCommand(command);
			}
		}

		/// <summary>
		/// Rejects null or empty names and runs the SQL injection check on the name before building
		/// the engine-specific SQL. Execution goes through InternalExecute, so DenySqlTextApiUsage
		/// does not block it.
		/// </summary>
		public virtual void RefreshMaterializedView(string viewName)
		{
			DorraVex.Common.ValidateUtilities.CheckArgumentNullOrEmpty(viewName, nameof(viewName));
			DorraVex.Core.DB.SqlQuerySecurity.SqlQuerySecurity.CheckSqlInjection(viewName);
			string sqlText = UserConnection.DBEngine.GetRefreshMaterializedViewSqlText(viewName);
			InternalExecute(sqlText);
		}

		/// <summary>
		/// Forces full release through Dispose(true), which rolls back any open transaction and
		/// closes the connection whatever the nesting.
		/// </summary>
		public void Close()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		#region Methods: Public interface

		/// <summary>
		/// Releases one EnsureDBConnection level only. Pair every EnsureDBConnection with one
		/// Dispose, or call Close to release everything at once.
		/// </summary>
		public void Dispose()
		{
			Dispose(false);
		}

		#endregion
	}
}
