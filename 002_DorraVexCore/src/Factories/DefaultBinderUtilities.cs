/*
 * When the workspace assembly is initialized, binds its defaults, then, if the global setting
 * allows, those of the referenced assemblies that GetDIBoundOnly selects; otherwise binds nothing.
 */
using DorraVex.Common;
using DorraVex.Core;
using DorraVex.Core.Configuration;
using DorraVex.Core.Factories;

namespace DorraVex.Core.Factories
{
	public static class DefaultBinderUtilities
	{
		
		public static void InitializeDefaultDIBindings(this SysWorkspace source) {
			ValidateUtilities.CheckArgumentNull(source, nameof(source));

			if (source.IsWorkspaceAssemblyInitialized) {
				DefaultBinder.BindDefaultImplementationsToServices(source.WorkspaceAssembly);
				if (GlobalAppSettings.EnableRegisterDIBindingsFromRefAssemblies) {
					DefaultBinder.BindDefaultImplementationsToServices(source.WorkspaceAssemblies
						.GetDIBoundOnly());
				}
			}
		}
		
	}
}
