using System;

namespace DorraVex.Core.Campaign.GeneratorModel
{
	/// <summary>
	/// Campaign schema element that runs only at the times its schedule allows.
	/// </summary>
	public interface IScheduledExecutionCondition
	{
		/// <summary>
		/// Checks whether the element may run at the given time.
		/// </summary>
		/// <param name="time">Time of the run.</param>
		/// <returns>True if the element may run.</returns>
		bool CanProcessAt(TimeSpan time);
	}
}
