/*
 * Start event data naming the module whose build is beginning.
 */
using System;

namespace DorraVex.Core.Packages
{
	public class ModuleBuildStartEventArgs : EventArgs
	{
		internal ModuleBuildStartEventArgs(ModuleDescriptor moduleDescriptor) {
			ModuleDescriptor = moduleDescriptor;
		}

		public ModuleDescriptor ModuleDescriptor { get; private set; }
	}
}
