namespace DorraVex.Core.BusinessRules.Meta.Abstract.Cases
{

	#region Interface: IBusinessRuleCase

	/// <summary>
	/// A case of a business rule: a condition and what is executed when it holds.
	/// </summary>
	public interface IBusinessRuleCase<TCondition, TExecutable>
	{

		/// <summary>
		/// Condition of the case.
		/// </summary>
		TCondition Condition { get; set; }

		/// <summary>
		/// What the case executes.
		/// </summary>
		TExecutable Executable { get; set; }

	}

	#endregion

}
