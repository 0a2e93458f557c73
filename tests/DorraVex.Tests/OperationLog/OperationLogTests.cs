/*
 * Reads the default value of a system setting and writes the same value back, then looks for
 * SysOperationAudit rows joined to their type and result. Only rows whose description names the
 * setting and value, dated from one second before the test, are counted. Exactly one row is
 * expected, with type SettingsEdit, result Success, and the supervisor contact as owner and
 * creator.
 */
namespace DorraVex.Tests.OperationLog
{
	using System;
	using DorraVex.Core;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// A change of a system setting's default value is written to the operation log (SysOperationAudit).
	/// </summary>
	[Collection("AppConnection")]
	public class OperationLogTests
	{

		private static readonly Guid SupervisorContactId = new Guid("410006e1-ca4e-4502-a9ec-e54d922d2c00");

		private readonly UserConnection _userConnection;

		public OperationLogTests(PostgreSqlApp app) {
			_userConnection = app.UserConnection;
		}

		[Fact]
		public void SettingsEdit_WritesAuditRow() {
			// Starting one second early lets a row stamped just before the test's own clock
			// reading still pass the Date filter.
			DateTime start = DateTime.UtcNow.AddSeconds(-1);
			object value = SysSettings.GetDefValue(_userConnection, "TestSettingsInteger");
			// Writing back the unchanged value must still produce an audit row.
			SysSettings.SetDefValue(_userConnection, "TestSettingsInteger", value);
			var select = new Select(_userConnection)
				.Column("t", "Code")
				.Column("r", "Code")
				.Column("a", "OwnerId")
				.Column("a", "CreatedById")
				.From("SysOperationAudit").As("a")
				.InnerJoin("SysOperationType").As("t").On("t", "Id").IsEqual("a", "TypeId")
				.InnerJoin("SysOperationResult").As("r").On("r", "Id").IsEqual("a", "ResultId")
				.Where("a", "Description").IsLike(Column.Parameter("%'TestSettingsInteger' changed to '" + value + "'%"))
				.And("a", "Date").IsGreaterOrEqual(Column.Parameter(start)) as Select;
			// Each matching row is checked inside the loop and counted.
			int count = 0;
			using (DBExecutor executor = _userConnection.EnsureDBConnection())
			using (var reader = select.ExecuteReader(executor)) {
				while (reader.Read()) {
					count++;
					Assert.Equal("SettingsEdit", reader.GetString(0));
					Assert.Equal("Success", reader.GetString(1));
					Assert.Equal(SupervisorContactId, reader.GetGuid(2));
					Assert.Equal(SupervisorContactId, reader.GetGuid(3));
				}
			}
			// The date filter leaves out rows from earlier runs, so a second row here means the
			// edit was logged twice.
			Assert.Equal(1, count);
		}

	}
}
