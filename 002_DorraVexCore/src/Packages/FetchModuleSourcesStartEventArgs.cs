/*
 * Start event data naming the module whose sources are about to be fetched.
 */
using System;

namespace DorraVex.Core.Packages
{
	public class FetchModuleSourcesStartEventArgs : EventArgs
	{
		internal FetchModuleSourcesStartEventArgs(ModuleDescriptor moduleDescriptor) {
			ModuleDescriptor = moduleDescriptor;
		}

		public ModuleDescriptor ModuleDescriptor { get; private set; }
	}
}
