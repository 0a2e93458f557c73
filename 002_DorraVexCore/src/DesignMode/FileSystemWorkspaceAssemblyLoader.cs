/*
 * Loads the configuration assembly into a workspace from a file path, defaulting to the path from
 * FileDesignModePathBuilder. GlobalAppSettings.LoadAssemblyFromByteArray selects between loading
 * from the file's bytes and Assembly.LoadFile. A missing file yields null and leaves the workspace
 * untouched. File access goes through a lazily created, replaceable IFile wrapper.
 */
namespace DorraVex.Core.DesignMode
{
	using System.Reflection;
	using DorraVex.Common;
	using DorraVex.Common.IO;
	using IOFile = DorraVex.IO.IFile;

	/// <summary>
	/// Contains logic for loading assembly from path.
	/// </summary>
	public class FileSystemWorkspaceAssemblyLoader : IWorkspaceAssemblyLoader
	{
		private IOFile _fileWrapper;
		/// <summary>
		/// Created on first use; the setter lets another IFile be injected.
		/// </summary>
		internal virtual IOFile FileWrapper
		{
			get
			{
				return _fileWrapper ?? (_fileWrapper = new FileWrapper());
			}
			set
			{
				_fileWrapper = value;
			}
		}

		#region Methods: Private

		private Assembly LoadAssemblyFromByteArray(string assemblyPath) {
			// Loading from bytes leaves the assembly without a link to the file on disk.
			return Assembly.Load(FileWrapper.ReadAllBytes(assemblyPath));
		}

		#endregion

		#region Methods: Internal

		internal Assembly LoadAssemblyToWorkspace(Configuration.SysWorkspace workspace, string assemblyPath = null) {
			// A null or empty path falls back to the default assembly path.
			if (string.IsNullOrEmpty(assemblyPath)) {
				assemblyPath = FileDesignModePathBuilder.GetAssemblyPath();
			}
			if (!FileWrapper.Exists(assemblyPath)) {
				return null;
			}
			// The assembly is stored on the workspace and returned in one step.
			return workspace.WorkspaceAssembly =
				GlobalAppSettings.LoadAssemblyFromByteArray
					? LoadAssemblyFromByteArray(assemblyPath)
					: Assembly.LoadFile(assemblyPath);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Загружает сборку конфигурации из папки сборок.
		/// </summary>
		/// <param name="workspace">Рабочее окружение.</param>
		/// <returns>Сборка конфигурации.</returns>
		public Assembly LoadAssemblyToWorkspace(Configuration.SysWorkspace workspace) {
			// Passes null so the default assembly path is used.
			return LoadAssemblyToWorkspace(workspace, null);
		}

		public bool GetIsWorkspaceAssemblyInitialized(UserConnection userConnection, string workspaceName) {
			ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
			ValidateUtilities.CheckArgumentNullOrEmpty(workspaceName, "workspaceName");
			string assemblyPath = FileDesignModePathBuilder.GetAssemblyPath();
			// After the argument checks, the result depends only on whether a file exists at the
			// default assembly path.
			return FileWrapper.Exists(assemblyPath);
		}

		#endregion
	}
}
