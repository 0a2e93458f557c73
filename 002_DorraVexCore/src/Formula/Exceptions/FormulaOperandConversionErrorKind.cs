namespace DorraVex.Core.Formula.Exceptions
{

	#region Enum: FormulaOperandConversionErrorKind

	/// <summary>
	/// Reason an operand could not be converted.
	/// </summary>
	public enum FormulaOperandConversionErrorKind
	{
		EmptyValueError,
		TypeMismatchError
	}

	#endregion

}
