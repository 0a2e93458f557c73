namespace DorraVex.Core.BusinessRules.Meta.Abstract.Expressions
{
	using System;

	#region Interface: IConstantBusinessRuleExpression : IBusinessRuleExpression

	/// <summary>
	/// An expression that gives a constant value.
	/// </summary>
	public interface IConstantBusinessRuleExpression : IBusinessRuleExpression
	{

		/// <summary>
		/// Identifier of the value's data value type.
		/// </summary>
		Guid DataValueTypeUId { get; set; }

		/// <summary>
		/// The value.
		/// </summary>
		object Value { get; set; }

	}

	#endregion

}
