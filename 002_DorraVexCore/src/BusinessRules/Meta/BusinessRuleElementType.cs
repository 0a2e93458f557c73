namespace DorraVex.Core.BusinessRules.Meta
{

	#region Enum: BusinessRuleElementType

	/// <summary>
	/// Type of a business rule element, written in metadata beside its data.
	/// </summary>
	public enum BusinessRuleElementType
	{
		UndefinedType,
		ConstantBusinessRuleExpression,
		ColumnBusinessRuleExpression,
		ComparisonBusinessRuleCondition,
		BusinessRuleConditionGroup,
		DefaultValueBusinessRuleAction
	}

	#endregion

}
