/*
 * Turns on change tracking for Contact and its Email column in the instances held by both named
 * schema managers. It then has the meta script create the log table for the tracking schema. The
 * test checks that saving contacts writes log rows, which ChangeLogCleaner then removes. The
 * constructor sets the flags before building the saving actions, because the log schema is taken
 * from the tracked schema. Dispose turns tracking off on both instances and drops SysContactLog.
 */
namespace DorraVex.Tests.Entities
{
	using System;
	using System.Linq;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// Contact tracked in the database (its Email column, in both schema managers of the workspace that hold Contact:
	/// the entity's and the connection's): saving contacts writes their change log rows (the log table made by the meta script), and
	/// ChangeLogCleaner clears them.
	/// </summary>
	[Collection("AppConnection")]
	public class ChangeLogTests : IDisposable
	{

		private readonly UserConnection _userConnection;
		private readonly EntitySchema _schema;
		private readonly EntitySchema[] _schemas;

		public ChangeLogTests(PostgreSqlApp app) {
			_userConnection = app.UserConnection;
			_schemas = new[] { "SystemEntitySchemaManager", "EntitySchemaManager" }
				.Select(name => ((EntitySchemaManager)_userConnection.GetSchemaManager(name)).GetInstanceByName("Contact"))
				.ToArray();
			_schema = _schemas[0];
			SetTracking(true);
			var actions = new DBMetaActionCollection(_userConnection);
			// Adds the actions that save the log schema and runs them, which creates the log table
			// before any contact is saved.
			_userConnection.DBMetaScript.AddEntitySchemaSavingActions(actions, _schema.GetTrackChangesInDBSchema(), false);
			actions.Execute();
		}

		private void SetTracking(bool isTracked) {
			foreach (EntitySchema schema in _schemas) {
				schema.IsTrackChangesInDB = isTracked;
				schema.Columns.GetByName("Email").IsTrackChangesInDB = isTracked;
				// Cleared with each flag change, so no log schema derived under earlier flags
				// stays attached.
				schema.TrackChangesInDBEntitySchema = null;
			}
		}

		public void Dispose() {
			SetTracking(false);
			new CustomQuery(_userConnection, "DROP TABLE IF EXISTS \"SysContactLog\"").Execute();
		}

		private int CountLogRows(Guid contactId) {
			return new Select(_userConnection).Column(Func.Count(Column.Asterisk())).From("SysContactLog")
				.Where("ChangeTrackedId").IsEqual(Column.Parameter(contactId)).ExecuteScalar<int>();
		}

		[Fact]
		public void Save_WritesChangeLog_ChangeLogCleanerClearsIt() {
			foreach (string email in new[] { "first@example.com", "second@example.com" }) {
				Entity contact = _schema.CreateEntity(_userConnection);
				contact.SetDefColumnValues();
				contact.SetColumnValue("Name", PostgreSqlApp.NamePrefix + email);
				contact.SetColumnValue("Email", email);
				Assert.True(contact.Save());
				contact.SetColumnValue("Email", "changed." + email);
				Assert.True(contact.Save());
				Guid contactId = contact.PrimaryColumnValue;
				// One insert and one update give two log rows for the contact.
				Assert.Equal(2, CountLogRows(contactId));
				// The row of the given change type holds the updated address, so that row logs the
				// update with its new value.
				Assert.Equal("changed." + email, new Select(_userConnection).Column("Email").From("SysContactLog")
					.Where("ChangeTrackedId").IsEqual(Column.Parameter(contactId))
					.And("ChangeTypeId").IsEqual(Column.Parameter(new Guid("b2a6b2b6-1d7c-4e4f-8f5e-3a6c1e2d4f12")))
					.ExecuteScalar<string>());
				// Clears the log for the schema with no further limits given, after which the
				// contact's count falls to zero.
				new ChangeLogCleaner(_userConnection) { ChunkSize = 100, MaxDegreeOfParallelism = 1 }
					.Clear(_schema.UId, null, null);
				Assert.Equal(0, CountLogRows(contactId));
				new Delete(_userConnection).From("Contact").Where("Id").IsEqual(Column.Parameter(contactId)).Execute();
			}
		}

	}
}
