/*
 * Reads every schema that the system entity schema manager registers and has WorkspaceUtilities
 * build their tables inside a scratch database schema. This is done once in an empty schema and
 * once after schema.sql has run. RunInDBSchema creates that scratch schema and points both the
 * connection's search path and the DB engine's current schema name at it. It then runs the test
 * body, and restores both settings and drops the schema even if the body throws.
 */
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
	/// Gets every schema that the system entity schema manager registers and builds their tables, in an empty
	/// database schema and in one that schema.sql is loaded into (its seeded rows kept).
	/// </summary>
	[Collection("AppConnection")]
	public class SystemEntitySchemaTests
	{

		private const string DBSchemaName = "test_system_schemas";

		/// <summary>
		/// Tables that schema.sql must seed. They are counted in this fixed order so the before and
		/// after arrays compare position by position.
		/// </summary>
		private static readonly string[] SeededTableNames = {
			"SysAdminUnit", "SysSettings", "SysSettingsValue", "SysOperationType", "SysCulture", "SysWorkspace"
		};

		private readonly PostgreSqlApp _app;

		public SystemEntitySchemaTests(PostgreSqlApp app) {
			_app = app;
		}

		// Runs the action with the database schema DBSchemaName, made empty, as the current schema.
		private void RunInDBSchema(System.Action<DBExecutor> action) {
			UserConnection userConnection = _app.UserConnection;
			DBEngine dbEngine = userConnection.DBEngine;
			string currentSchemaName = dbEngine.CurrentSchemaName;
			using (DBExecutor dbExecutor = userConnection.EnsureDBConnection()) {
				dbExecutor.Execute("DROP SCHEMA IF EXISTS " + DBSchemaName + " CASCADE");
				dbExecutor.Execute("CREATE SCHEMA " + DBSchemaName);
				// Both the search path and CurrentSchemaName are switched, so raw SQL and queries
				// built by the engine land in the scratch schema.
				dbExecutor.Execute("SET search_path TO " + DBSchemaName);
				dbEngine.CurrentSchemaName = DBSchemaName;
				try {
					action(dbExecutor);
				} finally {
					dbEngine.CurrentSchemaName = currentSchemaName;
					dbExecutor.Execute("SET search_path TO \"" + currentSchemaName + "\"");
					dbExecutor.Execute("DROP SCHEMA " + DBSchemaName + " CASCADE");
				}
			}
		}

		private int[] CountSeededRows(DBExecutor dbExecutor) {
			return SeededTableNames.Select(name => new Select(_app.UserConnection).Column(Func.Count(Column.Asterisk()))
				.From(name).ExecuteScalar<int>(dbExecutor)).ToArray();
		}

		[Fact]
		public void GetInstanceByName_AnswersEveryRegisteredSchema() {
			EntitySchemaManager manager = _app.UserConnection.SystemEntitySchemaManager;
			var items = manager.GetItems().ToArray();
			Assert.Contains(items, item => item.Name == "SysUserInRole");
			// Each registered name must resolve to the schema with the same UId. SysUserInRole is
			// checked by name so that an empty list cannot pass.
			Assert.All(items, item => Assert.Equal(item.UId, manager.GetInstanceByName(item.Name).UId));
		}

		[Fact]
		public void SaveSystemEntitySchemasStructureInDB_BuildsTablesInEmptySchema() {
			UserConnection userConnection = _app.UserConnection;
			RunInDBSchema(dbExecutor => {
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
				// Virtual schemas and database views get no table, so only the others are expected
				// among the table names, matched by exact name.
				EntitySchema[] schemas = manager.GetItems().Select(item => manager.GetInstanceByName(item.Name)).Where(schema => !schema.IsVirtual && !schema.IsDBView).ToArray();
				Assert.Contains(schemas, schema => schema.Name == "SysUserInRole");
				Assert.All(schemas, schema => Assert.Contains(schema.Name, tableNames));
			});
		}

		[Fact]
		public void SaveSystemEntitySchemasStructureInDB_OverScriptTables_KeepsSeededRows() {
			string scriptText = System.IO.File.ReadAllText(
				System.IO.Path.Combine(System.AppContext.BaseDirectory, "Sql", "schema.sql"));
			RunInDBSchema(dbExecutor => {
				dbExecutor.Execute(scriptText);
				int[] rowCounts = CountSeededRows(dbExecutor);
				new WorkspaceUtilities(_app.AppConnection).SaveSystemEntitySchemasStructureInDB(_app.AppConnection);
				// Counts above zero before the build show the script seeded every table, and equal
				// counts after it show the build kept those rows.
				Assert.All(rowCounts, count => Assert.True(count > 0));
				Assert.Equal(rowCounts, CountSeededRows(dbExecutor));
			});
		}

	}
}
