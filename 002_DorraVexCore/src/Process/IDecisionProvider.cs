namespace DorraVex.Core.Process
{
	using System.Collections.Generic;

	/// <summary>
	/// Tracks which condition outcomes were taken on the way to a result element.
	/// </summary>
	public interface IDecisionProvider
	{
		/// <summary>
		/// Gets or sets collection of branching decisions - output decisions from condition elements.
		/// </summary>
		ICollection<BranchingDecision> BranchingDecisions { get; set; }
		
		/// <summary>
		/// Gets or sets collection of result decisions - all input decisions from up to result element.
		/// </summary>
		ICollection<BranchingDecision> ResultDecisions { get; set; }
		
		/// <summary>
		/// Gets boolean result - is there decisions, which set <paramref name="searchDecisions"/>, in <see cref="IDecisionProvider.ResultDecisions"/> collection.
		/// </summary>
		/// <param name="searchDecisions">Search decisions.</param>
		bool GetHasResultDecision(ICollection<BranchingDecision> searchDecisions);
	}
}
