namespace DorraVex.Core.Formula.Models.Operators
{
	/// <summary>
	/// Оператор.
	/// </summary>
	public abstract class OperatorFormulaItem : FormulaItem
	{

		#region Properties : Public

		/// <summary>
		/// Тип оператора.
		/// </summary>
		public OperatorType OperatorType { get; }

		#endregion

		#region Constructors : Protected

		/// <summary>
		/// Конструктор класса <see cref="OperatorFormulaItem"/>.
		/// </summary>
		/// <param name="operatorType">Тип оператора.</param>
		protected OperatorFormulaItem(OperatorType operatorType) : base(FormulaItemType.Operator) {
			// All operators report FormulaItemType.Operator; OperatorType tells unary from binary
			// kinds.
			OperatorType = operatorType;
		}

		#endregion
	}
}
