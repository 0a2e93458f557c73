namespace DorraVex.Tests.Entities
{
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Packages;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// Gets every schema that the system entity schema manager registers and builds their tables.
	/// </summary>
	[Collection("AppConnection")]
	public class SystemEntitySchemaTests
	{

		private const string DBSchemaName = "test_system_schemas";

		private readonly PostgreSqlApp _app;

		public SystemEntitySchemaTests(PostgreSqlApp app) {
			_app = app;
		}

		[Fact]
		public void GetInstanceByName_AnswersEveryRegisteredSchema() {
			EntitySchemaManager manager = _app.UserConnection.SystemEntitySchemaManager;
			var items = manager.GetItems().ToArray();
			Assert.Contains(items, item => item.Name == "SysUserInRole");
			Assert.All(items, item => Assert.Equal(item.UId, manager.GetInstanceByName(item.Name).UId));
		}

		[Fact]
		public void SaveSystemEntitySchemasStructureInDB_BuildsTablesInEmptySchema() {
			UserConnection userConnection = _app.UserConnection;
			DBEngine dbEngine = userConnection.DBEngine;
			string currentSchemaName = dbEngine.CurrentSchemaName;
			using (DBExecutor dbExecutor = userConnection.EnsureDBConnection()) {
				dbExecutor.Execute("DROP SCHEMA IF EXISTS " + DBSchemaName + " CASCADE");
				dbExecutor.Execute("CREATE SCHEMA " + DBSchemaName);
				dbExecutor.Execute("SET search_path TO " + DBSchemaName);
				dbEngine.CurrentSchemaName = DBSchemaName;
				try {
					new WorkspaceUtilities(_app.AppConnection).SaveSystemEntitySchemasStructureInDB(_app.AppConnection);
					var tableNames = new HashSet<string>();
					var query = new CustomQuery(userConnection,
						"SELECT table_name FROM information_schema.tables WHERE table_schema = @SchemaName");
					query.Parameters.Add("SchemaName", DBSchemaName);
					using (IDataReader reader = query.ExecuteReader(dbExecutor)) {
						while (reader.Read()) {
							tableNames.Add(reader.GetString(0));
						}
					}
					EntitySchemaManager manager = userConnection.SystemEntitySchemaManager;
					EntitySchema[] schemas = manager.GetItems().Select(item => manager.GetInstanceByName(item.Name)).Where(schema => !schema.IsVirtual && !schema.IsDBView).ToArray();
					Assert.Contains(schemas, schema => schema.Name == "SysUserInRole");
					Assert.All(schemas, schema => Assert.Contains(schema.Name, tableNames));
				} finally {
					dbEngine.CurrentSchemaName = currentSchemaName;
					dbExecutor.Execute("SET search_path TO \"" + currentSchemaName + "\"");
					dbExecutor.Execute("DROP SCHEMA " + DBSchemaName + " CASCADE");
				}
			}
		}

	}
}
