namespace DorraVex.Core.Formula.Models.Operands
{
	/// <summary>
	/// Колонка.
	/// </summary>
	public class ColumnOperandFormulaItem : OperandFormulaItem
	{

		#region Properties : Public

		/// <summary>
		/// Полный путь колонки.
		/// </summary>
		public string ColumnPath { get; }

		#endregion

		#region Constructors : Public

		/// <summary>
		/// Конструктор класса <see cref="ColumnOperandFormulaItem"/>.
		/// </summary>
		/// <param name="columnPath">Полный путь колонки.</param>
		public ColumnOperandFormulaItem(string columnPath) : base(OperandType.Column) {
			// The path is passed unchanged to the data provider through this item.
			ColumnPath = columnPath;
		}

		#endregion

		#region Methods : Public

		/// <inheritdoc />
		public override string ToString() {
			// Text used to locate the operand in error messages.
			return "[Column:" + ColumnPath + @"]";
		}

		#endregion
	}
}
