namespace DorraVex.Core.BusinessRules.Meta.Abstract
{

	#region Enum: BusinessRuleUsageType

	/// <summary>
	/// Where a business rule is used.
	/// </summary>
	public enum BusinessRuleUsageType
	{
	}

	#endregion

}
