/*
 * Returns a workspace's assemblies selected by the given marker, followed by the workspace
 * assembly itself, or an empty list while the workspace assembly is not initialized.
 */
using DorraVex.Core.Attributes;
using DorraVex.Core.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DorraVex.Core
{
	/// <summary>
	/// Обеспечивает получение сборок рабочего пространства.
	/// </summary>
	internal class WorkspaceAssemblyCollector : IWorkspaceAssemblyCollector
	{
		/// <inheritdoc cref="IWorkspaceAssemblyCollector.GetAssemblies"/>
		public IEnumerable<Assembly> GetAssemblies(SysWorkspace workspace, RefAssemblyMarker refAssemblyMarker)
		{
			if (!workspace.IsWorkspaceAssemblyInitialized)
			{
				return new List<Assembly>();
			}
			// The workspace assembly is appended after the marked ones, so it always comes last.
			return workspace.WorkspaceAssemblies.GetMarkedBy(refAssemblyMarker)
				.Append(workspace.WorkspaceAssembly);
		}
	}
}
