/*
 * Finish event data for building one module: the module and whether its build succeeded.
 */
namespace DorraVex.Core.Packages
{
	public class ModuleBuildFinishEventArgs : BaseFinishEventArgs
	{
		internal ModuleBuildFinishEventArgs(ModuleDescriptor moduleDescriptor, bool success)
			: base(success)
		{
			ModuleDescriptor = moduleDescriptor;
		}

		public ModuleDescriptor ModuleDescriptor { get; private set; }
	}
}
