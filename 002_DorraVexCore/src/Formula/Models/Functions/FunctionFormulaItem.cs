namespace DorraVex.Core.Formula.Models.Functions
{
	/// <summary>
	/// Функция в формуле.
	/// </summary>
	public abstract class FunctionFormulaItem : FormulaItem
	{

		#region Constructors : Public

		/// <summary>
		/// Конструктор класса <see cref="FunctionFormulaItem"/>.
		/// </summary>
		public FunctionFormulaItem() : base(FormulaItemType.Function) {
		}

		#endregion
	}
}
