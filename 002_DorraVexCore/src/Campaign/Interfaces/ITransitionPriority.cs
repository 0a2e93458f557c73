namespace DorraVex.Core.Campaign.Interfaces
{
	/// <summary>
	/// Campaign transition with a priority; transitions of higher priority are generated first.
	/// </summary>
	public interface ITransitionPriority
	{
		/// <summary>
		/// Priority of the transition.
		/// </summary>
		int Priority { get; }
	}
}
