namespace DorraVex.Tests.SystemSettings
{
	using DorraVex.Core;
	using DorraVex.Core.Configuration;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// Reads and changes values of Integer system settings through the system user connection: the default value,
	/// and the user's own value, which comes before the default.
	/// </summary>
	[Collection("AppConnection")]
	public class SysSettingsTests
	{

		private readonly UserConnection _userConnection;

		public SysSettingsTests(PostgreSqlApp app) {
			_userConnection = app.UserConnection;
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
