namespace DorraVex.Core.Formula.Models
{

	#region Enum: FormulaItemType

	/// <summary>
	/// Kind of a formula item.
	/// </summary>
	public enum FormulaItemType
	{
		Operand,
		Operator,
		Function
	}

	#endregion

}
