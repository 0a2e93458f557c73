using System.Collections.Generic;
using System;

namespace DorraVex.Core.Packages
{

	/// <summary> Instance is thrown when <see cref="Packages.WorkspaceComposer" /> fails because packages list has loops. </summary>
	public class WorkspaceComposerLoopsException : InvalidOperationException
	{
		/// <summary>
		/// The loop members stay in the order the topological sorter reported them, and the
		/// composer relies on that order.
		/// </summary>
		public WorkspaceComposerLoopsException(IEnumerable<ModuleDescriptor> modulesLoop)
		{
			ModulesLoop = modulesLoop;
		}
		public IEnumerable<ModuleDescriptor> ModulesLoop { get; private set; }
	}
}
