/*
 * Loads DorraVex.Example.config from the program folder and lets an environment variable replace
 * its db connection string. It then starts the application and its Default workspace from the
 * dorraVex section group, and prints the Id and Name of every SysAdminUnit row in Name order.
 */
namespace DorraVex.Example
{
	using System;
	using System.Configuration;
	using System.Data;
	using System.IO;
	using DorraVex.Core;
	using DorraVex.Core.DB;

	/// <summary>
	/// Starts the library on PostgreSQL from DorraVex.Example.config, loads its workspace and prints the
	/// administration units.
	/// </summary>
	public static class Program
	{

		#region Constants: Private

		private const string ConnectionStringVariableName = "DORRAVEX_CONNECTION_STRING";

		#endregion

		#region Methods: Public

		/// <summary>
		/// Entry point. Returns 0 when the start and the query succeed.
		/// </summary>
		public static int Main() {
			string configPath = Path.Combine(AppContext.BaseDirectory, "DorraVex.Example.config");
			AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", configPath);
			ConfigurationManager.RefreshSection("appSettings");
			Configuration configuration = ConfigurationManager.OpenMappedExeConfiguration(
				new ExeConfigurationFileMap { ExeConfigFilename = configPath }, ConfigurationUserLevel.None);
			// A non-empty value replaces the db connection string in memory only. The file still
			// needs an entry named db, or the indexer gives null and the assignment throws.
			string connectionString = Environment.GetEnvironmentVariable(ConnectionStringVariableName);
			if (!string.IsNullOrEmpty(connectionString)) {
				configuration.ConnectionStrings.ConnectionStrings["db"].ConnectionString = connectionString;
			}
			var group = (AppConfigurationSectionGroup)configuration.GetSectionGroup("dorraVex");
			group.RootConfiguration = configuration;
			var appConnection = new AppConnection();
			appConnection.Initialize(group);
			appConnection.InitializeWorkspace("Default");
			UserConnection userConnection = appConnection.SystemUserConnection;
			Select select = new Select(userConnection)
					.Column("Id")
					.Column("Name")
				.From("SysAdminUnit")
				.OrderByAsc("Name") as Select;
			using (DBExecutor dbExecutor = userConnection.EnsureDBConnection()) {
				using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
					while (reader.Read()) {
						// Columns 0 and 1 follow the order of the Column calls above; a null Name
						// makes GetString throw.
						Console.WriteLine("{0}\t{1}", reader.GetGuid(0), reader.GetString(1));
					}
				}
			}
			return 0;
		}

		#endregion

	}
}
