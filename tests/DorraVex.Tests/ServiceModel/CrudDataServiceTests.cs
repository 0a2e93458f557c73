/*
 * The tests post SelectQuery and InsertQuery objects straight to BaseCrudDataService and
 * BaseSspCrudDataService over the fixture's user connection. They check the Success flag and the
 * Rows of each response. CreateQuery builds the same select for every test: Id and Name of one
 * schema, filtered on Name. The portal-rights test adds an access-list row, a workspace row and a
 * read right before reading Contact, and removes all three in a finally block.
 */
namespace DorraVex.Tests.ServiceModel
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Core;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;
	using DorraVex.Nui.ServiceModel;
	using DorraVex.Nui.ServiceModel.DataContract;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// Reads and adds records of the system schemas through the CRUD data service, as a host posts queries to it.
	/// </summary>
	[Collection("AppConnection")]
	public class CrudDataServiceTests
	{

		private readonly PostgreSqlApp _app;

		public CrudDataServiceTests(PostgreSqlApp app) {
			_app = app;
		}

		/// <summary>
		/// One filter on Name; with "Supervisor" the SysAdminUnit read is expected to return
		/// exactly one row.
		/// </summary>
		private static SelectQuery CreateQuery(string schemaName, string filterValue) {
			return new SelectQuery {
				RootSchemaName = schemaName,
				Columns = new List<string> { "Id", "Name" },
				Filters = new Dictionary<string, object> { { "Name", filterValue } }
			};
		}

		[Fact]
		public void Post_SelectsSeededUnitAndInsertsUnit() {
			var service = new BaseCrudDataService(_app.UserConnection, null);
			SelectQueryResponse response = service.Post(CreateQuery("SysAdminUnit", "Supervisor"));
			Assert.True(response.Success);
			Dictionary<string, object> row = Assert.Single(response.Rows);
			// The seeded unit found by name must have this fixed Id.
			Assert.Equal(new Guid("7f3b869f-34f3-4f20-ab4d-7480a5fdf647"), row["Id"]);
			Assert.Equal("Supervisor", row["Name"]);
			// A fresh GUID in the name makes the later filter on it match only the inserted row.
			string name = PostgreSqlApp.NamePrefix + "Service " + Guid.NewGuid();
			InsertQueryResponse insertResponse = service.Post(new InsertQuery {
				RootSchemaName = "SysAdminUnit",
				ColumnValues = new Dictionary<string, object> { { "Name", name } }
			});
			Assert.True(insertResponse.Success);
			// Selects the new row back by its name and checks its Id against the Id the insert
			// reported.
			Assert.Equal(insertResponse.Id, Assert.Single(service.Post(CreateQuery("SysAdminUnit", name)).Rows)["Id"]);
		}

		[Fact]
		public void SspPost_ReadsSystemSchemasOpenToPortalOnly() {
			UserConnection userConnection = _app.UserConnection;
			DBSecurityEngine securityEngine = userConnection.DBSecurityEngine;
			var service = new BaseSspCrudDataService(userConnection);
			// Through the portal service SysAdminUnit gives Success with no rows, while SysCulture
			// below gives its row.
			SelectQueryResponse units = service.Post(CreateQuery("SysAdminUnit", "Supervisor"));
			Assert.True(units.Success);
			Assert.Empty(units.Rows);
			SelectQueryResponse cultures = service.Post(CreateQuery("SysCulture", "en-US"));
			Assert.Equal("en-US", Assert.Single(cultures.Rows)["Name"]);
			// After its reads the portal service has left the same security engine on the shared
			// connection.
			Assert.Same(securityEngine, userConnection.DBSecurityEngine);
		}

		[Fact]
		public void SspPost_ReadsSchemaGrantedToPortalUnderUserRights() {
			UserConnection userConnection = _app.UserConnection;
			Guid schemaUId = userConnection.EntitySchemaManager.GetInstanceByName("Contact").UId;
			Guid accessId = Guid.NewGuid();
			// Puts Contact on the portal access list and into the workspace view, both by the
			// Contact schema's UId.
			new Insert(userConnection).Into("SysSSPEntitySchemaAccessList").Set("Id", Column.Parameter(accessId))
				.Set("EntitySchemaUId", Column.Parameter(schemaUId)).Execute();
			new Insert(userConnection).Into("VwSysEntitySchemaInWorkspace").Set("UId", Column.Parameter(schemaUId))
				.Set("Name", Column.Parameter("Contact")).Set("SysWorkspaceId", Column.Parameter(userConnection.Workspace.Id))
				.Execute();
			// Grants read on Contact to the unit with this fixed Id; the returned right Id is kept
			// so finally can delete it.
			Guid rightId = userConnection.DBSecurityEngine.SetEntitySchemaOperationsRightLevel(
				new Guid("a29a3ba5-4b0d-de11-9a51-005056c00008"), schemaUId, SchemaOperationRightLevels.CanRead);
			try {
				// With all three rows in place the Contact named Supervisor is returned once.
				SelectQueryResponse contacts = new BaseSspCrudDataService(userConnection).Post(CreateQuery("Contact", "Supervisor"));
				Assert.Equal("Supervisor", Assert.Single(contacts.Rows)["Name"]);
			} finally {
				userConnection.DBSecurityEngine.DeleteEntitySchemaOperationRightLevel(rightId);
				new Delete(userConnection).From("SysSSPEntitySchemaAccessList").Where("Id").IsEqual(Column.Parameter(accessId)).Execute();
				new Delete(userConnection).From("VwSysEntitySchemaInWorkspace").Where("UId").IsEqual(Column.Parameter(schemaUId)).Execute();
			}
		}

	}
}
