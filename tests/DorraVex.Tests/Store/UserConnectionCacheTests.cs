/*
 * Each test logs in extra users on the shared AppConnection through LogIn, which inserts a
 * SysAdminUnit row and gives each connection its own session Id. The tests then write through that
 * connection's stores and read back through the fixture's connection or the workspace root store.
 * Application-level and workspace-level values are readable from both connections, while session
 * values are read only through the connection that wrote them. The local-only cache test needs no
 * login and depends on time: an entry set to expire after 500 ms is read again after a 700 ms
 * sleep.
 */
namespace DorraVex.Tests.Store
{
	using System;
	using System.Threading;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.Store;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// The user connection's caches as PostgreSql.config sets them up: a session cache in a bucketed store, a
	/// workspace cache whose keys take the workspace prefix in its store, and process-wide application stores.
	/// </summary>
	[Collection("AppConnection")]
	public class UserConnectionCacheTests
	{

		private readonly PostgreSqlApp _app;

		public UserConnectionCacheTests(PostgreSqlApp app) {
			_app = app;
		}

		private UserConnection LogIn(string key) {
			// The key goes into the user name, so each call creates its own user row; that row
			// reuses the fixture user's contact.
			string userName = PostgreSqlApp.NamePrefix + "Cache " + key;
			new Insert(_app.UserConnection).Into("SysAdminUnit")
				.Set("Id", Column.Parameter(Guid.NewGuid()))
				.Set("Name", Column.Parameter(userName))
				.Set("SysAdminUnitTypeValue", Column.Parameter((int)SysAdminUnitType.User))
				.Set("ContactId", Column.Parameter(_app.UserConnection.CurrentUser.ContactId))
				.Set("SysCultureId", Column.Parameter(new Guid("a5420246-0a8e-e111-84a3-00155d054c03")))
				.Set("TimeZoneId", Column.Parameter("UTC"))
				.Set("Active", Column.Parameter(true))
				.Execute();
			var userConnection = new UserConnection(_app.AppConnection) {
				SessionId = Guid.NewGuid().ToString()
			};
			userConnection.Initialize();
			userConnection.Login(userName, TimeZoneInfo.Utc, false);
			return userConnection;
		}

		[Fact]
		public void Caches_ReadBackAtTheirLevel_WorkspaceKeysPrefixed_SessionCacheClearedOnClose() {
			string key = "CacheTest:" + Guid.NewGuid();
			UserConnection userConnection = LogIn(key);
			ICacheStore sessionCache = userConnection.SessionCache;
			sessionCache[key] = "session";
			userConnection.WorkspaceCache[key] = "workspace";
			_app.UserConnection.ApplicationCache[key] = "application";
			_app.UserConnection.ApplicationData[key] = "data";
			Assert.Equal("session", userConnection.SessionCache[key]);
			Assert.Equal("workspace", _app.UserConnection.WorkspaceCache[key]);
			Assert.Equal("application", userConnection.ApplicationCache[key]);
			Assert.Equal("data", userConnection.ApplicationData[key]);
			// The workspace cache's root store holds the entry under "Default:" plus the key, e.g.
			// "Default:CacheTest:…", and nothing under the bare key.
			ICacheStore workspaceStore = userConnection.WorkspaceCache.GetRootStore();
			Assert.Equal("workspace", workspaceStore["Default:" + key]);
			Assert.Null(workspaceStore[key]);
			// Setting null removes the prefixed entry from the root store.
			userConnection.WorkspaceCache.SetOrRemoveValue(key, null);
			Assert.Null(workspaceStore["Default:" + key]);
			// Closing the session empties the session cache, read here through the reference taken
			// before the close, while the application entry stays.
			userConnection.Close(SessionEndMethod.SystemCloseSession, false);
			Assert.Null(sessionCache[key]);
			Assert.Equal("application", _app.UserConnection.ApplicationCache[key]);
			// Removing the entry through the fixture's ApplicationCache also hides it from the
			// other connection's ApplicationCache.
			_app.UserConnection.ApplicationCache.Remove(key);
			Assert.Null(userConnection.ApplicationCache[key]);
		}

		[Fact]
		public void SessionStores_KeepEachSessionApart() {
			UserConnection[] sessions = { LogIn("Session " + Guid.NewGuid()), LogIn("Session " + Guid.NewGuid()) };
			for (int i = 0; i < sessions.Length; i++) {
				// Session 0 stores 0 and session 1 stores 1, each in both SessionData and
				// SessionCache.
				sessions[i].SessionData["Item"] = sessions[i].SessionCache["Item"] = i;
			}
			Assert.Equal(0, sessions[0].SessionData["Item"]);
			Assert.Equal(0, sessions[0].SessionCache["Item"]);
			// Closing session 0 leaves session 1's values in place.
			sessions[0].Close(SessionEndMethod.SystemCloseSession, false);
			Assert.Equal(1, sessions[1].SessionData["Item"]);
			Assert.Equal(1, sessions[1].SessionCache["Item"]);
		}

		[Fact]
		public void LocalOnlyCache_KeepsEntryUntilItsAbsoluteExpiration_RemoveDropsIt() {
			// The cache is named after this class.
			ISynchronizedLocalCache cache = Store.Cache.LocalOnly(nameof(UserConnectionCacheTests));
			Assert.Equal(1, cache.GetOrInit<int>("Item", entry => {
				entry.Value = 1;
				entry.AbsoluteExpiration = DateTimeOffset.UtcNow.AddMilliseconds(500);
			}));
			// Within the 500 ms the stored 1 comes back and the initializer's 2 is not used.
			Assert.Equal(1, cache.GetOrInit<int>("Item", entry => entry.Value = 2));
			Thread.Sleep(700);
			// After 700 ms the entry has expired, so the initializer runs again. Its 3 is returned
			// and stored, which the Remove below confirms by returning true.
			Assert.Equal(3, cache.GetOrInit<int>("Item", entry => entry.Value = 3));
			Assert.True(cache.Remove("Item"));
			Assert.False(cache.TryGetValue("Item", out int _));
		}

	}
}
