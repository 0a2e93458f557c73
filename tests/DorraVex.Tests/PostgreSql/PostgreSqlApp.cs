namespace DorraVex.Tests.PostgreSql
{
	using System;
	using System.CodeDom.Compiler;
	using System.Collections.Generic;
	using System.Configuration;
	using System.Linq;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.DI;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Packages;
	using DorraVex.Core.Store;
	using Xunit;

	/// <summary>
	/// Starts the library once on PostgreSQL (DORRAVEX_CONNECTION_STRING, else the configuration file) and loads
	/// its workspace, as a host does, for the tests of the collection; the administration units that the tests add are named with <see cref="NamePrefix"/>
	/// and deleted at the end.
	/// </summary>
	public class PostgreSqlApp : IDisposable
	{

		public const string NamePrefix = "Test ";

		public PostgreSqlApp() {
			string configPath = System.IO.Path.Combine(AppContext.BaseDirectory, "PostgreSql", "PostgreSql.config");
			AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", configPath);
			ConfigurationManager.RefreshSection("appSettings");
			var configuration = ConfigurationManager.OpenMappedExeConfiguration(
				new ExeConfigurationFileMap { ExeConfigFilename = configPath }, ConfigurationUserLevel.None);
			string connectionString = Environment.GetEnvironmentVariable("DORRAVEX_CONNECTION_STRING");
			if (!string.IsNullOrEmpty(connectionString)) {
				configuration.ConnectionStrings.ConnectionStrings["db"].ConnectionString = connectionString;
			}
			var group = (AppConfigurationSectionGroup)configuration.GetSectionGroup("dorraVex");
			group.RootConfiguration = configuration;
			AppConnection = new AppConnection();
			AppConnection.Initialize(group);
			AppConnection.InitializeWorkspace("Default");
			UserConnection = AppConnection.SystemUserConnection;
			foreach (CacheLevel level in Enum.GetValues(typeof(CacheLevel))) {
				_caches[level] = Store.Cache[level];
			}
		}

		private readonly Dictionary<CacheLevel, ICacheStore> _caches = new Dictionary<CacheLevel, ICacheStore>();

		public AppConnection AppConnection { get; }

		public UserConnection UserConnection { get; }

		/// <summary>
		/// Saves an active en-US user named <see cref="NamePrefix"/>, <paramref name="name"/> and its Id, of the
		/// contact (the system user's when empty).
		/// </summary>
		public Entity CreateUser(string name, string password = "Secret-1", string timeZoneId = "UTC",
				Guid contactId = default) {
			Entity user = UserConnection.EntitySchemaManager.GetInstanceByName("SysAdminUnit").CreateEntity(UserConnection);
			user.SetDefColumnValues();
			user.SetColumnValue("Name", NamePrefix + name + " " + user.PrimaryColumnValue);
			user.SetColumnValue("SysAdminUnitTypeValue", (int)SysAdminUnitType.User);
			user.SetColumnValue("ContactId", contactId == Guid.Empty ? UserConnection.CurrentUser.ContactId : contactId);
			user.SetColumnValue("SysCultureId", new Guid("a5420246-0a8e-e111-84a3-00155d054c03"));
			user.SetColumnValue("Active", true);
			user.SetColumnValue("TimeZoneId", timeZoneId);
			user.SetColumnValue("UserPassword", password);
			Assert.True(user.Save());
			return user;
		}

		/// <summary>
		/// Builds the workspace of this application and starts the library anew, which loads the build.
		/// </summary>
		public PostgreSqlApp BuildWorkspaceAndStart() {
			CompilerErrorCollection errors = WorkspaceBuilderUtility.CreateWorkspaceBuilder(AppConnection)
				.Build(AppConnection.Workspace, out BuildResultType resultType);
			Assert.True(resultType == BuildResultType.Success,
				string.Join(Environment.NewLine, errors.Cast<CompilerError>().Where(e => !e.IsWarning)));
			return new PostgreSqlApp();
		}

		/// <summary>
		/// Makes this application the container's and its caches (with the workspace's schema managers) the
		/// process's again, after another start.
		/// </summary>
		public void MakeCurrent() {
			CoreApiContainer.AppConnection = AppConnection;
			foreach (KeyValuePair<CacheLevel, ICacheStore> cache in _caches) {
				Store.Cache[cache.Key] = cache.Value;
			}
		}

		public void Dispose() {
			new Delete(UserConnection).From("SysAdminUnit")
				.Where("Name").IsLike(Column.Parameter(NamePrefix + "%"))
				.Execute();
		}

	}

	/// <summary>
	/// The tests that start the library; they run one after another, since the start sets process-wide state.
	/// </summary>
	[CollectionDefinition("AppConnection")]
	public class AppConnectionCollection : ICollectionFixture<PostgreSqlApp>
	{
	}
}
