namespace DorraVex.Core.BusinessRules.Meta.Abstract.Conditions
{

	#region Enum: BusinessRuleComparisonType

	/// <summary>
	/// How a condition compares its expressions.
	/// </summary>
	public enum BusinessRuleComparisonType
	{
		Equal
	}

	#endregion

}
