namespace DorraVex.Core.Process
{
	using System;

	/// <summary>
	/// Represents the base class of the process.
	/// </summary>
	public abstract class BaseProcess : ProcessActivity
	{
	}
}
