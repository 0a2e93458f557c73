namespace DorraVex.Core.Formula.Models.Operators
{

	#region Enum: ArithmeticOperatorType

	/// <summary>
	/// Arithmetic operation of a binary operator.
	/// </summary>
	public enum ArithmeticOperatorType
	{
		Addition,
		Subtraction,
		Multiplication,
		Division
	}

	#endregion

}
