namespace DorraVex.Core.BusinessRules.Meta.Abstract
{
	using System;

	#region Interface: IBusinessRule

	/// <summary>
	/// A business rule: a trigger condition and what is executed.
	/// </summary>
	public interface IBusinessRule<out TCondition, out TExecutable>
	{

		/// <summary>
		/// Identifier of the entity schema the rule belongs to.
		/// </summary>
		Guid EntitySchemaUId { get; }

		/// <summary>
		/// Where the rule is used.
		/// </summary>
		BusinessRuleUsageType Type { get; }

		/// <summary>
		/// Condition that triggers the rule.
		/// </summary>
		TCondition Trigger { get; }

		/// <summary>
		/// What the rule executes.
		/// </summary>
		TExecutable Executable { get; }

	}

	#endregion

}
