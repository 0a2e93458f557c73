namespace DorraVex.Core
{
	using System.Configuration;
	using DorraVex.Common;

	#region Class: TempDirectoryInfo

	/// <summary>
	/// Provides the information about the temp directory.
	/// </summary>
	internal class TempDirectoryInfo : ITempDirectoryInfo
	{

		#region Fields: Private

		private readonly AppConnection _appConnection;

		#endregion

		#region Constructors: Public

		public TempDirectoryInfo(AppConnection appConnection) {
			ValidateUtilities.CheckArgumentNull(appConnection, nameof(appConnection));
			_appConnection = appConnection;
		}

		#endregion

		#region Properties: Private

		private AppConfigurationSectionGroup AppSettings {
			get {
				return _appConnection.AppSettings;
			}
		}

		private Configuration.SysWorkspace Workspace {
			get {
				return _appConnection.Workspace;
			}
		}

		#endregion

		#region Methods: Protected

		protected virtual ConnectionStringSettings GetConnectionStringSettings() {
			// The base path is read from the connection strings section under this key, not from
			// application settings.
			const string connectionStringSettingsKey = "tempDirectoryPath";
			return AppSettings.RootConfiguration.ConnectionStrings.ConnectionStrings[connectionStringSettingsKey];
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Gets the temp directory path for the current workspace database.
		/// The configuration value should contain the base directory path.
		/// The workspace name sub-directory will be added to the base path.
		/// </summary>
		/// <returns>The temp directory relative path.</returns>
		public string GetTempDirectoryPath() {
			var connectionStringSettings = GetConnectionStringSettings();
			if (connectionStringSettings == null) {
				// A missing entry is a configuration error, not an empty path.
				throw new AppConfigurationException((string)new LocalizableString("DorraVex.Core", "TempDirectoryPathUnspecified"));
			}
			var basePath = connectionStringSettings.ConnectionString;
			var workspaceName = Workspace.Name;
			// The workspace name is appended below the base path, so each workspace gets its own
			// folder.
			return Packages.WorkspaceBuilder.PrepareWorkspacePath(basePath, workspaceName);
		}

		#endregion

	}

	#endregion

}
