namespace DorraVex.Core.Formula.DataProviders.Interfaces
{
	using DorraVex.Core.Formula.Models.Operands;

	#region Interface: IDataProvider

	/// <summary>
	/// Gives the values of formula operands.
	/// </summary>
	/// <typeparam name="TOperand">Operand type.</typeparam>
	public interface IDataProvider<in TOperand>
		where TOperand : OperandFormulaItem
	{

		/// <summary>
		/// Returns the value of the operand.
		/// </summary>
		object GetValue(TOperand operand);

	}

	#endregion

}
