/*
 * Each pass creates a user and logs it in through UserConnectionFactory with a new session id and
 * a fixed client address. It then reads SysUserSession and SysAdminUnit through the system
 * connection. After Close with SystemCloseSession, it counts the session's rows that have an end
 * date and that end method, and expects exactly one. Two users run the same loop, so each check is
 * made for two separate sessions.
 */
namespace DorraVex.Tests.Core
{
	using System;
	using DorraVex.Core;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// A host logs a user in through UserConnectionFactory: the session is registered in SysUserSession with its
	/// client, the user is marked logged in, and closing the connection records the session's end.
	/// </summary>
	[Collection("AppConnection")]
	public class UserSessionTests
	{

		private readonly PostgreSqlApp _app;

		public UserSessionTests(PostgreSqlApp app) {
			_app = app;
		}

		private string CreateUser() {
			return _app.CreateUser("Session").GetTypedColumnValue<string>("Name");
		}

		[Fact]
		public void CreateUserConnection_RegistersSession_CloseEndsIt() {
			foreach (string name in new[] { CreateUser(), CreateUser() }) {
				// A new id per pass, so no session row from an earlier pass or run can match the
				// queries below.
				string sessionId = Guid.NewGuid().ToString();
				UserConnection userConnection = UserConnectionFactory.CreateUserConnection(_app.AppConnection,
					new AuthData { UserName = name, UserPassword = "Secret-1", ProviderName = "InternalUserPassword" },
					sessionId, "10.0.0.1", "Agent");
				Guid userId = userConnection.CurrentUser.Id;
				Assert.Equal(name, userConnection.CurrentUser.Name);
				// The session row is found by both session id and client address and must name the
				// logged-in user.
				Assert.Equal(userId, new Select(_app.UserConnection).Column("SysUserId").From("SysUserSession")
					.Where("SessionId").IsEqual(Column.Parameter(sessionId))
					.And("ClientIP").IsEqual(Column.Parameter("10.0.0.1")).ExecuteScalar<Guid>());
				Assert.True(new Select(_app.UserConnection).Column("LoggedIn").From("SysAdminUnit")
					.Where("Id").IsEqual(Column.Parameter(userId)).ExecuteScalar<bool>());
				userConnection.Close(SessionEndMethod.SystemCloseSession);
				// A count of one means the same row carries both the end date and the
				// SystemCloseSession end method.
				Assert.Equal(1, new Select(_app.UserConnection).Column(Func.Count(Column.Asterisk())).From("SysUserSession")
					.Where("SessionId").IsEqual(Column.Parameter(sessionId)).And("SessionEndDate").Not().IsNull()
					.And("SessionEndMethod").IsEqual(Column.Parameter((int)SessionEndMethod.SystemCloseSession))
					.ExecuteScalar<int>());
			}
		}

	}
}
