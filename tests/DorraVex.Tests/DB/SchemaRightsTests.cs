/*
 * LogIn creates a user, adds a SysAdminUnitInRole row, and logs the user in on a fresh connection.
 * Each test writes right rows from the system connection and only then turns column administration
 * on for Contact. It then reads levels through the users' own engines. Administration is turned
 * off in finally because the application is shared by the whole collection.
 */
namespace DorraVex.Tests.DB
{
	using System;
	using DorraVex.Core;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// Column rights granted by schema and column name from the system connection: a schema administered by
	/// columns gives every column CanEdit by default, and a user's own right row overrides that default, for the
	/// user's connection and when another user asks.
	/// </summary>
	[Collection("AppConnection")]
	public class SchemaRightsTests
	{

		private readonly PostgreSqlApp _app;

		public SchemaRightsTests(PostgreSqlApp app) {
			_app = app;
		}

		private (Guid Id, UserConnection Connection) LogIn() {
			UserConnection system = _app.UserConnection;
			Entity user = _app.CreateUser("Column rights");
			string name = user.GetTypedColumnValue<string>("Name");
			// The membership row gives the user itself as both unit and role, and it is written
			// before the login below.
			new Insert(system).Into("SysAdminUnitInRole").Set("Id", Column.Parameter(Guid.NewGuid()))
				.Set("SysAdminUnitId", Column.Parameter(user.PrimaryColumnValue))
				.Set("SysAdminUnitRoleId", Column.Parameter(user.PrimaryColumnValue)).Execute();
			var userConnection = new UserConnection(_app.AppConnection);
			userConnection.Initialize();
			// The login assumes that CreateUser gives the user the password Secret-1.
			userConnection.Login(name, "Secret-1", null, TimeZoneInfo.Utc, false);
			return (user.PrimaryColumnValue, userConnection);
		}

		[Fact]
		public void ColumnRight_GrantedByName_OverridesDefault() {
			DBSecurityEngine system = _app.UserConnection.DBSecurityEngine;
			EntitySchema schema = _app.UserConnection.EntitySchemaManager.GetInstanceByName("Contact");
			var (deniedId, denied) = LogIn();
			var (readerId, reader) = LogIn();
			system.SetEntitySchemaColumnRightLevel(deniedId, "Contact", "Name", EntitySchemaColumnRightLevel.Deny);
			system.SetEntitySchemaColumnRightLevel(readerId, "Contact", "Name", EntitySchemaColumnRightLevel.CanRead);
			system.SetEntitySchemaAdministratedByColumns(schema, true);
			try {
				// With no user id, the engine answers for its own connection's user, who has the
				// Deny row.
				Assert.Equal(EntitySchemaColumnRightLevel.Deny, denied.DBSecurityEngine.GetEntitySchemaColumnRightLevel(
					"Contact", "Name", SchemaOperationRightLevels.CanRead));
				// With readerId, the denied user's engine answers for the reader and returns the
				// reader's CanRead, not its own Deny.
				Assert.Equal(EntitySchemaColumnRightLevel.CanRead, denied.DBSecurityEngine.GetEntitySchemaColumnRightLevel(
					readerId, "Contact", "Name", SchemaOperationRightLevels.CanRead));
				// Email has no row for the reader, so the default for a column-administered schema
				// applies.
				Assert.Equal(EntitySchemaColumnRightLevel.CanEdit, reader.DBSecurityEngine.GetEntitySchemaColumnRightLevel(
					"Contact", "Email", SchemaOperationRightLevels.CanRead));
			} finally {
				system.SetEntitySchemaAdministratedByColumns(schema, false);
			}
		}

		[Fact]
		public void ColumnRight_OfLookupColumnByColumnName_WhenAnotherUserAsks() {
			DBSecurityEngine system = _app.UserConnection.DBSecurityEngine;
			EntitySchema schema = _app.UserConnection.EntitySchemaManager.GetInstanceByName("Contact");
			var (readerId, reader) = LogIn();
			var (otherId, other) = LogIn();
			// The right is stored under the column name AccountId, while the reads below ask by
			// the lookup's name "Account". Both must find the same row.
			system.SetEntitySchemaColumnRightLevel(readerId, "Contact", "AccountId", EntitySchemaColumnRightLevel.CanRead);
			system.SetEntitySchemaAdministratedByColumns(schema, true);
			try {
				// The reader asks about the other user, who has no row, so the answer is the
				// default CanEdit.
				Assert.Equal(EntitySchemaColumnRightLevel.CanEdit, reader.DBSecurityEngine.GetEntitySchemaColumnRightLevel(
					otherId, "Contact", "Account", SchemaOperationRightLevels.CanRead));
				// The other user asks about the reader and gets the reader's stored CanRead.
				Assert.Equal(EntitySchemaColumnRightLevel.CanRead, other.DBSecurityEngine.GetEntitySchemaColumnRightLevel(
					readerId, "Contact", "Account", SchemaOperationRightLevels.CanRead));
			} finally {
				system.SetEntitySchemaAdministratedByColumns(schema, false);
			}
		}

	}
}
