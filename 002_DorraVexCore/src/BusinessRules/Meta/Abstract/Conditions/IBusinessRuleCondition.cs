namespace DorraVex.Core.BusinessRules.Meta.Abstract.Conditions
{

	#region Interface: IBusinessRuleCondition

	/// <summary>
	/// A condition of a business rule.
	/// </summary>
	public interface IBusinessRuleCondition
	{
	}

	#endregion

}
