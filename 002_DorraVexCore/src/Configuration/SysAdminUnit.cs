/*
 * Defines two entity classes over the "SysAdminUnit" and "SysAdminUnitInRole" schemas, plus static
 * helpers that find a login record and check its password. Each property reads or writes a named
 * column through the base class, and lookup properties cache the related entity in a private
 * field. The cached field is cleared when the matching Id changes, and kept in step when the
 * matching Name changes. Login checking runs ValidateAdminUnitNamePassword → GetUser →
 * CreateUserSelect, then GetIsUserLoginInfoInvalid and ValidatePassword, in that order.
 * GetUserIgnoreType and GetUserId are lighter lookups built on the same table.
 */
namespace DorraVex.Core.Configuration
{
	#region Class: SysAdminUnit

	using System;
	using System.Data;
	using System.Collections.Concurrent;
	using System.Runtime.Serialization;
	using DorraVex.Common;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;

	/// <summary>
	/// Entity over the "SysAdminUnit" schema. Plain properties map one column each. Lookup
	/// properties (ParentRole, Contact, Account, SysCulture, DateTimeFormat) load their related
	/// entity on first read and keep it in a field.
	/// </summary>
	public class SysAdminUnit : SysBaseLookup
	{

		/// <summary>
		/// Cached lookup entities. Each one is set to null by its Id setter, so the next read of
		/// the lookup property loads it again for the new id.
		/// </summary>
		private SysAdminUnit _parentRole;
		private Contact _contact;
		private Account _account;
		private SysCulture _sysCulture;
		/// <summary>
		/// Typed SysLanguage even though it backs the DateTimeFormat lookup column.
		/// </summary>
		private SysLanguage _dateTimeFormat;

		#region Constructors: Public

		public SysAdminUnit(UserConnection userConnection)
		: base (userConnection)
		{
			// The schema name decides which column set the base-class column accessors work
			// against.
			this.SchemaName = "SysAdminUnit";
		}

		/// <summary>
		/// Конструктор копирования.
		/// </summary>
		/// <param name="source">Исходная запись.</param>
		public SysAdminUnit(SysAdminUnit source)
		: base(source)
		{ }

		#endregion

		#region Properties: Public

		public Guid ParentRoleId
		{
			get
			{
				return GetTypedColumnValue<Guid>("ParentRoleId");
			}
			set
			{
				this.SetColumnValue("ParentRoleId", value);
				// Drops the cached parent so ParentRole does not keep returning the entity for the
				// old id.
				_parentRole = null;
			}
		}

		public string ParentRoleName
		{
			get
			{
				return GetTypedColumnValue<string>("ParentRoleName");
			}
			set
			{
				this.SetColumnValue("ParentRoleName", value);
				// Updates only an already-loaded parent entity. If ParentRole has not been read
				// yet, only the display column changes.
				if (_parentRole != null)
				{
					_parentRole.Name = value;
				}
			}
		}

		public SysAdminUnit ParentRole
		{
			get
			{
				// Lazy load with `as`. If GetEntity returns null or another type, null is stored,
				// so every later read calls GetEntity again.
				return _parentRole ?? (_parentRole =
							LookupColumnEntities.GetEntity("ParentRole") as SysAdminUnit);
			}
		}

		public Guid ContactId
		{
			get
			{
				return GetTypedColumnValue<Guid>("ContactId");
			}
			set
			{
				this.SetColumnValue("ContactId", value);
				_contact = null;
			}
		}

		/// <summary>
		/// Read-only here: there is no setter, so the column can only be filled by loading.
		/// </summary>
		public Guid PhotoId
		{
			get
			{
				return GetTypedColumnValue<Guid>("PhotoId");
			}
		}

		public string ContactName
		{
			get
			{
				return GetTypedColumnValue<string>("ContactName");
			}
			set
			{
				this.SetColumnValue("ContactName", value);
				if (_contact != null)
				{
					_contact.Name = value;
				}
			}
		}

		public Contact Contact
		{
			get
			{
				// Same lazy-load pattern as ParentRole, cleared by ContactId and renamed by
				// ContactName.
				return _contact ?? (_contact =
							LookupColumnEntities.GetEntity("Contact") as Contact);
			}
		}

		public Guid AccountId
		{
			get
			{
				return GetTypedColumnValue<Guid>("AccountId");
			}
			set
			{
				this.SetColumnValue("AccountId", value);
				_account = null;
			}
		}

		public string AccountName
		{
			get
			{
				return GetTypedColumnValue<string>("AccountName");
			}
			set
			{
				this.SetColumnValue("AccountName", value);
				if (_account != null)
				{
					_account.Name = value;
				}
			}
		}

		public Account Account
		{
			get
			{
				// Same lazy-load pattern, cleared by AccountId and kept in step by AccountName.
				return _account ?? (_account =
							LookupColumnEntities.GetEntity("Account") as Account);
			}
		}

		/// <summary>
		/// IsDirectoryEntry.
		/// </summary>
		public System.Boolean IsDirectoryEntry
		{
			get
			{
				return GetTypedColumnValue<System.Boolean>("IsDirectoryEntry");
			}
			set
			{
				this.SetColumnValue("IsDirectoryEntry", value);
			}
		}

		/// <summary>
		/// TimeZoneId.
		/// </summary>
		public System.String TimeZoneId
		{
			get
			{
				return GetTypedColumnValue<System.String>("TimeZoneId");
			}
			set
			{
				this.SetColumnValue("TimeZoneId", value);
			}
		}

		/// <summary>
		/// UserPassword.
		/// </summary>
		public System.String UserPassword
		{
			get
			{
				return GetTypedColumnValue<System.String>("UserPassword");
			}
			set
			{
				this.SetColumnValue("UserPassword", value);
			}
		}

		/// <summary>
		/// SysAdminUnitTypeValue.
		/// </summary>
		public DorraVex.Core.DB.SysAdminUnitType SysAdminUnitTypeValue
		{
			get
			{
				return GetTypedColumnValue<DorraVex.Core.DB.SysAdminUnitType>("SysAdminUnitTypeValue");
			}
			set
			{
				this.SetColumnValue("SysAdminUnitTypeValue", value);
			}
		}

		public Guid SysCultureId
		{
			get
			{
				return GetTypedColumnValue<Guid>("SysCultureId");
			}
			set
			{
				this.SetColumnValue("SysCultureId", value);
				_sysCulture = null;
			}
		}

		public string SysCultureName
		{
			get
			{
				return GetTypedColumnValue<string>("SysCultureName");
			}
			set
			{
				this.SetColumnValue("SysCultureName", value);
				if (_sysCulture != null)
				{
					_sysCulture.Name = value;
				}
			}
		}

		public SysCulture SysCulture
		{
			get
			{
				// Same lazy-load pattern, tied to SysCultureId and SysCultureName.
				return _sysCulture ?? (_sysCulture =
							LookupColumnEntities.GetEntity("SysCulture") as SysCulture);
			}
		}

		/// <summary>
		/// Active.
		/// </summary>
		public System.Boolean Active
		{
			get
			{
				return GetTypedColumnValue<System.Boolean>("Active");
			}
			set
			{
				this.SetColumnValue("Active", value);
			}
		}

		/// <summary>
		/// LoggedIn.
		/// </summary>
		public System.Boolean LoggedIn
		{
			get
			{
				return GetTypedColumnValue<System.Boolean>("LoggedIn");
			}
			set
			{
				this.SetColumnValue("LoggedIn", value);
			}
		}

		/// <summary>
		/// LoginAttemptCount.
		/// </summary>
		public System.Int32 LoginAttemptCount
		{
			get
			{
				return GetTypedColumnValue<System.Int32>("LoginAttemptCount");
			}
			set
			{
				this.SetColumnValue("LoginAttemptCount", value);
			}
		}

		/// <summary>
		/// SourceControlLogin.
		/// </summary>
		public System.String SourceControlLogin
		{
			get
			{
				return GetTypedColumnValue<System.String>("SourceControlLogin");
			}
			set
			{
				this.SetColumnValue("SourceControlLogin", value);
			}
		}

		/// <summary>
		/// SourceControlPassword.
		/// </summary>
		public System.String SourceControlPassword
		{
			get
			{
				return GetTypedColumnValue<System.String>("SourceControlPassword");
			}
			set
			{
				this.SetColumnValue("SourceControlPassword", value);
			}
		}

		/// <summary>
		/// ConnectionType.
		/// </summary>
		public UserType ConnectionType
		{
			get
			{
				return GetTypedColumnValue<UserType>("ConnectionType");
			}
			set
			{
				this.SetColumnValue("ConnectionType", value);
			}
		}

		/// <summary>
		/// UnblockTime.
		/// </summary>
		public System.DateTime UnblockTime
		{
			get
			{
				return GetTypedColumnValue<System.DateTime>("UnblockTime");
			}
			set
			{
				this.SetColumnValue("UnblockTime", value);
			}
		}

		/// <summary>
		/// PasswordExpireDate.
		/// </summary>
		public System.DateTime PasswordExpireDate
		{
			get
			{
				return GetTypedColumnValue<System.DateTime>("PasswordExpireDate");
			}
			set
			{
				this.SetColumnValue("PasswordExpireDate", value);
			}
		}

		/// <summary>
		/// ForceChangePassword.
		/// </summary>
		public System.Boolean ForceChangePassword
		{
			get
			{
				return GetTypedColumnValue<System.Boolean>("ForceChangePassword");
			}
			set
			{
				this.SetColumnValue("ForceChangePassword", value);
			}
		}

		public Guid DateTimeFormatId
		{
			get
			{
				return GetTypedColumnValue<Guid>("DateTimeFormatId");
			}
			set
			{
				this.SetColumnValue("DateTimeFormatId", value);
				// Clears the DateTimeFormat cache the same way the other Id setters do.
				_dateTimeFormat = null;
			}
		}

		public string DateTimeFormatName
		{
			get
			{
				return GetTypedColumnValue<string>("DateTimeFormatName");
			}
			set
			{
				this.SetColumnValue("DateTimeFormatName", value);
				if (_dateTimeFormat != null)
				{
					_dateTimeFormat.Name = value;
				}
			}
		}

		/// <summary>
		/// LDAPEntryDN.
		/// </summary>
		public System.String LDAPEntryDN
		{
			get
			{
				return GetTypedColumnValue<System.String>("LDAPEntryDN");
			}
			set
			{
				this.SetColumnValue("LDAPEntryDN", value);
			}
		}

		public SysLanguage DateTimeFormat
		{
			get
			{
				// Loads from the "DateTimeFormat" lookup column and casts to SysLanguage. A
				// mismatched type gives null.
				return _dateTimeFormat ?? (_dateTimeFormat =
							LookupColumnEntities.GetEntity("DateTimeFormat") as SysLanguage);
			}
		}

		/// <summary>
		/// SynchronizeWithLDAP.
		/// </summary>
		public System.Boolean SynchronizeWithLDAP
		{
			get
			{
				return GetTypedColumnValue<System.Boolean>("SynchronizeWithLDAP");
			}
			set
			{
				this.SetColumnValue("SynchronizeWithLDAP", value);
			}
		}

		public string Email
		{
			get
			{
				return this.GetTypedColumnValue<string>("Email");
			}
			set
			{
				this.SetColumnValue("Email", value);
			}
		}

		/// <summary>
		/// OpenIDSub.
		/// </summary>
		public System.String OpenIDSub
		{
			get
			{
				return GetTypedColumnValue<System.String>("OpenIDSub");
			}
			set
			{
				this.SetColumnValue("OpenIDSub", value);
			}
		}

		#endregion

		#region Methods: Static Private
		/// <summary>
		/// Builds a one-row query over the login columns. The name is matched case-insensitively by
		/// applying Upper to both the column and the parameter. Only rows whose type is User or
		/// SelfServicePortalUser qualify. There is no ordering, so if several rows match, the
		/// database picks which one comes back.
		/// </summary>
		private static DorraVex.Core.DB.Select CreateUserSelect(UserConnection userConnection, string userName)
		{
			DorraVex.Core.DB.Select select = new DorraVex.Core.DB.Select(userConnection)
				.Top(1)
					.Column("Id")
					.Column("ContactId")
					.Column("Name")
					.Column("Email")
					.Column("UserPassword")
					.Column("Active")
					.Column("PasswordExpireDate")
					.Column("TimeZoneId")
					.Column("ForceChangePassword")
					.Column("ConnectionType")
					.Column("LDAPEntryDN")
					.Column("SynchronizeWithLDAP")
				.From("SysAdminUnit");
			// With email login on, the input may match either Name or Email. For example, "ANNA"
			// finds a row whose Name is "anna". The OR sits inside a block so the type filter
			// added below applies to both branches.
			if (GlobalAppSettings.FeatureUseUserEmailLogin)
			{
				select.Where()
						.OpenBlock(Func.Upper("Name"))
							.IsEqual(Func.Upper(Column.Parameter(userName)))
							.Or(Func.Upper("Email"))
							.IsEqual(Func.Upper(Column.Parameter(userName)))
						.CloseBlock();
			} else
			{
				select.Where(Func.Upper("Name"))
							.IsEqual(Func.Upper(Column.Parameter(userName)));
			}
			// The type alternatives are wrapped in their own block, so the OR cannot escape the
			// AND that joins them to the name condition.
			select.And().OpenBlock("SysAdminUnitTypeValue")
							.IsEqual(Column.Parameter(SysAdminUnitType.User))
							.Or("SysAdminUnitTypeValue")
							.IsEqual(Column.Parameter(SysAdminUnitType.SelfServicePortalUser))
						.CloseBlock();
			return select;
		}

		/// <summary>
		/// Rechecks the row the database returned, using ordinal case-insensitive comparison. It
		/// returns true (invalid) when the input equals neither the stored name nor, with email
		/// login on, the stored email. Input "anna" against name "ANNA" gives false, so the row is
		/// kept.
		/// </summary>
		private static bool GetIsUserLoginInfoInvalid(string userName, string email, string name)
		{
			if (GlobalAppSettings.FeatureUseUserEmailLogin)
			{
				return !string.Equals(userName, name, StringComparison.OrdinalIgnoreCase) &&
						!string.Equals(userName, email, StringComparison.OrdinalIgnoreCase);
			}
			return !string.Equals(userName, name, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Returns InvalidPassword or Success only. The stored value is checked either by the
		/// HashText data value type (previous hash format) or by PasswordCryptoProvider.Validate.
		/// </summary>
		private static UserValidateResult ValidatePassword(UserConnection userConnection, IEntity user, string password)
		{
			string cryptedPassword = user.GetTypedColumnValue<string>("UserPassword");
			// Если password в базе данных = NULL -> ошибка доступа.
			if (cryptedPassword == null)
			{
				return UserValidateResult.InvalidPassword;
			}
			if (PasswordCryptoProvider.GetIsPasswordHashInPreviousVersionFormat(cryptedPassword))
			{
				// Direct cast: it throws if the "HashText" instance is not a
				// HashTextDataValueType.
				var hashTextDataValueType = (HashTextDataValueType)userConnection.DataValueTypeManager.GetInstanceByName("HashText");
				if (!hashTextDataValueType.Verify(cryptedPassword.ToCharArray(), password.ToCharArray()))
				{
					return UserValidateResult.InvalidPassword;
				}
				return UserValidateResult.Success;
			}
			else if (!PasswordCryptoProvider.Validate(password, cryptedPassword))
			{
				return UserValidateResult.InvalidPassword;
			}
			return UserValidateResult.Success;
		}

		#endregion

		#region Methods: Static Internal

		/// <summary>
		/// Returns null for an empty name, for no matching row, or for a row that fails the ordinal
		/// recheck. The whole lookup locks on userConnection, so callers sharing that connection
		/// run it one at a time. The returned entity has only eight columns set.
		/// </summary>
		internal static Entity GetUser(UserConnection userConnection, string userName, UserType userType)
		{
			if (string.IsNullOrEmpty(userName))
			{
				return null;
			}
			lock (userConnection)
			{
				Guid id;
				Guid contactId;
				string name;
				string email;
				string userPassword;
				bool active;
				string lDAPEntryDN;
				bool synchronizeWithLDAP;
				// Narrows the shared query further by ConnectionType, passing the enum's integer
				// value. The cast restores the Select type after the fluent And call.
				Select select = (Select)CreateUserSelect(userConnection, userName)
					.And("ConnectionType").IsEqual(Column.Parameter((int)userType));
				using (DBExecutor dbExecutor = userConnection.EnsureDBConnection())
				using (IDataReader dataReader = select.ExecuteReader(dbExecutor))
				{
					// No row means no matching user. ValidateAdminUnitNamePassword maps this null
					// to InvalidLogin.
					if (!dataReader.Read())
					{
						return null;
					}
					// Values are copied into locals inside the using block, so the reader and
					// executor are disposed before the entity is built.
					id = dataReader.GetColumnValue<Guid>("Id");
					contactId = dataReader.GetColumnValue<Guid>("ContactId");
					name = dataReader.GetColumnValue<string>("Name");
					email = dataReader.GetColumnValue<string>("Email");
					userPassword = dataReader.GetColumnValue<string>("UserPassword");
					active = dataReader.GetColumnValue<bool>("Active");
					lDAPEntryDN = dataReader.GetColumnValue<string>("LDAPEntryDN");
					synchronizeWithLDAP = dataReader.GetColumnValue<bool>("SynchronizeWithLDAP");
				}
				// Rejects a row the database matched but the ordinal comparison does not. The
				// logged warning shows both the requested name and the returned name.
				if (GetIsUserLoginInfoInvalid(userName, email, name))
				{
					AuthenticationLog.Logger.Warn("Search by user name [" + userName + "] returned [" + name + "]");
					return null;
				}
				// Created through the schema manager rather than new SysAdminUnit. Columns not set
				// below, such as ForceChangePassword or PasswordExpireDate, stay unset on this
				// entity.
				Entity user = ((SystemEntitySchemaManager)userConnection.GetSchemaManager("SystemEntitySchemaManager"))
							.GetInstanceByName("SysAdminUnit")
							.CreateEntity(userConnection);
				user.SetColumnValue("Id", id);
				user.SetColumnValue("ContactId", contactId);
				user.SetColumnValue("Name", name);
				user.SetColumnValue("Email", email);
				user.SetColumnValue("UserPassword", userPassword);
				user.SetColumnValue("Active", active);
				user.SetColumnValue("LDAPEntryDN", lDAPEntryDN);
				user.SetColumnValue("SynchronizeWithLDAP", synchronizeWithLDAP);
				return user;
			}
		}

		/// <summary>
		/// Shorthand for a lookup restricted to UserType.General connections.
		/// </summary>
		internal static Entity GetUser(UserConnection userConnection, string userName)
		{
			return GetUser(userConnection, userName, UserType.General);
		}

		/// <summary>
		/// Uses the same name and type filter as GetUser, but with no ConnectionType filter, no
		/// lock and no ordinal recheck. The entity is created before the query runs and is
		/// discarded if no row is read. Ten columns are filled; Email is not among them, though it
		/// is selected.
		/// </summary>
		internal static SysUserInfo GetUserIgnoreType(UserConnection userConnection, string userName)
		{
			if (string.IsNullOrEmpty(userName))
			{
				return null;
			}
			Select select = CreateUserSelect(userConnection, userName);
			SysUserInfo user = (SysUserInfo)((SysUserInfoSchema)((SystemEntitySchemaManager)userConnection.GetSchemaManager("SystemEntitySchemaManager"))
								.GetInstanceByName("SysUserInfo")).CreateEntity(userConnection);
			using (DBExecutor dbExecutor = userConnection.EnsureDBConnection())
			using (IDataReader dataReader = select.ExecuteReader(dbExecutor))
			{
				if (!dataReader.Read())
				{
					return null;
				}
				user.SetColumnValue("Id", dataReader.GetColumnValue<Guid>("Id"));
				user.SetColumnValue("ContactId", dataReader.GetColumnValue<Guid>("ContactId"));
				user.SetColumnValue("Name", dataReader.GetColumnValue<string>("Name"));
				user.SetColumnValue("UserPassword", dataReader.GetColumnValue<string>("UserPassword"));
				user.SetColumnValue("TimeZoneId", dataReader.GetColumnValue<string>("TimeZoneId"));
				user.SetColumnValue("Active", dataReader.GetColumnValue<bool>("Active"));
				user.SetColumnValue("PasswordExpireDate", dataReader.GetColumnValue<DateTime>("PasswordExpireDate"));
				user.SetColumnValue("ForceChangePassword", dataReader.GetColumnValue<bool>("ForceChangePassword"));
				// ConnectionType is read as an int and stored as an int on the SysUserInfo entity.
				user.SetColumnValue("ConnectionType", dataReader.GetColumnValue<int>("ConnectionType"));
				user.SetColumnValue("SynchronizeWithLDAP", dataReader.GetColumnValue<bool>("SynchronizeWithLDAP"));
			}
			return user;
		}

		/// <summary>
		/// Looks up an id by name alone, case-insensitively through Upper. Unlike CreateUserSelect,
		/// it has no type filter, no Email match and no Top(1); ExecuteScalar takes the first value
		/// returned.
		/// </summary>
		internal static Guid GetUserId(UserConnection userConnection, string userName)
		{
			if (StringUtilities.IsNullOrEmpty(userName))
			{
				return Guid.Empty;
			}
			var selectUser = (Select)new Select(userConnection)
				.Column("Id")
				.From("SysAdminUnit")
					.As("User")
					.Where(Func.Upper("User", "Name"))
					.IsEqual(Func.Upper(Column.Parameter(userName)));

			return selectUser.ExecuteScalar<Guid>();
		}

		#endregion

		#region Methods: Static Public

		/// <summary>
		/// Checks run in a fixed order. An empty login gives InvalidLogin, and an empty password
		/// gives InvalidPassword, both before any database access. A missing user gives
		/// InvalidLogin, an inactive user gives Blocked, and only then is the password compared.
		/// </summary>
		public static UserValidateResult ValidateAdminUnitNamePassword(UserConnection userConnection,
				ref string userName, string userPassword, UserType type = UserType.General)
		{
			if (string.IsNullOrEmpty(userName))
			{
				return UserValidateResult.InvalidLogin;
			}
			if (string.IsNullOrEmpty(userPassword))
			{
				return UserValidateResult.InvalidPassword;
			}
			Entity user = GetUser(userConnection, userName, type);
			if (user == null)
			{
				return UserValidateResult.InvalidLogin;
			}
			// Inactive records return Blocked whatever password was supplied, because
			// ValidatePassword is never reached.
			if (!user.GetTypedColumnValue<bool>("Active"))
			{
				return UserValidateResult.Blocked;
			}
			UserValidateResult result = ValidatePassword(userConnection, user, userPassword);
			if (result == UserValidateResult.Success)
			{
				// On success, the caller's userName is replaced by the stored Name. For example,
				// input "ANNA" or a matching email becomes the record's own name, such as "Anna".
				userName = user.GetTypedColumnValue<string>("Name");
			}
			return result;
		}

		#endregion

		#region Methods: Public

		
		/// <summary>
		/// Copies through the copy constructor, so the result is a SysAdminUnit rather than a
		/// base-class instance.
		/// </summary>
		public override object Clone()
		{
			return new SysAdminUnit(this);
		}


		#endregion

	}
	#endregion





	#region Class: SysAdminUnitInRole

	/// <summary>
	/// Entity over the "SysAdminUnitInRole" schema. It pairs SysAdminUnitId with SysAdminUnitRoleId
	/// and carries Source and SourceAdminUnitId as plain columns. Only the SysAdminUnit lookup is
	/// cached.
	/// </summary>
	public class SysAdminUnitInRole : SysBaseEntity
	{

		private SysAdminUnit _sysAdminUnit;

		#region Constructors: Public

		public SysAdminUnitInRole(UserConnection userConnection)
		: base (userConnection)
		{
			// Ties column access to the "SysAdminUnitInRole" schema.
			this.SchemaName = "SysAdminUnitInRole";
		}

		/// <summary>
		/// Конструктор копирования.
		/// </summary>
		/// <param name="source">Исходная запись.</param>
		public SysAdminUnitInRole(SysAdminUnitInRole source)
		: base(source)
		{ }

		#endregion

		#region Properties: Public

		public Guid SysAdminUnitId
		{
			get
			{
				return GetTypedColumnValue<Guid>("SysAdminUnitId");
			}
			set
			{
				this.SetColumnValue("SysAdminUnitId", value);
				// Clears the cached SysAdminUnit so the next read loads the entity for the new id.
				_sysAdminUnit = null;
			}
		}

		/// <summary>
		/// SysAdminUnit.
		/// </summary>
		public string SysAdminUnitName
		{
			get
			{
				return GetTypedColumnValue<string>("SysAdminUnitName");
			}
			set
			{
				this.SetColumnValue("SysAdminUnitName", value);
				// Renames the cached unit only if it was already loaded.
				if (_sysAdminUnit != null)
				{
					_sysAdminUnit.Name = value;
				}
			}
		}

		public SysAdminUnit SysAdminUnit
		{
			get
			{
				// Lazy load from the "SysAdminUnit" lookup column. A null or mismatched result is
				// retried on the next read.
				return _sysAdminUnit ?? (_sysAdminUnit =
							LookupColumnEntities.GetEntity("SysAdminUnit") as SysAdminUnit);
			}
		}

		/// <summary>
		/// SysAdminUnitRoleId.
		/// </summary>
		public System.Guid SysAdminUnitRoleId
		{
			get
			{
				return GetTypedColumnValue<System.Guid>("SysAdminUnitRoleId");
			}
			set
			{
				this.SetColumnValue("SysAdminUnitRoleId", value);
			}
		}

		/// <summary>
		/// Источник.
		/// </summary>
		public System.Int32 Source
		{
			get
			{
				return GetTypedColumnValue<System.Int32>("Source");
			}
			set
			{
				this.SetColumnValue("Source", value);
			}
		}

		/// <summary>
		/// SourceAdminUnitId.
		/// </summary>
		public System.Guid SourceAdminUnitId
		{
			get
			{
				return GetTypedColumnValue<System.Guid>("SourceAdminUnitId");
			}
			set
			{
				this.SetColumnValue("SourceAdminUnitId", value);
			}
		}

		#endregion

		#region Methods: Public

		
		/// <summary>
		/// Copies through the SysAdminUnitInRole copy constructor.
		/// </summary>
		public override object Clone()
		{
			return new SysAdminUnitInRole(this);
		}


		#endregion

	}
	#endregion

}
