namespace DorraVex.Core.BusinessRules.Meta.Abstract.Expressions
{

	#region Interface: IColumnBusinessRuleExpression : IBusinessRuleExpression

	/// <summary>
	/// An expression that gives the value of an entity column.
	/// </summary>
	public interface IColumnBusinessRuleExpression : IBusinessRuleExpression
	{

		/// <summary>
		/// Meta path of the column.
		/// </summary>
		string ColumnMetaPath { get; set; }

	}

	#endregion

}
