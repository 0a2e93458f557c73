namespace DorraVex.Core.Formula.Models.Operands
{
	/// <summary>
	/// Операнд.
	/// </summary>
	public abstract class OperandFormulaItem : FormulaItem
	{

		#region Properties : Public

		/// <summary>
		/// Тип операнда.
		/// </summary>
		public OperandType OperandType { get; }

		#endregion

		#region Constructors : Protected

		/// <summary>
		/// Конструктор класса <see cref="OperandFormulaItem"/>.
		/// </summary>
		/// <param name="operandType">Тип операнда.</param>
		protected OperandFormulaItem(OperandType operandType) : base(FormulaItemType.Operand) {
			// Every operand reports FormulaItemType.Operand, and its value comes from the data
			// provider.
			OperandType = operandType;
		}

		#endregion
	}
}
