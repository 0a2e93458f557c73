/*
 * Binary node for the four arithmetic operations, storing the operator kind beside the left and
 * right subtrees it inherits. Its text form appears in calculation error messages.
 */
namespace DorraVex.Core.Formula.Models.Operators
{
	/// <summary>
	/// Арифметическая операция.
	/// </summary>
	public class ArithmeticOperatorFormulaItem : BinaryOperatorFormulaItem
	{
		#region Constructors : Public

		/// <summary>
		/// Конструктор класса <see cref="ArithmeticOperatorFormulaItem"/>.
		/// </summary>
		/// <param name="arithmeticOperatorType">Тип арифметической операции.</param>
		/// <param name="leftExpression">Левая часть.</param>
		/// <param name="rightExpression">Правая часть.</param>
		public ArithmeticOperatorFormulaItem(ArithmeticOperatorType arithmeticOperatorType, FormulaItem leftExpression,
			FormulaItem rightExpression) : base(OperatorType.Arithmetic, leftExpression, rightExpression) {
			ArithmeticOperatorType = arithmeticOperatorType;
		}

		#endregion

		#region Properties : Public

		/// <summary>
		/// Тип арифметической операции.
		/// </summary>
		public ArithmeticOperatorType ArithmeticOperatorType { get; }

		#endregion

		#region Methods : Public

		/// <summary>
		/// Every node wraps itself in parentheses, so multiplying the sum of 1 and 2 by 3 prints
		/// "((1 + 2) * 3)". An unrecognised operator type prints a space in place of the symbol.
		/// </summary>
		public override string ToString() {
			char operationChar;
			switch (ArithmeticOperatorType) {
				case ArithmeticOperatorType.Addition:
					operationChar = '+';
					break;
				case ArithmeticOperatorType.Subtraction:
					operationChar = '-';
					break;
				case ArithmeticOperatorType.Multiplication:
					operationChar = '*';
					break;
				case ArithmeticOperatorType.Division:
					operationChar = '/';
					break;
				default:
					operationChar = ' ';
					break;
			}

			return $"({LeftExpression} {operationChar} {RightExpression})";
		}

		#endregion
	}
}
