namespace DorraVex.Core.Campaign.GeneratorModel
{
	/// <summary>
	/// Campaign transition that may fire after a delay.
	/// </summary>
	public interface IDelayedExecutionCondition
	{
		/// <summary>
		/// Whether the transition starts the flow by its delay and so has no source.
		/// </summary>
		bool IsDelayedStart { get; }

		/// <summary>
		/// Checks whether the transition waits before it fires.
		/// </summary>
		/// <returns>True if the transition has a delay.</returns>
		bool HasDelay();
	}
}
