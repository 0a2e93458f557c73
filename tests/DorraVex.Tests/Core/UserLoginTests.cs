namespace DorraVex.Tests.Core
{
	using System;
	using System.Security;
	using DorraVex.Core;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// A host logs a user in by name and password on a new user connection (without web sessions). The
	/// password is stored hashed by the entity save; an empty stored time zone gives the default one; with no
	/// licence row the licence check sees demo mode, and an installed licence that holds no valid package for the
	/// user refuses the login.
	/// </summary>
	[Collection("AppConnection")]
	public class UserLoginTests
	{

		private readonly PostgreSqlApp _app;

		public UserLoginTests(PostgreSqlApp app) {
			_app = app;
		}

		private Entity CreateUser(string password, string timeZoneId = "UTC") {
			return _app.CreateUser("Login", password, timeZoneId);
		}

		[Fact]
		public void Login_RightPasswordLogsIn_WrongPasswordIsRefused() {
			Entity user = CreateUser("Secret-1");
			string name = user.GetTypedColumnValue<string>("Name");
			string storedPassword = new Select(_app.UserConnection).Column("UserPassword").From("SysAdminUnit")
				.Where("Id").IsEqual(Column.Parameter(user.PrimaryColumnValue)).ExecuteScalar<string>();
			Assert.True(PasswordCryptoProvider.Validate("Secret-1", storedPassword));
			var userConnection = new UserConnection(_app.AppConnection);
			userConnection.Initialize();
			userConnection.Login(name.ToUpperInvariant(), "Secret-1", null, TimeZoneInfo.Utc, false);
			Assert.Equal(user.PrimaryColumnValue, userConnection.CurrentUser.Id);
			Assert.Equal(name, userConnection.CurrentUser.Name);
			Assert.Equal("UTC", userConnection.CurrentUser.TimeZoneId);
			var refused = new UserConnection(_app.AppConnection);
			refused.Initialize();
			Assert.Throws<SecurityException>(() => refused.Login(name, "Secret-2", null, TimeZoneInfo.Utc, false));
			Assert.Equal(UserValidateResult.InvalidPassword,
				SysAdminUnit.ValidateAdminUnitNamePassword(_app.UserConnection, ref name, "Secret-2"));
		}

		[Fact]
		public void Login_EmptyStoredTimeZone_TakesDefaultZone() {
			string name = CreateUser("Secret-1", string.Empty).GetTypedColumnValue<string>("Name");
			var userConnection = new UserConnection(_app.AppConnection);
			userConnection.Initialize();
			userConnection.Login(name, "Secret-1", null, TimeZoneInfo.Utc, false);
			Assert.Equal("UTC", userConnection.CurrentUser.TimeZoneId);
		}

		[Fact]
		public void Login_InstalledLicenceWithoutValidPackage_RefusedByLicenceCheck() {
			string name = CreateUser("Secret-1").GetTypedColumnValue<string>("Name");
			Guid licenceId = Guid.NewGuid();
			new Insert(_app.UserConnection).Into("SysLic").Set("Id", Column.Parameter(licenceId)).Execute();
			try {
				_app.AppConnection.LicManager.ActualizeIsDemoMode();
				var userConnection = new UserConnection(_app.AppConnection);
				userConnection.Initialize();
				Assert.Throws<LicException>(() => userConnection.Login(name, "Secret-1", null, TimeZoneInfo.Utc, false));
			} finally {
				new Delete(_app.UserConnection).From("SysLic").Where("Id").IsEqual(Column.Parameter(licenceId)).Execute();
				_app.AppConnection.LicManager.ActualizeIsDemoMode();
			}
		}

	}
}
