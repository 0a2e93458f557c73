namespace DorraVex.Core.DesignMode
{
	using System.Reflection;
	using DorraVex.Core.ConfigurationAssembly;
	using DorraVex.Common;

	/// <summary>
	/// Contains logic for loading assembly from path.
	/// </summary>
	internal class WorkspaceAssemblyLoader: IWorkspaceAssemblyLoader
	{
		private readonly IConfigurationAssemblyReader _configurationAssemblyReader;

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="WorkspaceAssemblyLoader"/> class.
		/// </summary>
		/// <param name="configurationAssemblyReader">Configuration assembly reader.</param>
		public WorkspaceAssemblyLoader(IConfigurationAssemblyReader configurationAssemblyReader) {
			ValidateUtilities.CheckArgumentNull(configurationAssemblyReader, "configurationAssemblyReader");
			_configurationAssemblyReader = configurationAssemblyReader;
		}

		#endregion

		#region Methods: Private

		private Assembly LoadAssemblyFromByteArray() {
			byte[] assemblyBody = _configurationAssemblyReader.ReadAssembly();
			// A reader with no assembly body yields null and the workspace assembly is cleared.
			if (assemblyBody == null) {
				return null;
			}
			return Assembly.Load(assemblyBody);
		}

		private Assembly LoadAssemblyFromFile() {
			return Assembly.LoadFile(_configurationAssemblyReader.GetConfigurationAssemblyPath());
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Загружает сборку конфигурации из папки сборок.
		/// </summary>
		/// <param name="workspace">Рабочее окружение.</param>
		/// <returns>Сборка конфигурации.</returns>
		public Assembly LoadAssemblyToWorkspace(Configuration.SysWorkspace workspace) {
			ValidateUtilities.CheckArgumentNull(workspace, "workspace");
			// The workspace assembly is replaced with the result, which may be null.
			return workspace.WorkspaceAssembly =
				GlobalAppSettings.LoadAssemblyFromByteArray
					? LoadAssemblyFromByteArray()
					: LoadAssemblyFromFile();
		}

		public bool GetIsWorkspaceAssemblyInitialized(UserConnection userConnection, string workspaceName) {
			return _configurationAssemblyReader.AssemblyExists();
		}
		#endregion
	}
}
