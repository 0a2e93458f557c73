/*
 * Holds one user's database-facing state: the current user record, session stores and caches,
 * database executors per thread or per query kind, lazily created schema and value managers, the
 * record-rights security engine and cached system settings. Initialize reads the application
 * configuration into the security engine, the static executor settings, the DB engine and the type
 * converter, and it has to run before any query is built. The login path then loads the user row,
 * checks that the user is active and licensed, and records a SysUserSession row. System setting
 * values come from a dictionary shared at application level; when it has no answer, a database
 * query ordered by Position is run and matched against the user's administrative units. Session
 * end, termination and Close update SysUserSession, clear the session stores and close the
 * executors, while ISerializable carries only the session flags, the session id, the user row
 * table and the external-access flags.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security;
using System.Threading;
using DorraVex.Common;
using DorraVex.Core.Configuration;
using DorraVex.Core.DB;
using DorraVex.Core.DcmProcess;
using DorraVex.Core.DI;
using DorraVex.Core.Entities;
using DorraVex.Core.OperationLog;
using DorraVex.Core.Process;
using DorraVex.Core.Profiles;
using DorraVex.Core.Store;
using Newtonsoft.Json;
using Microsoft.Extensions.DependencyInjection;
using TimeZoneConverter;

namespace DorraVex.Core
{
	#region Class: UserConnection

	/// <summary>
	/// Represents the database connection of the user. Class instances are created when the application is started.
	/// </summary>
	[Serializable]
	public class UserConnection : IUserConnection, IDisposable, ISerializable
	{

		#region Constants: Private

		/// <summary>
		/// Default limit for entity schema name length; MaxEntitySchemaNameLength keeps it when the
		/// configuration gives 0 or no DB settings are loaded yet.
		/// </summary>
		private const int MaxEntitySchemaNameDefLength = 30;
		/// <summary>
		/// SessionData key for the UTC time of the last logged-in check, so the one-minute throttle
		/// in CheckIsCurrentUserLoggedIn is shared by every instance of the same session.
		/// </summary>
		private const string LastIsCurrentUserLoggedInCheckingTimeKey = "CheckingTime";
		/// <summary>
		/// SessionData key marking that this session already wrote its SysUserSession row; session
		/// start, session end and termination all check it first.
		/// </summary>
		private const string IsSessionStartLoggedKey = "IsSessionStartLogged";

		#endregion

		#region Constants: Protected

		protected const string SysSettingsTableName = "SysSettings";
		protected const string SysSettingsValueTableName = "SysSettingsValue";
		protected const string SysAdminUnitTableName = "SysAdminUnit";
		protected const string SysSettingsIdColumnName = "Id";
		protected const string SysSettingsCodeColumnName = "Code";
		protected const string SysSettingsIsCacheableColumnName = "IsCacheable";
		protected const string SysSettingsValueSysAdminUnitIdColumnName = "SysAdminUnitId";
		protected const string SysSettingsValueSysSettingsIdColumnName = "SysSettingsId";
		protected const string SysSettingsValueTypeNameColumnName = "ValueTypeName";
		protected const string SysSettingsValuePositionColumnName = "Position";
		/// <summary>
		/// Value columns follow the pattern of a base DB type name plus "Value", such as
		/// "TextValue" or "IntegerValue"; GetCurrentSettingsValue builds these names at run time,
		/// so they must stay in step with these constants.
		/// </summary>
		protected const string SysSettingsValueTextValueColumnName = "TextValue";
		protected const string SysSettingsValueIntegerValueColumnName = "IntegerValue";
		protected const string SysSettingsValueFloatValueColumnName = "FloatValue";
		protected const string SysSettingsValueBooleanValueColumnName = "BooleanValue";
		protected const string SysSettingsValueDateTimeValueColumnName = "DateTimeValue";
		protected const string SysSettingsValueGuidValueColumnName = "GuidValue";
		protected const string SysSettingsValueBinaryValueColumnName = "BinaryValue";
		protected const string SysAdminUnitIdColumnName = "Id";
		protected const string SysAdminUnitSysAdminUnitTypeValueColumnName = "SysAdminUnitTypeValue";
		protected const string SysAdminUnitInRoleTableName = "SysAdminUnitInRole";
		protected const string SysAdminUnitInRoleSysAdminUnitRoleIdColumnName = "SysAdminUnitRoleId";
		protected const string SysAdminUnitInRoleSysAdminUnitIdColumnName = "SysAdminUnitId";

		#endregion

		#region Fields: Private

		/// <summary>
		/// Guards creation of executors in both executor maps, so two threads never create separate
		/// executors for the same key.
		/// </summary>
		private readonly object _lock = new object();
		/// <summary>
		/// Serializes the swap between the regular and the system security engine done by
		/// CreateSystemSecurityContext and by the disposable it returns.
		/// </summary>
		private readonly object _dbSecurityEngineLock = new object();
		/// <summary>
		/// Engine installed by CreateSystemSecurityContext; InternalInitializeDBSecurityEngine
		/// initializes it only when FeatureDisableAdminRightsInScriptTask is on, which is the only
		/// case in which it is swapped in.
		/// </summary>
		private readonly DBSecurityEngine _systemDbSecurityEngine = new SystemDBSecurityEngine();
		/// <summary>
		/// Holds the regular engine while the system engine is active, so the restoring disposable
		/// can put it back.
		/// </summary>
		private DBSecurityEngine _currentDbSecurityEngine;
		private readonly IStoreProvider _storeProvider;
		/// <summary>
		/// Record-right conditions cached for this connection's lifetime when
		/// FeatureDisableAdminRightsInScriptTask is off. Read conditions are keyed by owner, schema
		/// name and alias; edit and delete conditions are keyed by schema name only. No entry is
		/// removed here.
		/// </summary>
		private readonly ConcurrentDictionary<string, QueryCondition> _readRecordRightConditions =
				new ConcurrentDictionary<string, QueryCondition>();
		private readonly ConcurrentDictionary<string, QueryCondition> _editRecordRightConditions =
			new ConcurrentDictionary<string, QueryCondition>();
		private readonly ConcurrentDictionary<string, QueryCondition> _deleteRecordRightConditions =
			new ConcurrentDictionary<string, QueryCondition>();
		private readonly object _settingsValueSelectLocker = new object();
		private readonly object _userSessionLocker = new object();
		/// <summary>
		/// One executor per QueryKind, shared by all threads; it is used when the DB engine allows
		/// multiple active result sets, and it is read and filled under _lock.
		/// </summary>
		private readonly Dictionary<QueryKind, DBExecutor> _dbExecutors =
			new Dictionary<QueryKind, DBExecutor>();
		/// <summary>
		/// Executors keyed by the query kind name followed by the managed thread id; they are used
		/// when the DB engine does not allow multiple active result sets, so each thread gets its
		/// own connection per kind.
		/// </summary>
		private readonly ConcurrentDictionary<string, DBExecutor> _dbExecutorsByThreadId =
			new ConcurrentDictionary<string, DBExecutor>();
		/// <summary>
		/// Single-row table of the current user's data read at login; it is serialized and is the
		/// source RestoreCurrentUserInfo loads CurrentUser from.
		/// </summary>
		private DataTable _currentUserDataTable;
		private ISessionStores _sessionStores;
		private ScopedServiceProvider _serviceProvider;
		/// <summary>
		/// Culture built from the user's DateTimeFormatCode and kept after the first non-empty
		/// code.
		/// </summary>
		private CultureInfo _dateTimeFormat;
		private Func<DBExecutor> _dbExecutorFactory;
		private ManagerProvider _appManagerProvider;
		private AppConnection _appConnection;
		private ManagerProvider _userManagerProvider;
		private EntitySchemaManager _entitySchemaManager;
		private SystemEntitySchemaManager _systemEntitySchemaManager;
		private DataValueTypeManager _dataValueTypeManager;
		private SystemValueManager _systemValueManager;
		private ProcessSchemaManager _processSchemaManager;
		private ProcessUserTaskSchemaManager _processUserTaskSchemaManager;
		private ImageListSchemaManager _imageListSchemaManager;
		private ValueListSchemaManager _valueListSchemaManager;
		private ClientUnitSchemaManager _clientUnitSchemaManager;
		private SourceCodeSchemaManager _sourceCodeSchemaManager;
		private IProcessEngine _processEngine;
		/// <summary>
		/// Lets ProfileManager build its instance only once.
		/// </summary>
		private bool _isProfileManagerInitialized;
		private ProfileManager _profileManager;
		private DBSecurityEngine _dbSecurityEngine;
		private Type _dbExecutorType;
		private DBMetaEngine _dbMetaEngine;
		private DBMetaScript _dbMetaScript;
		private bool _disposed;
		/// <summary>
		/// With _maxEntitySchemaNameLength, keeps the limit after the first read, whatever the
		/// configuration says later.
		/// </summary>
		private bool _isMaxEntitySchemaNameLengthInitialized;
		private int _maxEntitySchemaNameLength = MaxEntitySchemaNameDefLength;
		/// <summary>
		/// Set through SetForceUseTimeZone; when true, the zone passed at login replaces the stored
		/// user zone instead of serving only as a fallback.
		/// </summary>
		private bool _forceUseTimeZone;
		/// <summary>
		/// Guid.Empty here means "not loaded yet" for RootAdminUnitGroupId.
		/// </summary>
		private Guid _rootAdminUnitGroupId;
		private Guid _rootSSPAdminUnitGroupId = Guid.Empty;
		/// <summary>
		/// A separate flag is needed because the SSP root group id may stay Guid.Empty, so the
		/// value alone could not mark "not loaded".
		/// </summary>
		private bool _isRootSSPAdminUnitGroupIdInitialized;
		/// <summary>
		/// Set only when the session-state mode was actually found in the configuration, or
		/// restored by deserialization.
		/// </summary>
		private bool _isIsSessionStateModeInProcInitialized;
		private bool _isSessionStateModeInProc;
		/// <summary>
		/// Makes Maintainer read its system setting once.
		/// </summary>
		private bool _isMaintainerInitialized;
		private string _maintainer;
		/// <summary>
		/// Only the internal SchemaNamePrefix setter sets this flag, so until then every read of
		/// SchemaNamePrefix queries the setting again.
		/// </summary>
		private bool _isSchemaNamePrefixInitialized;
		private string _schemaNamePrefix;
		private LicHelper _licHelper;

		#endregion

		#region Constructors: Protected

		/// <summary>
		/// Deserialization constructor that pairs with GetObjectData. It restores the session-state
		/// flags, the session id and the user row table, but neither CurrentUser nor the app
		/// connection; RestoreCurrentUserInfo or AuthenticatedInitialize rebuilds CurrentUser from
		/// the table. Stores and condition caches start empty.
		/// </summary>
		protected UserConnection(SerializationInfo info, StreamingContext context)
		{
			_readRecordRightConditions = new ConcurrentDictionary<string, QueryCondition>();
			_editRecordRightConditions = new ConcurrentDictionary<string, QueryCondition>();
			_deleteRecordRightConditions = new ConcurrentDictionary<string, QueryCondition>();
			_isIsSessionStateModeInProcInitialized = info.GetBoolean("IsSessionStateModeInProcInitialized");
			_isSessionStateModeInProc = info.GetBoolean("IsSessionStateModeInProc");
			SessionId = info.GetString("SessionId");
			_currentUserDataTable = (DataTable)info.GetValue("CurrentUser", typeof(DataTable));
			_storeProvider = CreateStoreProvider();
			_sessionStores = new SessionStores();
			// GetObjectData writes the external-access entries only when
			// FeatureExternalAccessRestrictions is on, and SerializationInfo.GetValue throws for
			// an absent name, so these entries are read by walking whatever entries exist.
			SerializationInfoEnumerator classEnumerator = info.GetEnumerator();
			while (classEnumerator.MoveNext()) {
				SerializationEntry item = classEnumerator.Current;
				switch (item.Name) {
					case "ExternalAccessId":
						// GetObjectData stores a Guid, and parsing its string form gives the same
						// Guid back.
						ExternalAccessId = Guid.Parse(item.Value.ToString());
						break;
					case "IsDataIsolationEnabled":
						IsDataIsolationEnabled = (bool)item.Value;
						break;
					case "IsSystemOperationsRestricted":
						IsSystemOperationsRestricted = (bool)item.Value;
						break;
				}
			}
		}

		#endregion

		#region Constructors: Internal

		/// <summary>
		/// An app connection is required, and the store provider may be injected. The user-level
		/// manager provider is created here and bound to this connection, so the lazy path in
		/// UserManagerProvider runs only for deserialized instances.
		/// </summary>
		internal UserConnection(AppConnection appConnection, IStoreProvider storeProvider) {
			if (appConnection == null) {
				throw new ArgumentNullException(nameof(appConnection));
			}
			_appConnection = appConnection;
			_storeProvider = storeProvider;
			_sessionStores = new SessionStores();
			_userManagerProvider = new ManagerProvider(appConnection) {
				UserConnection = this
			};
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Uses the default bucketed store provider; Initialize still has to run, directly or
		/// through the AppConnection setter, before any query.
		/// </summary>
		public UserConnection(AppConnection appConnection)
			: this(appConnection, CreateStoreProvider()) {
		}

		#endregion

		#region Properties: Private

		/// <summary>
		/// On the first read the session value is seeded with the current time, so the first check
		/// made in a session sees a difference of about zero.
		/// </summary>
		private DateTime LastIsCurrentUserLoggedInCheckingTime {
			get {
				var value = SessionData[LastIsCurrentUserLoggedInCheckingTimeKey];
				if (value == null) {
					var now = DateTime.UtcNow;
					SessionData[LastIsCurrentUserLoggedInCheckingTimeKey] = now;
					return now;
				}
				return (DateTime)value;
			}
			set => SessionData[LastIsCurrentUserLoggedInCheckingTimeKey] = value;
		}

		/// <summary>
		/// Lives in SessionData rather than in a field, so every connection of the same session
		/// sees it; an absent key reads as false.
		/// </summary>
		private bool IsSessionStartRegistered {
			get => SessionData.GetValue<bool>(IsSessionStartLoggedKey, false);
			set => SessionData[IsSessionStartLoggedKey] = value;
		}

		/// <summary>
		/// Returns null when no culture is cached and the user has no DateTimeFormatCode, and
		/// SetCurrentUserCulture then keeps the user's own culture. Once a culture is cached, later
		/// changes to the code are ignored; an unknown culture name makes
		/// CultureInfo.GetCultureInfo throw.
		/// </summary>
		private CultureInfo DateTimeFormat
		{
			get
			{
				string code = CurrentUser.DateTimeFormatCode;
				if (_dateTimeFormat == null && code.IsNullOrEmpty()) {
					return null;
				}
				return _dateTimeFormat ?? (_dateTimeFormat = CultureInfo.GetCultureInfo(code));
			}
		}

	    /// <summary>
	    /// Part of the session cache key; reading it requires CurrentUser to be set.
	    /// </summary>
	    private string UserKey => CurrentUser.Name;

		#endregion

		#region Properties: Protected

		/// <summary>
		/// Set by Initialize; the meta engine, meta script, executor and security-engine type
		/// lookups all read it, so they fail before Initialize has run.
		/// </summary>
		protected DBConfigurationSectionGroup DBSettings { get; set; }

		/// <summary>
		/// Key-value collection containing cached system settings.
		/// </summary>
		[DorraVexObsolete("7.13.0")]
		internal ConcurrentDictionary<string, KeyValuePair<Guid, object>[]> CurrentAllCacheableSysSettingsValues {
			// Application-level dictionary from setting code to (admin unit id, value) pairs in
			// Position order; the as cast makes it read null when the entry is absent. Writers
			// take it, change it and assign it back, so the cache store records the change.
			get => (CacheStoreUtilities.WithLocalCaching(ApplicationCache)[@"AllCacheableSysSettingsValues"] as ConcurrentDictionary<string, KeyValuePair<Guid, object>[]>);
			set => CacheStoreUtilities.SetOrRemoveValue(CacheStoreUtilities.WithLocalCaching(ApplicationCache), @"AllCacheableSysSettingsValues", value);
		}

		internal Func<DBExecutor> DbExecutorFactory
		{
			// The default factory builds a new executor on each call and opens it at once, outside
			// both executor maps, so the caller owns it.
			get { return _dbExecutorFactory ?? (_dbExecutorFactory = InternalCreateDbExecutor); }
			set {_dbExecutorFactory = value;}
		}

		#endregion

		#region Properties: Internal

		/// <summary>
		/// General root administrative group identifier.
		/// </summary>
		internal Guid GeneralRootAdminUnitGroupId => new Guid("A29A3BA5-4B0D-DE11-9A51-005056C00008");
		
		/// <summary>
		/// Gets or sets value, indicating if data access from external access is isolated into a single contact.
		/// </summary>
		internal bool IsDataIsolationEnabled { get; set; }

		// Service provider
		internal IServiceProvider RequestServices {
			// The getter creates an empty scoped provider on first use; the setter always wraps
			// the given provider in a new ScopedServiceProvider.
			get { return _serviceProvider ?? (_serviceProvider = new ScopedServiceProvider()); }
			set {_serviceProvider = new ScopedServiceProvider(value);}
		}
		
		#endregion
		
		#region Properties: Public

		/// <summary>
		/// A nonzero configured value replaces the default, and the result is cached even when
		/// DBSettings was still null, so reading this before Initialize keeps 30 for the instance's
		/// lifetime. Example: a configured 0 gives 30, a configured 128 gives 128.
		/// </summary>
		public int MaxEntitySchemaNameLength {
			get {
				if (_isMaxEntitySchemaNameLengthInitialized) {
					return _maxEntitySchemaNameLength;
				}
				int maxEntitySchemaNameLength = DBSettings?.GeneralSection.MaxEntitySchemaNameLength ?? 0;
				if (maxEntitySchemaNameLength != 0) {
					_maxEntitySchemaNameLength = maxEntitySchemaNameLength;
				}
				_isMaxEntitySchemaNameLengthInitialized = true;
				return _maxEntitySchemaNameLength;
			}
		}

		/// <summary>
		/// Represents an application-level resource manager.
		/// </summary>
		public virtual ManagerProvider AppManagerProvider => _appManagerProvider ?? (_appManagerProvider = _appConnection.AppManagerProvider);

		/// <summary>
		/// Represents the resource manager at the application level.
		/// </summary>
		public AppConnection AppConnection {
			get => _appConnection;
			set {
				// Assigning a connection reruns Initialize with its settings, rebuilding the
				// security engine, the executor settings, the DB engine, the type converter and
				// the retry factory.
				_appConnection = value;
				Initialize();
			}
		}

		/// <summary>
		/// Resource manager.
		/// </summary>
		public ManagerProvider UserManagerProvider {
			// Reached only when the constructor did not create the provider, as after
			// deserialization.
			get {
				if (_userManagerProvider != null) {
					return _userManagerProvider;
				}
				_userManagerProvider = new ManagerProvider(_appConnection) {
					UserConnection = this
				};
				return _userManagerProvider;
			}
		}

		/// <summary>
		/// Comes from the app connection; GetSchemaManager refuses to work while it is null.
		/// </summary>
		public SysWorkspace Workspace => AppConnection.Workspace;

		/// <summary>
		/// Represents the manager who works with schemes of entities.
		/// </summary>
		public virtual EntitySchemaManager EntitySchemaManager {
			get {
				// With the feature flag on, the manager is fetched once and kept until
				// RefreshSchemaManagersItems clears it; with it off, every access asks the
				// workspace again.
				if (GlobalAppSettings.FeatureUseCachedEntitySchemaManager) {
					return _entitySchemaManager ?? (_entitySchemaManager = (EntitySchemaManager)GetSchemaManager("EntitySchemaManager"));
				}
				return (EntitySchemaManager)GetSchemaManager("EntitySchemaManager");
			}
			protected internal set => _entitySchemaManager = value;
		}

		/// <summary>
		/// The <see cref="SystemEntitySchemaManager" /> instance.
		/// </summary>
		public SystemEntitySchemaManager SystemEntitySchemaManager {
            // Fetched from the workspace once and kept; only the internal setter replaces it.
            get => _systemEntitySchemaManager ?? (_systemEntitySchemaManager = (SystemEntitySchemaManager)GetSchemaManager("SystemEntitySchemaManager"));
			internal set => _systemEntitySchemaManager = value;
		}

		/// <summary>
		/// Represents a data type manager.
		/// </summary>
		public DataValueTypeManager DataValueTypeManager {
			// Taken from the application-level manager provider rather than from the workspace,
			// and kept after the first access.
			get => _dataValueTypeManager ?? (_dataValueTypeManager = (DataValueTypeManager)AppManagerProvider.GetManager("DataValueTypeManager"));
			internal set => _dataValueTypeManager = value;
		}

		/// <summary>
		/// Represents system values manager.
		/// </summary>
		public SystemValueManager SystemValueManager {
			get => _systemValueManager ?? (_systemValueManager = (SystemValueManager)AppManagerProvider.GetManager("SystemValueManager"));
			internal set => _systemValueManager = value;
		}

		/// <summary>
		/// Represents the manager who works with schemes of business processes.
		/// </summary>
		public ProcessSchemaManager ProcessSchemaManager {
			// Returns the assigned field when one was set; otherwise it asks the workspace on
			// every access, because the fetched manager is not stored.
			get => _processSchemaManager ?? (ProcessSchemaManager)GetSchemaManager("ProcessSchemaManager");
			internal set => _processSchemaManager = value;
		}

		/// <summary>
		/// Represents the manager of schemes of processes of case management cases.
		/// </summary>
		public DcmSchemaManager DcmSchemaManager => (DcmSchemaManager)GetSchemaManager("DcmSchemaManager");

		/// <summary>
		/// Represents the manager who works with task schemes of business processes.
		/// </summary>
		public ProcessUserTaskSchemaManager ProcessUserTaskSchemaManager {
			get {
				// Cached only with the feature flag on; RefreshSchemaManagersItems does not clear
				// this field.
				if (GlobalAppSettings.FeatureUseCachedProcessUserTaskSchemaManager) {
					return _processUserTaskSchemaManager ?? (_processUserTaskSchemaManager = (ProcessUserTaskSchemaManager)GetSchemaManager("ProcessUserTaskSchemaManager"));
				}
				return (ProcessUserTaskSchemaManager)GetSchemaManager("ProcessUserTaskSchemaManager");
			}
			internal set => _processUserTaskSchemaManager = value;
		}

		/// <summary>
		/// Represents the manager who works with schemes of image lists.
		/// </summary>
		public ImageListSchemaManager ImageListSchemaManager => _imageListSchemaManager ?? (_imageListSchemaManager = (ImageListSchemaManager)GetSchemaManager("ImageListSchemaManager"));

		/// <summary>
		/// Represents the manager of value list schemes.
		/// </summary>
		public ValueListSchemaManager ValueListSchemaManager => _valueListSchemaManager ?? (_valueListSchemaManager = (ValueListSchemaManager)GetSchemaManager("ValueListSchemaManager"));

		/// <summary>
		/// Represents the client resource manager schemes.
		/// </summary>
		public ClientUnitSchemaManager ClientUnitSchemaManager {
			get {
				// Cached only with the flag on; RefreshSchemaManagersItems clears it.
				if (GlobalAppSettings.UseCachedClientUnitSchemaManager) {
					return _clientUnitSchemaManager ?? (_clientUnitSchemaManager = (ClientUnitSchemaManager)GetSchemaManager("ClientUnitSchemaManager"));
				}
				return (ClientUnitSchemaManager)GetSchemaManager("ClientUnitSchemaManager");
			}
		}

		/// <summary>
		/// Represents a manager of schemes of source code.
		/// </summary>
		public SourceCodeSchemaManager SourceCodeSchemaManager {
			get {
				// Cached only with the flag on; RefreshSchemaManagersItems clears it.
				if (GlobalAppSettings.FeatureUseCachedSourceCodeSchemaManager) {
					return _sourceCodeSchemaManager ?? (_sourceCodeSchemaManager = (SourceCodeSchemaManager)GetSchemaManager("SourceCodeSchemaManager"));
				}
				return (SourceCodeSchemaManager)GetSchemaManager("SourceCodeSchemaManager");
			}
		}

		/// <summary>
		/// Represents an object for working with a business process engine.
		/// </summary>
		public IProcessEngine ProcessEngine {
			// Resolved from RequestServices and initialized with this connection on first access,
			// then kept.
			get => _processEngine ?? (_processEngine = GetProcessEngine());
			internal set => _processEngine = value;
		}

		/// <summary>
		/// Representing an object to work with the business process engine. OBSOLETE use ProcessEngine instead
		/// </summary>
		public IProcessEngine IProcessEngine => ProcessEngine;

		/// <summary>
		/// A profile manager object.
		/// </summary>
		public ProfileManager ProfileManager {
			// Built once, with a JSON serializer that leaves default values out of the output.
			get {
				if (_isProfileManagerInitialized) {
					return _profileManager;
				}
				_profileManager = new ProfileManager {
					ProfileSerializer = new JsonProfileSerializer(new JsonDataWriterSettings {
						WriteDefValues = false
					})
				};
				_isProfileManagerInitialized = true;
				return _profileManager;
			}
		}

		/// <summary>
		/// Represents a database security engine.
		/// </summary>
		public virtual DBSecurityEngine DBSecurityEngine {
			// Set by InitializeDBSecurityEngine during Initialize, so it is null before that;
			// inside CreateSystemSecurityContext it is the system engine.
			get => _dbSecurityEngine;
			protected internal set => _dbSecurityEngine = value;
		}

		public virtual Type DBExecutorType {
			get => _dbExecutorType;
			set {
				// IsSubclassOf is false for DBExecutor itself, so only derived types pass.
				// Executors are later created through Activator with this connection, and
				// optionally a QueryKind, as constructor arguments.
				if (!value.IsSubclassOf(typeof (DBExecutor))) {
					throw new ArgumentException(
						new LocalizableString("DorraVex.Core", "DBExecutor.Exception.InvalidDBExecutorType"));
				}
				_dbExecutorType = value;
			}
		}

		public virtual DBEngine DBEngine { get; set; }

		public DBMetaEngine DBMetaEngine {
			// The engine type comes from the DB configuration section and the instance is created
			// on first access, so DBSettings has to be loaded by then; DBMetaScript follows the
			// same rule.
			get => _dbMetaEngine ?? (_dbMetaEngine = GetInitializedDBMetaEngine());
			internal set => _dbMetaEngine = value;
		}

		public virtual DBMetaScript DBMetaScript {
			get => _dbMetaScript ?? (_dbMetaScript = GetInitializedDBMetaScript());
			internal set => _dbMetaScript = value;
		}

		public virtual DBTypeConverter DBTypeConverter { get; set; }

		public virtual SysUserInfo CurrentUser { get; internal set;}

		public virtual LicHelper LicHelper {
			get {
				if (_licHelper == null) {
					// Initialization here throws on license errors, so a license problem surfaces
					// at the first access to LicHelper.
					InitializeLicHelper(true);
				}
				return _licHelper;
			}
		}

		/// <summary>
		/// The identifier of the administrative unit group, which is the parent to the user group.
		/// </summary>
		public virtual Guid RootAdminUnitGroupId {
			// Guid.Empty is the "not loaded" marker, so when no root group exists this throws on
			// every access and runs the query again each time.
			get {
				if (_rootAdminUnitGroupId.IsEmpty()) {
					_rootAdminUnitGroupId = GetRootAdminUnitGroupId(CurrentUser.ConnectionType);
					if (_rootAdminUnitGroupId.IsEmpty()) {
						throw new SecurityException(
							new LocalizableString("DorraVex.Core", "UserConnection.Exception.Failed.NoRootAdminGroup"));
					}
				}
				return _rootAdminUnitGroupId;
			}
		}

		public virtual Guid RootSSPAdminUnitGroupId {
			get {
				if (_isRootSSPAdminUnitGroupIdInitialized) {
					return _rootSSPAdminUnitGroupId;
				}
				// For SSP connections this reuses RootAdminUnitGroupId, which throws when that
				// group is missing; for other users it queries the SSP root and caches even an
				// empty result.
				_rootSSPAdminUnitGroupId = CurrentUser.ConnectionType == UserType.SSP
					? RootAdminUnitGroupId
					: GetRootAdminUnitGroupId(UserType.SSP);
				_isRootSSPAdminUnitGroupIdInitialized = true;
				return _rootSSPAdminUnitGroupId;
			}
		}

		public string SessionId { get; set; }

		/// <summary>
		/// Reads the system.web/sessionState mode from the app configuration and caches whether it
		/// equals "InProc"; for example "StateServer" gives false. The early false results for a
		/// missing session id or missing configuration are not cached, so they are checked again on
		/// the next call.
		/// </summary>
		public bool IsSessionStateModeInProc {
			get {
				if (_isIsSessionStateModeInProcInitialized) {
					return _isSessionStateModeInProc;
				}
				if (string.IsNullOrEmpty(SessionId)) {
					return false;
				}

				var appConfiguration = AppConnection.AppSettings;
				if (appConfiguration.RootConfiguration.SectionGroups.Count == 0) {
					return false;
				}
				var sectionGroup = appConfiguration.RootConfiguration.SectionGroups["system.web"];
				if (sectionGroup == null || sectionGroup.Sections.Count == 0) {
					return false;
				}
				PropertyInformation sessionStateMode = sectionGroup.Sections["sessionState"].ElementInformation
					.Properties["mode"];

				if (sessionStateMode == null) {
					return false;
				}
				
				var mode = sessionStateMode.Value.ToString();
				

				_isSessionStateModeInProc = string.Equals(mode, "InProc");
				_isIsSessionStateModeInProcInitialized = true;
				return _isSessionStateModeInProc;
			}
		}

		public string Maintainer {
			get {
				if (_isMaintainerInitialized) {
					return _maintainer;
				}
				// Read once from the Maintainer system setting; an unset value gives an empty
				// string.
				_isMaintainerInitialized = true;
				_maintainer = SysSettings.GetValue<string>(this, 
					"Maintainer", string.Empty);
				return _maintainer;
			}
		}

		public string SchemaNamePrefix {
			get {
				// A missing setting leaves the field null, and null is returned as an empty
				// string.
				if (!_isSchemaNamePrefixInitialized) {
					object value;
					if (SysSettings.TryGetValue(this, "SchemaNamePrefix", out value)) {
						_schemaNamePrefix = (string)value;
					}
				}
				return _schemaNamePrefix ?? string.Empty;
			}
			internal set {
				_schemaNamePrefix = value;
				_isSchemaNamePrefixInitialized = true;
			}
		}

		public virtual ICacheStore ApplicationCache => Store.Store.Cache[CacheLevel.Application];

		public virtual ICacheStore WorkspaceCache => Store.Store.Cache[CacheLevel.Workspace];

		/// <summary>
		/// The source follows ClearDataAndCacheOnSessionEnd: either the per-instance SessionStores,
		/// which Close clears by session id, or the shared store provider, keyed here by user name
		/// and session id. Close uses the same switch when it clears.
		/// </summary>
		public virtual ICacheStore SessionCache => GlobalAppSettings.ClearDataAndCacheOnSessionEnd
			? _sessionStores.GetSessionCacheStore(UserKey, SessionId)
			: _storeProvider.GetSessionCacheStore(UserKey, SessionId);

		public virtual IDataStore RequestData => _storeProvider.GetRequestDataStore(SessionId);

		/// <summary>
		/// Keyed by the session id only, so every connection of the session shares the same data,
		/// including the session-start flag and the check time.
		/// </summary>
		public virtual IDataStore SessionData => GlobalAppSettings.ClearDataAndCacheOnSessionEnd
		    ? _sessionStores.GetSessionDataStore(SessionId)
			: _storeProvider.GetSessionDataStore(SessionId);

		public virtual IDataStore ApplicationData => Store.Store.Data[DataLevel.Application];

		public IResourceStorage ResourceStorage => Workspace.ResourceStorage;

		public bool IsSystemOperationsRestricted { get; internal set; }

		public Guid ExternalAccessId { get; protected internal set; }

		public bool IsMobileClient { get; protected internal set; }

		#endregion

		// Service provider
		IServiceProvider IUserConnection.RequestServices {
			// The explicit interface member forwards to the internal property, so both routes
			// share one provider.
			get => RequestServices;
			set => RequestServices = value;
		}
		
		#region Methods: Private

		/// <summary>
		/// Shared by the public constructor and the deserialization constructor, so both start from
		/// the same store type.
		/// </summary>
		private static IStoreProvider CreateStoreProvider() {
			return new BucketedStoreProvider();
		}

		private DBMetaEngine GetInitializedDBMetaEngine() {
			// The type comes from configuration and the instance is initialized against this
			// connection before it is returned.
			var engine = (DBMetaEngine)Activator.CreateInstance(DBSettings.GeneralSection.MetaEngineType);
			engine.Initialize(this);
			return engine;
		}

		private DBMetaScript GetInitializedDBMetaScript() {
			var script = (DBMetaScript)Activator.CreateInstance(DBSettings.GeneralSection.MetaScriptType);
			script.Initialize(this);
			return script;
		}

		/// <summary>
		/// The engine's AllowsMars later decides which executor map EnsureDBConnection uses.
		/// </summary>
		private void InitializeDBEngine() {
			Type engineType = DBSettings.GeneralSection.EngineType;
			DBEngine = (DBEngine)Activator.CreateInstance(engineType);
			DBEngine.Initialize(this, DBSettings);
		}

		/// <summary>
		/// These DBExecutor members are assigned through the type, so they are static and affect
		/// every connection in the process. A replica connection string is null when its name is
		/// not in the collection.
		/// </summary>
		private void InitializeDBExecutor(AppConfigurationSectionGroup appSettings) {
			DBConfigurationSection dbConfig = DBSettings.GeneralSection;
			DBExecutorType = dbConfig.ExecutorType;
			DBExecutor.BinaryPackageSize = dbConfig.BinaryPackageSize;
			DBExecutor.ConnectionString = appSettings.RootConfiguration.ConnectionStrings.ConnectionStrings[dbConfig.ConnectionStringName].ConnectionString;
			DBExecutor.ReplicaConnectionString = appSettings.RootConfiguration.ConnectionStrings.ConnectionStrings[dbConfig.ReplicaConnectionStringName]?.ConnectionString;
			DBExecutor.CurrentSchemaName = dbConfig.CurrentSchemaName;
			DBExecutor.EnableSqlLog = dbConfig.EnableSqlLog;
			DBExecutor.SqlLogQueryTimeElapsedThreshold = dbConfig.SqlLogQueryTimeElapsedThreshold;
			DBExecutor.SqlLogRowsThreshold = dbConfig.SqlLogRowsThreshold;
			DBExecutor.DBSessionSettings = dbConfig.DBSessionSettings;
			DBExecutor.DBCommandSettings = dbConfig.DBCommandSettings ?? new DBSectionCollection();
		}

		private void InitializeRetryDBOperationFactory() {
			DBConfigurationSection dbConfig = DBSettings.GeneralSection;
			// Retries stay off unless configuration enables them; once enabled, a factory type is
			// required, and the process-wide RetryDBOperationFactory is then switched on with an
			// instance of that type.
			if (!dbConfig.EnableRetryDBOperations) {
				return;
			}
			Type factoryType = dbConfig.RetryDBOperationFactoryType;
			if (factoryType == null) {
				throw new ConfigurationErrorsException("EnableRetryDBOperations" +
						"is set to true, however no valid " + "RetryDBOperationFactoryType" + " is provided");
			}
			var innerFactory = (IRetryDBOperationFactory)Activator.CreateInstance(factoryType);
			RetryDBOperationFactory.Instance.UseRetryDBOperations = true;
			RetryDBOperationFactory.Instance.InnerFactory = innerFactory;
		}

		private void InitializeDBTypeConverter() {
			Type converterType = DBSettings.GeneralSection.TypeConverterType;
			DBTypeConverter = (DBTypeConverter)Activator.CreateInstance(converterType);
			DBTypeConverter.Initialize(this);
		}

		/// <summary>
		/// The unlocked check skips the lock in the common case, and the locked one stops two
		/// threads of the same session from inserting two rows. Only the thread that wrote the row
		/// goes on to set LoggedIn and log the login.
		/// </summary>
		private void RegisterSessionStart(string clientIP, string agent) {
			if (IsSessionStartRegistered) {
				return;
			}
			lock (_userSessionLocker) {
				if (IsSessionStartRegistered) {
					return;
				}
				RegisterSysUserSession(clientIP, agent);
				IsSessionStartRegistered = true;
			}
			SetCurrentUserLoggedInValue(true);
			OperationLogger.Instance.LogUserLogin(this, CurrentUser.Name, clientIP);
		}

		/// <summary>
		/// Inserts the session row with the user's contact as creator and modifier; the
		/// ExternalAccessId column is set only when a non-empty id was supplied.
		/// </summary>
		private void RegisterSysUserSession(string clientIP, string agent) {
			var currentUserContact = new QueryParameter("ContactId", CurrentUser.ContactId, "Guid");
			var insert = new Insert(this).Into("SysUserSession")
				.Set("CreatedById", currentUserContact)
				.Set("ModifiedById", currentUserContact)
				.Set("SysUserId", new QueryParameter("currentUserId", CurrentUser.Id, "Guid"))
				.Set("SessionId", new QueryParameter("SessionId", SessionId, "ShortText"))
				.Set("SessionStartDate", new QueryParameter(DateTime.UtcNow))
				.Set("ClientIP", new QueryParameter("ClientIP", clientIP, "ShortText"))
				.Set("Agent", new QueryParameter("Agent", agent, "LongText"));
			if (ExternalAccessId.IsNotEmpty()) {
				insert.Set("ExternalAccessId", new QueryParameter("ExternalAccessId", ExternalAccessId, "Guid"));
			}
			insert.Execute();
		}

		/// <summary>
		/// Updates only rows without an end date, so repeated calls keep the first end time and
		/// method; nothing happens unless this session registered its start.
		/// </summary>
		private void RegisterSessionEnd(string sessionId, SessionEndMethod sessionEndMethod) {
			if (!IsSessionStartRegistered) {
				return;
			}
			lock (_userSessionLocker) {
				new Update(this, "SysUserSession")
					.Set("SessionEndDate", new QueryParameter(DateTime.UtcNow))
					.Set("SessionEndMethod", new QueryParameter((int)sessionEndMethod))
					.Where("SessionId").IsEqual(new QueryParameter(sessionId))
					.And("SessionEndDate").IsNull()
					.Execute();
			}
		}

		private void RegisterSessionEnd(SessionEndMethod sessionEndMethod) {
			RegisterSessionEnd(SessionId, sessionEndMethod);
		}

		/// <summary>
		/// Sets SysAdminUnit.LoggedIn for the current user; VerifyIsCurrentUserLoggedIn and
		/// CheckUserLoggedOut both depend on this flag.
		/// </summary>
		private void SetCurrentUserLoggedInValue(bool isLoggedIn) {
			new Update(this, SysAdminUnitTableName)
				.Set("LoggedIn", new QueryParameter(isLoggedIn))
				.Where("Id").IsEqual(new QueryParameter(CurrentUser.Id))
				.Execute();
		}

		/// <summary>
		/// Finds the first loaded assembly whose full name starts with "System.Web", reads the
		/// non-public static HttpRuntime.CacheInternal by reflection and removes the entry whose
		/// key is "j" followed by the session id. Without such an assembly nothing happens.
		/// </summary>
		private void TerminateSessionInProc(string sessionId) {
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
				if (assembly.FullName.IndexOf("System.Web", StringComparison.Ordinal) != 0) {
					continue;
				}
				Type runtimeType = assembly.GetType("System.Web.HttpRuntime", true, true);
				PropertyInfo memberInfo = runtimeType.GetProperty("CacheInternal",
					BindingFlags.NonPublic | BindingFlags.Static);
				object cache = runtimeType.InvokeMember("CacheInternal",
					BindingFlags.NonPublic | BindingFlags.GetProperty | BindingFlags.Static,
					null, null, new object[] { });
				// Remove session object from cache
				memberInfo.PropertyType.InvokeMember("Remove",
					BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.NonPublic,
					null, cache, new object[] {
						@"j" + sessionId
					});
				// Only the first matching assembly is handled.
				break;
			}
		}

		/// <summary>
		/// Resolves the setting's data value type by name and reads the column named after its base
		/// DB type; for example a base type "Integer" reads "IntegerValue", and "Binary" is read as
		/// bytes. SecureText values pass through GetValueForLoad, and types covered by setting
		/// rules are checked against the rules for this code.
		/// </summary>
		private object GetCurrentSettingsValue(SysSettingsValue settingsValue) {
			string settingsValueTypeName = settingsValue.GetTypedColumnValue<string>(SysSettingsValueTypeNameColumnName);
			var type = (DBDataValueType)DataValueTypeManager.GetInstanceByName(settingsValueTypeName);
			string baseDBTypeName = type.GetBaseDBType().Name;
			object value = String.CompareOrdinal(baseDBTypeName, "Binary") == 0 ?
					settingsValue.GetBytesValue(baseDBTypeName + "Value") : settingsValue.GetColumnValue(baseDBTypeName + "Value");
			if (settingsValueTypeName == "SecureText") {
				value = type.GetValueForLoad(this, value);
			} else if (SysSettingRuleUtilities.CheckIfTypeIsContainsInSysSettingRuleTypes(settingsValueTypeName)) {
				string code = settingsValue.GetTypedColumnValue<string>(SysSettingsCodeColumnName);
				value = GetValidSettingValue(code, value);
			}
			return value;
		}

		/// <summary>
		/// Runs the query on the default executor and calls settingsProcessor once per row. One
		/// SysSettingsValue entity is reloaded for every row, so the processor must not keep it
		/// after returning; when CheckIsSettingValueAvailable is false the entity is not reloaded
		/// and the value passed is null.
		/// </summary>
		private void ReadSettingsValues(Select settingsValueSelect, Action<SysSettingsValue, object> settingsProcessor) {
			var setting = new SysSettingsValue(this);
			using (DBExecutor dbExecutor = EnsureDBConnection()) {
				using (IDataReader dr = settingsValueSelect.ExecuteReader(dbExecutor)) {
					while (dr.Read()) {
						object value = null;
						if (CheckIsSettingValueAvailable(dr)) {
							setting.Load(dr);
							value = GetCurrentSettingsValue(setting);
						}
						settingsProcessor(setting, value);
					}
				}
			}
		}

		/// <summary>
		/// Loads every cacheable setting in one query ordered by Code, then Position, and keeps
		/// only the first row per admin unit, which is its lowest Position. Example: rows (X, unit
		/// A, pos 1, 10), (X, unit A, pos 3, 20) and (X, unit B, pos 2, 30) give X mapped to A=10
		/// and B=30; the pos 3 row is skipped before conversion.
		/// </summary>
		private ConcurrentDictionary<string, KeyValuePair<Guid, object>[]> GetAllCacheableSettingsValuesFromDb() {
			Select settingsQuery = GetSettingsQueryColumns(new Select(this));
			settingsQuery = GetSettingsQueryJoin(settingsQuery);
			settingsQuery = GetIsCacheableSettingsQueryFilter(settingsQuery.Where());
			// Get configuration items name and its position
			settingsQuery = settingsQuery.OrderByAsc(SysSettingsCodeColumnName).OrderByAsc(SysSettingsValuePositionColumnName) as Select;
			var tempDictionary = new Dictionary<string, Dictionary<Guid, object>>();
			using (DBExecutor dbExecutor = EnsureDBConnection()) {
				using (IDataReader dataReader = settingsQuery.ExecuteReader(dbExecutor)) {
					while (dataReader.Read()) {
						// Make a key to a dictionary'd values
						string key = dataReader.GetColumnValue<string>(SysSettingsCodeColumnName);
						Dictionary<Guid, object> adminUnitAndValueCollection;
						if (!tempDictionary.TryGetValue(key, out adminUnitAndValueCollection)) {
							adminUnitAndValueCollection = new Dictionary<Guid, object>();
							tempDictionary.Add(key, adminUnitAndValueCollection);
						}
						// Load value
						Guid adminUnitId = dataReader.GetColumnValue<Guid>("SysAdminUnitId");
						if (!adminUnitAndValueCollection.ContainsKey(adminUnitId)) {
							object value = GetCurrentSettingsValue(dataReader, key);
							adminUnitAndValueCollection.Add(adminUnitId, value);
						}
					}
				}
			}
			// The concurrent dictionary is filled only after reading ends, so callers receive a
			// complete object.
			var threadSafeDictionary = new ConcurrentDictionary<string, KeyValuePair<Guid, object>[]>();
			foreach (KeyValuePair<string, Dictionary<Guid, object>> valuesDictionary in tempDictionary) {
				string key = valuesDictionary.Key;
				var array = valuesDictionary.Value.ToArray();
				threadSafeDictionary[key] = array;
			}
			return threadSafeDictionary;
		}

		/// <summary>
		/// Runs the user select and throws the login failure when no matching user or portal user
		/// exists; the first row's time zone is corrected before the table is returned.
		/// </summary>
		private DataTable GetUserInfo(string userName, TimeZoneInfo timeZoneInfo, string clientIP) {
			DataTable dataTable;
			Select userInfoSelect = GetCurrentUserInfoSelect(userName, clientIP);
			using (DBExecutor dbExecutor = EnsureDBConnection()) {
				using (IDataReader dataReader = userInfoSelect.ExecuteReader(dbExecutor)) {
					dataTable = dataReader.ReadToDataTable("CurrentUser");
				}
			}
			if (dataTable.Rows.Count == 0) {
				throw new SecurityException(new LocalizableString("DorraVex.Core",
					"UserConnection.Exception.Failed.LoginForUser"));
			}
			DataRow row = dataTable.Rows[0];
			SetUserTimeZone(row, timeZoneInfo);
			return dataTable;
		}

		/// <summary>
		/// The user name is matched without regard to case by upper-casing both sides, and only
		/// User or SelfServicePortalUser units qualify. The client IP comes back as a constant
		/// column. Left joins keep users without a contact, account, culture or language, whose
		/// columns then come back null.
		/// </summary>
		private Select GetCurrentUserInfoSelect(string userName, string clientIP) {
			Guid userSysCultureId = GetCurrentUserCultureId(userName);
			Select query = new Select(this)
								.Column("User", "Id")
								.Column("User", "ModifiedOn")
								.Column("User", "CreatedOn")
								.Column("User", "CreatedById")
								.Column("User", "ModifiedById")
								.Column("User", "Name")
								.Column("User", "ParentRoleId")
								.Column("User", "Description")
								.Column("User", "IsDirectoryEntry")
								.Column("User", "UserPassword")
								.Column("User", "ContactId")
								.Column("User", "Active")
								.Column("User", SysAdminUnitSysAdminUnitTypeValueColumnName)
								.Column("User", "TimeZoneId")
								.Column("User", "SysCultureId").As("SysCultureId")
								.Column("SysCulture", "Name").As("SysCultureName")
								.Column("Contact", "AccountId")
								.Column("Contact", "PhotoId")
								.Column("Account", "Name").As("AccountName")
								.Column("User", "SourceControlLogin")
								.Column("User", "SourceControlPassword")
								.Column("User", "PasswordExpireDate")
								.Column("User", "ConnectionType")
								.Column(Column.Parameter(clientIP, "Text")).As("ClientIP")
								.Column("User", "ForceChangePassword")
								.Column("SysLanguage", SysSettingsCodeColumnName).As("DateTimeFormatCode")
							.From(SysAdminUnitTableName).As("User")
								.LeftOuterJoin("Contact").On("Contact", "Id").IsEqual("User", "ContactId")
								.LeftOuterJoin("Account").On("Account", "Id").IsEqual("Contact", "AccountId")
								.LeftOuterJoin("SysCulture").On("SysCulture", "Id").IsEqual("User", "SysCultureId")
								.LeftOuterJoin("SysLanguage").On("SysLanguage", "Id").IsEqual("User", "DateTimeFormatId")
										.Where(Func.Upper("User", "Name")).IsEqual(Func.Upper(Column.Parameter(userName)))
										.And()
										.OpenBlock(SysAdminUnitSysAdminUnitTypeValueColumnName).IsEqual(
											 	Column.Parameter(SysAdminUnitType.User))
											.Or(SysAdminUnitSysAdminUnitTypeValueColumnName).IsEqual(
											 	Column.Parameter(SysAdminUnitType.SelfServicePortalUser))
										.CloseBlock() as Select;
			// Needs the user's culture id, so GetCurrentUserCultureId runs first and fails for
			// unknown names before the main query is even built.
			QueryUtilities.AddColumnLocalization(query, "Contact", "Name", "ContactName", userSysCultureId);
			return query;
		}

		/// <summary>
		/// Reads SysCultureId for the name, ignoring case; the callback keeps the last row's value.
		/// An unknown user and an empty culture id raise the same login failure as the later
		/// checks.
		/// </summary>
		private Guid GetCurrentUserCultureId(string userName) {
			Guid sysCultureId = Guid.Empty;
			var select = new Select(this)
				.Column("User", "SysCultureId")
				.From(SysAdminUnitTableName).As("User")
				.Where(Func.Upper("User", "Name")).IsEqual(Func.Upper(Column.Parameter(userName)))
				as Select;
			select.ExecuteReader(reader =>
			{
				sysCultureId = reader.GetColumnValue<Guid>("SysCultureId");
			});
			if (!sysCultureId.IsEmpty()) {
				return sysCultureId;
			}
			throw new SecurityException(
				new LocalizableString("DorraVex.Core", "UserConnection.Exception.Failed.LoginForUser"));
		}

		/// <summary>
		/// Clears LoggedIn only when no open session row remains for the user; with a session still
		/// open elsewhere the flag stays set.
		/// </summary>
		private void CheckUserLoggedOut(Guid userId) {
			var select = new Select(this)
				.Top(1)
				.Column("Id")
				.From("SysUserSession")
				.Where("SysUserId").IsEqual(new QueryParameter(userId))
				.And("SessionEndDate").IsNull() as Select;
			using (DBExecutor dbExecutor = EnsureDBConnection()) {
				using (IDataReader dr = select.ExecuteReader(dbExecutor)) {
					if (!dr.Read()) {
						SetCurrentUserLoggedInValue(false);
					}
				}
			}
		}

		/// <summary>
		/// With forcing on, the supplied zone always wins, so timeZoneInfo must not be null then.
		/// Otherwise a valid stored id is kept and a blank one is replaced by GetDefaultTimeZone's
		/// result; an id the converter cannot resolve makes GetIsTimeZoneValid throw.
		/// </summary>
		private void SetUserTimeZone(DataRow row, TimeZoneInfo timeZoneInfo) {
			if (_forceUseTimeZone) {
				row["TimeZoneId"] = timeZoneInfo.Id;
				return;
			}
			string userTimeZoneId = row["TimeZoneId"].ToString();
			if (!GetIsTimeZoneValid(userTimeZoneId)) {
				row["TimeZoneId"] = GetDefaultTimeZone(timeZoneInfo);
			}
		}

		/// <summary>
		/// Without any rules the value is returned unchanged; otherwise only the rules whose Key
		/// equals this code are applied.
		/// </summary>
		private object GetValidSettingValue(string code, object value) {
			if (AppConnection.SysSettingRules == null || AppConnection.SysSettingRules.IsNullOrEmpty()) {
				return value;
			}
			return SysSettingRuleUtilities.GetValidSettingValue(AppConnection.SysSettingRules.Where(rule => rule.Key == code), code, value);
		}

		/// <summary>
		/// Reader variant used by the cache and database paths: unlike the entity variant, it sends
		/// every value through GetValueForLoad and reads the column straight from the reader.
		/// </summary>
		private object GetCurrentSettingsValue(IDataReader dr, string code) {
			string settingsValueTypeName = dr.GetColumnValue<string>(SysSettingsValueTypeNameColumnName);
			var type = (DBDataValueType)DataValueTypeManager.GetInstanceByName(settingsValueTypeName);
			string baseDBTypeName = type.GetBaseDBType().Name;
			object tempValue = dr[baseDBTypeName + "Value"];
			object value = type.GetValueForLoad(this, tempValue);
			if (SysSettingRuleUtilities.CheckIfTypeIsContainsInSysSettingRuleTypes(settingsValueTypeName)) {
				value = GetValidSettingValue(code, value);
			}
			return value;
		}

		/// <summary>
		/// Reads all value rows of one code in Position order and keeps the first value per admin
		/// unit. IsCacheable is taken from the first row, and when the setting is neither cacheable
		/// nor available the loop stops there. A cacheable result is stored in the shared
		/// dictionary only if that dictionary already exists, and the user's value is then chosen
		/// by TryGetSettingsValueForAdminUnit; no rows give valueExists false.
		/// </summary>
		private object GetSettingsValueByCodeFromDB(string settingsCode, out bool valueExists) {
			Select settingsQuery = GetSettingsQueryColumns(new Select(this));
			settingsQuery = GetSettingsQueryJoin(settingsQuery);
			settingsQuery = GetCodeSettingsQueryFilter(settingsQuery.Where(), settingsCode);
			settingsQuery = settingsQuery.OrderByAsc(SysSettingsValuePositionColumnName) as Select;
			bool isCacheable = false;
			bool isSettingsAvailable = IsSettingsAvailable(settingsCode);
			KeyValuePair<Guid, object>[] cacheableValueArray = new KeyValuePair<Guid, object>[] {};
			using (DBExecutor dbExecutor = EnsureDBConnection()) {
				using (IDataReader dataReader = settingsQuery.ExecuteReader(dbExecutor)) {
					var keyValues = new List<KeyValuePair<Guid, object>>();
					while (dataReader.Read()) {
						if (keyValues.Count == 0) {
							isCacheable = dataReader.GetColumnValue<bool>(SysSettingsIsCacheableColumnName);
						}
						if (!isCacheable && !isSettingsAvailable) {
							break;
						}
						var adminUnitId = dataReader.GetColumnValue<Guid>("SysAdminUnitId");
						// Later rows of a unit already seen are skipped; since rows come in
						// Position order, the kept value has that unit's lowest Position.
						if (keyValues.Any(item => item.Key == adminUnitId)) {
							continue;
						}
						var value = GetCurrentSettingsValue(dataReader, settingsCode);
						var keyValue = new KeyValuePair<Guid, object>(adminUnitId, value);
						keyValues.Add(keyValue);
					}
					cacheableValueArray = keyValues.ToArray();
				}
			}
			if (isCacheable) {
				var currentAllCacheableSysSettingsValues = CurrentAllCacheableSysSettingsValues;
				if (currentAllCacheableSysSettingsValues != null) {
					// A copy of the array is stored so the shared entry does not share its array
					// with this method.
					currentAllCacheableSysSettingsValues[settingsCode] = cacheableValueArray.ToArray();
					CurrentAllCacheableSysSettingsValues = currentAllCacheableSysSettingsValues;
				}
			}
			if (isSettingsAvailable) {
				valueExists = TryGetSettingsValueForAdminUnit(cacheableValueArray, out var result);
				return result;
			}
			valueExists = false;
			return null;
		}

		/// <summary>
		/// Replaces the stored user table first, because RestoreCurrentUserInfo builds CurrentUser
		/// from that table.
		/// </summary>
		private void ReadCurrentUserInfo(string userName, TimeZoneInfo timeZone, string clientIP) {
			_currentUserDataTable = GetUserInfo(userName, timeZone, clientIP);
			RestoreCurrentUserInfo();
		}

		private string GetTimeZoneCode(Guid timeZoneId) {
			var codeSelect = new Select(this)
				.Column(SysSettingsCodeColumnName)
				.From("TimeZone")
				.Where("Id").IsEqual(Column.Parameter(timeZoneId)) as Select;
			// Returns the Code of the TimeZone record, or null when no record has this id.
			return codeSelect.ExecuteScalar<string>();
		}

		/// <summary>
		/// For the current user this goes through the cached path. For any other unit it queries
		/// the database for the value row that is owned by a role the unit belongs to through
		/// SysAdminUnitInRole and whose Position is the smallest among such rows for the setting.
		/// </summary>
		private object InternalGetSettingsValue(Guid adminUnitId, string settingsCode) {
			if (adminUnitId.Equals(CurrentUser.Id)) {
				return GetSettingsValue(settingsCode);
			}
			// Correlated subquery over the setting's value rows owned by roles of adminUnitId; it
			// refers to the outer SysSettings.Id, so it only works inside the query below.
			var minPositionQuery = new Select(this)
				.Column(Func.Min(SysSettingsValuePositionColumnName))
				.From(SysSettingsValueTableName).As("MinPosition")
				.Where("MinPosition",
					SysSettingsValueSysSettingsIdColumnName).IsEqual(SysSettingsTableName, SysSettingsIdColumnName)
				.And()
				.Exists(new Select(this)
					.Column(Column.Const(1))
					.From(SysAdminUnitInRoleTableName)
					.Where(SysAdminUnitInRoleTableName,
						SysAdminUnitInRoleSysAdminUnitIdColumnName).IsEqual(Column.Parameter(adminUnitId))
					.And(SysAdminUnitInRoleTableName,
						SysAdminUnitInRoleSysAdminUnitRoleIdColumnName).IsEqual("MinPosition",
											SysSettingsValueSysAdminUnitIdColumnName)
			) as Select;
			Select settingsQuery = new Select(this)
				.Column(SysSettingsTableName, SysSettingsCodeColumnName)
				.Column(SysSettingsTableName, SysSettingsIsCacheableColumnName)
				.Column(SysSettingsTableName, "IsSSPAvailable")
				.Column(SysSettingsTableName, SysSettingsValueTypeNameColumnName)
				.Column(SysSettingsValueTableName, SysSettingsValueTextValueColumnName)
				.Column(SysSettingsValueTableName, SysSettingsValueIntegerValueColumnName)
				.Column(SysSettingsValueTableName, SysSettingsValueFloatValueColumnName)
				.Column(SysSettingsValueTableName, SysSettingsValueBooleanValueColumnName)
				.Column(SysSettingsValueTableName, SysSettingsValueDateTimeValueColumnName)
				.Column(SysSettingsValueTableName, SysSettingsValueGuidValueColumnName)
				.Column(SysSettingsValueTableName, SysSettingsValueBinaryValueColumnName)
				.From(SysSettingsTableName)
				.InnerJoin(SysSettingsValueTableName).On(SysSettingsTableName, SysSettingsIdColumnName)
											.IsEqual(SysSettingsValueTableName, SysSettingsValueSysSettingsIdColumnName)
				.Where(SysSettingsValueTableName, SysSettingsValuePositionColumnName).IsEqual(minPositionQuery)
				.And(SysSettingsTableName, SysSettingsCodeColumnName).IsEqual(Column.Parameter(settingsCode))
				.And()
				.Exists(new Select(this)
					.Column(Column.Const(1))
					.From(SysAdminUnitInRoleTableName)
					.Where(SysAdminUnitInRoleTableName,
						SysAdminUnitInRoleSysAdminUnitIdColumnName).IsEqual(Column.Parameter(adminUnitId))
					.And(SysAdminUnitInRoleTableName,
						SysAdminUnitInRoleSysAdminUnitRoleIdColumnName).IsEqual(SysSettingsValueTableName,
																		SysSettingsValueSysAdminUnitIdColumnName)
				) as Select;
			object result = null;
			var settingExist = false;
			// The callback keeps the last row read; settingExist separates a stored null value
			// from no row at all, which throws.
			ReadSettingsValues(settingsQuery, (setting, val) => {
				settingExist = true;
				result = val;
			});
			if (settingExist)
				return result;
			else
				throw new ItemNotFoundException(new LocalizableString(
						"DorraVex.Core", "UserConnection.Exception.SettingsByCodeNotFound"), settingsCode);
		}
		/// <summary>
		/// Reads the value row flagged IsDef for the code without using the cache; with several
		/// such rows the last one read wins, and no row gives null, which callers treat as not
		/// found.
		/// </summary>
		private object FindDefSettingsValueWithoutCaching(string settingsCode) {
			object value = null;
			var settingsQuery = new Select(this)
				.Column(SysSettingsTableName, SysSettingsCodeColumnName)
				.Column(SysSettingsTableName, SysSettingsIsCacheableColumnName)
				.Column(SysSettingsTableName, SysSettingsValueTypeNameColumnName)
				.Column(SysSettingsTableName, "IsSSPAvailable")
				.Column(SysSettingsValueTableName, SysSettingsValueTextValueColumnName)
				.Column(SysSettingsValueTableName, SysSettingsValueIntegerValueColumnName)
				.Column(SysSettingsValueTableName, SysSettingsValueFloatValueColumnName)
				.Column(SysSettingsValueTableName, SysSettingsValueBooleanValueColumnName)
				.Column(SysSettingsValueTableName, SysSettingsValueDateTimeValueColumnName)
				.Column(SysSettingsValueTableName, SysSettingsValueGuidValueColumnName)
				.Column(SysSettingsValueTableName, SysSettingsValueBinaryValueColumnName)
				.From(SysSettingsTableName)
				.InnerJoin(SysSettingsValueTableName).On(SysSettingsTableName, SysSettingsIdColumnName)
						.IsEqual(SysSettingsValueTableName, SysSettingsValueSysSettingsIdColumnName)
				.Where(SysSettingsTableName, SysSettingsCodeColumnName).IsEqual(Column.Parameter(settingsCode))
				.And(SysSettingsValueTableName, "IsDef").IsEqual(Column.Parameter(true)) as Select;
			ReadSettingsValues(settingsQuery, (setting, val) => {
				value = val;
			});
			return value;
		}

		/// <summary>
		/// Passes only this connection to the executor constructor, so the executor uses the
		/// default query kind, and opens the connection before returning it.
		/// </summary>
		private DBExecutor InternalCreateDbExecutor()
		{
			var res = (DBExecutor) Activator.CreateInstance(DBExecutorType, this);
			res.EnsureDBConnection();
			return res;
		}
		
		/// <summary>
		/// Joins the (unit, value) pairs with the user's admin unit collection. LINQ Join keeps the
		/// order of the first sequence, so the first match is the pair earliest in the array, which
		/// is the lowest Position on the database paths. Example: [(role R, 5), (user U, 10)] with
		/// the collection {U, R} gives 5; a null collection or no match gives false and null.
		/// </summary>
		private bool TryGetSettingsValueForAdminUnit(KeyValuePair<Guid, object>[] adminUnitAndValueArray, out object value) {
			var adminUnitCollection = GetUserAdminUnitCollection();
			if (adminUnitCollection != null) {
				var values = adminUnitAndValueArray.Join(
						adminUnitCollection,
						x => x.Key,
						y => y,
						(x, y) => x.Value);
				if (values.Any()) {
					value = values.First();
					return true;
				}
			}
			value = null;
			return false;
		}

		/// <summary>
		/// Records defaultValue for the current user's id under the code, creating the entry when
		/// missing. An existing pair for the user is replaced in place; otherwise the pair goes
		/// first, so TryGetSettingsValueForAdminUnit meets it before any other pair. Nothing
		/// happens when the shared dictionary is absent.
		/// </summary>
		private void TryAddDefaultValueToCache(string settingsCode, object defaultValue) {
			var currentAllCacheableSysSettingsValues = CurrentAllCacheableSysSettingsValues;
			if (currentAllCacheableSysSettingsValues == null) {
				return;
			}
			List<KeyValuePair<Guid, object>> settings = currentAllCacheableSysSettingsValues.GetOrAdd(settingsCode,
				codeName => new KeyValuePair<Guid, object>[] { })
				.ToList();
			Guid currentUserId = CurrentUser.Id;
			var keyValuePair = new KeyValuePair<Guid, object>(currentUserId, defaultValue);
			int index = settings.FindIndex(item => item.Key == currentUserId);
			if (index > -1) {
				settings[index] = keyValuePair;
			} else {
				settings.Insert(0, keyValuePair);
			}
			currentAllCacheableSysSettingsValues[settingsCode] = settings.ToArray();
		}

		/// <summary>
		/// A row comes back only when the user is flagged LoggedIn and has an open session row; the
		/// columns are the ones AuthUtilities hashes into the user-state hash.
		/// </summary>
		private Select GetLoggedInUserInfoSelect() {
			return new Select(this)
				.Column("LoggedIn")
				.Column("Id")
				.Column("Name")
				.Column("UserPassword")
				.Column("Active")
				.Column("ForceChangePassword")
				.Column("PasswordExpireDate")
				.From(SysAdminUnitTableName)
				.Where("Id").IsEqual(Column.Parameter(CurrentUser.Id))
				.And("LoggedIn").IsEqual(Column.Parameter(true))
				.And()
				.Exists(GetOpenSessionExistsSubSelect()) as Select;
		}

		/// <summary>
		/// Correlated with the outer SysAdminUnit.Id. With AllowOnlyOneSessionPerUser the open
		/// session must also be this connection's session, so a newer session opened elsewhere
		/// makes the check fail.
		/// </summary>
		private Select GetOpenSessionExistsSubSelect() {
			var query = new Select(this)
				.Column("Id")
				.From("SysUserSession")
				.Where("SysUserSession", "SysUserId").IsEqual(SysAdminUnitTableName, "Id")
				.And("SysUserSession", "SessionEndDate").IsNull() as Select;
			if (GlobalAppSettings.AllowOnlyOneSessionPerUser) {
				query = query.And("SysUserSession", "SessionId").IsEqual(Column.Parameter(SessionId)) as Select;
			}
			return query;
		}

		private void ClearSessionData() {
			// Clears the root store only when it supports IClearable; otherwise this is a no-op.
			var clearable = SessionData.GetRootStore() as IClearable;
			clearable?.Clear();
		}

		private void ClearSessionCache() {
			var clearable = SessionCache.GetRootStore() as IClearable;
			clearable?.Clear();
		}

		/// <summary>
		/// Delete conditions are built once per schema name for the current user, with the schema
		/// name as alias and the schema's deny-rights flag, then reused for this connection's
		/// lifetime.
		/// </summary>
		private QueryCondition GetDeleteRecordRightConditionsOld(EntitySchema schema)
		{
			var schemaName = schema.Name;
			QueryCondition result;
			if (_deleteRecordRightConditions.TryGetValue(schemaName, out result)) {
				return result;
			}
			result = DBSecurityEngine.GetRecordsByRightCondition(new RecordsByRightOptions {
				EntitySchemaName = schemaName,
				RightEntitySchemaName = DBSecurityEngine.GetRecordRightsSchemaName(schemaName),
				EntitySchemaSourceAlias = schemaName,
				PrimaryColumnName = schema.GetDBPrimaryColumnName(),
				Operation = EntitySchemaRecordRightOperation.Delete,
				UserId = CurrentUser.Id,
				UseDenyRecordRights = schema.UseDenyRecordRights
			});
			_deleteRecordRightConditions[schemaName] = result;
			return result;
		}

		/// <summary>
		/// Same caching as the delete variant, for the Edit operation.
		/// </summary>
		private QueryCondition GetEditRecordRightConditionsOld(EntitySchema schema)
		{
			var schemaName = schema.Name;
			QueryCondition result;
			if (_editRecordRightConditions.TryGetValue(schemaName, out result)) {
				return result;
			}
			result = DBSecurityEngine.GetRecordsByRightCondition(new RecordsByRightOptions {
				EntitySchemaName = schemaName,
				RightEntitySchemaName = DBSecurityEngine.GetRecordRightsSchemaName(schema.Name),
				EntitySchemaSourceAlias = schemaName,
				PrimaryColumnName = schema.GetDBPrimaryColumnName(),
				Operation = EntitySchemaRecordRightOperation.Edit,
				UserId = CurrentUser.Id,
				UseDenyRecordRights = schema.UseDenyRecordRights
			});
			_editRecordRightConditions[schemaName] = result;
			return result;
		}

		/// <summary>
		/// The key joins the parts without a separator; for example owner "Doc", schema "Contact"
		/// and alias "c" give "DocContactc". On every cache hit the same instance is handed out, so
		/// its LogicalOperation is set back to ImplicitAnd each time, and a null condition is
		/// cached as well.
		/// </summary>
		private QueryCondition GetReadRecordRightConditionsOld(string owner, EntitySchema schema, string schemaAlias)
		{
			var schemaName = schema.Name;
			var key = owner + schemaName + schemaAlias;
			QueryCondition result;
			if (_readRecordRightConditions.TryGetValue(key, out result)) {
				if (result != null) {
					result.LogicalOperation = LogicalOperation.ImplicitAnd;
				}
				return result;
			}
			var recordRightEntitySchemaName = DBSecurityEngine.GetRecordRightsSchemaName(schemaName);
			result = DBSecurityEngine.GetRecordsByRightCondition(new RecordsByRightOptions {
				EntitySchemaName = schemaName,
				RightEntitySchemaName = recordRightEntitySchemaName,
				EntitySchemaSourceAlias = schemaAlias,
				PrimaryColumnName = schema.GetDBPrimaryColumnName(),
				Operation = EntitySchemaRecordRightOperation.Read,
				UserId = CurrentUser.Id,
				UseDenyRecordRights = schema.UseDenyRecordRights
			});
			_readRecordRightConditions[key] = result;
			return result;
		}

		private DBExecutor GetOrCreateDbExecutor(bool dbEngineAllowsMars, QueryKind queryKind)
		{
			DBExecutor dbExecutor;
			// Picks the map by whether the DB engine allows multiple active result sets on one
			// connection.
			if (!dbEngineAllowsMars) {
				dbExecutor = GetOrCreateExecutorWithoutMars(queryKind);
			} else {
				dbExecutor = GetOrCreateExecutorWithMars(queryKind);
			}
			return dbExecutor;
		}
		/// <summary>
		/// Each thread gets its own executor per query kind; for example QueryKind.Default on
		/// managed thread 12 uses the key "Default12". When
		/// UseSingleDbExecutorIfOpenedTransactionExists is on, any executor with an open
		/// transaction is reused first, whatever thread made it. New executors are created with a
		/// second lookup under _lock.
		/// </summary>
		private DBExecutor GetOrCreateExecutorWithoutMars(QueryKind queryKind) {
			// to prevent few executors to asynchronously use same transaction
			DBExecutor dbExecutor = null;
			if (GlobalAppSettings.UseSingleDbExecutorIfOpenedTransactionExists) {
				// see if there is any open transaction on any executor
				// as operations inside single transaction should all use same executor
				dbExecutor = _dbExecutorsByThreadId.Values.FirstOrDefault(executor => executor.TransactionDepth > 0);
			} 
			if (dbExecutor == null) {
				int managedThreadId = Thread.CurrentThread.ManagedThreadId;
				string dbExecutorKey = queryKind + managedThreadId.ToString();
				if (!_dbExecutorsByThreadId.TryGetValue(dbExecutorKey, out dbExecutor)) {
					lock (_lock) {
						if (!_dbExecutorsByThreadId.TryGetValue(dbExecutorKey, out dbExecutor)) {
							dbExecutor = (DBExecutor) Activator.CreateInstance(DBExecutorType, this, queryKind);
							_dbExecutorsByThreadId[dbExecutorKey] = dbExecutor;
						}
					}
				}
			}
			return dbExecutor;
		}
		/// <summary>
		/// One executor per query kind serves every thread; the whole lookup runs under _lock
		/// because the map is a plain Dictionary.
		/// </summary>
		private DBExecutor GetOrCreateExecutorWithMars(QueryKind queryKind) {
			DBExecutor dbExecutor;
			lock (_lock) {
				if (!_dbExecutors.TryGetValue(queryKind, out dbExecutor)) {
					dbExecutor = (DBExecutor) Activator.CreateInstance(DBExecutorType, this, queryKind);
					_dbExecutors[queryKind] = dbExecutor;
				}
			}
			return dbExecutor;
		}

		/// <summary>
		/// Moves a token stored at application level under "idToken:" plus the user name into this
		/// session's data and removes it from application data; this is skipped when no application
		/// data store exists.
		/// </summary>
		private void MoveUserOpenIdTokenFromApplicationToSessionData(string userName) {
			if (!Store.Store.Data.HasStore(DataLevel.Application)) {
				return;
			}
			var userTokenKey = "idToken:" + userName;
			object userToken = ApplicationData[userTokenKey];
			if (userToken != null) {
				SessionData[userTokenKey] = userToken;
				ApplicationData.Remove(userTokenKey);
			}
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Clears the cached licensed user parameters.
		/// </summary>
		protected virtual void ClearUserLicenseCache() {
			// InitializeCurrentUser calls this just before CheckLicense, so the check does not
			// reuse cached license data for the user.
			AppConnection.LicManager.ClearUserLicenseCache(CurrentUser.Id);
		}
		protected virtual void DisposeExecutors() {
			// Closes every executor in both maps; the maps themselves keep their entries.
			foreach (var queryKind in _dbExecutors.Keys.ToList()) {
				if (_dbExecutors.TryGetValue(queryKind, out var dbExecutor)) {
					dbExecutor.Close();
					dbExecutor = null;
				}
			}
			foreach (var dbExecutorsByThreadIdKey in _dbExecutorsByThreadId.Keys.ToList()) {
				if (_dbExecutorsByThreadId.TryGetValue(dbExecutorsByThreadIdKey, out var dbExecutor)) {
					dbExecutor.Close();
					dbExecutor = null;
				}
			}
		}

		protected virtual bool IsSettingsAvailable(string code) {
			// Hook for derived classes: false makes the lookups skip values of that code, and the
			// base treats every code as available.
			return true;
		}

		/// <summary>
		/// Executors are closed only on the first call made with disposing true; later calls do
		/// nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if (!_disposed) {
				if (disposing) {
					DisposeExecutors();
				}
				_disposed = true;
			}
		}

		/// <summary>
		/// Shared column list for the settings queries; derived classes can add columns through
		/// AddSettingsAdditionalColumns.
		/// </summary>
		protected Select GetSettingsQueryColumns(Select select) {
			Select query = select
				.Column(SysSettingsCodeColumnName)
				.Column(SysSettingsValueTypeNameColumnName)
				.Column(SysSettingsIsCacheableColumnName)
				.Column(SysSettingsValuePositionColumnName)
				.Column("SysAdminUnitId")
				.Column(SysSettingsValueTextValueColumnName)
				.Column(SysSettingsValueIntegerValueColumnName)
				.Column(SysSettingsValueFloatValueColumnName)
				.Column(SysSettingsValueBooleanValueColumnName)
				.Column(SysSettingsValueDateTimeValueColumnName)
				.Column(SysSettingsValueGuidValueColumnName)
				.Column(SysSettingsValueBinaryValueColumnName);
			AddSettingsAdditionalColumns(query);
			return query;
		}

		protected Select GetSettingsQueryJoin(Select select) {
			// The left join keeps settings that have no value rows.
			return select
				.From(SysSettingsTableName)
				.LeftOuterJoin(SysSettingsValueTableName).On(SysSettingsTableName, SysSettingsIdColumnName)
						.IsEqual(SysSettingsValueTableName, SysSettingsValueSysSettingsIdColumnName) as Select;
		}

		protected Select GetIsCacheableSettingsQueryFilter(QueryCondition condition) {
			// Wrapping the filter in a block lets callers append further conditions to the same
			// query.
			return condition
				.OpenBlock(SysSettingsTableName, SysSettingsIsCacheableColumnName).IsEqual(Column.Parameter(true))
				.CloseBlock() as Select;
		}

		protected Select GetCodeSettingsQueryFilter(QueryCondition condition, string settingsCode) {
			return condition
				.OpenBlock(SysSettingsTableName, SysSettingsCodeColumnName).IsEqual(Column.Parameter(settingsCode))
				.CloseBlock() as Select;
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Installs the system engine and returns a disposable that puts the previous engine back.
		/// An empty disposable comes back when the feature flag is off or the system engine is
		/// already active, so in nested use only the outermost disposal restores anything. Example:
		/// the outer call saves engine E and installs the system engine, an inner call gets Empty,
		/// and disposing the outer result restores E.
		/// </summary>
		internal IDisposable CreateSystemSecurityContext() {
			if (_dbSecurityEngine is SystemDBSecurityEngine || !GlobalAppSettings.FeatureDisableAdminRightsInScriptTask) {
				return Disposable.Empty;
			}
			lock (_dbSecurityEngineLock) {
				_currentDbSecurityEngine = _dbSecurityEngine;
				_dbSecurityEngine = _systemDbSecurityEngine;
			}
			return new Disposable(() => {
				lock (_dbSecurityEngineLock) {
					DBSecurityEngine = _currentDbSecurityEngine;
					_currentDbSecurityEngine = null;
				}
			});
		}

		/// <summary>
		/// LicException is rethrown unchanged; any other failure is wrapped in
		/// InvalidObjectStateException with the original as inner exception, and _licHelper then
		/// keeps its earlier value.
		/// </summary>
		internal void InitializeLicHelper(bool throwLicExceptions) {
			try {
				LicManager licManager = AppConnection.LicManager;
				_licHelper = licManager.GetInitializedLicHelper(this, throwLicExceptions);
			} catch (Exception ex) {
				// Повторное возбуждение нефатальных LicExceptions
				if (ex is LicException) {
					throw;
				}
				// Любая другая ошибка: лицензия невалидна
				throw new InvalidObjectStateException(
					new LocalizableString("DorraVex.Core", "LicHelper.Exception.LicHelperNotInitialized"), ex);
			}
		}

		internal virtual bool TryCheckLicense() {
			// Having the "Login" operation license decides whether the user may log in at all.
			return LicHelper.GetHasOperationLicense("Login");
		}

		internal virtual void CheckLicense() {
			if (!TryCheckLicense()) {
				throw new LicException(new LocalizableString("DorraVex.Core", "UserConnection.Exception.Failed.InactiveLicense"));
			}
		}

		internal virtual Type GetSecurityEngineType() {
			// Overridable so derived connections can pick another security engine type than the
			// configured one.
			return DBSettings.GeneralSection.SecurityEngineType;
		}

		internal virtual DBExecutor CreateDbExecutor()
		{
			// Goes through the settable factory, so tests or derived code can supply executors.
			return DbExecutorFactory();
		}
		
		/// <summary>
		/// Returns the value of the configuration item for a certain administrative unit.
		/// </summary>
		/// <param name="adminUnitId">Administrative unit identifier.</param>
		/// <param name="settingsCode">Settings code.</param>
		/// <returns>Configuration value.</returns>
		/// <remarks>If the system setting does not exist, an exception <see cref="ItemNotFoundException" /> is generated.</remarks>
		[DorraVexObsolete("7.13.0 | Use SysSettings.GetValue instead")]
		internal virtual object GetSettingsValue(Guid adminUnitId, string settingsCode) {
			return InternalGetSettingsValue(adminUnitId, settingsCode);
		}
		
		/// <summary>
		/// Tells whether the current user has any value row for the code, using the same
		/// smallest-Position rule as InternalGetSettingsValue; the cache is not consulted.
		/// </summary>
		[DorraVexObsolete("7.13.0 | Use SysSettings.GetValueExists instead")]
		internal virtual bool GetSettingsValueExists(string settingsCode) {
			Query minPositionQuery = new Select(this)
				.Column(Func.Min(SysSettingsValuePositionColumnName))
				.From(SysSettingsValueTableName).As("MinPosition")
				.Where("MinPosition",
					SysSettingsValueSysSettingsIdColumnName).IsEqual(SysSettingsTableName, SysSettingsIdColumnName)
				.And()
				.Exists(new Select(this)
					.Column(Column.Const(1))
					.From(SysAdminUnitInRoleTableName)
					.Where(SysAdminUnitInRoleTableName,
						SysAdminUnitInRoleSysAdminUnitIdColumnName).IsEqual(Column.Parameter(CurrentUser.Id))
					.And(SysAdminUnitInRoleTableName,
						SysAdminUnitInRoleSysAdminUnitRoleIdColumnName).IsEqual("MinPosition", SysSettingsValueSysAdminUnitIdColumnName)
			) as Select;
			Select settingsQuery = new Select(this)
				.Column(SysSettingsTableName, SysSettingsCodeColumnName)
				.From(SysSettingsTableName)
				.InnerJoin(SysSettingsValueTableName).On(SysSettingsTableName, SysSettingsIdColumnName)
						.IsEqual(SysSettingsValueTableName, SysSettingsValueSysSettingsIdColumnName)
				.Where()
				.Exists(new Select(this)
					.Column(Column.Const(1))
					.From(SysAdminUnitInRoleTableName)
					.Where(SysAdminUnitInRoleTableName,
						SysAdminUnitInRoleSysAdminUnitIdColumnName).IsEqual(Column.Parameter(CurrentUser.Id))
					.And(SysAdminUnitInRoleTableName,
						SysAdminUnitInRoleSysAdminUnitRoleIdColumnName).IsEqual(SysSettingsValueTableName,
																		SysSettingsValueSysAdminUnitIdColumnName)
				).And(SysSettingsValueTableName, SysSettingsValuePositionColumnName).IsEqual(minPositionQuery)
				.And(SysSettingsTableName, SysSettingsCodeColumnName).IsEqual(Column.Parameter(settingsCode)) as Select;
			using (DBExecutor dbExecutor = EnsureDBConnection()) {
				using (IDataReader dr = settingsQuery.ExecuteReader(dbExecutor)) {
					return dr.Read();
				}
			}
		}
		
		internal virtual IProcessEngine GetProcessEngine()
		{
			// Resolved from RequestServices and initialized with this connection; ProcessEngine
			// keeps the result.
			var res = RequestServices.GetService<IProcessEngine>();
			res.Initialize(this);
			return res;
		}

		[DorraVexObsolete("7.13.0 | Use SysSettings.GetValue instead")]
		internal object GetSettingsValue(string settingsCode) {
			object value;
			// Throws ItemNotFoundException when neither the cache nor the database gives a value
			// for the user.
			if (TryGetSettingsValue(settingsCode, out value)) {
				return value;
			}
			throw new ItemNotFoundException(string.Format(new LocalizableString("DorraVex.Core",
						"UserConnection.Exception.SettingsByCodeNotFound"), settingsCode));
		}

		[DorraVexObsolete("7.13.0 | Use SysSettings.GetValue instead")]
		internal T GetSettingsValue<T>(string settingsCode, T defaultValue) {
			object value;
			if (TryGetSettingsValue(settingsCode, out value)) {
				return value != null ? (T)value : default(T);
			}
			TryAddDefaultValueToCache(settingsCode, defaultValue);
			return defaultValue;
		}

		internal QueryCondition GetReadRecordRightConditions(string owner, EntitySchema schema, string schemaAlias) {
			// With the flag on, the security engine's own conditions are used, so the engine swap
			// in CreateSystemSecurityContext affects them; otherwise the per-connection cache is
			// used.
			if (GlobalAppSettings.FeatureDisableAdminRightsInScriptTask) {
				return DBSecurityEngine.GetReadRecordRightConditions(owner, schema, schemaAlias);
			}
			return GetReadRecordRightConditionsOld(owner, schema, schemaAlias);
		}

		internal QueryCondition GetEditRecordRightConditions(EntitySchema schema) {
			if (GlobalAppSettings.FeatureDisableAdminRightsInScriptTask) {
				return DBSecurityEngine.GetEditRecordRightConditions(schema);
			}
			return GetEditRecordRightConditionsOld(schema);
		}

		internal QueryCondition GetDeleteRecordRightConditions(EntitySchema schema) {
			if (GlobalAppSettings.FeatureDisableAdminRightsInScriptTask) {
				return DBSecurityEngine.GetDeleteRecordRightConditions(schema);
			}
			return GetDeleteRecordRightConditionsOld(schema);
		}

		internal void SetForceUseTimeZone(bool forceUseTimeZone) {
			// Takes effect at the next SetUserTimeZone, during login or RefreshCurrentUserInfo.
			_forceUseTimeZone = forceUseTimeZone;
		}

		/// <summary>
		/// Completely refreshes the item manager cache.
		/// </summary>
		internal void RefreshSchemaManagersItems() {
			// Only these four cached managers are cleared; the task, system-entity, image-list and
			// value-list managers stay.
			_clientUnitSchemaManager = null;
			_entitySchemaManager = null;
			_processSchemaManager = null;
			_sourceCodeSchemaManager = null;
		}

		/// <summary>
		/// Initializes external access info.
		/// </summary>
		internal void InitializeExternalAccessInfo(Guid externalAccessId) {
			// Does nothing when the feature is off or the id is empty. ExternalAccessId is set
			// before the lookup, which runs through the system user connection; when no record is
			// found a SecurityException follows, otherwise the two flags are copied from it.
			if (!GlobalAppSettings.FeatureExternalAccessRestrictions || externalAccessId.IsEmpty()) {
				return;
			}
			ExternalAccessId = externalAccessId;
			var select = (Select)new Select(AppConnection.SystemUserConnection)
					.Top(1)
					.Column("ea", "Id")
					.Column("ea", "IsDataIsolationEnabled")
					.Column("ea", "IsSystemOperationsRestricted")
					.From("ExternalAccess").As("ea")
					.LeftOuterJoin(SysAdminUnitTableName).As("au").On("ea", "GrantorId").IsEqual("au", "ContactId")
					.Where("ea", "Id").IsEqual(Column.Parameter(externalAccessId));
			Guid accessId = Guid.Empty;
			select.ExecuteReader(reader => {
				accessId = reader.GetColumnValue<Guid>("Id");
				IsDataIsolationEnabled = reader.GetColumnValue<bool>("IsDataIsolationEnabled");
				IsSystemOperationsRestricted = reader.GetColumnValue<bool>("IsSystemOperationsRestricted");
			});
			if (accessId.IsEmpty()) {
				throw new SecurityException("Provided external access data is invalid");
			}
		}

		/// <summary>
		/// Initializes mobile client properties.
		/// </summary>
		internal void InitializeMobileClientProperties() {
			IsMobileClient = true;
		}

		/// <summary>
		/// Define the logical state of the user.
		/// </summary>
		/// <param name="authData">Current user session data.</param>
		/// <returns>Returns True if the user has not logged out in a parallel session. False if the user is reassigned another session.</returns>
		internal bool VerifyIsCurrentUserLoggedIn(AuthData authData) {
			// True only when the user row is LoggedIn with an open session and authData is not
			// null, and authData either has no stored hash, matches the freshly computed hash or
			// belongs to an SSP user. Password age data enters the hash only when MaxPasswordAge
			// is above 0.
			Select query = GetLoggedInUserInfoSelect();
			using (DBExecutor dbExecutor = EnsureDBConnection()) {
				using (IDataReader dataReader = query.ExecuteReader(dbExecutor)) {
					if (dataReader.Read()) {
						int maxPasswordAge = SysSettings.GetValue(this, "MaxPasswordAge", 0);
						var passwordAgeModified = (maxPasswordAge > 0);
						string userStateHashCurrent = AuthUtilities.GetUserStateHash(dataReader, passwordAgeModified);
						return authData != null && (string.IsNullOrEmpty(authData.UserStateHash) ||
							(userStateHashCurrent == authData.UserStateHash || authData.UserType == UserType.SSP));
					}
				}
			}
			return false;
		}
		#endregion

		#region Methods: Protected Internal

		protected internal Select GetRootAdminUnitGroupSelect(UserType userType) {
			// Picks one organisation unit without a parent for the given connection type;
			// GetRootAdminUnitGroupName adds a Name column to the same select.
			return new Select(this)
					.Top(1)
					.Column(SysAdminUnitIdColumnName)
					.From(SysAdminUnitTableName)
						.Where(SysAdminUnitSysAdminUnitTypeValueColumnName).IsEqual(
							Column.Parameter(SysAdminUnitType.Organisation))
						.And("ConnectionType").IsEqual( Column.Parameter(userType) )
						.And("ParentRoleId").IsNull() as Select;
		}

		/// <summary>
		/// Checking the availability of the configuration item.
		/// </summary>
		/// <param name="dataReader"></param>
		/// <returns>Returns True if the configuration item is available, otherwise – False. Returns True by default.</returns>
		[DorraVexObsolete("7.13.0")]
		protected internal virtual bool CheckIsSettingValueAvailable(IDataReader dataReader) {
			// Base hook: every value row is treated as available, so ReadSettingsValues always
			// loads it.
			return true;
		}

		/// <summary>
		/// Adds additional columns to configuration elements query.
		/// </summary>
		/// <param name="select">Request object.</param>
		[DorraVexObsolete("7.13.0")]
		protected internal virtual void AddSettingsAdditionalColumns(Select select) {
		}

		/// <summary>
		/// Returns the current administrative unit collection of the user.
		/// </summary>
		[Obsolete("7.15.4")]
		protected internal virtual Collection<Guid> GetUserAdminUnitCollection() {
			// Taken from the security engine, so it follows whichever engine is installed at the
			// moment.
			var engine = DBSecurityEngine;
			return engine.GetUserAdminUnitWithoutUserTypesCollection();
		}

		/// <summary>
		/// Creates the configured engine and initializes it; the system engine is initialized only
		/// when FeatureDisableAdminRightsInScriptTask is on, the only case in which it is swapped
		/// in.
		/// </summary>
		protected internal void InternalInitializeDBSecurityEngine() {
			Type engineType = GetSecurityEngineType();
			_dbSecurityEngine = (DBSecurityEngine)Activator.CreateInstance(engineType);
			_dbSecurityEngine.Initialize(this);
			if (GlobalAppSettings.FeatureDisableAdminRightsInScriptTask) {
				_systemDbSecurityEngine.Initialize(this);
			}
		}

		protected internal virtual void InitializeDBSecurityEngine() {
			InternalInitializeDBSecurityEngine();
		}

		/// <summary>
		/// Initializes the current user information.
		/// </summary>
		/// <param name="userName">User login.</param>
		/// <param name="timeZone">Current user time zone.</param>
		/// <param name="clientIP">User IP address.</param>
		/// <param name="agent">User agent.</param>
		/// <param name="needRegisterSessionStart">Need register SysUserSession session.</param>
		protected internal virtual void InitializeCurrentUser(string userName, TimeZoneInfo timeZone,
			string clientIP = null, string agent = null, bool needRegisterSessionStart = true) {
			// CurrentUser is replaced and the culture set before the checks, so a failed check
			// still leaves the new user loaded. The security engine receives the user only after
			// the active and contact checks pass, the license cache is cleared right before
			// CheckLicense, and the session row is written last.
			MoveUserOpenIdTokenFromApplicationToSessionData(userName);
			ReadCurrentUserInfo(userName, timeZone, clientIP);
			SetCurrentUserCulture();
			SysAdminUnitType adminUnitType = CurrentUser.SysAdminUnitTypeValue;
			// Inactive users get the same generic login failure as unknown users.
			if (!CurrentUser.Active) {
				throw new SecurityException(
					new LocalizableString("DorraVex.Core", "UserConnection.Exception.Failed.LoginForUser"));
			}
			// Only regular users need a contact name; portal users may have none.
			if (adminUnitType == SysAdminUnitType.User && string.IsNullOrWhiteSpace(CurrentUser.ContactName)) {
				throw new SecurityException(
					string.Format(new LocalizableString("DorraVex.Core",
						"UserConnection.Exception.Failed.UserContactNameIsEmpty"), userName));
			}
			DBSecurityEngine.SetCurrentUserInfo(CurrentUser);
			ClearUserLicenseCache();
			CheckLicense();
			if (needRegisterSessionStart) {
				RegisterSessionStart(clientIP, agent);
			}
		}

		/// <summary>
		/// Restores user information.
		/// </summary>
		protected internal virtual void RestoreCurrentUserInfo() {
			// Builds CurrentUser from the first row of the stored user table; the table has to be
			// loaded first, by login, refresh or deserialization.
			EntitySchema userInfoSchema = SystemEntitySchemaManager.FindInstanceByName("SysUserInfo");
			CurrentUser = (SysUserInfo)userInfoSchema.CreateEntity(this);
			CurrentUser.TimeZoneId = (string) _currentUserDataTable.Rows[0]["TimeZoneId"];
			using (IDataReader dataReader = _currentUserDataTable.CreateDataReader()) {
				dataReader.Read();
				CurrentUser.Load(dataReader);
			}
		}

		/// <summary>
		/// Validates whether this TimeZoneId is valid.
		/// </summary>
		protected internal virtual bool GetIsTimeZoneValid(string userTimeZoneId)
		{
			// A blank id counts as invalid, so SetUserTimeZone falls back to the default zone,
			// while an id TZConvert cannot resolve throws InvalidUserTimeZoneException instead.
			// TZConvert accepts Windows and IANA ids.
			if (string.IsNullOrWhiteSpace(userTimeZoneId)) {
				return false;
			}

			try {
				var timeZoneInfo = TZConvert.GetTimeZoneInfo(userTimeZoneId);
				return timeZoneInfo != null;
			} catch {
				throw new InvalidUserTimeZoneException(new LocalizableString("DorraVex.Core", 
					"UserConnection.Exception.Failed.InvalidUserTimeZone"));
			}
		}

		/// <summary>
		/// Returns the time zone code based on the configuration element <see cref="SysSettings.DefaultTimeZone" />
		///  or <see cref="TimeZoneInfo.Id" /> if the specified configuration setting does not exist.
		/// </summary>
		/// <returns>Time zone code.</returns>
		protected internal virtual string GetDefaultTimeZone(TimeZoneInfo timeZone)
		{
			object value;
			// The DefaultTimeZone default value is read through the settings engine or by a direct
			// query under a lock on this instance. A non-empty Guid is a TimeZone record id whose
			// Code is returned; otherwise the supplied zone's id, or the server's local zone when
			// none was supplied.
			if (GlobalAppSettings.FeatureUseSysSettingsEngine) {
				SysSettings.TryGetDefValue(this, "DefaultTimeZone", out value);
			} else {
				lock (this) {
					value = FindDefSettingsValueWithoutCaching("DefaultTimeZone");
				}
			}
			if (value != null) {
				var timeZoneRecordId = (Guid)value;
				if (timeZoneRecordId.IsNotEmpty()) {
					return GetTimeZoneCode(timeZoneRecordId);
				}
			}
			return (timeZone == null) ? TimeZoneInfo.Local.Id : timeZone.Id;
		}

		/// <summary>
		/// Attempts to get a value from the cache.
		/// </summary>
		/// <param name="settingsCode">Settings code.</param>
		/// <param name="value">Out parameter at which the value is written.</param>
		/// <returns>Returns True if the value was successfully extracted, otherwise – False.</returns>
		[DorraVexObsolete("7.13.0")]
		protected internal virtual bool TryGetSettingsValueFromCache(string settingsCode, out object value) {
			// The lock makes threads load the full cache one at a time when the shared dictionary
			// is absent. Once it is loaded, the code is looked up against the user's admin units;
			// an unknown code or an unavailable setting gives false, and TryGetSettingsValue then
			// queries the database.
			ConcurrentDictionary<string,KeyValuePair<Guid, object>[]> allCacheableSysSettingsValues = CurrentAllCacheableSysSettingsValues;
			lock (_settingsValueSelectLocker) {
				if (allCacheableSysSettingsValues == null) {
					allCacheableSysSettingsValues = GetAllCacheableSettingsValuesFromDb();
					CurrentAllCacheableSysSettingsValues = allCacheableSysSettingsValues;
				}
			}
			if (IsSettingsAvailable(settingsCode) && allCacheableSysSettingsValues.ContainsKey(settingsCode)) {
				return TryGetSettingsValueForAdminUnit(allCacheableSysSettingsValues[settingsCode], out value);
			}
			value = null;
			return false;
		}

		/// <summary>
		/// Attempts to extract the value of the configuration item by code.
		/// </summary>
		/// <param name="settingsCode">Settings code.</param>
		/// <param name="value">Out parameter at which the value is written.</param>
		/// <returns>Returns True if the value was successfully extracted, otherwise – False.</returns>
		[DorraVexObsolete("7.13.0")]
		protected internal virtual bool TryGetSettingsValue(string settingsCode, out object value) {
			// Cache first, database second; the database path may also refresh the shared entry of
			// a cacheable setting.
			var valueExists = TryGetSettingsValueFromCache(settingsCode, out value);
			if (!valueExists) {
				value = GetSettingsValueByCodeFromDB(settingsCode, out valueExists);
			}
			return valueExists;
		}
		#endregion

		#region Methods: Public

		/// <summary>
		/// Resets the cache of system settings data of all administrative units.
		/// </summary>
		public void ResetSettingsCache()
		{
			// With the shared dictionary gone, the next cache lookup rebuilds it from the
			// database.
			CurrentAllCacheableSysSettingsValues = null;
		}

		/// <summary>
		/// Resets the cached system settings value data for all administrative units.
		/// </summary>
		/// <param name="settingsCode">The name of the system setting.</param>
		public void ResetSettingsCache(string settingsCode)
		{
			var currentAllCacheableSysSettingsValues = CurrentAllCacheableSysSettingsValues;
			KeyValuePair<Guid, object>[] value;
			// The dictionary is written back after the removal, so the cache store records the
			// change.
			if (currentAllCacheableSysSettingsValues != null && currentAllCacheableSysSettingsValues.TryRemove(settingsCode, out value)) {
				CurrentAllCacheableSysSettingsValues = currentAllCacheableSysSettingsValues;
			}
		}

		/// <summary>
		/// Sets the user culture settings.
		/// </summary>
		public virtual void SetCurrentUserCulture() {
			// When the language linked to the user has a different short date pattern, the user's
			// culture is cloned, so the original culture object stays as it was, and the date and
			// time patterns, separators and AM/PM designators are copied in. When the short
			// patterns already match, nothing is copied even if other patterns differ.
			CultureInfo culture = CurrentUser.Culture;
			if (DateTimeFormat != null) {
				DateTimeFormatInfo sysLanguageDtf = DateTimeFormat.DateTimeFormat;
				if (culture.DateTimeFormat.ShortDatePattern != sysLanguageDtf.ShortDatePattern) {
					culture = (CultureInfo) CurrentUser.Culture.Clone();
					DateTimeFormatInfo cultureDtf = culture.DateTimeFormat;
					cultureDtf.ShortDatePattern = sysLanguageDtf.ShortDatePattern;
					cultureDtf.AMDesignator = sysLanguageDtf.AMDesignator;
					cultureDtf.DateSeparator = sysLanguageDtf.DateSeparator;
					cultureDtf.FullDateTimePattern = sysLanguageDtf.FullDateTimePattern;
					cultureDtf.LongDatePattern = sysLanguageDtf.LongDatePattern;
					cultureDtf.LongTimePattern = sysLanguageDtf.LongTimePattern;
					cultureDtf.MonthDayPattern = sysLanguageDtf.MonthDayPattern;
					cultureDtf.PMDesignator = sysLanguageDtf.PMDesignator;
					cultureDtf.ShortDatePattern = sysLanguageDtf.ShortDatePattern;
					cultureDtf.ShortTimePattern = sysLanguageDtf.ShortTimePattern;
					cultureDtf.TimeSeparator = sysLanguageDtf.TimeSeparator;
					cultureDtf.YearMonthPattern = sysLanguageDtf.YearMonthPattern;
				}
			}
			GeneralResourceStorage.SetCurentCulture(culture, true);
		}

		/// <summary>
		/// Initializes the <see cref="UserConnection" /> instance based on the settings of the AppConnection.
		/// </summary>
		public void Initialize() {
			// Uses the settings of the current AppConnection.
			Initialize(AppConnection.AppSettings);
		}

		/// <summary>
		/// Initializes the <see cref="UserConnection" /> based on the specified configuration settings.
		/// </summary>
		/// <param name="appSettings">The application application settings are available.
		/// Determines the path to the proper directory and initializes the value of use in the configuration file.</param>
		public void Initialize(AppConfigurationSectionGroup appSettings)
		{
			// Null settings leave the instance uninitialized, and without a DB configuration group
			// only the manager provider is set up. The security engine comes first, and the DB
			// engine is created after the executor settings, with the retry factory last.
			if (appSettings == null) {
				return;
			}
			UserManagerProvider.Initialize(appSettings.ManagerProviderConfigurationSection, ManagerScope.user);
			DBSettings = appSettings.DBConfigurationSectionGroup as DBConfigurationSectionGroup;
			if (DBSettings != null) {
				InitializeDBSecurityEngine();
				InitializeDBExecutor(appSettings);
				InitializeDBEngine();
				InitializeDBTypeConverter();
				InitializeRetryDBOperationFactory();
			}
		}

		public Guid GetRootAdminUnitGroupId(UserType userType) {
			Select query = GetRootAdminUnitGroupSelect(userType);
			// Stays Guid.Empty when no root group matches.
			Guid rootGroupId = Guid.Empty;
			query.ExecuteReader(dr => {
				rootGroupId = dr.GetColumnValue<Guid>(SysAdminUnitIdColumnName);
			});
			return rootGroupId;
		}

		public string GetRootAdminUnitGroupName(UserType userType) {
			Select query = GetRootAdminUnitGroupSelect(userType);
			query.Column("Name");
			string rootGroupName =  string.Empty;
			query.ExecuteReader(dr => {
				rootGroupName = dr.GetColumnValue<string>("Name");
			});
			return rootGroupName;
		}

		/// <summary>
		/// Returns the value of the default system setting.
		/// Generates an exception if no setting exists.
		/// </summary>
		/// <param name="settingsCode">Settings code.</param>
		/// <returns>Sys setting value.</returns>
		[DorraVexObsolete("7.13.0 | Use SysSettings.GetDefaultValue instead")]
		public virtual object GetDefSettingsValueWithoutCaching(string settingsCode) {
			// пока без кэша для системных настроек
			lock (this) {
				// Same lookup as FindDefSettingsValueWithoutCaching, but a null value, including a
				// missing setting, becomes ItemNotFoundException.
				object settingValue = FindDefSettingsValueWithoutCaching(settingsCode);
				if (settingValue != null) {
					return settingValue;
				}
				throw new ItemNotFoundException(new LocalizableString(
						"DorraVex.Core", "UserConnection.Exception.SettingsByCodeNotFound"), settingsCode);
			}
		}

		/// <summary>
		/// Performs user connection authorization in accordance with the specified
		/// database <paramref name="userName"/> login and password <paramref name=" userPassword" />.
		/// </summary>
		/// <param name="userName">User login in database.</param>
		/// <param name="userPassword">User password in database.</param>
		public void LoginToDB(string userName, string userPassword) {
			// Checks the credentials by pinging the database, then sets CurrentUser to a new
			// SysUserInfo entity without loading user data or registering a session.
			DBExecutor.PingDB(this, userName, userPassword);
			EntitySchema userInfoSchema = SystemEntitySchemaManager.FindInstanceByName("SysUserInfo");
			CurrentUser = (SysUserInfo)userInfoSchema.CreateEntity(this);
		}

		/// <summary>
		/// Performs user connection authorization from alien service.
		/// </summary>
		public void AuthenticatedInitialize() {
			// For users already authenticated elsewhere: rebuilds CurrentUser from the stored
			// table and hands it to the security engine, with no license check and no session
			// registration.
			RestoreCurrentUserInfo();
			DBSecurityEngine.SetCurrentUserInfo(CurrentUser);
		}

		/// <summary>
		/// Performs user connection authorization in accordance with specified user name.
		/// </summary>
		/// <param name="userName">The user login.</param>
		/// <param name="timeZone">Current user time zone.</param>
		/// <param name="needRegisterSessionStart">Need register SysUserSession session.</param>
		public void Login(string userName, TimeZoneInfo timeZone = null, bool needRegisterSessionStart = true) {
			// Delegates with no client IP or agent, so the session row gets null for both.
			InitializeCurrentUser(userName, timeZone, null, null, needRegisterSessionStart);
		}

		/// <summary>
		/// Performs user connection authorization in accordance with specified user name.
		/// </summary>
		/// <param name="userName">The user login.</param>
		/// <param name="timeZone">Current user time zone.</param>
		/// <param name="clientIP">User IP-address.</param>
		/// <param name="agent">User agent information.</param>
		/// <param name="needRegisterSessionStart">Need register SysUserSession session.</param>
		public void Login(string userName, TimeZoneInfo timeZone, string clientIP, string agent, 
			bool needRegisterSessionStart = true) {
			InitializeCurrentUser(userName, timeZone, clientIP, agent, needRegisterSessionStart);
		}

		/// <summary>
		/// Performs user connection authorization in accordance with specified user name, password and solution.
		/// </summary>
		/// <param name="userName">User login.</param>
		/// <param name="userPassword">User password.</param>
		/// <param name="solutionName">Name of user solution.</param>
		/// <param name="timeZone">Current user time zone.</param>
		/// <param name="needRegisterSessionStart">Need register SysUserSession session.</param>
		public void Login(string userName, string userPassword, string solutionName, TimeZoneInfo timeZone, 
			bool needRegisterSessionStart = true) {
			// The user is initialized first, then the name and password are validated against
			// general users; any result other than Success throws the same login failure.
			InitializeCurrentUser(userName, timeZone, null, null, needRegisterSessionStart);
			UserValidateResult result = SysAdminUnit.ValidateAdminUnitNamePassword(this, ref userName, userPassword, UserType.General);
			switch (result) {
				case UserValidateResult.Success:
					break;
				default:
					throw new SecurityException(new LocalizableString("DorraVex.Core",
						"UserConnection.Exception.Failed.LoginForUser"));
			}
		}

		/// <summary>
		/// Terminates user session.
		/// </summary>
		/// <param name="sessionId">Session identifier.</param>
		/// <param name="userId">User identifier.</param>
		public void TerminateUserSession(string sessionId, Guid userId) {
			// Ends the open row of sessionId with AdminTermination, removes the in-process session
			// entry when the mode is InProc, and logs the end; nothing happens unless this
			// connection's session registered a start.
			if (!IsSessionStartRegistered) {
				return;
			}
			RegisterSessionEnd(sessionId, SessionEndMethod.AdminTermination);
			if (IsSessionStateModeInProc) {
				TerminateSessionInProc(sessionId);
			}
			OperationLogger.Instance.LogUserSessionEnd(this);
		}

		/// <summary>
		/// Terminates user session.
		/// </summary>
		/// <param name="sessionId">Session identifier.</param>
		public void TerminateUserSession(string sessionId) {
			TerminateUserSession(sessionId, CurrentUser.Id);
		}

		/// <summary>
		/// Terminates all users sessions.
		/// </summary>
		/// <param name="userId">User identifier.</param>
		public void TerminateUserSessions(Guid userId) {
			// Marks every SysUserSession row of userId ended by AdminTermination, then clears
			// LoggedIn when no open row remains. The in-process removal uses this connection's own
			// SessionId.
			if (!IsSessionStartRegistered) {
				return;
			}
			if (IsSessionStateModeInProc) {
				TerminateSessionInProc(SessionId);
			}
			var update = new Update(this, "SysUserSession")
				.Set("SessionEndDate", new QueryParameter(DateTime.UtcNow))
				.Set("SessionEndMethod", new QueryParameter((int) SessionEndMethod.AdminTermination))
				.Where("SysUserId").IsEqual(new QueryParameter(userId)) as Update;
			lock (_userSessionLocker) {
				update.Execute();
			}
			// if required, set cur user to be "not logged in"
			CheckUserLoggedOut(userId);
			OperationLogger.Instance.LogUserSessionEnd(this);
		}

		/// <summary>
		/// Creates and opens a database connection.
		/// </summary>
		/// <returns>Returns the <see cref="DBExecutor" /> object.</returns>
		public virtual DBExecutor EnsureDBConnection() {
			return EnsureDBConnection(QueryKind.Default);
		}

		public virtual DBExecutor EnsureDBConnection(QueryKind queryKind) {
			// With query kinds off, every request uses the Default executor.
			if (!GlobalAppSettings.UseQueryKinds) {
				queryKind = QueryKind.Default;
			}
			DBExecutor dbExecutor = GetOrCreateDbExecutor(DBEngine.AllowsMars, queryKind);
			dbExecutor.EnsureDBConnection();
			if (GlobalAppSettings.EnableLongLivedDbConnectionsLogging) {
				// Records when and from where an executor was first opened, keyed by its hash
				// code; TryAdd keeps the first entry.
				var valueTuple = ValueTuple.Create(DateTime.Now, Environment.StackTrace);
				DBExecutor.EnsuredExecutors.TryAdd(dbExecutor.GetHashCode(), valueTuple);
			}
			return dbExecutor;
		}

		/// <summary>
		/// Returns the system manager.
		/// </summary>
		/// <param name="schemaManagerName">The name of the system manager.</param>
		/// <returns>Return the system manager <see cref="ISchemaManager" />.</returns>
		public virtual ISchemaManager GetSchemaManager(string schemaManagerName) {
			// A missing workspace is reported with the current user's name, so CurrentUser has to
			// be set for that message.
			if (string.IsNullOrEmpty(schemaManagerName)) {
				throw new ArgumentNullOrEmptyException(nameof(schemaManagerName));
			}
			if (Workspace == null) {
				throw new InvalidObjectStateException(
					string.Format(new LocalizableString("DorraVex.Core", "UserConnection.Exception.WorkspaceIsNull"),
						CurrentUser.Name));
			}
			return Workspace.SchemaManagerProvider.GetManager(schemaManagerName);
		}

		/// <summary>
		/// Check user session validity of in the current connection.
		/// </summary>
		/// <param name="authData">User session data.</param>
		/// <returns>Returns True if the user connection is valid, otherwise – False.</returns>
		[Obsolete("7.18.4 | Method is not in use and will be removed in upcoming releases")]
		public bool CheckIsCurrentUserLoggedIn(AuthData authData) {
			// Within one minute of the last stored check this returns true without a query;
			// otherwise it stores the new time and queries. Example: a check stored at 10:00:00
			// makes a call at 10:00:40 return true, while one at 10:01:05 queries. The first call
			// in a session returns true because the getter seeds the time.
			DateTime now = DateTime.UtcNow;
			if (now - LastIsCurrentUserLoggedInCheckingTime < TimeSpan.FromMinutes(1)) {
				return true;
			}
			LastIsCurrentUserLoggedInCheckingTime = now;
			return VerifyIsCurrentUserLoggedIn(authData);
		}

		/// <summary>
		/// Closes user connection.
		/// </summary>
		/// <param name="sessionEndMethod">Session closing method.</param>
		/// <param name="needRegisterSessionEnd">Need register SysUserSession.SessionEndDate.</param>
		public void Close(SessionEndMethod sessionEndMethod, bool needRegisterSessionEnd = true) {
			// Ends the session row when asked, clears the session stores through the same switch
			// SessionCache and SessionData use, logs the end only when registering with a known
			// user, then disposes the instance.
			if (needRegisterSessionEnd) {
				RegisterSessionEnd(sessionEndMethod);
			}
			if (GlobalAppSettings.ClearDataAndCacheOnSessionEnd) {
			    _sessionStores.Clear(SessionId);
			}
			else {
				ClearSessionCache();
				ClearSessionData();
			}
			if (needRegisterSessionEnd && CurrentUser != null) {
				OperationLogger.Instance.LogUserSessionEnd(this);
			}
			Dispose();
		}

		/// <summary>
		/// Updates user information in accordance with the current connection.
		/// </summary>
		public void RefreshCurrentUserInfo() {
			// Reloads the user row with the stored name, time zone and client IP, so changes made
			// in the database show up in CurrentUser.
			if (CurrentUser == null) {
				throw new NullOrEmptyException(
					new LocalizableString("DorraVex.Core", "UserConnection.Exception.CurrentUserIsNull"));
			}
			ReadCurrentUserInfo(CurrentUser.Name, CurrentUser.TimeZone, CurrentUser.ClientIP);
		}

		/// <summary>
		/// Returns the IP address of the client in the current session.
		/// </summary>
		/// <param name="userConnection">Database connection.</param>
		/// <returns>Client ip.</returns>
		public static string GetClientIp(UserConnection userConnection) {
			// Reads every session of the user in ascending start order and keeps the last row, so
			// the latest session's IP wins, and "unknown" is returned when there is none. Every
			// "ffff" substring is then removed from the result.
			string clientIp = "unknown";
			if (userConnection == null) {
				throw new ArgumentNullException(nameof(userConnection));
			}
			Query query = new Select(userConnection)
					.Column("ClientIP").Column("SessionStartDate").Distinct()
					.From("SysUserSession").Where().OpenBlock("SysUserId").IsEqual(
						Column.Parameter(userConnection.CurrentUser.Id)).CloseBlock()
					.OrderBy(OrderDirectionStrict.Asc, "SessionStartDate");
			using (DBExecutor dbExecutor = userConnection.EnsureDBConnection()) {
				using (IDataReader dr = query.ExecuteReader(dbExecutor)) {
					while (dr.Read()) {
						clientIp = dr.GetColumnValue<string>("ClientIP");
					}
				}
			}
			if (clientIp.Contains("ffff")) {
				clientIp = clientIp.Replace("ffff", string.Empty);
			}
			return clientIp;
		}

		public void Dispose() {
			// The scoped service provider is disposed first, then the executors are closed through
			// Dispose(true).
			_serviceProvider?.Dispose();
			_serviceProvider = null;
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		#region Interface: ISerializable

		/// <summary>
		/// The external-access values are written only with the feature on, which is why the
		/// deserialization constructor reads them by walking the entries.
		/// </summary>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context) {
			info.AddValue("IsSessionStateModeInProcInitialized", _isIsSessionStateModeInProcInitialized);
			info.AddValue("IsSessionStateModeInProc", _isSessionStateModeInProc);
			info.AddValue("SessionId", SessionId);
			info.AddValue("CurrentUser", _currentUserDataTable);
			if (GlobalAppSettings.FeatureExternalAccessRestrictions) {
				info.AddValue("IsDataIsolationEnabled", IsDataIsolationEnabled);
				info.AddValue("IsSystemOperationsRestricted", IsSystemOperationsRestricted);
				info.AddValue("ExternalAccessId", ExternalAccessId);
			}
		}

		#endregion
	}
	#endregion
}
