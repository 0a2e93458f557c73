/*
 * Checks that an application connection, started from a mapped configuration file with
 * WithoutConnectionToDB set, builds its licence manager, session cache store, system setting rule
 * and limits, and that the scoped system-user option logs the system user in. Initialize makes its
 * application the container's and replaces the process's session cache. The fields capture both at
 * construction and Dispose puts them back. The shared "AppConnection" collection keeps xUnit from
 * running these tests in parallel with the other tests that touch those globals.
 */
namespace DorraVex.Tests.Core
{
	using System;
	using System.Configuration;
	using System.IO;
	using System.Linq;
	using DorraVex.Core;
	using DorraVex.Core.DI;
	using DorraVex.Core.Store;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	[Collection("AppConnection")]
	public class AppConnectionTests : IDisposable
	{

		private readonly AppConnection _startedAppConnection = CoreApiContainer.AppConnection;

		private readonly ICacheStore _startedSessionCache = Store.Cache[CacheLevel.Session];

		/// <summary>
		/// The start below makes its application the container's and its stores the process's; the application and
		/// the session cache that the collection started come back for the other tests.
		/// </summary>
		public void Dispose() {
			CoreApiContainer.AppConnection = _startedAppConnection;
			Store.Cache[CacheLevel.Session] = _startedSessionCache;
		}

		[Fact]
		public void Initialize_BuildsManagersStoresAndSettingsFromConfigurationFile() {
			string configPath = System.IO.Path.Combine(AppContext.BaseDirectory, "Core", "AppConnection.config");
			// APP_CONFIG_FILE points the process's configuration at the test file and
			// RefreshSection makes appSettings be read again from it; the "dorraVex" section group
			// is read from the mapped configuration opened next.
			AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", configPath);
			ConfigurationManager.RefreshSection("appSettings");
			var configuration = ConfigurationManager.OpenMappedExeConfiguration(
				new ExeConfigurationFileMap { ExeConfigFilename = configPath }, ConfigurationUserLevel.None);
			var appConnection = new AppConnection { WithoutConnectionToDB = true };
			appConnection.Initialize(configuration.GetSectionGroup("dorraVex"));
			Assert.IsType<LicManager>(appConnection.LicManager);
			Assert.Contains("LicManager", appConnection.AppManagerProvider.ManagerNames);
			Assert.IsType<MemoryCacheStore>(Store.Cache[CacheLevel.Session]);
			// Assert.Single fails if the file yields no rules or more than one, so the tuple below
			// checks the only rule.
			SysSettingRule rule = Assert.Single(appConnection.SysSettingRules);
			Assert.Equal(("MaxFileSize", "10", SysSettingRuleType.Int, SysSettingRuleOperation.Max),
				(rule.Key, rule.Value, rule.ValueType, rule.Operation));
			Assert.True(appConnection.AutoUpdateDBStructure);
			Assert.Equal(500, appConnection.MaxEntityRowCount);
		}

		[Fact]
		public void Initialize_ScopedSystemUserConnection_LogsSystemUserIn() {
			// The flag is process-wide, so the finally block turns it off even when the assertion
			// throws, and later tests start with it off.
			GlobalAppSettings.UseScopedSystemUserConnection = true;
			try {
				Assert.Equal("Supervisor", new PostgreSqlApp().UserConnection.CurrentUser.Name);
			} finally {
				GlobalAppSettings.UseScopedSystemUserConnection = false;
			}
		}

	}
}
