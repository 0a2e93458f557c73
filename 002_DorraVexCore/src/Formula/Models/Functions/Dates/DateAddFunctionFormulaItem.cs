namespace DorraVex.Core.Formula.Models.Functions.Dates
{
	/// <summary>
	/// Функция формулы DATEADD.
	/// </summary>
	public class DateAddFunctionFormulaItem : FunctionFormulaItem
	{

		#region Properties : Public

		/// <summary>
		/// Дата, к которой прибавляется одна дата.
		/// </summary>
		public FormulaItem Date { get; }

		/// <summary>
		/// Прибавляемая дата.
		/// </summary>
		public FormulaItem Operand { get; }

		/// <summary>
		/// Тип даты.
		/// </summary>
		public FormulaItem DatePart { get; }

		#endregion

		#region Constructors : Public

		/// <summary>
		/// Конструктор класса <see cref="DateAddFunctionFormulaItem"/>.
		/// </summary>
		/// <param name="date">Дата, к которой прибавляется одна дата.</param>
		/// <param name="operand">Прибавляемая дата.</param>
		/// <param name="datePart">Тип даты.</param>
		public
			DateAddFunctionFormulaItem(FormulaItem date, FormulaItem operand, FormulaItem datePart) {
			// Operand must evaluate to a number of units, not a date. DatePart must evaluate to an
			// abbreviation string such as "D".
			Date = date;
			Operand = operand;
			DatePart = datePart;
		}

		#endregion

		#region Methods : Public

		public override string ToString() {
			return $"DateAdd({Date}, {Operand}, {DatePart})";
		}

		#endregion
	}
}
