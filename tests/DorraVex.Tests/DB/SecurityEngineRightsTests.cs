/*
 * xUnit builds the class for each test, so the constructor turns Contact's operation, column and
 * record administration on before every test, and Dispose turns all three off afterwards.
 * CreateUser adds a user and refreshes its role rows. LogIn opens a connection for that user and
 * returns its security engine. Rights are written through the system engine and read through the
 * user's engine.
 */
namespace DorraVex.Tests.DB
{
	using System;
	using DorraVex.Core;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using DorraVex.Core.OrgStructure;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// The system user grants a non-administrator rights to the Contact schema, to its Name column and to a contact
	/// record through the DBSecurityEngine Set calls and revokes them; the user reads them back through the Get calls
	/// of its own connection (its rights cache cleared after each change).
	/// </summary>
	[Collection("AppConnection")]
	public class SecurityEngineRightsTests : IDisposable
	{

		private const string SchemaName = "Contact";

		private readonly PostgreSqlApp _app;
		private readonly UserConnection _system;

		public SecurityEngineRightsTests(PostgreSqlApp app) {
			_app = app;
			_system = app.UserConnection;
			_system.DBSecurityEngine.SetEntitySchemaAdministratedByOperations(SchemaName, true);
			_system.DBSecurityEngine.SetEntitySchemaAdministratedByColumns(SchemaName, true);
			_system.DBSecurityEngine.SetEntitySchemaAdministratedByRecords(SchemaName, true);
		}

		public void Dispose() {
			_system.DBSecurityEngine.SetEntitySchemaAdministratedByOperations(SchemaName, false);
			_system.DBSecurityEngine.SetEntitySchemaAdministratedByColumns(SchemaName, false);
			_system.DBSecurityEngine.SetEntitySchemaAdministratedByRecords(SchemaName, false);
			// Removes the contacts the tests inserted, found by the shared name prefix.
			new Delete(_system).From(SchemaName).Where("Name").IsLike(Column.Parameter(PostgreSqlApp.NamePrefix + "%"))
				.Execute();
		}

		private string CreateUser() {
			Entity user = _app.CreateUser("Grantee");
			// Refreshes the new user's role rows from the system connection before that user logs
			// in.
			new OrgStructureManager(_system).ActualizeSysAdminUnitInRoleByUserId(user.PrimaryColumnValue);
			return user.GetTypedColumnValue<string>("Name");
		}

		private DBSecurityEngine LogIn(string userName) {
			var userConnection = new UserConnection(_app.AppConnection) { SessionId = Guid.NewGuid().ToString() };
			userConnection.Initialize();
			// This overload takes no password. The connection has a new session id set before
			// Initialize.
			userConnection.Login(userName, TimeZoneInfo.Utc, false);
			return userConnection.DBSecurityEngine;
		}

		[Fact]
		public void SetRights_ReadBackByUser_ThenRevoked() {
			DBSecurityEngine engine = _system.DBSecurityEngine;
			// Two users, each with a separate contact and separate right rows, so the
			// grant-and-revoke cycle runs twice.
			foreach (string userName in new[] { CreateUser(), CreateUser() }) {
				Guid contactId = Guid.NewGuid();
				new Insert(_system).Into(SchemaName).Set("Id", Column.Parameter(contactId))
					.Set("Name", Column.Parameter(PostgreSqlApp.NamePrefix + "Contact " + contactId)).Execute();
				DBSecurityEngine userEngine = LogIn(userName);
				Guid userId = userEngine.UserConnection.CurrentUser.Id;
				// The ids returned by the three Set calls are kept so that the same rows can be
				// deleted below.
				Guid operationRightId = engine.SetEntitySchemaOperationsRightLevel(userId, SchemaName,
					SchemaOperationRightLevels.CanRead | SchemaOperationRightLevels.CanEdit);
				Guid columnRightId = engine.SetEntitySchemaColumnRightLevel(userId, SchemaName, "Name",
					EntitySchemaColumnRightLevel.CanRead);
				Guid recordRightId = engine.SetEntitySchemaRecordRightLevel(userId, SchemaName, contactId,
					EntitySchemaRecordRightOperation.Read, EntitySchemaRecordRightLevel.Allow);

				// The cache is cleared after the grants, so the reads below see the new rows.
				userEngine.ClearRightsCache();
				Assert.Equal(SchemaOperationRightLevels.CanRead | SchemaOperationRightLevels.CanEdit,
					userEngine.GetEntitySchemaOperationsRightLevel(SchemaName));
				Assert.Equal(EntitySchemaColumnRightLevel.CanRead,
					userEngine.GetEntitySchemaColumnRightLevel(SchemaName, "Name", SchemaOperationRightLevels.CanEdit));
				Assert.Equal(SchemaRecordRightLevels.CanRead, userEngine.GetEntitySchemaRecordRightLevel(SchemaName,
					contactId));

				engine.DeleteEntitySchemaOperationRightLevel(operationRightId);
				engine.DeleteEntitySchemaColumnRightLevel(columnRightId);
				// Deleting a record right takes the operation and the rights table name, here the
				// Contact rights table.
				engine.DeleteEntitySchemaRecordRightLevel(EntitySchemaRecordRightOperation.Read, "SysContactRight",
					recordRightId);
				userEngine.ClearRightsCache();
				// With the rows gone, the operation and record levels fall to None and the column
				// to Deny, while all three kinds of administration stay on.
				Assert.Equal(SchemaOperationRightLevels.None, userEngine.GetEntitySchemaOperationsRightLevel(SchemaName));
				Assert.Equal(EntitySchemaColumnRightLevel.Deny,
					userEngine.GetEntitySchemaColumnRightLevel(SchemaName, "Name", SchemaOperationRightLevels.CanRead));
				Assert.Equal(SchemaRecordRightLevels.None, userEngine.GetEntitySchemaRecordRightLevel(SchemaName,
					contactId));
			}
		}

		[Fact]
		public void RecordRightLevel_OfSchemaNamedOtherThanItsInstance_ReadTwice() {
			DBSecurityEngine userEngine = LogIn(CreateUser());
			// The record is the system user's id. The same query twice must return the same level,
			// whatever state the first read leaves in the connection.
			Guid recordId = _system.CurrentUser.Id;
			SchemaRecordRightLevels first = userEngine.GetEntitySchemaRecordRightLevel("SysUserInfo", recordId);
			Assert.Equal(first, userEngine.GetEntitySchemaRecordRightLevel("SysUserInfo", recordId));
		}

	}
}
