/*
 * Builds an in-memory schema over the UsrRightsRecord table, inserts four records, a user and two
 * organisation units, and checks which records an entity-schema query returns once the table is
 * switched to record rights. The user is put in its own unit and in _roleId but not in _otherId,
 * so rights given to either of the first two reach the user. Each test adds its rights rows first
 * and switches the table to administered by records last. Read then compares result sets
 * restricted to the test's own records. Dispose switches the flag off and deletes the records and
 * the user's role memberships.
 */
namespace DorraVex.Tests.DB
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Core;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// A schema administered by records: an ordinary user's entity-schema query returns only the records that the
	/// rights table SysUsrRightsRecordRight grants the user or one of its roles to read, the system user reads all;
	/// with deny rights the right at the lowest position decides.
	/// </summary>
	[Collection("AppConnection")]
	public class RecordRightsTests : IDisposable
	{

		private const string SchemaName = "UsrRightsRecord";

		private readonly PostgreSqlApp _app;
		private readonly UserConnection _system;
		private readonly EntitySchema _schema;
		private readonly Guid _roleId = Guid.NewGuid();
		private readonly Guid _otherId = Guid.NewGuid();
		private readonly string _userName;
		private readonly Guid _userId;
		/// <summary>
		/// Four fresh ids per test instance. Read ignores any other rows the table holds, so
		/// results compare as exact sets.
		/// </summary>
		private readonly Guid[] _records = { Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid() };

		public RecordRightsTests(PostgreSqlApp app) {
			_app = app;
			_system = app.UserConnection;
			_schema = new EntitySchema(_system.EntitySchemaManager) {
				UId = Guid.NewGuid(),
				Name = SchemaName,
				IsVirtual = false
			};
			_schema.PrimaryColumn = _schema.AddColumn("Guid", "Id");
			_schema.AddColumn("MediumText", "Name");
			Entity user = app.CreateUser("Rights");
			_userId = user.PrimaryColumnValue;
			_userName = user.GetTypedColumnValue<string>("Name");
			foreach (Guid unitId in new[] { _roleId, _otherId }) {
				new Insert(_system).Into("SysAdminUnit").Set("Id", Column.Parameter(unitId))
					.Set("Name", Column.Parameter(PostgreSqlApp.NamePrefix + "Rights role " + unitId))
					.Set("SysAdminUnitTypeValue", Column.Parameter((int)SysAdminUnitType.Organisation)).Execute();
			}
			// Putting the user in its own unit lets rights granted directly to _userId apply.
			AddInRole(_userId, _userId);
			AddInRole(_userId, _roleId);
			for (int i = 0; i < _records.Length; i++) {
				new Insert(_system).Into(SchemaName).Set("Id", Column.Parameter(_records[i]))
					.Set("Name", Column.Parameter("Record " + i)).Execute();
			}
		}

		private void AddInRole(Guid unitId, Guid roleId) {
			new Insert(_system).Into("SysAdminUnitInRole").Set("Id", Column.Parameter(Guid.NewGuid()))
				.Set("SysAdminUnitId", Column.Parameter(unitId)).Set("SysAdminUnitRoleId", Column.Parameter(roleId))
				.Execute();
		}

		/// <summary>
		/// Adds one read right. In these tests rightLevel 1 grants reading and 0 denies it when
		/// deny rights are used, and position orders competing rights.
		/// </summary>
		private void AddRight(Guid recordId, Guid unitId, int rightLevel, int position) {
			new Insert(_system).Into("SysUsrRightsRecordRight").Set("Id", Column.Parameter(Guid.NewGuid()))
				.Set("RecordId", Column.Parameter(recordId)).Set("SysAdminUnitId", Column.Parameter(unitId))
				.Set("Operation", Column.Parameter((int)EntitySchemaRecordRightOperation.Read))
				.Set("RightLevel", Column.Parameter(rightLevel)).Set("Position", Column.Parameter(position)).Execute();
		}

		/// <summary>
		/// Logs the user in on a new connection over the shared app connection, so queries run with
		/// the user's rights instead of the system connection's.
		/// </summary>
		private UserConnection LogIn() {
			var userConnection = new UserConnection(_app.AppConnection);
			userConnection.Initialize();
			userConnection.Login(_userName, "Secret-1", null, TimeZoneInfo.Utc, false);
			return userConnection;
		}

		/// <summary>
		/// Queries the Id of every record and keeps only the test's own ids. Passing filtersEnabled
		/// as false turns the query's filters off, showing that rights are applied apart from them.
		/// </summary>
		private ISet<Guid> Read(UserConnection userConnection, bool filtersEnabled = true) {
			var esq = new EntitySchemaQuery(_schema);
			string idColumnName = esq.AddColumn("Id").Name;
			esq.Filters.IsEnabled = filtersEnabled;
			return new HashSet<Guid>(esq.GetEntityCollection(userConnection)
				.Select(entity => entity.GetTypedColumnValue<Guid>(idColumnName))
				.Where(_records.Contains));
		}

		public void Dispose() {
			_system.DBSecurityEngine.SetEntitySchemaAdministratedByRecords(SchemaName, false);
			new Delete(_system).From(SchemaName).Where("Id").In(Column.Parameters(_records.Cast<object>().ToArray())).Execute();
			new Delete(_system).From("SysAdminUnitInRole").Where("SysAdminUnitId").IsEqual(Column.Parameter(_userId))
				.Execute();
		}

		[Fact]
		public void Query_UserReadsOnlyGrantedRecords_SystemUserReadsAll() {
			AddRight(_records[0], _userId, 1, 0);
			AddRight(_records[1], _roleId, 1, 0);
			AddRight(_records[2], _otherId, 1, 0);
			_system.DBSecurityEngine.SetEntitySchemaAdministratedByRecords(SchemaName, true);
			// Records 0 and 1 are granted to the user and to its role. Record 2 is granted only to
			// a unit the user is not in, and record 3 to no one. The system connection sees all
			// four.
			Assert.Equal(new HashSet<Guid> { _records[0], _records[1] }, Read(LogIn()));
			Assert.Equal(new HashSet<Guid>(_records), Read(_system));
		}

		[Fact]
		public void Query_DenyRights_LowestPositionDecides() {
			// Set on the in-memory schema that Read queries, so the deny rows are counted.
			_schema.UseDenyRecordRights = true;
			AddRight(_records[0], _userId, 0, 0);
			AddRight(_records[0], _roleId, 1, 1);
			AddRight(_records[1], _roleId, 0, 1);
			AddRight(_records[1], _userId, 1, 0);
			_system.DBSecurityEngine.SetEntitySchemaAdministratedByRecords(SchemaName, true);
			// Record 0 has a deny at position 0 that beats a grant at position 1, so it is hidden.
			// Record 1 has a grant at position 0 that beats a deny at position 1, so it is read.
			// Records 2 and 3 have no rights.
			Assert.Equal(new HashSet<Guid> { _records[1] }, Read(LogIn()));
		}

		[Fact]
		public void Query_FiltersDisabled_UserStillReadsOnlyGrantedRecords() {
			AddRight(_records[0], _userId, 1, 0);
			_system.DBSecurityEngine.SetEntitySchemaAdministratedByRecords(SchemaName, true);
			Assert.Equal(new HashSet<Guid> { _records[0] }, Read(LogIn(), false));
		}

	}
}
