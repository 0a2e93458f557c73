/*
 * Manages owner-based rows in a record rights table whose name each caller passes in. Every public
 * write method builds a fresh parameterized Insert, Update or Delete, fills its parameters by
 * name, runs it on a connection from the user connection, and tags the rows with the Owner right
 * source id. That id comes from RecordRightsSource. It reads the four source codes from
 * SysEntitySchemaRecRightSource once and keeps them in a static field shared by all instances,
 * guarded by a lock. Each builder calls InitializeParameters before returning, because the public
 * methods then look parameters up by name.
 */
namespace DorraVex.Core.DB
{
	using System;
	using System.Data;
	using DorraVex.Common;
	using DorraVex.Core.Configuration;

	/// <summary>
	/// Allows to work with record rights storage.
	/// </summary>
	internal class RightsStorage : IRightsStorage
	{
		#region Fields

		/// <summary>
		/// Guards only the first load of the static right source cache, so concurrent first callers
		/// run the query once.
		/// </summary>
		private static readonly object _lockObject = new object();
		/// <summary>
		/// Static, so it is shared by every instance whatever its connection. It stays null until a
		/// load succeeds, and nothing in this class resets it.
		/// </summary>
		private static EntitySchemaRecordRightSource _entitySchemaRecordRightSource;

		/// <summary>
		/// Used for every query this instance builds. If this instance happens to touch the cache
		/// first, it is also used for loading the right sources.
		/// </summary>
		private readonly UserConnection _userConnection;

		#endregion

		#region Constructors

		public RightsStorage(UserConnection userConnection) {
			ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
			_userConnection = userConnection;
		}

		#endregion

		#region Private Static Methods

		private static void CheckRecordRightSources(int initializedPropertiesCount,
				EntitySchemaRecordRightSource rightSource) {
			// Four means four rows with recognized codes were read, so validation stops here.
			if (initializedPropertiesCount == 4) {
				return;
			}
			// Collects the names of the sources whose Guid is still empty. If the list holds a
			// comma, more than one source is missing and the plural message is used. For example,
			// if Manual and Owner are missing, the list is "Manual, Owner" and the plural message
			// applies. If only Owner is missing, the list is "Owner" and the singular message
			// applies.
			string rightSources = string.Empty;
			// Author is checked first while the string is still empty, so it needs no separator
			// and skips Append.
			if (GuidUtilities.IsEmpty(rightSource.Author)) {
				rightSources += "Author";
			}
			if (GuidUtilities.IsEmpty(rightSource.Def)) {
				rightSources = Append(rightSources, "Default");
			}
			if (GuidUtilities.IsEmpty(rightSource.Manual)) {
				rightSources = Append(rightSources, "Manual");
			}
			if (GuidUtilities.IsEmpty(rightSource.Owner)) {
				rightSources = Append(rightSources, "Owner");
			}
			if (rightSources.Contains(",")) {
				throw new ArgumentNullOrEmptyException(
						string.Format(new LocalizableString("DorraVex.Core", "DBSecurityEngine.Exception.RecordRightSource.RecordRightSourcesNotFound"), rightSources));
			}
			throw new ArgumentNullOrEmptyException(
					string.Format(new LocalizableString("DorraVex.Core", "DBSecurityEngine.Exception.RecordRightSource.RecordRightSourceNotFound"), rightSources));
		}

		/// <summary>
		/// Adds ", " only before a non-empty list. For example, "Author" plus "Default" gives
		/// "Author, Default", while "" plus "Manual" gives "Manual".
		/// </summary>
		private static string Append(string rightSources, string rightSource) {
			if (rightSources.Length > 0) {
				rightSources += ", ";
			}
			rightSources += rightSource;
			return rightSources;
		}

		/// <summary>
		/// Maps each row's Code to the matching property of a new EntitySchemaRecordRightSource and
		/// counts the matches. Rows with any other code are ignored.
		/// </summary>
		private static EntitySchemaRecordRightSource GetRecordRightsSourceInternal(UserConnection userConnection) {
			var select = new Select(userConnection)
					.Column("Id")
					.Column("Code")
					.From("SysEntitySchemaRecRightSource").WithHints(Hints.NoLock);
			var entitySchemaRecordRightSource = new EntitySchemaRecordRightSource();
			var initializedPropertiesCount = 0;
			// The reader and connection are disposed before CheckRecordRightSources runs, so a
			// validation exception is thrown after the database resources are released.
			using (DBExecutor dbExecutor = userConnection.EnsureDBConnection()) {
				using (IDataReader dr = select.ExecuteReader(dbExecutor)) {
					while (dr.Read()) {
						switch(dr.GetString(dr.GetOrdinal("Code"))) {
							case "Author":
								entitySchemaRecordRightSource.Author = dr.GetColumnValue<Guid>("Id");
								initializedPropertiesCount++;
								break;
							case "Default":
								entitySchemaRecordRightSource.Def = dr.GetColumnValue<Guid>("Id");
								initializedPropertiesCount++;
								break;
							case "Manual":
								entitySchemaRecordRightSource.Manual = dr.GetColumnValue<Guid>("Id");
								initializedPropertiesCount++;
								break;
							case "Owner":
								entitySchemaRecordRightSource.Owner = dr.GetColumnValue<Guid>("Id");
								initializedPropertiesCount++;
								break;
						}
					}
				}
			}
			CheckRecordRightSources(initializedPropertiesCount, entitySchemaRecordRightSource);
			return entitySchemaRecordRightSource;
		}

		#endregion

		#region Properties

		private EntitySchemaRecordRightSource RecordRightsSource {
			get {
				// The outer check skips the lock on every read after the load. The inner check
				// stops a thread that waited on the lock from loading a second time. If the load
				// throws, the field stays null and the next access tries again.
				if (_entitySchemaRecordRightSource == null) {
					lock (_lockObject) {
						if (_entitySchemaRecordRightSource == null) {
							_entitySchemaRecordRightSource =
								GetRecordRightsSourceInternal(_userConnection);
						}
					}
				}
				return _entitySchemaRecordRightSource;
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Removes the Owner-source rights of one record, limited by grantee kind. The caller
		/// supplies RecordId and SourceId through the returned query's Parameters.
		/// </summary>
		private Delete GetDeleteOwnerRecordRights(string recordRightsSchemaName, bool isUser) {
			var recordIdParameter = QueryParameter.Guid("RecordId");
			var sourceIdParameter = QueryParameter.Guid("SourceId");
			Select userIdExistsSelect = GetUserIdExistsSelect();
			var recordRightsDelete =
				(Delete)new Delete(_userConnection)
					.WithHints(Hints.RowLock)
					.From(recordRightsSchemaName)
					.Where("RecordId").IsEqual(recordIdParameter)
					.And("SourceId").IsEqual(sourceIdParameter);
			// With isUser true, only rows granted to a user-type unit are deleted. With false,
			// only rows whose grantee is not a user, such as a role, are deleted.
			if (isUser) {
				recordRightsDelete.And().Exists(userIdExistsSelect);
			} else {
				recordRightsDelete.And().Not().Exists(userIdExistsSelect);
			}
			// Populates Parameters so the public methods can set RecordId and SourceId by name
			// with GetByName.
			recordRightsDelete.InitializeParameters();
			return recordRightsDelete;
		}

		/// <summary>
		/// Repoints the Owner rows of a record from one user to the unit found for the OwnerId
		/// contact. Only rows already granted to a user are touched, so role grants are left alone.
		/// OwnerId is declared inside the GetOwnerIdSelect subquery, yet the caller finds it by
		/// name on this Update.
		/// </summary>
		private Update GetUpdateOwnerRecordRights(string recordRightsSchemaName) {
			var recordIdParameter = QueryParameter.Guid("RecordId");
			var sourceIdParameter = QueryParameter.Guid("SourceId");
			Select userIdSelect = GetOwnerIdSelect();
			Select existsSelect = GetUserIdExistsSelect();
			var recordRightsUpdate =
				(Update)new Update(_userConnection, recordRightsSchemaName)
					.WithHints(Hints.RowLock)
					.Set("SysAdminUnitId", userIdSelect)
					.Where("RecordId").IsEqual(recordIdParameter)
					.And("SourceId").IsEqual(sourceIdParameter)
					.And().Exists(existsSelect);
			recordRightsUpdate.InitializeParameters();
			return recordRightsUpdate;
		}

		/// <summary>
		/// The role counterpart: sets the grantee directly from RoleId, and only on rows whose
		/// current grantee is not a user.
		/// </summary>
		private Update GetUpdateOwnerRoleRecordRights(string recordRightsSchemaName) {
			var adminUnitIdParam = QueryParameter.Guid("RoleId");
			var recordIdParameter = QueryParameter.Guid("RecordId");
			var sourceIdParameter = QueryParameter.Guid("SourceId");
			Select existsSelect = GetUserIdExistsSelect();
			var recordRightsUpdate =
				(Update)new Update(_userConnection, recordRightsSchemaName)
					.WithHints(Hints.RowLock)
					.Set("SysAdminUnitId", adminUnitIdParam)
					.Where("RecordId").IsEqual(recordIdParameter)
					.And("SourceId").IsEqual(sourceIdParameter)
					.And().Not().Exists(existsSelect);
			recordRightsUpdate.InitializeParameters();
			return recordRightsUpdate;
		}

		/// <summary>
		/// Correlated check. It matches the rights row's SysAdminUnitId against SysAdminUnit Id
		/// with a user type value, so Exists holds per row exactly when that row's grantee is a
		/// user.
		/// </summary>
		private Select GetUserIdExistsSelect() {
			Select existsSelect =
				(Select)new Select(_userConnection)
					.WithHints(Hints.NoLock)
					.Column("Id")
					.From("SysAdminUnit")
					.Where("SysAdminUnitTypeValue").IsEqual(Column.Parameter(SysAdminUnitType.User))
					.And("SysAdminUnitId").IsEqual("Id");
			return existsSelect;
		}

		/// <summary>
		/// Inserts three rows for the owner, one each for Read, Edit and Delete, all AllowAndGrant.
		/// The grantee comes from the OwnerId contact lookup. Because one set of parameter objects
		/// is reused across the three unioned selects, one value per parameter fills all three
		/// rows.
		/// </summary>
		private InsertSelect GetOwnerRightsInsert(string recordRightsSchemaName) {
			var recordParameter = QueryParameter.Guid("RecordId");
			var adminUnitIdParameter = QueryParameter.Guid("ContactId");
			var sourceIdParameter = QueryParameter.Guid("SourceId");
			// Position is the same -1, passed with the "Integer" type name, in every row this
			// insert creates.
			var positionParameter = new QueryParameter("Position", -1, "Integer");
			Select userIdSelect = GetOwnerIdSelect();
			// The Set names map by position to the select columns. The two ContactId columns fill
			// CreatedById and ModifiedById, so both names and columns must keep the same order.
			var recordRightsInsert =
				new InsertSelect(_userConnection)
					.Into(recordRightsSchemaName)
					.Set(new string[] {
						"RecordId", "SysAdminUnitId", "Operation", "RightLevel", "Position",
						"SourceId", "CreatedById", "ModifiedById"
					})
					.FromSelect(new Select(_userConnection)
						.Column(recordParameter).As("RecordId")
						.Column(userIdSelect).As("GranteeSysAdminUnitId")
						.Column(Column.Parameter(EntitySchemaRecordRightOperation.Read)).As("Operation")
						.Column(Column.Parameter(EntitySchemaRecordRightLevel.AllowAndGrant)).As("RightLevel")
						.Column(positionParameter).As("Position")
						.Column(sourceIdParameter).Column(adminUnitIdParameter).Column(adminUnitIdParameter)
						.From("SysOneRecord").As("RightsSelect")
						.Union(new Select(_userConnection)
							.Column(recordParameter).As("RecordId")
							.Column(userIdSelect).As("GranteeSysAdminUnitId")
							.Column(Column.Parameter(EntitySchemaRecordRightOperation.Edit)).As("Operation")
							.Column(Column.Parameter(EntitySchemaRecordRightLevel.AllowAndGrant)).As("RightLevel")
							.Column(positionParameter).As("Position")
							.Column(sourceIdParameter).Column(adminUnitIdParameter).Column(adminUnitIdParameter)
							.From("SysOneRecord").As("RightsSelect"))
						.Union(new Select(_userConnection)
							.Column(recordParameter).As("RecordId")
							.Column(userIdSelect).As("GranteeSysAdminUnitId")
							.Column(Column.Parameter(EntitySchemaRecordRightOperation.Delete)).As("Operation")
							.Column(Column.Parameter(EntitySchemaRecordRightLevel.AllowAndGrant)).As("RightLevel")
							.Column(positionParameter).As("Position")
							.Column(sourceIdParameter).Column(adminUnitIdParameter).Column(adminUnitIdParameter)
							.From("SysOneRecord").As("RightsSelect")));
			recordRightsInsert.InitializeParameters();
			return recordRightsInsert;
		}

		private Select GetOwnerIdSelect() {
			var ownerIdParameter = QueryParameter.Guid("OwnerId");
			Select idSelect =
				(Select)new Select(_userConnection)
					.WithHints(Hints.NoLock)
					.Top(1)
					.Column("Id").From("SysAdminUnit")
					.Where("ContactId").IsEqual(ownerIdParameter);
			return idSelect;
		}

		/// <summary>
		/// Same shape as GetOwnerRightsInsert, but the grantee is taken directly from the
		/// AdminUnitId parameter instead of a contact lookup.
		/// </summary>
		private InsertSelect GetOwnerRoleRightsInsert(string recordRightsSchemaName) {
			var adminUnitIdParam = QueryParameter.Guid("AdminUnitId");
			var recordIdParameter = QueryParameter.Guid("RecordId");
			var adminUnitIdParameter = QueryParameter.Guid("ContactId");
			var sourceIdParameter = QueryParameter.Guid("SourceId");
			var positionParameter = new QueryParameter("Position", -1, "Integer");
			var recordRightsInsert =
				new InsertSelect(_userConnection)
					.Into(recordRightsSchemaName)
					.Set(new string[] {
						"RecordId", "SysAdminUnitId", "Operation", "RightLevel", "Position",
						"SourceId", "CreatedById", "ModifiedById"
					})
					.FromSelect(new Select(_userConnection)
						.Column(recordIdParameter).As("RecordId")
						.Column(adminUnitIdParam).As("GranteeSysAdminUnitId")
						.Column(Column.Parameter(EntitySchemaRecordRightOperation.Read)).As("Operation")
						.Column(Column.Parameter(EntitySchemaRecordRightLevel.AllowAndGrant)).As("RightLevel")
						.Column(positionParameter).As("Position")
						.Column(sourceIdParameter).Column(adminUnitIdParameter).Column(adminUnitIdParameter)
						.From("SysOneRecord").As("RightsSelect")
						.Union(new Select(_userConnection)
							.Column(recordIdParameter).As("RecordId")
							.Column(adminUnitIdParam).As("GranteeSysAdminUnitId")
							.Column(Column.Parameter(EntitySchemaRecordRightOperation.Edit)).As("Operation")
							.Column(Column.Parameter(EntitySchemaRecordRightLevel.AllowAndGrant)).As("RightLevel")
							.Column(positionParameter).As("Position")
							.Column(sourceIdParameter).Column(adminUnitIdParameter).Column(adminUnitIdParameter)
							.From("SysOneRecord").As("RightsSelect"))
						.Union(new Select(_userConnection)
							.Column(recordIdParameter).As("RecordId")
							.Column(adminUnitIdParam).As("GranteeSysAdminUnitId")
							.Column(Column.Parameter(EntitySchemaRecordRightOperation.Delete)).As("Operation")
							.Column(Column.Parameter(EntitySchemaRecordRightLevel.AllowAndGrant)).As("RightLevel")
							.Column(positionParameter).As("Position")
							.Column(sourceIdParameter).Column(adminUnitIdParameter).Column(adminUnitIdParameter)
							.From("SysOneRecord").As("RightsSelect")));
			recordRightsInsert.InitializeParameters();
			return recordRightsInsert;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// ownerId is a contact id, resolved to an admin unit inside the query. The current user's
		/// contact is recorded as creator and modifier of the three inserted rows.
		/// </summary>
		public void RegisterOwnerRecordRights(string recordRightsSchemaName, Guid recordId, Guid ownerId) {
			Guid contactId = _userConnection.CurrentUser.ContactId;
			InsertSelect ownerRightsInsert = GetOwnerRightsInsert(recordRightsSchemaName);
			QueryParameterCollection ownerRightsInsertParameters = ownerRightsInsert.Parameters;
			ownerRightsInsertParameters.GetByName("RecordId").Value = recordId;
			ownerRightsInsertParameters.GetByName("OwnerId").Value = ownerId;
			ownerRightsInsertParameters.GetByName("SourceId").Value = RecordRightsSource.Owner;
			ownerRightsInsertParameters.GetByName("ContactId").Value = contactId;
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				ownerRightsInsert.Execute(dbExecutor);
			}
		}

		/// <summary>
		/// Grants the three Owner rights to the given admin unit as is, with the current user's
		/// contact as creator and modifier.
		/// </summary>
		public void RegisterOwnerAdminUnitRecordRights(string recordRightsSchemaName, Guid recordId, Guid adminUnitId) {
			Guid contactId = _userConnection.CurrentUser.ContactId;
			InsertSelect ownerRoleRightsInsert = GetOwnerRoleRightsInsert(recordRightsSchemaName);
			QueryParameterCollection ownerRightsInsertParameters = ownerRoleRightsInsert.Parameters;
			ownerRightsInsertParameters.GetByName("RecordId").Value = recordId;
			ownerRightsInsertParameters.GetByName("AdminUnitId").Value = adminUnitId;
			ownerRightsInsertParameters.GetByName("ContactId").Value = contactId;
			ownerRightsInsertParameters.GetByName("SourceId").Value = RecordRightsSource.Owner;
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				ownerRoleRightsInsert.Execute(dbExecutor);
			}
		}

		/// <summary>
		/// The first access to RecordRightsSource may query and validate the right sources, and can
		/// throw before this update runs.
		/// </summary>
		public void UpdateOwnerRecordRights(string recordRightsSchemaName, Guid recordId, Guid ownerId) {
			Update ownerRightsUpdate = GetUpdateOwnerRecordRights(recordRightsSchemaName);
			QueryParameterCollection ownerRightsUpdateParameters = ownerRightsUpdate.Parameters;
			ownerRightsUpdateParameters.GetByName("RecordId").Value = recordId;
			ownerRightsUpdateParameters.GetByName("OwnerId").Value = ownerId;
			ownerRightsUpdateParameters.GetByName("SourceId").Value = RecordRightsSource.Owner;
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				ownerRightsUpdate.Execute(dbExecutor);
			}
		}

		public void UpdateOwnerAdminUnitRecordRights(string recordRightsSchemaName, Guid recordId, Guid roleId) {
			Update ownerRoleRightsUpdate = GetUpdateOwnerRoleRecordRights(recordRightsSchemaName);
			QueryParameterCollection ownerRightsUpdateParameters = ownerRoleRightsUpdate.Parameters;
			ownerRightsUpdateParameters.GetByName("RecordId").Value = recordId;
			ownerRightsUpdateParameters.GetByName("RoleId").Value = roleId;
			ownerRightsUpdateParameters.GetByName("SourceId").Value = RecordRightsSource.Owner;
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				ownerRoleRightsUpdate.Execute(dbExecutor);
			}
		}

		/// <summary>
		/// Deletes only the user-granted Owner rows of the record. The adjacent method removes the
		/// non-user ones, so calling both clears all of them.
		/// </summary>
		public void DeleteOwnerRecordRights(string recordRightsSchemaName, Guid recordId) {
			Delete recordRightsDelete = GetDeleteOwnerRecordRights(recordRightsSchemaName, true);
			QueryParameterCollection recordRightsDeleteParams = recordRightsDelete.Parameters;
			recordRightsDeleteParams.GetByName("RecordId").Value = recordId;
			recordRightsDeleteParams.GetByName("SourceId").Value = RecordRightsSource.Owner;
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				recordRightsDelete.Execute(dbExecutor);
			}
		}

		public void DeleteOwnerAdminUnitRecordRights(string recordRightsSchemaName, Guid recordId) {
			Delete recordRightsDelete = GetDeleteOwnerRecordRights(recordRightsSchemaName, false);
			QueryParameterCollection recordRightsDeleteParams = recordRightsDelete.Parameters;
			recordRightsDeleteParams.GetByName("RecordId").Value = recordId;
			recordRightsDeleteParams.GetByName("SourceId").Value = RecordRightsSource.Owner;
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				recordRightsDelete.Execute(dbExecutor);
			}
		}

		/// <summary>
		/// Returns the cached instance shared across all RightsStorage objects. The first call may
		/// load it and throw if any code is missing.
		/// </summary>
		public EntitySchemaRecordRightSource GetRecordRightsSource() {
			return RecordRightsSource;
		}

		#endregion

	}
}
