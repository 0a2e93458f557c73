namespace DorraVex.Core.DesignMode
{
	using System.Reflection;
	using DorraVex.Core.Configuration;

	#region Interface: IWorkspaceAssemblyLoader

	/// <summary>
	/// Loads the configuration assembly of a workspace.
	/// </summary>
	public interface IWorkspaceAssemblyLoader
	{

		/// <summary>
		/// Loads the configuration assembly into the workspace.
		/// </summary>
		/// <param name="workspace">Workspace.</param>
		/// <returns>Configuration assembly.</returns>
		Assembly LoadAssemblyToWorkspace(SysWorkspace workspace);

		/// <summary>
		/// Returns whether the configuration assembly of the workspace is built.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <param name="workspaceName">Workspace name.</param>
		bool GetIsWorkspaceAssemblyInitialized(UserConnection userConnection, string workspaceName);

	}

	#endregion

}
