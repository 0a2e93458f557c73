/*
 * Carries the options for reading element parameters; UseOnlyModifiedParameters starts as true,
 * and the other flags start as false.
 */
namespace DorraVex.Core.Process
{
	internal class ElementParametersReaderOptions
	{
		public bool IsReExecution { get; set; }
		public FlowContext FlowContext { get; set; }
		public bool IsIterationCountReaderRequired { get; set; }
		public bool UseOnlyModifiedParameters { get; set; } = true;
	}
}
