namespace DorraVex.Core.Formula.DataProviders.Interfaces
{
	using DorraVex.Core.Formula.DataProviders.DataProviderConfigs;
	using DorraVex.Core.Formula.Models.Operands;

	#region Interface: IFormulaDataProvider

	/// <summary>
	/// Gives the values of every kind of formula operand.
	/// </summary>
	public interface IFormulaDataProvider : IDataProvider<OperandFormulaItem>,
		IAccumulationDataProvider<OperandFormulaItem>, IConfigurableDataProvider<IDataProviderConfig>
	{
	}

	#endregion

}
