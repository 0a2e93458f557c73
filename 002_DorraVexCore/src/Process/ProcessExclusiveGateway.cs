namespace DorraVex.Core.Process
{

	/// <summary>
	/// Represents a workflow element that has a decision-making branching rule.
	/// When several flows are supplied upon exit, only one of the flows receiving data is selected.
	/// </summary>
	public class ProcessExclusiveGateway : ProcessDecisionalGateway
	{
	}
}
