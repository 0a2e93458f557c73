namespace DorraVex.Core.Formula.Models.Operators
{

	#region Enum: OperatorType

	/// <summary>
	/// Kind of a formula operator.
	/// </summary>
	public enum OperatorType
	{
		Parentheses,
		Arithmetic
	}

	#endregion

}
