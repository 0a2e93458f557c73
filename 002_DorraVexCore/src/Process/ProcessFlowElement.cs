namespace DorraVex.Core.Process
{
	using System;

	/// <summary>
	/// Represents the base element of the process flow.
	/// </summary>
	public class ProcessFlowElement
	{
	}
}
