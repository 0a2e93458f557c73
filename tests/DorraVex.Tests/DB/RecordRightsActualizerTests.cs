/*
 * Makes Contact administered by records for the life of each test, creates contacts and a
 * default-rights row, runs ObjectRecordRightsActualizer over the schema and checks the
 * SysContactRight rows it writes. It then deletes the default row and runs the actualizer again.
 * The constructor switches the flag both on the cached schema and in the database security engine,
 * and inserts the grantee unit. Dispose switches both back and deletes every contact whose name
 * carries the shared prefix. Tests share one database through the AppConnection collection, so
 * each instance uses fresh grantee and default-right ids.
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
	/// Contact administered by records: ObjectRecordRightsActualizer rebuilds the record rights of its records from
	/// the schema's default rights (SysEntitySchemaRecordDefRight: the records of authors in a role give a grantee a
	/// right) and from their authors, and a default right removed is gone from the records after the next rebuild.
	/// </summary>
	[Collection("AppConnection")]
	public class RecordRightsActualizerTests : IDisposable
	{

		private const string SchemaName = "Contact";
		/// <summary>
		/// Used as the author unit of the default right that the test inserts.
		/// </summary>
		private static readonly Guid AllEmployeesId = new Guid("a29a3ba5-4b0d-de11-9a51-005056c00008");

		private readonly UserConnection _system;
		private readonly EntitySchema _schema;
		private readonly Guid _granteeId = Guid.NewGuid();
		/// <summary>
		/// Kept so the test can delete exactly the default-right row it inserted, before the second
		/// rebuild.
		/// </summary>
		private readonly Guid _defRightId = Guid.NewGuid();

		public RecordRightsActualizerTests(PostgreSqlApp app) {
			_system = app.UserConnection;
			_schema = _system.EntitySchemaManager.GetInstanceByName(SchemaName);
			_schema.AdministratedByRecords = true;
			_system.DBSecurityEngine.SetEntitySchemaAdministratedByRecords(_schema, true);
			// Refreshes the role membership table from the org structure before any rights are
			// rebuilt.
			new DorraVex.Core.OrgStructure.OrgStructureManager(_system).ActualizeSysAdminUnitInRole();
			new Insert(_system).Into("SysAdminUnit").Set("Id", Column.Parameter(_granteeId))
				.Set("Name", Column.Parameter(PostgreSqlApp.NamePrefix + "Record rights grantee " + _granteeId))
				.Set("SysAdminUnitTypeValue", Column.Parameter((int)SysAdminUnitType.Organisation)).Execute();
		}

		public void Dispose() {
			_schema.AdministratedByRecords = false;
			_system.DBSecurityEngine.SetEntitySchemaAdministratedByRecords(_schema, false);
			new Delete(_system).From("Contact").Where("Name").IsLike(Column.Parameter(PostgreSqlApp.NamePrefix + "%"))
				.Execute();
		}

		private Guid CreateContact(string name) {
			Entity contact = _schema.CreateEntity(_system);
			contact.SetDefColumnValues();
			contact.SetColumnValue("Name", PostgreSqlApp.NamePrefix + name);
			Assert.True(contact.Save());
			return contact.PrimaryColumnValue;
		}

		/// <summary>
		/// Counts one contact's rights rows from one rights source, for any grantee. It serves both
		/// the author-row check and the emptiness check after the second rebuild.
		/// </summary>
		private int CountRights(Guid contactId, Guid sourceId) {
			return new Select(_system).Column(Func.Count(Column.Asterisk())).From("SysContactRight")
				.Where("RecordId").IsEqual(Column.Parameter(contactId))
				.And("SourceId").IsEqual(Column.Parameter(sourceId)).ExecuteScalar<int>();
		}

		[Fact]
		public void Actualize_RebuildsDefaultAndAuthorRights() {
			Guid[] contactIds = { CreateContact("Record rights first"), CreateContact("Record rights second") };
			new Insert(_system).Into("SysEntitySchemaRecordDefRight").Set("Id", Column.Parameter(_defRightId))
				.Set("SubjectSchemaUId", Column.Parameter(_schema.UId))
				.Set("AuthorSysAdminUnitId", Column.Parameter(AllEmployeesId))
				.Set("GranteeSysAdminUnitId", Column.Parameter(_granteeId))
				.Set("Operation", Column.Parameter(0)).Set("RightLevel", Column.Parameter(1))
				.Set("Position", Column.Parameter(0)).Execute();
			// RecordRightSource holds the source ids that tell default rights (Def) apart from
			// author rights (Author) in SysContactRight.
			EntitySchemaRecordRightSource sources = _system.DBSecurityEngine.RecordRightSource;
			var actualizer = new ObjectRecordRightsActualizer(_system) { ChunkProcessingDelay = 0 };

			actualizer.Actualize(_schema.UId);

			foreach (Guid contactId in contactIds) {
				Assert.True(new Select(_system).Column(Func.Count(Column.Asterisk())).From("SysContactRight")
					.Where("RecordId").IsEqual(Column.Parameter(contactId))
					.And("SysAdminUnitId").IsEqual(Column.Parameter(_granteeId))
					.And("SourceId").IsEqual(Column.Parameter(sources.Def)).ExecuteScalar<int>() > 0);
				// Each contact must have at least three Author-sourced rows; which units they name
				// is not checked.
				Assert.True(CountRights(contactId, sources.Author) >= 3);
			}
			new Delete(_system).From("SysEntitySchemaRecordDefRight").Where("Id").IsEqual(Column.Parameter(_defRightId))
				.Execute();
			// The second run must drop the Def rows of the deleted default right. This shows that
			// the rebuild replaces rights rather than only adding them.
			actualizer.Actualize(_schema.UId);
			Assert.All(contactIds, contactId => Assert.Equal(0, CountRights(contactId, sources.Def)));
		}

	}
}
