/*
 * Declares collecting assemblies for a workspace. A RefAssemblyMarker is passed to select which
 * assemblies are returned.
 */
namespace DorraVex.Core
{
	using System.Collections.Generic;
	using System.Reflection;
	using DorraVex.Core.Attributes;
	using DorraVex.Core.Configuration;

	public interface IWorkspaceAssemblyCollector
	{

		IEnumerable<Assembly> GetAssemblies(SysWorkspace workspace, RefAssemblyMarker refAssemblyMarker);
	}
}
