namespace DorraVex.Core.Formula.Models.Operators
{
	/// <summary>
	/// Унарный оператор.
	/// </summary>
	public abstract class UnaryOperatorFormulaItem : OperatorFormulaItem
	{
		#region Properties : Public

		/// <summary>
		/// Выражение.
		/// </summary>
		public FormulaItem Expression { get; }

		#endregion

		#region Constructors : Protected

		/// <summary>
		/// Конструктор класса <see cref="UnaryOperatorFormulaItem"/>.
		/// </summary>
		/// <param name="operatorType">Тип унарного оператора.</param>
		/// <param name="expression">Выражение.</param>
		protected UnaryOperatorFormulaItem(OperatorType operatorType, FormulaItem expression) : base(operatorType) {
			// Subclasses set the operator kind, and the registrar walks Expression for every unary
			// operator.
			Expression = expression;
		}

		#endregion
	}
}
