namespace DorraVex.Core.Formula.Models.Operators
{
	/// <summary>
	/// Бинарный оператор.
	/// </summary>
	public abstract class BinaryOperatorFormulaItem : OperatorFormulaItem
	{
		#region Constructors : Protected

		/// <summary>
		/// Конструктор класса <see cref="BinaryOperatorFormulaItem"/>.
		/// </summary>
		/// <param name="operatorType">Тип оператора.</param>
		/// <param name="leftExpression">Левая часть.</param>
		/// <param name="rightExpression">Правая часть.</param>
		protected BinaryOperatorFormulaItem(OperatorType operatorType, FormulaItem leftExpression,
			FormulaItem rightExpression) : base(operatorType) {
			// The children are stored as given with no null check.
			LeftExpression = leftExpression;
			RightExpression = rightExpression;
		}

		#endregion

		#region Properties : Public

		/// <summary>
		/// Левая часть.
		/// </summary>
		public FormulaItem LeftExpression { get; }

		/// <summary>
		/// Правая часть.
		/// </summary>
		public FormulaItem RightExpression { get; }

		#endregion
	}
}
