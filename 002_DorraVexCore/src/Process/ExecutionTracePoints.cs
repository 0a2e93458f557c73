/*
 * Flag set of trace points; None is zero and Startup is bit one.
 */
using System;

namespace DorraVex.Core.Process
{
	[Flags]
	public enum ExecutionTracePoints
	{
		None = 0,
		Startup = 1
	}
}
