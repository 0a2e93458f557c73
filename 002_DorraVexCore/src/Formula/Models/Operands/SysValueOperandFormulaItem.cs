namespace DorraVex.Core.Formula.Models.Operands
{
	/// <summary>
	/// Системное значение.
	/// </summary>
	public class SysValueOperandFormulaItem : OperandFormulaItem
	{
		#region Properties : Public

		/// <summary>
		/// Название системного значения.
		/// </summary>
		public string SysValueName { get; }

		#endregion

		#region Constructors : Public

		/// <summary>
		/// Конструктор класса <see cref="SysValueOperandFormulaItem"/>.
		/// </summary>
		/// <param name="sysValueName">Название системного значения.</param>
		public SysValueOperandFormulaItem(string sysValueName) : base(OperandType.SysValue) {
			// The name is kept as given for the data provider to resolve.
			SysValueName = sysValueName;
		}

		#endregion

		#region Methods : Public

		/// <inheritdoc />
		public override string ToString() {
			// Text form used in error messages.
			return "[SysValue:" + SysValueName + @"]";
		}

		#endregion
	}
}
