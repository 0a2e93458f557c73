/*
 * Supplies a UserConnection for work outside a web request. Request data, session cache and
 * session data are per-instance concurrent dictionaries. For a system user it loads CurrentUser
 * from the database row of the configured system user and installs a SystemDBSecurityEngine.
 * Otherwise user and security setup are left to the base class. InitializeCurrentUser chooses
 * between these paths from IsSystemUser, _useCurrentUserInfo and whether a user name was given.
 */
namespace DorraVex.Core
{

	#region Using directives

	using System.Data;
	using System;
	using System.Runtime.Serialization;
	using DorraVex.Common;
	using DorraVex.Core.DB;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Store;
	using global::Common.Logging;

	#endregion

	internal class BackgroundUserConnection : UserConnection
	{
		private bool _useCurrentUserInfo;
		private static readonly ILog _log = LogManager.GetLogger("DorraVex");

		private readonly ConcurrentDictionaryAdapter _requestData = new ConcurrentDictionaryAdapter();

		private readonly ConcurrentDictionaryAdapter _sessionCache = new ConcurrentDictionaryAdapter();

		private readonly ConcurrentDictionaryAdapter _sessionData = new ConcurrentDictionaryAdapter();

		#region Constructors: Internal

		/// <summary>
		/// A call with just a connection and a flag binds here rather than to the next constructor.
		/// C# prefers the candidate that needs no default parameter value filled in.
		/// </summary>
		internal BackgroundUserConnection(AppConnection appConnection, bool isSystemUser = false)
			: base(appConnection) {
			IsSystemUser = isSystemUser;
		}

		/// <summary>
		/// Reached only when useCurrentUserInfo is passed explicitly. With true, a system-user
		/// connection that is given a user name initializes that user instead of the system user.
		/// </summary>
		internal BackgroundUserConnection(AppConnection appConnection, bool isSystemUser, bool useCurrentUserInfo = false)
			: base(appConnection) {
			IsSystemUser = isSystemUser;
			_useCurrentUserInfo = useCurrentUserInfo;
		}
		#endregion

		#region Constructors: Protected

		protected internal BackgroundUserConnection(SerializationInfo info, StreamingContext context)
			: base(info, context) {
		}
		#endregion

		#region Properties: Internal

		internal bool IsSystemUser { get; }

		#endregion

		#region Properties: Public

		/// <summary>
		/// Data transfer object of current request from the authorization agent.
		/// </summary>
		public override IDataStore RequestData => _requestData;

		public override ICacheStore SessionCache => _sessionCache;

		public override IDataStore SessionData => _sessionData;

		#endregion

		#region Methods: Private

		/// <summary>
		/// Builds a query for the system user's id, name, contact, account, time zone, culture and
		/// date-time format code. With FeatureUseSysSettingsEngine on, it filters by the Guid the
		/// SystemUser setting returns. Otherwise it joins the settings tables, matching the
		/// "SystemUser" code and a value row owned by the root General admin unit group.
		/// </summary>
		private Select PrepareSystemUserSelect() {
			var select = new Select(this)
					.Column("User", "Id")
					.Column("User", "Name")
					.Column("User", "ContactId")
					.Column("User", "ConnectionType")
					.Column("User", "TimeZoneId")
					.Column("User", "Active")
					.Column("User", "SysCultureId").As("SysCultureId")
					.Column("Contact", "AccountId")
					.Column("SysCulture", "Name").As("SysCultureName")
					.Column("SysLanguage", SysSettingsCodeColumnName).As("DateTimeFormatCode");
			if (GlobalAppSettings.FeatureUseSysSettingsEngine) {
				Guid systemUserGuid = SysSettings.GetDefValue<Guid>(this, "SystemUser", Guid.Empty);
				select.From(SysAdminUnitTableName).As("User")
				.InnerJoin("Contact")
				.On("Contact", "Id").IsEqual("User", "ContactId")
				.LeftOuterJoin("SysCulture")
				.On("SysCulture", "Id").IsEqual("User", "SysCultureId")
				.LeftOuterJoin("SysLanguage")
				.On("SysLanguage", "Id").IsEqual("User", "DateTimeFormatId")
				.Where("User", "Id")
				.IsEqual(Column.Parameter(systemUserGuid));
			} else {
				// This select is used as a subquery in the SysAdminUnitId condition below.
				var rootGeneralGroupSelect = GetRootAdminUnitGroupSelect(UserType.General);
				select.From(SysAdminUnitTableName).As("User")
					.InnerJoin("Contact")
					.On("Contact", "Id").IsEqual("User", "ContactId")
					.InnerJoin(SysSettingsValueTableName)
					.On(SysSettingsValueTableName, SysSettingsValueGuidValueColumnName).IsEqual("User", "Id")
					.InnerJoin(SysSettingsTableName)
					.On(SysSettingsTableName, "Id").IsEqual(SysSettingsValueTableName, SysSettingsValueSysSettingsIdColumnName)
					.LeftOuterJoin("SysCulture")
					.On("SysCulture", "Id").IsEqual("User", "SysCultureId")
					.LeftOuterJoin("SysLanguage")
					.On("SysLanguage", "Id").IsEqual("User", "DateTimeFormatId")
					.Where(SysSettingsTableName, SysSettingsCodeColumnName)
					.IsEqual(Column.Parameter("SystemUser"))
					.And(SysSettingsValueTableName, "SysAdminUnitId")
					.IsEqual(rootGeneralGroupSelect);
			}
			return select;
		}

		/// <summary>
		/// When the query returns no row, CurrentUser is left as it was. The security engine
		/// receives the user before the culture is set from it.
		/// </summary>
		private void ApplySystemUserInfo(string clientIp = null) {
			var select = PrepareSystemUserSelect();
			using (DBExecutor dbExecutor = EnsureDBConnection()) {
				using (IDataReader systemUserInfo = select.ExecuteReader(dbExecutor)) {
					if (!systemUserInfo.Read()) {
						return;
					}
					var schema = SystemEntitySchemaManager.FindInstanceByName("SysUserInfo");
					string dateTimeFormatCode = systemUserInfo.GetColumnValue<string>("DateTimeFormatCode");
					CurrentUser = (SysUserInfo)schema.CreateEntity(this);
					CurrentUser.Id = systemUserInfo.GetColumnValue<Guid>("Id");
					CurrentUser.Active = systemUserInfo.GetColumnValue<bool>("Active");
					CurrentUser.ContactId = systemUserInfo.GetColumnValue<Guid>("ContactId");
					CurrentUser.AccountId = systemUserInfo.GetColumnValue<Guid>("AccountId");
					CurrentUser.TimeZoneId = systemUserInfo.GetColumnValue<string>("TimeZoneId");
					CurrentUser.Name = systemUserInfo.GetColumnValue<string>("Name");
					CurrentUser.ConnectionType = systemUserInfo.GetColumnValue<UserType>("ConnectionType");
					CurrentUser.SysCultureId = systemUserInfo.GetColumnValue<Guid>("SysCultureId");
					CurrentUser.SysCultureName = systemUserInfo.GetColumnValue<string>("SysCultureName");
					CurrentUser.LoadColumnValue("DateTimeFormatCode", dateTimeFormatCode);
					CurrentUser.LoadColumnValue("ClientIP", clientIp);
					DBSecurityEngine.SetCurrentUserInfo(CurrentUser);
					SetCurrentUserCulture();
				}
			}
		}

		/// <summary>
		/// Returns false only when no user is loaded. A time zone id that fails validation is
		/// replaced with the default derived from the given timeZone.
		/// </summary>
		private bool SpecifyCurrentUserTimeZoneId(TimeZoneInfo timeZone) {
			if (CurrentUser == null) {
				return false;
			}
			string timeZoneId = CurrentUser.TimeZoneId;
			if (!GetIsTimeZoneValid(timeZoneId)) {
				CurrentUser.TimeZoneId = GetDefaultTimeZone(timeZone);
			}
			return true;
		}

		#endregion

		#region Methods: Protected

		protected internal override void InitializeCurrentUser(string userName, TimeZoneInfo timeZone, string clientIP = null,
			string agent = null, bool logSessionStart = true) {
			bool userNameNotSpecified = IsSystemUser && StringUtilities.IsNullOrEmpty(userName);
			// && binds tighter than ||. So the system-user path runs for a system user without
			// _useCurrentUserInfo, or for any system user given no name; a non-system user always
			// goes to the base class.
			if (IsSystemUser && !_useCurrentUserInfo || userNameNotSpecified) {
				ApplySystemUserInfo(clientIP);
				if (SpecifyCurrentUserTimeZoneId(timeZone)) {
					return;
				}
			}
			// Reached only when the system-user path was skipped or loaded no row. A given user
			// name passes through unchanged.
			userName = userNameNotSpecified ? CurrentUser.Name : userName;
			base.InitializeCurrentUser(userName, timeZone, clientIP, agent, logSessionStart);
		}

		/// <summary>
		/// A system-user connection gets its own SystemDBSecurityEngine, initialized with this
		/// connection. All other connections use the base initialization.
		/// </summary>
		protected internal override void InitializeDBSecurityEngine() {
			if (IsSystemUser) {
				DBSecurityEngine = new SystemDBSecurityEngine();
				DBSecurityEngine.Initialize(this);
			} else {
				base.InitializeDBSecurityEngine();
			}
		}
		#endregion

	}

}
