namespace DorraVex.Core.Formula
{
	using DorraVex.Core.Formula.DataProviders.DataProviderConfigs;
	using DorraVex.Core.Formula.Models;

	#region Interface: IFormulaCalculator

	/// <summary>
	/// Calculates formulas.
	/// </summary>
	public interface IFormulaCalculator
	{

		/// <summary>
		/// Configures the data provider of the operands; returns this calculator.
		/// </summary>
		IFormulaCalculator Configure(IDataProviderConfig config);

		/// <summary>
		/// Calculates the formula.
		/// </summary>
		object Calculate(FormulaItem formulaItem);

		/// <summary>
		/// Calculates the formula given as JSON.
		/// </summary>
		object Calculate(string formulaJson);

	}

	#endregion

}
