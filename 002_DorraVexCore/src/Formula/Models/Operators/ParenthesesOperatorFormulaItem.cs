namespace DorraVex.Core.Formula.Models.Operators
{
	/// <summary>
	/// Унарный оператор скобок.
	/// </summary>
	public class ParenthesesOperatorFormulaItem : UnaryOperatorFormulaItem
	{

		#region Constructors : Public

		/// <summary>
		/// Конструктор класса <see cref="ParenthesesOperatorFormulaItem"/>.
		/// </summary>
		/// <param name="expression">Выражение в скобках.</param>
		public ParenthesesOperatorFormulaItem(FormulaItem expression) : base(OperatorType.Parentheses, expression) {
		}

		#endregion

		#region Methods : Public

		/// <summary>
		/// Prints only the inner text, since arithmetic output already adds its own parentheses.
		/// </summary>
		public override string ToString() {
			return Expression.ToString();
		}

		#endregion
	}
}
