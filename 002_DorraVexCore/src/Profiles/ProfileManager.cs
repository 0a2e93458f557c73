/*
 * Stores per-user profile blobs in SysProfileData, keyed by the current user's contact id, an
 * object id and a string key. Saving serializes through ProfileSerializer, tries an update, and
 * inserts when no row was updated. Applying selects the row and deserializes ObjectData into the
 * object, and clearing deletes one row or many. The query objects and their parameter objects are
 * shared fields that each call fills before executing. Only saving is serialized by a lock.
 */
namespace DorraVex.Core.Profiles
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Data;
	using System.IO;
	using DorraVex.Common;
	using DorraVex.Core.DB;
	using DorraVex.Core.Configuration;

	public class ProfileManager
	{
		public JsonProfileSerializer ProfileSerializer { get; set; }
		/// <summary>
		/// Set when the two selects are built against the current parameter objects; saving clears
		/// it because it replaces those objects.
		/// </summary>
		private bool _isProfileDataSelectCreated;
		private DBEngine _dbEngine;
		private QueryParameter _idParameter;
		private QueryParameter _currentDateTimeParameter;
		private QueryParameter _contactIdParameter;
		private QueryParameter _objectUIdParameter;
		private QueryParameter _keyParameter;
		private QueryParameter _objectDataParameter;
		/// <summary>
		/// Two selects exist because an engine that stores an empty string as null matches no row
		/// with Key equal to an empty string, so an empty key is matched with IS NULL.
		/// </summary>
		private Select _selectWithKeyIsEqualCondition;
		private Select _selectWithKeyIsNullCondition;
		/// <summary>
		/// Static, so saves from every ProfileManager instance are serialized together, not only
		/// saves on one instance.
		/// </summary>
		private static readonly object _saveProfileSyncObject = new object();

		/// <summary>
		/// Both selects share the same contact, object and key parameter instances, so setting
		/// their Value later changes what either select returns. _dbEngine is kept for the null-key
		/// check.
		/// </summary>
		private void CreateProfileDataSelect(UserConnection userConnection) {
			_dbEngine = userConnection.DBEngine;
			_contactIdParameter = new QueryParameter("contactId", Guid.Empty);
			_objectUIdParameter = new QueryParameter("objectId", Guid.Empty);
			_keyParameter = new QueryParameter("key", string.Empty);
			_selectWithKeyIsEqualCondition =
				new Select(userConnection)
					.Column("Id").Column("ObjectData")
					.From("SysProfileData")
				.Where("ContactId").IsEqual(_contactIdParameter)
				.And("ObjectId").IsEqual(_objectUIdParameter)
				.And("Key").IsEqual(_keyParameter) as Select;
			_selectWithKeyIsNullCondition =
				new Select(userConnection)
					.Column("Id").Column("ObjectData")
					.From("SysProfileData")
				.Where("ContactId").IsEqual(_contactIdParameter)
				.And("ObjectId").IsEqual(_objectUIdParameter)
				.And("Key").IsNull() as Select;
			_isProfileDataSelectCreated = true;
		}

		/// <summary>
		/// The contact parameter serves as both ModifiedById and the ContactId filter. Like the
		/// insert builder, this replaces the shared parameter fields with new instances, so values
		/// must be assigned after this call.
		/// </summary>
		private Update CreateProfileDataUpdate(UserConnection userConnection, bool isNullFilter) {
			_currentDateTimeParameter = new QueryParameter("dateTime", userConnection.CurrentUser.GetCurrentDateTime(),
				"DateTime");
			_contactIdParameter = new QueryParameter("contactId", Guid.Empty);
			_objectUIdParameter = new QueryParameter("objectId", Guid.Empty);
			_keyParameter = new QueryParameter("key", string.Empty);
			_objectDataParameter = new QueryParameter("objectData", new MemoryStream());
			var update = new Update(userConnection, "SysProfileData")
				.Set("ModifiedOn", _currentDateTimeParameter)
				.Set("ModifiedById", _contactIdParameter)
				.Set("ObjectData", _objectDataParameter)
			.Where("ContactId").IsEqual(_contactIdParameter)
			.And("ObjectId").IsEqual(_objectUIdParameter) as Update;
			// For example, key "" on an engine that equates empty strings with null was stored as
			// a null Key, so only IS NULL finds that row.
			if (isNullFilter && userConnection.DBEngine.IsEmptyStringEqualNull) {
				return update.And("Key").IsNull() as Update;
			}
			return update.And("Key").IsEqual(_keyParameter) as Update;
		}

		/// <summary>
		/// The same date and contact parameters fill both the created and the modified audit
		/// columns; the id parameter gets a new Guid just before execution.
		/// </summary>
		private Insert CreateProfileDataInsert(UserConnection userConnection) {
			_currentDateTimeParameter = new QueryParameter("dateTime", userConnection.CurrentUser.GetCurrentDateTime(),
				"DateTime");
			_idParameter = new QueryParameter("id", Guid.Empty);
			_contactIdParameter = new QueryParameter("contactId", Guid.Empty);
			_objectUIdParameter = new QueryParameter("objectId", Guid.Empty);
			_keyParameter = new QueryParameter("key", string.Empty);
			_objectDataParameter = new QueryParameter("objectData", new MemoryStream());
			return new Insert(userConnection)
				.Into("SysProfileData")
					.Set("Id", _idParameter)
					.Set("CreatedOn", _currentDateTimeParameter)
					.Set("ModifiedOn", _currentDateTimeParameter)
					.Set("CreatedById", _contactIdParameter)
					.Set("ModifiedById", _contactIdParameter)
					.Set("ContactId", _contactIdParameter)
					.Set("ObjectId", _objectUIdParameter)
					.Set("Key", _keyParameter)
					.Set("ObjectData", _objectDataParameter);
		}

		/// <summary>
		/// The update runs first and returns true when it touched any row; otherwise a row with a
		/// new Guid id is inserted. Each serialized stream is disposed once its statement runs, so
		/// the insert serializes the object again.
		/// </summary>
		private bool SaveProfileInternal(UserConnection userConnection, IProfileSerializable source, Guid sourceUId, string key) {
			lock (_saveProfileSyncObject) {
				// The parameter objects are replaced below, so the next read rebuilds its selects.
				_isProfileDataSelectCreated = false;
				var update = CreateProfileDataUpdate(userConnection, string.IsNullOrEmpty(key));
				// Values are set after CreateProfileDataUpdate because it replaced the parameter
				// objects; set earlier, they would leave the update filtering on Guid.Empty and an
				// empty key.
				_contactIdParameter.Value = userConnection.CurrentUser.ContactId;
				_objectUIdParameter.Value = sourceUId;
				_keyParameter.Value = key;
				using (var profileDataStream = ProfileSerializer.Serialize(source)) {
					_objectDataParameter.Value = profileDataStream;
					profileDataStream.Flush();
					if (update.Execute() > 0) {
						return true;
					}
				}
				// The insert builder replaces every parameter object again, so contact, object and
				// key are reassigned.
				var insert = CreateProfileDataInsert(userConnection);
				_contactIdParameter.Value = userConnection.CurrentUser.ContactId;
				_objectUIdParameter.Value = sourceUId;
				_keyParameter.Value = key;
				using (var profileDataStream = ProfileSerializer.Serialize(source)) {
					_objectDataParameter.Value = profileDataStream;
					profileDataStream.Flush();
					_idParameter.Value = Guid.NewGuid();
					return insert.Execute() > 0;
				}
			}
		}

		/// <summary>
		/// Load is called on one SysProfileData for each returned record. When ObjectData was not
		/// loaded or is null, the source object is left as it was.
		/// </summary>
		private void ApplyProfileInternal(UserConnection userConnection, IProfileSerializable source, Guid sourceUId, string key) {
			// The selects are rebuilt if they were never built, or if a save has since replaced
			// the parameter objects they held.
			if (!_isProfileDataSelectCreated) {
				CreateProfileDataSelect(userConnection);
			}
			_contactIdParameter.Value = userConnection.CurrentUser.ContactId;
			_objectUIdParameter.Value = sourceUId;
			_keyParameter.Value = key;
			// This matches the update's filter choice: a null or empty key on an engine that
			// equates empty strings with null uses the IS NULL select.
			var select = _dbEngine.IsEmptyStringEqualNull && string.IsNullOrEmpty(key)
				? _selectWithKeyIsNullCondition
				: _selectWithKeyIsEqualCondition;
			var profileData = new SysProfileData(userConnection);
			using(DBExecutor dbExecutor = userConnection.EnsureDBConnection()) {
				using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
					while (reader.Read()) {
						profileData.Load(reader);
					}
				}
			}
			if (!profileData.GetIsColumnValueLoaded("ObjectData") || profileData.GetBytesValue("ObjectData") == null) {
				return;
			}
			using (var objectStream = profileData.GetStreamValue("ObjectData")) {
				ProfileSerializer.Deserialize(source, objectStream);
				objectStream.Flush();
			}
		}

		/// <summary>
		/// A null ProfileSerializer raises NullOrEmptyException with a localizable message before
		/// any query is built.
		/// </summary>
		private void CheckProfileSerializer() {
			if (ProfileSerializer == null) {
				throw new NullOrEmptyException(
					new LocalizableString("DorraVex.Core", "ProfileManager.Exception.ProfileSerializerIsNull"));
			}
		}

		/// <summary>
		/// The object id is passed explicitly here; the other overload takes it from source.UId.
		/// </summary>
		public void ApplyProfile(UserConnection userConnection, IProfileSerializable source, Guid sourceUId, string key) {
			ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
			ValidateUtilities.CheckArgumentNull(source, "source");
			CheckProfileSerializer();
			ApplyProfileInternal(userConnection, source, sourceUId, key);
		}


		public void ApplyProfile(UserConnection userConnection, IProfileSerializable source, string key) {
			ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
			ValidateUtilities.CheckArgumentNull(source, "source");
			CheckProfileSerializer();
			ApplyProfileInternal(userConnection, source, source.UId, key);
		}

		/// <summary>
		/// Returns true when either the update or the fallback insert affected a row.
		/// </summary>
		public bool SaveProfile(UserConnection userConnection, IProfileSerializable source, string key) {
			ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
			ValidateUtilities.CheckArgumentNull(source, "source");
			CheckProfileSerializer();
			return SaveProfileInternal(userConnection, source, source.UId, key);
		}

		public bool SaveProfile(UserConnection userConnection, IProfileSerializable source, Guid sourceUId, string key) {
			ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
			ValidateUtilities.CheckArgumentNull(source, "source");
			CheckProfileSerializer();
			return SaveProfileInternal(userConnection, source, sourceUId, key);
		}

		/// <summary>
		/// Looks up the row the same way ApplyProfileInternal does and deletes it only when a
		/// returned record loaded its Id. No argument or serializer checks are made here.
		/// </summary>
		public void ClearProfile(UserConnection userConnection, IProfileSerializable source, string key) {
			if (!_isProfileDataSelectCreated) {
				CreateProfileDataSelect(userConnection);
			}
			_contactIdParameter.Value = userConnection.CurrentUser.ContactId;
			_objectUIdParameter.Value = source.UId;
			_keyParameter.Value = key;
			var select = _dbEngine.IsEmptyStringEqualNull && string.IsNullOrEmpty(key)
				? _selectWithKeyIsNullCondition
				: _selectWithKeyIsEqualCondition;
			var profileData = new SysProfileData(userConnection);
			using (DBExecutor dbExecutor = userConnection.EnsureDBConnection()) {
				using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
					while (reader.Read()) {
						profileData.Load(reader);
					}
				}
			}
			if (profileData.GetIsColumnValueLoaded("Id")) {
				profileData.Delete();
			}
		}

		/// <summary>
		/// Same lookup and delete as the overload above, with the object id given directly.
		/// </summary>
		public void ClearProfile(UserConnection userConnection, Guid sourceUId, string key) {
			if (!_isProfileDataSelectCreated) {
				CreateProfileDataSelect(userConnection);
			}
			_contactIdParameter.Value = userConnection.CurrentUser.ContactId;
			_objectUIdParameter.Value = sourceUId;
			_keyParameter.Value = key;
			var select = _dbEngine.IsEmptyStringEqualNull && string.IsNullOrEmpty(key)
				? _selectWithKeyIsNullCondition
				: _selectWithKeyIsEqualCondition;
			var profileData = new SysProfileData(userConnection);
			using (DBExecutor dbExecutor = userConnection.EnsureDBConnection()) {
				using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
					while (reader.Read()) {
						profileData.Load(reader);
					}
				}
			}
			if (profileData.GetIsColumnValueLoaded("Id")) {
				profileData.Delete();
			}
		}

		/// <summary>
		/// Deletes the current user's rows for every listed object id in one statement, whatever
		/// their key. Each id becomes its own parameter in the IN list.
		/// </summary>
		public void ClearProfile(UserConnection userConnection, IEnumerable<Guid> sourceUIds) {
			var sourceUIdParameters = new Collection<QueryParameter>();
			foreach (var sourceUId in sourceUIds) {
				sourceUIdParameters.Add(new QueryParameter(sourceUId));
			}
			var delete = new Delete(userConnection)
				.From("SysProfileData")
			.Where("ContactId").IsEqual(new QueryParameter("contactId", userConnection.CurrentUser.ContactId))
			.And("ObjectId")
				.In(sourceUIdParameters) as Delete;
			delete.InitializeParameters();
			delete.Execute();
		}

		/// <summary>
		/// With clearAll set, deletes all of the current user's profile rows. Otherwise it deletes
		/// only rows whose ObjectId is the Id of a SysSchema row whose ManagerName is
		/// PageSchemaManager.
		/// </summary>
		public void ClearProfile(UserConnection userConnection, bool clearAll) {
			if (clearAll) {
				var deleteAllUsers = new Delete(userConnection)
					.From("SysProfileData")
				.Where("ContactId").IsEqual(new QueryParameter("contactId", userConnection.CurrentUser.ContactId)) as Delete;
				deleteAllUsers.InitializeParameters();
				deleteAllUsers.Execute();
				return;
			}
			var deleteUser = new Delete(userConnection)
				.From("SysProfileData")
			.Where("ContactId").IsEqual(new QueryParameter("contactId", userConnection.CurrentUser.ContactId))
			.And("ObjectId")
				.In(new Select(userConnection)
					.Column("Id")
					.From("SysSchema")
				.Where("ManagerName")
					.IsEqual(new QueryParameter("managerName", "PageSchemaManager"))) as Delete;
			deleteUser.InitializeParameters();
			deleteUser.Execute();
		}
	}

}
