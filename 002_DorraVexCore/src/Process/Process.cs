namespace DorraVex.Core.Process
{
	using System;

	/// <summary>
	/// Represents the process.
	/// </summary>
	public class Process : BaseProcess
	{
	}
}
