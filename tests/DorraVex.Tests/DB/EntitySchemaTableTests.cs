/*
 * Each test builds the same in-memory schema UsrTestStructure, turns it into meta actions with
 * DBMetaScript and executes them. It then checks the resulting table through information_schema
 * and pg_indexes. The schema has a Guid primary key, an indexed Name, an integer Amount, an Owner
 * lookup to Contact and a two-column index. The table is dropped in the constructor and in
 * Dispose, so each test starts without it. Its name is fixed, and the shared collection keeps
 * these tests from running in parallel with each other. ReadCatalog runs a query with a TableName
 * parameter and maps the first column of each row to the second.
 */
namespace DorraVex.Tests.DB
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Text;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// Creates and updates the table of an entity schema built in code through the meta script, as the
	/// structure installation does, and reads the result from the catalog.
	/// </summary>
	[Collection("AppConnection")]
	public class EntitySchemaTableTests : IDisposable
	{

		private const string TableName = "UsrTestStructure";

		private readonly UserConnection _userConnection;

		public EntitySchemaTableTests(PostgreSqlApp app) {
			_userConnection = app.UserConnection;
			// Dropped here too, so a table left by an earlier run does not turn creation into an
			// update.
			DropTable();
		}

		private void DropTable() {
			new CustomQuery(_userConnection, "DROP TABLE IF EXISTS \"" + TableName + "\"").Execute();
		}

		private EntitySchema CreateSchema() {
			var schema = new EntitySchema(_userConnection.EntitySchemaManager) {
				UId = Guid.NewGuid(),
				Name = TableName,
				IsVirtual = false
			};
			schema.PrimaryColumn = schema.AddColumn("Guid", "Id");
			schema.AddColumn("MediumText", "Name").IsIndexed = true;
			schema.AddColumn("Integer", "Amount");
			schema.AddColumn("Lookup", "Owner").ReferenceSchema = _userConnection.EntitySchemaManager.GetInstanceByName("Contact");
			var index = new EntitySchemaIndex { UId = Guid.NewGuid(), Name = "IUsrTestStructureNameAmount" };
			index.Columns.Add(EntitySchemaIndexUtilities.CreateEntitySchemaIndexColumn(schema.Columns.GetByName("Name")));
			index.Columns.Add(EntitySchemaIndexUtilities.CreateEntitySchemaIndexColumn(schema.Columns.GetByName("Amount")));
			schema.Indexes.Add(index);
			return schema;
		}

		private DBMetaActionCollection CreateSavingActions(EntitySchema schema) {
			var actions = new DBMetaActionCollection(_userConnection);
			// The actions are added to the collection passed in, which stays empty when the table
			// already matches the schema.
			_userConnection.DBMetaScript.AddEntitySchemaSavingActions(actions, schema, false);
			return actions;
		}

		private Dictionary<string, string> ReadCatalog(string sqlText) {
			var query = new CustomQuery(_userConnection, sqlText);
			query.Parameters.Add("TableName", TableName);
			var rows = new Dictionary<string, string>();
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				using (IDataReader reader = query.ExecuteReader(dbExecutor)) {
					while (reader.Read()) {
						// A repeated first value overwrites the earlier entry, so the dictionary
						// holds one entry per column or index name.
						rows[reader.GetString(0)] = reader.GetString(1);
					}
				}
			}
			return rows;
		}

		private Dictionary<string, string> ReadColumnTypes() {
			return ReadCatalog("SELECT column_name, data_type FROM information_schema.columns"
				+ " WHERE table_schema = current_schema() AND table_name = @TableName");
		}

		[Fact]
		public void SavingActions_CreateTable_ThenAddColumn() {
			EntitySchema schema = CreateSchema();
			CreateSavingActions(schema).Execute();
			Dictionary<string, string> types = ReadColumnTypes();
			Assert.Equal("uuid", types["Id"]);
			Assert.Equal("character varying", types["Name"]);
			Assert.Equal("integer", types["Amount"]);
			Dictionary<string, string> indexes = ReadCatalog("SELECT indexname, indexdef FROM pg_indexes"
				+ " WHERE schemaname = current_schema() AND tablename = @TableName");
			// Three index rows are expected for the table, and at least one definition must start
			// with the Name column.
			Assert.Equal(3, indexes.Count);
			Assert.Contains(indexes.Values, definition => definition.Contains("(\"Name\""));
			// Executing the actions again on the changed schema must add the column to the
			// existing table.
			schema.AddColumn("Boolean", "IsActive");
			CreateSavingActions(schema).Execute();
			Assert.Equal("boolean", ReadColumnTypes()["IsActive"]);
		}

		[Fact]
		public void SavingActions_UnchangedSchema_AddNothing() {
			EntitySchema schema = CreateSchema();
			CreateSavingActions(schema).Execute();
			// Once executed, the table matches the schema, so a second build yields no actions.
			Assert.Empty(CreateSavingActions(schema));
		}

		[Fact]
		public void Comparer_TableJustMade_EqualsSchema() {
			EntitySchema schema = CreateSchema();
			CreateSavingActions(schema).Execute();
			// The flag is process-wide and is reset in finally even if the comparison throws.
			GlobalAppSettings.UseDbStructureReaderInComparer = true;
			try {
				Assert.True(new EntitySchemaComparer().IsEqualToDbStructure(schema));
			} finally {
				GlobalAppSettings.UseDbStructureReaderInComparer = false;
			}
		}

		[Fact]
		public void ForeignKey_CascadeColumnBesideHierarchyColumn_DeletesCascaded() {
			EntitySchema schema = CreateSchema();
			// The hierarchy column refers to the schema itself; the test checks that it does not
			// take away the Owner column's cascade.
			schema.HierarchyColumn = schema.AddColumn("Lookup", "Parent");
			schema.HierarchyColumn.ReferenceSchema = schema;
			EntitySchemaColumn ownerColumn = schema.Columns.GetByName("Owner");
			ownerColumn.IsCascade = true;
			var sb = new StringBuilder();
			// Only the SQL text is built into sb; nothing runs against the database.
			_userConnection.DBEngine.BuildCreateForeignKeySqlText(sb, new ForeignKeyAction(_userConnection, schema, ownerColumn));
			Assert.EndsWith(" ON DELETE CASCADE", sb.ToString());
		}

		public void Dispose() {
			DropTable();
		}

	}
}
