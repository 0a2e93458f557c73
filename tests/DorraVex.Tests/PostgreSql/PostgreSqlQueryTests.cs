/*
 * Runs the Insert, Select, Update and Delete builders, plus a few database helpers, against
 * SysAdminUnit through the shared fixture's system user connection. Rows are named with the
 * fixture's prefix, so the fixture's Dispose deletes them after the collection. Delete_ThenCount
 * is the only test that removes its own row, so counts over the whole table include rows from
 * other tests.
 */
namespace DorraVex.Tests.PostgreSql
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using Xunit;

	/// <summary>
	/// Runs each query job through the system user connection on the SysAdminUnit table.
	/// </summary>
	[Collection("AppConnection")]
	public class PostgreSqlQueryTests
	{

		/// <summary>
		/// The fixture's Dispose deletes rows whose Name matches this prefix followed by "%", so
		/// every row inserted here must keep it.
		/// </summary>
		private const string NamePrefix = PostgreSqlApp.NamePrefix;

		private readonly UserConnection _userConnection;

		public PostgreSqlQueryTests(PostgreSqlApp app) {
			_userConnection = app.UserConnection;
		}

		/// <summary>
		/// Only Id and Name are set, with a new Guid each call. The assert on the affected-row
		/// count fails the calling test if the insert did not write exactly one row.
		/// </summary>
		private Guid InsertUnit(string name) {
			Guid id = Guid.NewGuid();
			name = NamePrefix + name;
			int count = new Insert(_userConnection).Into("SysAdminUnit")
				.Set("Id", Column.Parameter(id))
				.Set("Name", Column.Parameter(name))
				.Execute();
			Assert.Equal(1, count);
			return id;
		}

		/// <summary>
		/// The rollback test expects null from this lookup when no row has the given Id.
		/// </summary>
		private string SelectName(Guid id) {
			return new Select(_userConnection).Column("Name").From("SysAdminUnit")
				.Where("Id").IsEqual(Column.Parameter(id))
				.ExecuteScalar<string>();
		}

		[Fact]
		public void Insert_ThenSelectByParameter() {
			string name = "Inserted " + Guid.NewGuid();
			Guid id = InsertUnit(name);
			Assert.Equal(NamePrefix + name, SelectName(id));
		}

		[Fact]
		public void Update_ThenRead() {
			Guid id = InsertUnit("Before update");
			int count = new Update(_userConnection, "SysAdminUnit")
				.Set("Name", Column.Parameter(NamePrefix + "After update"))
				.Where("Id").IsEqual(Column.Parameter(id))
				.Execute();
			Assert.Equal(1, count);
			Assert.Equal(NamePrefix + "After update", SelectName(id));
		}

		[Fact]
		public void Delete_ThenCount() {
			Guid id = InsertUnit("Deleted");
			Assert.Equal(1, new Delete(_userConnection).From("SysAdminUnit")
				.Where("Id").IsEqual(Column.Parameter(id))
				.Execute());
			Assert.Equal(0, new Select(_userConnection).Column(Func.Count("Id")).From("SysAdminUnit")
				.Where("Id").IsEqual(Column.Parameter(id))
				.ExecuteScalar<int>());
		}

		[Fact]
		public void Close_ThenRollback_UndoesInsert() {
			// The executor's connection is closed before the transaction starts. The test checks
			// that the insert made afterwards through the same user connection still joins that
			// transaction, so the rollback removes the row.
			DBExecutor dbExecutor = _userConnection.EnsureDBConnection();
			dbExecutor.Close();
			dbExecutor.StartTransaction();
			Guid id = InsertUnit("Rolled back after close");
			dbExecutor.RollbackTransaction();
			Assert.Null(SelectName(id));
		}

		[Fact]
		public void InsertCopy_InsertsEveryRow() {
			var insert = new Insert(_userConnection).Into("SysAdminUnit");
			foreach (string name in new[] { "Copied row 1", "Copied row 2" }) {
				// Each Values() call starts another row on the same Insert. Executing the copy
				// made by new Insert(insert) must write both rows, so the count is 2.
				insert.Values()
					.Set("Id", Column.Parameter(Guid.NewGuid()))
					.Set("Name", Column.Parameter(NamePrefix + name));
			}
			Assert.Equal(2, new Insert(insert).Execute());
		}

		[Fact]
		public void GetDBRowsCount_ReturnsNumberOfRows() {
			InsertUnit("Counted 1");
			InsertUnit("Counted 2");
			int count = new Select(_userConnection).Column(Func.Count("Id")).From("SysAdminUnit")
				.ExecuteScalar<int>();
			// The helper's result must equal COUNT(Id) exactly, not just be at least the two rows
			// inserted above.
			Assert.Equal(count, _userConnection.DBMetaScript.GetDBRowsCount("SysAdminUnit"));
		}

		[Fact]
		public void OffsetFetch_ReturnsPageInOrder() {
			// The Guid keeps other tests' rows out of the LIKE filter. For example, rows D, B, A,
			// C sort to A, B, C, D. Offset 1 skips A and fetch 2 returns B then C.
			string prefix = "Page " + Guid.NewGuid() + " ";
			foreach (string letter in new[] { "D", "B", "A", "C" }) {
				InsertUnit(prefix + letter);
			}
			var select = ((Select)new Select(_userConnection).Column("Name").From("SysAdminUnit")
				.Where("Name").IsLike(Column.Parameter(NamePrefix + prefix + "%"))
				.OrderByAsc("Name"))
				.OffsetFetch(1, 2);
			var names = new List<string>();
			select.ExecuteReader(reader => names.Add(reader.GetString(0)));
			Assert.Equal(new[] { NamePrefix + prefix + "B", NamePrefix + prefix + "C" }, names);
		}

		[Fact]
		public void GetGroupActionTypeText_NamesMetaInfoItemThatIsNoPropertyGroup() {
			var action = new DBMetaAction(_userConnection, null) { ActionType = ActionType.DBMetaInfoItem };
			Assert.Equal("CreateDBMetaInfoItemDBMetaInfoItem", _userConnection.DBMetaScript.GetGroupActionTypeText(action));
		}

		[Fact]
		public void PerfSqlLog_WritesQueryOverThreshold() {
			string directory = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "PerfSqlLog " + Guid.NewGuid());
			string marker = "Perf " + Guid.NewGuid();
			GlobalAppSettings.PerfSqlLogsDirectory = directory;
			GlobalAppSettings.FeatureEnablePerfSqlLog = true;
			try {
				// The constant marker column makes the query text unique, so its log entry can be
				// found.
				Assert.Equal(marker, new Select(_userConnection).Column(Column.Const(marker)).From("SysAdminUnit")
					.Where("Name").IsEqual(Column.Parameter("Supervisor")).ExecuteScalar<string>());
			} finally {
				// Resetting the flag in finally keeps later tests from logging even if the query
				// throws.
				GlobalAppSettings.FeatureEnablePerfSqlLog = false;
			}
			string logText = string.Empty;
			// The log may be written after the query returns. The loop therefore polls up to 50
			// times, 100 ms apart, rereading every .log file until the marker shows up.
			for (int i = 0; i < 50 && !logText.Contains(marker); i++) {
				System.Threading.Thread.Sleep(100);
				foreach (string file in System.IO.Directory.GetFiles(directory, "*.log", System.IO.SearchOption.AllDirectories)) {
					logText += System.IO.File.ReadAllText(file);
				}
			}
			Assert.Contains(marker, logText);
			System.IO.Directory.Delete(directory, true);
		}

	}
}
