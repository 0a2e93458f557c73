namespace DorraVex.Core.Formula.Models.Functions.Dates
{
	/// <summary>
	/// Функция формулы GETDATE.
	/// </summary>
	public class GetDateFunctionFormulaItem : FunctionFormulaItem
	{ }
}
