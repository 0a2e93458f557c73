/*
 * Declares building view module paths from a module name and optional sub-path parts.
 */
namespace DorraVex.Core
{
	internal interface IViewModulePathBuilder
	{
		string ViewModulePath { get; }

		string GetViewModulePath(string moduleName, params string[] moduleSubPathParts);
	}
}
