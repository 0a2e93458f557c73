using System;
using System.Runtime.Serialization;
using System.Threading;
using DorraVex.Common;
using DorraVex.Core.Configuration;
using DorraVex.Core.DB;
using DorraVex.Core.Store;

namespace DorraVex.Core
{

	#region Class: SystemUserConnection

	/// <exclude/>
	/// <summary>
	/// Представляет подключение пользователя с правами администратора.
	/// </summary>
	[Serializable]
	public class SystemUserConnection : UserConnection
	{

		/// <summary>
		/// Part of the per-request key of each executor, between the session id and the query kind.
		/// </summary>
		private const string DBExecutorCacheKey = "_DBExecutor_";
		private SysUserInfo _currentUser;
		private readonly object _lockObject = new object();
		/// <summary>
		/// Unset options fall back to global application settings on every read.
		/// </summary>
		private Option<bool> _useLocalCacheInSystemUserConnection = Option<bool>.None;
		private Option<bool> _useLocalDataInSystemUserConnection = Option<bool>.None;

		private readonly ConcurrentDictionaryAdapter _applicationCache = new ConcurrentDictionaryAdapter();
		private readonly ConcurrentDictionaryAdapter _workspaceCache = new ConcurrentDictionaryAdapter();
		private readonly ConcurrentDictionaryAdapter _sessionCache = new ConcurrentDictionaryAdapter();
		private readonly ConcurrentDictionaryAdapter _sessionData = new ConcurrentDictionaryAdapter();
		private readonly ConcurrentDictionaryAdapter _requestData = new ConcurrentDictionaryAdapter();

		#region Constructors: Protected

		/// <summary>
		/// Initializes instance of <see cref="SystemUserConnection" /> from
		/// serialized stream.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> containing serialized data.</param>
		/// <param name="context">The <see cref="StreamingContext"/> containing serialization context.</param>
		protected SystemUserConnection(System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context)
			: base(info, context) {
		}

		#endregion

		#region Constructors: Public

		public SystemUserConnection(AppConnection appConnection)
			: base(appConnection) {
			// A fresh random session id per instance keeps its session-scoped caches and executor
			// keys apart from other connections.
			SessionId = "SystemUserConnection_" + Guid.NewGuid().ToString("N");
		}

		#endregion

		#region Properties: Internal

		/// <summary>
		///	<para>When true SystemUserConnection uses a new and more lightweight implementation of CacheStore (only in-memory).</para>
		/// </summary>
		internal bool UseLocalCacheInSystemUserConnection {
			get {
				return _useLocalCacheInSystemUserConnection.HasValue
					? _useLocalCacheInSystemUserConnection.Value
					: GlobalAppSettings.UseLocalCacheInSystemUserConnection;
			}
			set {
				_useLocalCacheInSystemUserConnection = Option<bool>.Some(value);
			}
		}

		/// <summary>
		///	<para>When true SystemUserConnection uses a new and more lightweight implementation of DataStore (only in-memory).</para>
		/// </summary>
		internal bool UseLocalDataInSystemUserConnection {
			get {
				return _useLocalDataInSystemUserConnection.HasValue
								? _useLocalDataInSystemUserConnection.Value
								: GlobalAppSettings.UseLocalDataInSystemUserConnection;
			}
			set {
				_useLocalDataInSystemUserConnection = Option<bool>.Some(value);
			}
		}

		#endregion

		#region Properties: Override Public

		/// <summary>
		/// Кэш приложения.
		/// </summary>
		public override ICacheStore ApplicationCache => UseLocalCacheInSystemUserConnection
			? _applicationCache
			: base.ApplicationCache;

		/// <summary>
		/// Все клиенты ОРМ данного приложения используют один экземпляр хранилища одной рабочей области.
		/// </summary>
		public override ICacheStore WorkspaceCache => UseLocalCacheInSystemUserConnection
			? _workspaceCache
			: base.WorkspaceCache;

		/// <summary>
		///	<para>Клиенты ОРМ данного приложения используют отдельные экземпляры хранилища для каждого идентификатора сессии.</para>
		/// </summary>
		public override ICacheStore SessionCache => UseLocalCacheInSystemUserConnection
			? _sessionCache
			: base.SessionCache;

		public override IDataStore SessionData => UseLocalDataInSystemUserConnection
			? _sessionData
			: base.SessionData;

		public override IDataStore RequestData => UseLocalDataInSystemUserConnection
			? _requestData
			: base.RequestData;

		#endregion

		#region Properties: Override Public

		/// <summary>
		/// Возвращает информацию о текущем пользователе.
		/// </summary>
		public override SysUserInfo CurrentUser {
			// A user whose Id column is not loaded is rebuilt as the system user with no time zone
			// and an empty client IP; a null user is returned as is.
			get {
				if (null != _currentUser) {
					if (!_currentUser.GetIsColumnValueLoaded("Id")) {
						InitializeCurrentSystemUser(null, string.Empty);
					}
				}
				return _currentUser;
			}
			internal set {
				_currentUser = value;
			}
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Создает или получает в случае каждого запроса DBExecutor и возвращает его.
		/// </summary>
		/// <param name="queryKind">вид запроса, используемый для классифкации DBExecutor по этому признаку.</param>
		/// <returns>DBExecutor</returns>
		private DBExecutor GetOrCreateExecutorFromRequestData(QueryKind queryKind)
		{
			// One executor per session and query kind; without multiple active result sets the
			// thread id is added, so each thread gets its own executor.
			string key = $"{SessionId}{DBExecutorCacheKey}{queryKind}";
			if (!DBEngine.AllowsMars) {
				key += Thread.CurrentThread.ManagedThreadId;
			}
			var executor = RequestData[key] as DBExecutor;
			if (executor == null) {
				// Double-checked so concurrent callers for the same key create only one executor.
				lock (_lockObject) {
					executor = RequestData[key] as DBExecutor;
					if (executor == null) {
						executor = (DBExecutor)Activator.CreateInstance(DBExecutorType, this, queryKind);
						RequestData[key] = executor;
					}
				}
			}
			// The connection is ensured on every call, including when the executor came from
			// request data.
			executor.EnsureDBConnection();
			if (GlobalAppSettings.EnableLongLivedDbConnectionsLogging) {
				DBExecutor.EnsuredExecutors.TryAdd(executor.GetHashCode(), (DateTime.Now, Environment.StackTrace));
			}
			return executor;
		}

		/// <summary>
		/// Builds the fixed system user and passes it to the security engine when one exists.
		/// </summary>
		private void InitializeCurrentSystemUser(TimeZoneInfo timeZone, string clientIP) {
			SysUserInfo currentSystemUser = (SysUserInfo)SystemEntitySchemaManager.FindInstanceByName("SysUserInfo")
					.CreateEntity(this);
			currentSystemUser.Id = new Guid("7F3B869F-34F3-4F20-AB4D-7480A5FDF647");
			currentSystemUser.ContactId = new Guid("410006E1-CA4E-4502-A9EC-E54D922D2C00");
			currentSystemUser.AccountId = new Guid("E308B781-3C5B-4ECB-89EF-5C1ED4DA488E");
			string timeZoneId = timeZone == null ? GetDefaultTimeZone(timeZone) : timeZone.Id;
			currentSystemUser.TimeZoneId = timeZoneId;
			currentSystemUser.Name = "Supervisor";
			currentSystemUser.ConnectionType = UserType.General;
			currentSystemUser.LoadColumnValue("ClientIP", clientIP);
			// The culture is set only when a non-empty default culture exists.
			if (GuidUtilities.IsNotEmpty(GeneralResourceStorage.DefCultureId)) {
				currentSystemUser.SysCultureId = GeneralResourceStorage.DefCultureId;
			}
			CurrentUser = currentSystemUser;
			if (null != DBSecurityEngine) {
				DBSecurityEngine.SetCurrentUserInfo(CurrentUser);
			}
		}

		internal override Type GetSecurityEngineType() {
			return typeof(SystemDBSecurityEngine);
		}

		#endregion

		#region Methods: Protected

		protected internal override void InitializeCurrentUser(string userName, TimeZoneInfo timeZone,
			string clientIP, string agent, bool needRegisterSessionStart = true) {
			// The database is pinged before the user is built; the user name, agent and session
			// flag are not used.
			DBExecutor.PingDB(this);
			InitializeCurrentSystemUser(timeZone, clientIP);
		}

		#endregion

		#region Methods: Public

		public override DBExecutor EnsureDBConnection(QueryKind queryKind) {
			// PostgreSQL uses the base executor handling instead of the per-request executors.
			if (null != DBEngine && DBEngine.DBEngineType == DBEngineType.PostgreSQL) {
				return base.EnsureDBConnection(queryKind);
			}
			// With query kinds turned off, every request shares the Default executor.
			if (!GlobalAppSettings.UseQueryKinds) {
				queryKind = QueryKind.Default;
			}
			return GetOrCreateExecutorFromRequestData(queryKind);
		}

		#endregion
	}

	#endregion

}
