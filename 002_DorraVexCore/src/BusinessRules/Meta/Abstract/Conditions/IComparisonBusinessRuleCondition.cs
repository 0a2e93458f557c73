namespace DorraVex.Core.BusinessRules.Meta.Abstract.Conditions
{

	#region Interface: IComparisonBusinessRuleCondition

	/// <summary>
	/// A condition that compares two expressions.
	/// </summary>
	public interface IComparisonBusinessRuleCondition<TExpression> : IBusinessRuleCondition
	{

		/// <summary>
		/// Left expression.
		/// </summary>
		TExpression LeftExpression { get; set; }

		/// <summary>
		/// Comparison type.
		/// </summary>
		BusinessRuleComparisonType ComparisonType { get; set; }

		/// <summary>
		/// Right expression.
		/// </summary>
		TExpression RightExpression { get; set; }

	}

	#endregion

}
