namespace DorraVex.Core.BusinessRules.Meta.Abstract.Actions
{
	using System;

	#region Interface: IDefaultValueBusinessRuleAction

	/// <summary>
	/// An action that sets the default value of a column.
	/// </summary>
	public interface IDefaultValueBusinessRuleAction<TExpression> : IBusinessRuleAction
	{

		/// <summary>
		/// Identifier of the column.
		/// </summary>
		Guid ColumnUId { get; set; }

		/// <summary>
		/// Expression of the default value.
		/// </summary>
		TExpression Value { get; set; }

	}

	#endregion

}
