namespace DorraVex.Core.Formula.Models.Operands
{
	
	/// <summary>
	/// Константа.
	/// </summary>
	public class ConstOperandFormulaItem : OperandFormulaItem
	{

		#region Properties : Public

		/// <summary>
		/// Значение.
		/// </summary>
		public object Value { get; }

		#endregion

		#region Constructors : Public

		/// <summary>
		/// Конструктор класса <see cref="ConstOperandFormulaItem"/>.
		/// </summary>
		/// <param name="value">Значение.</param>
		public ConstOperandFormulaItem(object value) : base(OperandType.Const) {
			// Any value is allowed. The interpreter converts it to decimal, date or a DatePart
			// abbreviation depending on where it is used.
			Value = value;
		}

		#endregion

		#region Methods : Public

		/// <inheritdoc />
		public override string ToString() {
			// Null prints as "null" so it stays visible in error messages.
			return Value == null ? "null" : Value.ToString();
		}

		#endregion
	}
}
