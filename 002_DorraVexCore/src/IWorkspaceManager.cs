/*
 * Declares lookup of a workspace by name.
 */
namespace DorraVex.Core
{
	using DorraVex.Core.Configuration;

	public interface IWorkspaceManager 
	{
		SysWorkspace GetWorkspaceByName(string name);
	}
}
