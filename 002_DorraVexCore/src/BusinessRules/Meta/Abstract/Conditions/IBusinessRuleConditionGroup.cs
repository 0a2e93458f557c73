namespace DorraVex.Core.BusinessRules.Meta.Abstract.Conditions
{

	#region Interface: IBusinessRuleConditionGroup

	/// <summary>
	/// Conditions joined by a logical operation.
	/// </summary>
	public interface IBusinessRuleConditionGroup<TItems> : IBusinessRuleCondition
	{

		/// <summary>
		/// Operation that joins the conditions.
		/// </summary>
		BusinessRuleLogicalOperation LogicalOperation { get; set; }

		/// <summary>
		/// Conditions of the group.
		/// </summary>
		TItems Items { get; set; }

	}

	#endregion

}
