/*
 * Pairs a process validation result with a generated flow schema; both are settable only inside
 * this assembly.
 */
namespace DorraVex.Core.Process
{
	using System.Runtime.CompilerServices;
	using DorraVex.Common;
	using static DorraVex.Core.Process.FlowSchemaGeneratorUtilities;

	public class FlowSchemaGeneratorResult
	{
		internal ProcessValidationResult ProcessValidationResult {
			get;
			set;
		}

		internal FlowSchema FlowSchema {
			get;
			set;
		}
	}
}
