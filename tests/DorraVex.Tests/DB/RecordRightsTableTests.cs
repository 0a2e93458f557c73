/*
 * For each schema in SchemaNames, the system connection turns record administration on. It builds
 * saving actions for the rights schema that the security engine returns, then executes them.
 * Queries on pg_indexes in the current schema then check the tables. Dispose turns administration
 * off and drops each "Right" table.
 */
namespace DorraVex.Tests.DB
{
	using System;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// Two schemas administered by records: the system user saves the structure of each one's rights schema, and each
	/// gets its rights table with the two indexes of a rights table, named for that table and each over the columns its
	/// name says.
	/// </summary>
	[Collection("AppConnection")]
	public class RecordRightsTableTests : IDisposable
	{

		/// <summary>
		/// Each rights table is named as one of these names plus "Right".
		/// </summary>
		private static readonly string[] SchemaNames = { "SysImage", "SysCulture" };

		private readonly UserConnection _userConnection;

		public RecordRightsTableTests(PostgreSqlApp app) {
			_userConnection = app.UserConnection;
		}

		private long CountIndexes(string tableName) {
			// Only indexes whose definition has "RecordId" followed by another column match the
			// LIKE, so an index on RecordId alone is not counted.
			var query = new CustomQuery(_userConnection, "SELECT COUNT(*) FROM pg_indexes"
				+ " WHERE schemaname = current_schema() AND tablename = @TableName AND indexdef LIKE '%(\"RecordId\", %'");
			query.Parameters.Add("TableName", tableName);
			return query.ExecuteScalar<long>();
		}

		private string GetIndexColumns(string tableName, string indexNamePrefix) {
			// The regular expression returns the parenthesised column list, for example
			// ("RecordId", "SourceId"). The index name is matched as a prefix, so a table-specific
			// suffix after IRecordSource or IRecordLevel still matches.
			var query = new CustomQuery(_userConnection, "SELECT substring(indexdef from '\\(.*\\)') FROM pg_indexes"
				+ " WHERE schemaname = current_schema() AND tablename = @TableName AND indexname LIKE @IndexName");
			query.Parameters.Add("TableName", tableName);
			query.Parameters.Add("IndexName", indexNamePrefix + "%");
			return query.ExecuteScalar<string>();
		}

		[Fact]
		public void SavingActions_TwoSchemasAdministratedByRecords_CreateTheirRightsTables() {
			foreach (string schemaName in SchemaNames) {
				EntitySchema schema = _userConnection.EntitySchemaManager.GetInstanceByName(schemaName);
				_userConnection.DBSecurityEngine.SetEntitySchemaAdministratedByRecords(schema, true);
				var actions = new DBMetaActionCollection(_userConnection);
				_userConnection.DBMetaScript.AddEntitySchemaSavingActions(actions,
					_userConnection.DBSecurityEngine.GetRecordRightsSchema(schema), false);
				actions.Execute();
			}
			Assert.All(SchemaNames, schemaName => Assert.Equal(2, CountIndexes(schemaName + "Right")));
			Assert.All(SchemaNames, schemaName => {
				Assert.Equal("(\"RecordId\", \"SourceId\")", GetIndexColumns(schemaName + "Right", "IRecordSource"));
				Assert.Equal("(\"RecordId\", \"SysAdminUnitId\", \"Operation\", \"RightLevel\")",
					GetIndexColumns(schemaName + "Right", "IRecordLevel"));
			});
		}

		public void Dispose() {
			// Administration is turned off by name before the table is dropped. DROP TABLE IF
			// EXISTS lets Dispose succeed even when a save never created the table.
			foreach (string schemaName in SchemaNames) {
				_userConnection.DBSecurityEngine.SetEntitySchemaAdministratedByRecords(schemaName, false);
				new CustomQuery(_userConnection, "DROP TABLE IF EXISTS \"" + schemaName + "Right\"").Execute();
			}
		}

	}
}
