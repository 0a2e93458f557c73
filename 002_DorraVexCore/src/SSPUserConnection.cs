/*
 * Adapts the user connection for self-service portal users. System settings are limited to those
 * flagged as portal-available; their codes are loaded once and shared through the application
 * cache. The login license and, for mobile clients, the mobile license are checked before the
 * portal schema count. The connection selects SSPSecurityEngine as its security engine and starts
 * the current user from a case-insensitive lookup that applies the user's stored time zone.
 */
namespace DorraVex.Core
{
	#region Using Directives

	using System;

	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Data;
	using System.Linq;
	using System.Runtime.Serialization;
	using DorraVex.Common;
	using DorraVex.Core.Store;
	using DorraVex.Core.DB;
	using TimeZoneConverter;

	#endregion

	#region Class: SSPUserConnection

	/// <summary>
	/// Represents SSP user connection class.
	/// </summary>
	/// <seealso cref="DorraVex.Core.UserConnection" />
	[Serializable]
	public class SSPUserConnection : UserConnection
	{
		/// <summary>
		/// SysSettings flag column that marks a setting as visible to portal users.
		/// </summary>
		private const string SysSettingsIsSSPAvailableColumnName = "IsSSPAvailable";
		private readonly object _sspAvailableSettingsLocker = new object();

		#region Constructors: Protected

		/// <summary>
		/// Initializes a new instance of the <see cref="SSPUserConnection"/> class.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> object containing the information required to serialize the new instance.</param>
		/// <param name="context">The <see cref="StreamingContext"/> structure containing information about the source of the serialized stream associated with the new instance.</param>
		protected SSPUserConnection(SerializationInfo info, StreamingContext context)
			: base(info, context) {
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="SSPUserConnection"/> class.
		/// </summary>
		/// <param name="appConnection">An instance of the <see cref="AppConnection"/>.</param>
		public SSPUserConnection(AppConnection appConnection)
			: base(appConnection){
		}

		#endregion

		#region Properties: Private 

		/// <summary>
		/// Shared across connections through the local-caching application cache; assigning null
		/// removes the entry.
		/// </summary>
		private List<string> SSPAvailableSettings {
			get {
				return CacheStoreUtilities.WithLocalCaching(ApplicationCache)["SSPAvailableSettings"] as List<string>;
			}
			set {
				CacheStoreUtilities.SetOrRemoveValue(CacheStoreUtilities.WithLocalCaching(ApplicationCache),
					"SSPAvailableSettings", value);
			}
		}

		#endregion
		
		#region Methods: Private
		
		/// <summary>
		/// Reads the codes of every setting flagged as portal-available; with none flagged it
		/// returns an empty list.
		/// </summary>
		private List<string> GetSSPAvailableSettingsFromDB() {
			var selectSSPSettings = new Select(this)
				.Column(SysSettingsCodeColumnName)
				.From(SysSettingsTableName)
				.Where(SysSettingsIsSSPAvailableColumnName)
				.IsEqual(Column.Parameter(true)) as Select;
			var sspAvailableSettings = new List<string>();
			using (DBExecutor dbExecutor = EnsureDBConnection()) {
				using (IDataReader reader = selectSSPSettings.ExecuteReader(dbExecutor)) {
					while (reader.Read()) {
						sspAvailableSettings.Add(reader.GetColumnValue<string>(SysSettingsCodeColumnName));
					}
				}
			}
			return sspAvailableSettings;
		}

		/// <summary>
		/// Non-mobile clients pass without a mobile license check.
		/// </summary>
		private bool TryCheckMobileLicense() {
			return !IsMobileClient
				|| LicHelper.GetHasOperationLicense("Mobile");
		}

		#endregion

		#region Methods: Protected
		/// <summary>
		/// The cached list is read before the lock. When it is missing, it is loaded from the
		/// database and stored for later calls. The match is exact and case-sensitive.
		/// </summary>
		protected override bool IsSettingsAvailable(string code) {
			var sspAvailableSettings = SSPAvailableSettings;
			lock (_sspAvailableSettingsLocker) {
				if (sspAvailableSettings == null) {
					sspAvailableSettings = GetSSPAvailableSettingsFromDB();
					SSPAvailableSettings = sspAvailableSettings;
				}
			}
			return sspAvailableSettings.Any(x => x == code);
		}

		#endregion

		#region Methods: Internal

		internal override bool TryCheckLicense() {
			return LicHelper.GetHasOperationLicense("SSPLogin");
		}

		/// <summary>
		/// The login license is checked before the mobile one, and the schema count check runs only
		/// when both pass.
		/// </summary>
		internal override void CheckLicense() {
			if (!TryCheckLicense()
				|| !TryCheckMobileLicense()) {
				throw new SSPLicException(new LocalizableString("DorraVex.Core", "UserConnection.Exception.Failed.InactiveSSPLicense"));
			}
			LicHelper.CheckSSPSchemaCount();
		}

		[DorraVexObsolete("7.13.0")]
		internal override object GetSettingsValue(Guid adminUnitId, string settingsCode) {
			return base.GetSettingsValue(AppConnection.SystemUserConnection.CurrentUser.Id, settingsCode);
		}
		
		internal override Type GetSecurityEngineType() {
			return typeof(SSPSecurityEngine);
		}

		#endregion

		#region Methods: Protected internal

		[DorraVexObsolete("7.13.0")]
		protected internal override bool CheckIsSettingValueAvailable(IDataReader dataReader) {
			return dataReader.GetColumnValue<bool>(SysSettingsIsSSPAvailableColumnName);
		}

		[Obsolete("7.15.4")]
		protected internal override Collection<Guid> GetUserAdminUnitCollection() {
			// Portal users are reported as members of the general root group only.
			return new Collection<Guid> {GeneralRootAdminUnitGroupId};
		}

		[DorraVexObsolete("7.13.0")]
		protected internal override void AddSettingsAdditionalColumns(Select select) {
			select.Column(SysSettingsIsSSPAvailableColumnName);
		}

		#endregion

		#region Methods: Protected Internal

		protected internal override void InitializeCurrentUser(string userName, TimeZoneInfo timeZone, string clientIP, string agent,
				bool needRegisterSessionStart = true) {
			string userContactName = null;
			string timeZoneId = null;
			// Matches the user name case-insensitively by comparing upper-cased values.
			var userQuery = new Select(this)
				.Column("User", "ContactId")
				.Column("User", "TimeZoneId")
				.Column(new Select(this).Column(Func.Count(Column.Asterisk())).From(SysAdminUnitTableName).As("ActiveSSPAdminUnit")
					.Where("ActiveSSPAdminUnit", "Active").IsEqual(Column.Parameter(true))
						.And("ActiveSSPAdminUnit", "ConnectionType").IsEqual(Column.Parameter(UserType.SSP)))
					.As("ActiveUserCount")
				.Column("User", "Name").As("AdminUnitName")
				.Column(new Select(this).Column(Func.Count(Column.Asterisk())).From(SysAdminUnitTableName).As("LoggedInSSPAdminUnit")
					.Where("LoggedInSSPAdminUnit", "ConnectionType").IsEqual(Column.Parameter(UserType.SSP))
						.And("LoggedInSSPAdminUnit", "LoggedIn").IsEqual(Column.Parameter(true)))
					.As("LoggedInUserCount")
				.From(SysAdminUnitTableName).As("User")
				.Where(Func.Upper("User", "Name"))
					.IsEqual(Func.Upper(Column.Parameter(userName))) as Select;
			
			using(var dbExecutor = EnsureDBConnection()) {
				using(var reader = userQuery.ExecuteReader(dbExecutor)) {
					// Only the time zone id and the stored name are taken from the row. If several
					// rows match, the last one wins; if none match, the name stays null and the
					// passed time zone is kept.
					while(reader.Read()) {
						timeZoneId = reader.GetColumnValue("TimeZoneId") as string;
						userContactName = reader.GetColumnValue("AdminUnitName") as string;
					}
				}
			}
			var newTimeZone = timeZone;
			if (!string.IsNullOrEmpty(timeZoneId)) {
				// A stored time zone id overrides the one passed in, converted to a TimeZoneInfo
				// through TimeZoneConverter.
				newTimeZone = TZConvert.GetTimeZoneInfo(timeZoneId);
			}
			// The base receives the name with its stored casing, not the caller's input.
			base.InitializeCurrentUser(userContactName, newTimeZone, clientIP, agent, needRegisterSessionStart);
			if (GlobalAppSettings.UseNewCachingForSSPUser) {
				// Resets the cached system settings values left by base initialization when the
				// new caching setting is on.
				CurrentAllCacheableSysSettingsValues = null;
			}
		}

		#endregion

	}
	#endregion
}
