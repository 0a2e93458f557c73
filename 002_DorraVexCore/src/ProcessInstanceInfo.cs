/*
 * Pairs a process descriptor with its process, which is optional and may be absent.
 */
namespace DorraVex.Core
{
	using DorraVex.Common;
	using DorraVex.Core.Process;

	#region Classes: Private Classes

	#region Structs: ProcessInstanceInfo

	internal struct ProcessInstanceInfo
	{

		#region Properties: Public

		public ProcessDescriptor Descriptor { get; set; }

		public Option<Process.Process> Process { get; set; }

		#endregion

	}

	#endregion

	#endregion

}
