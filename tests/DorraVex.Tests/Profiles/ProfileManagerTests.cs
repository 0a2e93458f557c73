/*
 * Each test saves ProfileData built by CreateProfile, a Grid item holding Width and Caption, under
 * a fresh object Id. It reads the data back into an empty ProfileData through ApplyProfile and
 * removes it through ClearProfile. A count on SysProfileData checks that two saves under one
 * object and key leave a single row. The per-contact test logs in a second user bound to a newly
 * inserted Contact. It deletes that user's SysAdminUnit and Contact rows in a finally block, so
 * the shared database keeps no trace of it.
 */
namespace DorraVex.Tests.Profiles
{
	using System;
	using DorraVex.Core;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Profiles;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// The system user's profile of an object is saved under a key and read back through the user connection's
	/// profile manager; a second save replaces the stored value, and a key with no saved profile (or a cleared one)
	/// leaves the object as it was. Profiles are kept per contact, with no fallback to another contact's.
	/// </summary>
	[Collection("AppConnection")]
	public class ProfileManagerTests
	{

		private readonly PostgreSqlApp _app;
		private readonly UserConnection _userConnection;

		public ProfileManagerTests(PostgreSqlApp app) {
			_app = app;
			_userConnection = app.UserConnection;
		}

		/// <summary>
		/// Width differs per call (120, 200, 300) so that a read can tell which save it sees;
		/// Caption stays "Name".
		/// </summary>
		private static ProfileData CreateProfile(Guid objectId, int width) {
			var profile = new ProfileData { UId = objectId };
			profile["Grid"] = new ProfileDataItem();
			profile["Grid"].Values["Width"] = width;
			profile["Grid"].Values["Caption"] = "Name";
			return profile;
		}

		/// <summary>
		/// Reads as the fixture's system user.
		/// </summary>
		private ProfileData ReadProfile(Guid objectId, string key) {
			return ReadProfile(_userConnection, objectId, key);
		}

		/// <summary>
		/// ApplyProfile fills the passed object in place. When nothing is stored for the object and
		/// key its Items stay empty, which the tests check with Assert.Empty.
		/// </summary>
		private static ProfileData ReadProfile(UserConnection userConnection, Guid objectId, string key) {
			var profile = new ProfileData { UId = objectId };
			userConnection.ProfileManager.ApplyProfile(userConnection, profile, key);
			return profile;
		}

		/// <summary>
		/// Logs in a new user of a new contact, as a host does.
		/// </summary>
		private UserConnection LoginUserOfNewContact(Guid contactId) {
			// The Contact row is inserted first so the user created next can refer to it by
			// contactId.
			new Insert(_userConnection).Into("Contact").Set("Id", Column.Parameter(contactId))
				.Set("Name", Column.Parameter(PostgreSqlApp.NamePrefix + "Profile")).Execute();
			Entity user = _app.CreateUser("Profile", contactId: contactId);
			string name = user.GetTypedColumnValue<string>("Name");
			// A separate UserConnection on the shared AppConnection, logged in as the new user, so
			// its ProfileManager reads and writes for that user rather than for the fixture's.
			var userConnection = new UserConnection(_app.AppConnection);
			userConnection.Initialize();
			userConnection.Login(name, "Secret-1", null, TimeZoneInfo.Utc, false);
			return userConnection;
		}

		[Fact]
		public void SaveProfile_ThenReadBack_SecondSaveReplacesValue() {
			ProfileManager manager = _userConnection.ProfileManager;
			Guid objectId = Guid.NewGuid();
			Assert.True(manager.SaveProfile(_userConnection, CreateProfile(objectId, 120), "Columns"));
			ProfileData read = ReadProfile(objectId, "Columns");
			Assert.Equal(120, Convert.ToInt32(read["Grid"].Values["Width"]));
			Assert.Equal("Name", read["Grid"].Values["Caption"]);
			Assert.True(manager.SaveProfile(_userConnection, CreateProfile(objectId, 200), "Columns"));
			Assert.Equal(200, Convert.ToInt32(ReadProfile(objectId, "Columns")["Grid"].Values["Width"]));
			// Exactly one SysProfileData row for the object after two saves under the same key, so
			// the second save replaced the first instead of adding a row.
			Assert.Equal(1, new Select(_userConnection).Column(Func.Count("Id")).From("SysProfileData")
				.Where("ObjectId").IsEqual(Column.Parameter(objectId)).ExecuteScalar<int>());
			// A key never saved for this object leaves the read profile empty.
			Assert.Empty(ReadProfile(objectId, "Other").Items);
			// ClearProfile with the object Id removes what was saved for it, so the following read
			// is empty too.
			manager.ClearProfile(_userConnection, new[] { objectId });
			Assert.Empty(ReadProfile(objectId, "Columns").Items);
		}

		[Fact]
		public void SaveProfile_ItemWithNullValue_SavesTheOtherValues() {
			ProfileManager manager = _userConnection.ProfileManager;
			Guid objectId = Guid.NewGuid();
			ProfileData profile = CreateProfile(objectId, 120);
			// A null value in the item does not stop the save; only Width is checked afterwards.
			profile["Grid"].Values["Filter"] = null;
			Assert.True(manager.SaveProfile(_userConnection, profile, "Columns"));
			Assert.Equal(120, Convert.ToInt32(ReadProfile(objectId, "Columns")["Grid"].Values["Width"]));
			manager.ClearProfile(_userConnection, new[] { objectId });
		}

		[Fact]
		public void Profile_IsKeptPerContact_AnotherContactDoesNotReadIt() {
			Guid objectId = Guid.NewGuid();
			Guid contactId = Guid.NewGuid();
			// Saved as the fixture user before the second user exists.
			Assert.True(_userConnection.ProfileManager.SaveProfile(_userConnection, CreateProfile(objectId, 120), "Columns"));
			UserConnection userConnection = LoginUserOfNewContact(contactId);
			try {
				// The new contact reads nothing under the same object and key.
				Assert.Empty(ReadProfile(userConnection, objectId, "Columns").Items);
				Assert.True(userConnection.ProfileManager.SaveProfile(userConnection, CreateProfile(objectId, 300), "Columns"));
				Assert.Equal(300, Convert.ToInt32(ReadProfile(userConnection, objectId, "Columns")["Grid"].Values["Width"]));
				// The fixture user's value stays 120 after the other contact saved 300.
				Assert.Equal(120, Convert.ToInt32(ReadProfile(objectId, "Columns")["Grid"].Values["Width"]));
				// Clears the second user's profiles through its own connection; the next two
				// asserts show the fixture user's 120 survives.
				userConnection.ProfileManager.ClearProfile(userConnection, true);
				Assert.Empty(ReadProfile(userConnection, objectId, "Columns").Items);
				Assert.Equal(120, Convert.ToInt32(ReadProfile(objectId, "Columns")["Grid"].Values["Width"]));
			} finally {
				// Runs even if an assert fails. It removes the fixture's profile for the object,
				// then the user row and then the contact row that user points at.
				_userConnection.ProfileManager.ClearProfile(_userConnection, new[] { objectId });
				new Delete(_userConnection).From("SysAdminUnit").Where("ContactId").IsEqual(Column.Parameter(contactId)).Execute();
				new Delete(_userConnection).From("Contact").Where("Id").IsEqual(Column.Parameter(contactId)).Execute();
			}
		}

	}
}
