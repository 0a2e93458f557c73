namespace DorraVex.Core.BusinessRules.Meta.Abstract.Conditions
{

	#region Enum: BusinessRuleLogicalOperation

	/// <summary>
	/// Operation that joins the conditions of a group.
	/// </summary>
	public enum BusinessRuleLogicalOperation
	{
		And,
		Or
	}

	#endregion

}
