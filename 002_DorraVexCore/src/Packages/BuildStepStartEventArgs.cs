/*
 * Start event data for a build step: its index and a read-only snapshot of the modules in that
 * step.
 */
using System;
using System.Collections.Generic;

namespace DorraVex.Core.Packages
{
	public class BuildStepStartEventArgs : EventArgs
	{
		internal BuildStepStartEventArgs(int stepIndex, IEnumerable<ModuleDescriptor> tasks)
		{
			StepIndex = stepIndex;
			// The modules are copied into a new list, so later changes to the caller's sequence do
			// not show here.
			Modules = new List<ModuleDescriptor>(tasks).AsReadOnly();
		}

		public int StepIndex { get; private set; }

		public IList<ModuleDescriptor> Modules { get; private set; }
	}
}
