/*
 * LogInNewUser creates a user, actualizes its roles through OrgStructureManager and logs it in
 * with Secret-1 on a new connection. The history test sets PasswordHistoryRecordCount to two and
 * back to zero in finally. For each of two users it changes the password to Secret-2, checks that
 * Secret-2 validates, expects SecurityException when going back to Secret-1 and checks that
 * Secret-2 is still the stored password. The other test passes the name in upper case and expects
 * the user's contact as the modifier of its SysAdminUnit row.
 */
namespace DorraVex.Tests.Core
{
	using System;
	using System.Security;
	using DorraVex.Core;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using DorraVex.Core.OrgStructure;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// A logged-in user (its roles actualized, so that it reads the default settings) changes its password through
	/// PasswordUtilities.UpdatePassword; with the history rule on (PasswordHistoryRecordCount) a password that the user
	/// had before is refused.
	/// </summary>
	[Collection("AppConnection")]
	public class PasswordHistoryTests
	{

		private readonly PostgreSqlApp _app;

		public PasswordHistoryTests(PostgreSqlApp app) {
			_app = app;
		}

		private UserConnection LogInNewUser() {
			UserConnection system = _app.UserConnection;
			Entity user = _app.CreateUser("Password");
			new OrgStructureManager(system).ActualizeSysAdminUnitInRoleByUserId(user.PrimaryColumnValue);
			var userConnection = new UserConnection(_app.AppConnection);
			userConnection.Initialize();
			userConnection.Login(user.GetTypedColumnValue<string>("Name"), "Secret-1", null, TimeZoneInfo.Utc, false);
			return userConnection;
		}

		[Fact]
		public void UpdatePassword_ChangesIt_ReusedPasswordIsRefused() {
			SysSettings.SetDefValue(_app.UserConnection, "PasswordHistoryRecordCount", 2);
			try {
				// Both users go through the same steps under the one setting value.
				foreach (UserConnection userConnection in new[] { LogInNewUser(), LogInNewUser() }) {
					string name = userConnection.CurrentUser.Name;
					Assert.True(PasswordUtilities.UpdatePassword(userConnection,
						new AuthData { UserName = name, UserPassword = "Secret-2" }));
					Assert.Equal(UserValidateResult.Success,
						SysAdminUnit.ValidateAdminUnitNamePassword(_app.UserConnection, ref name, "Secret-2"));
					// With a history count of two, Secret-1 is still in the user's history, so
					// this change throws.
					Assert.Throws<SecurityException>(() => PasswordUtilities.UpdatePassword(userConnection,
						new AuthData { UserName = name, UserPassword = "Secret-1" }));
					// The refused change leaves the stored password at Secret-2.
					Assert.Equal(UserValidateResult.Success,
						SysAdminUnit.ValidateAdminUnitNamePassword(_app.UserConnection, ref name, "Secret-2"));
				}
			} finally {
				SysSettings.SetDefValue(_app.UserConnection, "PasswordHistoryRecordCount", 0);
			}
		}

		[Fact]
		public void UpdatePassword_NameInOtherCase_WritesUsersContactAsModifier() {
			UserConnection userConnection = LogInNewUser();
			string name = userConnection.CurrentUser.Name;
			Assert.True(PasswordUtilities.UpdatePassword(userConnection,
				new AuthData { UserName = name.ToUpperInvariant(), UserPassword = "Secret-2" }));
			// The row is looked up by the name in its stored case; the modifier must be the
			// contact of the user who changed the password.
			var select = new Select(_app.UserConnection).Column("ModifiedById").From("SysAdminUnit")
				.Where("Name").IsEqual(Column.Parameter(name)) as Select;
			Assert.Equal(userConnection.CurrentUser.ContactId, select.ExecuteScalar<Guid>());
		}

	}
}
