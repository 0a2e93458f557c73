/*
 * Picks and configures the workspace builder used for compilation. The public factory checks the
 * connection, takes the file storage from FileStorage and passes both to the private overload.
 * That overload builds a file-system builder in file design mode and a database builder otherwise,
 * reading the compiler options from app settings and system settings.
 */
using DorraVex.Common;
using DorraVex.Core.Compilation;
using DorraVex.Core.Configuration;
using DorraVex.Core.Packages.FileStorage;
using DorraVex.Core.DI;
using System;
using System.Configuration;

namespace DorraVex.Core.Packages
{
	public static class WorkspaceBuilderUtility
	{
		private static IFileStorage _fileStorage;
		/// <summary>
		/// A value set here takes precedence; while it is null, each read resolves a storage from
		/// the container again, so setting null brings that behaviour back.
		/// </summary>
		internal static IFileStorage FileStorage {
			get => _fileStorage ?? CoreApiContainer.Resolve<IFileStorage>();
			set => _fileStorage = value; 
		}

		private static WorkspaceBuilder CreateWorkspaceBuilder(AppConnection appConnection, IFileStorage fileStorage)
		{
			WorkspaceBuilder workspaceBuilder;
			// In file design mode debug information is always on; in the database branch it comes
			// from configuration.
			if (GlobalAppSettings.IsFileDesignModeEnabled) {
				workspaceBuilder = new FileSystemWorkspaceBuilder(appConnection, fileStorage) {
					IncludeDebugInformation = true
				};
			} else {
				workspaceBuilder = new DBWorkspaceBuilder(appConnection, fileStorage);
				SetupIncludeDebugInformation(workspaceBuilder);
				// The system setting is read through the system user's connection, with 2 passed
				// as the default.
				workspaceBuilder.WarningLevel = SysSettings.GetValue(appConnection.SystemUserConnection, "CodeCompilerWarningLevel", 2);
				string extractAllWarningsValue = ConfigurationManager.AppSettings["ExtractAllCompilerSources"];
				// ExtractAllSources is true only when the setting is present and Convert.ToBoolean
				// reads it as true; non-boolean text throws FormatException.
				workspaceBuilder.ExtractAllSources = !string.IsNullOrEmpty(extractAllWarningsValue) && Convert.ToBoolean(extractAllWarningsValue);
			}
			return workspaceBuilder;
		}

		private static void SetupIncludeDebugInformation(WorkspaceBuilder builder)
		{
			var includeDebugInformationValue = ConfigurationManager.AppSettings["IncludeDebugInformation"];
			// A missing, empty or "auto" (any case) value turns debug information on.
			// Convert.ToBoolean runs only otherwise because of the short-circuit, so "auto" never
			// reaches it, "false" turns it off, and any other text throws FormatException.
			var needIncludeDebugInformation = string.IsNullOrEmpty(includeDebugInformationValue)
				|| includeDebugInformationValue.Equals("auto", StringComparison.InvariantCultureIgnoreCase);
			builder.IncludeDebugInformation = needIncludeDebugInformation || Convert.ToBoolean(includeDebugInformationValue);
		}

		public static WorkspaceBuilder CreateWorkspaceBuilder(AppConnection appConnection)
		{
			if (appConnection == null) {
				throw new ArgumentNullOrEmptyException(nameof(appConnection));
			}
			return CreateWorkspaceBuilder(appConnection, FileStorage);
		}

	}
}
