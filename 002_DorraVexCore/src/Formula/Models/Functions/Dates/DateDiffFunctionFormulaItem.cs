namespace DorraVex.Core.Formula.Models.Functions.Dates
{
	/// <summary>
	/// Функция формулы DATEDIFF.
	/// </summary>
	public class DateDiffFunctionFormulaItem : FunctionFormulaItem
	{

		#region Properties : Public

		/// <summary>
		/// Начальная дата.
		/// </summary>
		public FormulaItem StartDate { get; }

		/// <summary>
		/// Конечная дата.
		/// </summary>
		public FormulaItem EndDate { get; }

		/// <summary>
		/// Тип даты.
		/// </summary>
		public FormulaItem DatePart { get; }

		#endregion

		#region Constructors : Public

		/// <summary>
		/// Конструктор класса <see cref="DateDiffFunctionFormulaItem"/>.
		/// </summary>
		/// <param name="startDate">Начальная дата.</param>
		/// <param name="endDate">Конечная дата.</param>
		/// <param name="datePart">Тип даты.</param>
		public DateDiffFunctionFormulaItem(FormulaItem startDate, FormulaItem endDate, FormulaItem datePart) {
			// Both dates must evaluate to Unspecified-kind DateTime or TimeSpan. DatePart must
			// evaluate to an abbreviation string.
			StartDate = startDate;
			EndDate = endDate;
			DatePart = datePart;
		}

		#endregion

		#region Methods : Public

		public override string ToString() {
			return $"DateDiff({StartDate}, {EndDate}, {DatePart})";
		}

		#endregion
	}
}
