namespace DorraVex.Core.BusinessRules.Meta.Abstract.Expressions
{

	#region Interface: IBusinessRuleExpression

	/// <summary>
	/// An expression of a business rule.
	/// </summary>
	public interface IBusinessRuleExpression
	{
	}

	#endregion

}
