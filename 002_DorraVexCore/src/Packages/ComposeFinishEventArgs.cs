/*
 * Finish event data for composing modules. It always reports success and keeps a read-only copy of
 * the module list.
 */
using System.Collections.Generic;

namespace DorraVex.Core.Packages
{
	public class ComposeFinishEventArgs : BaseFinishEventArgs
	{
		public ComposeFinishEventArgs(IEnumerable<ModuleDescriptor> tasks)
			: base(true)
		{
			Modules = new List<ModuleDescriptor>(tasks).AsReadOnly();
		}

		public IList<ModuleDescriptor> Modules { get; private set; }
	}
}
