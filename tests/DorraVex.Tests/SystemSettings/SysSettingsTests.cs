namespace DorraVex.Tests.SystemSettings
{
	using System;
	using DorraVex.Core;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// Reads and changes values of Integer system settings through the system user connection: the default value,
	/// and the user's own value, which comes before the default.
	/// </summary>
	[Collection("AppConnection")]
	public class SysSettingsTests : IDisposable
	{

		private readonly UserConnection _userConnection;

		public SysSettingsTests(PostgreSqlApp app) {
			_userConnection = app.UserConnection;
		}

		/// <summary>
		/// Puts the seeded values back, so that the tests run again on the same database.
		/// </summary>
		public void Dispose() {
			foreach ((string code, int value) in new[] { ("TestSettingsInteger", 10), ("TestSettingsMaximum", 50) }) {
				Select settingsId = new Select(_userConnection).Column("Id").From("SysSettings")
					.Where("Code").IsEqual(Column.Parameter(code)) as Select;
				new Delete(_userConnection).From("SysSettingsValue")
					.Where("SysSettingsId").In(settingsId)
					.And("SysAdminUnitId").IsNotEqual(Column.Parameter(new Guid("a29a3ba5-4b0d-de11-9a51-005056c00008")))
					.Execute();
				SysSettings.SetDefValue(_userConnection, code, value);
			}
		}

		[Fact]
		public void SetDefValue_ThenReadNewValue() {
			Assert.True(SysSettings.TryGetValue(_userConnection, "TestSettingsInteger", out object value));
			Assert.Equal(10, value);
			SysSettings.SetDefValue(_userConnection, "TestSettingsInteger", 25);
			Assert.Equal(25, SysSettings.GetValue(_userConnection, "TestSettingsInteger"));
			Assert.Equal(25, SysSettings.GetValue(_userConnection, "TestSettingsInteger", 0));
			SysSettings.SetValue(_userConnection, "TestSettingsInteger", 40);
			Assert.Equal(40, SysSettings.GetValue(_userConnection, "TestSettingsInteger"));
			Assert.Equal(25, SysSettings.GetDefValue(_userConnection, "TestSettingsInteger"));
		}

		[Fact]
		public void MaxRuleOfConfiguration_ClampsReadValue() {
			Assert.Equal(50, SysSettings.GetValue(_userConnection, "TestSettingsMaximum"));
			SysSettings.SetDefValue(_userConnection, "TestSettingsMaximum", 500);
			Assert.Equal(100, SysSettings.GetValue(_userConnection, "TestSettingsMaximum"));
		}

	}
}
