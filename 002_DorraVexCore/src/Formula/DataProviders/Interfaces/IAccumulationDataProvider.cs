namespace DorraVex.Core.Formula.DataProviders.Interfaces
{
	using DorraVex.Core.Formula.Models.Operands;

	#region Interface: IAccumulationDataProvider

	/// <summary>
	/// Collects the operands whose values it loads before they are asked for.
	/// </summary>
	/// <typeparam name="TOperand">Operand type.</typeparam>
	public interface IAccumulationDataProvider<in TOperand>
		where TOperand : OperandFormulaItem
	{

		/// <summary>
		/// Adds the operand to the ones whose values are loaded.
		/// </summary>
		void AddOperand(TOperand operand);

	}

	#endregion

}
