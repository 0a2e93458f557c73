/*
 * Finish event data for compiling a module. It holds the success flag plus a settable module and
 * CodeDom compiler results.
 */
using System.CodeDom.Compiler;

namespace DorraVex.Core.Packages
{
	public class ModuleCompilationResultEventArgs : BaseFinishEventArgs
	{
		public ModuleCompilationResultEventArgs(bool success)
			: base(success)
		{

		}

		public ModuleDescriptor Module { get; set; }
		public CompilerResults Results { get; set; }
	}
}
