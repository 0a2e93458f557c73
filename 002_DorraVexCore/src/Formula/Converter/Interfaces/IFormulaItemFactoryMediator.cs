namespace DorraVex.Core.Formula.Converter.Interfaces
{
	using DorraVex.Core.Formula.Models;
	using Newtonsoft.Json.Linq;

	#region Interface: IFormulaItemFactoryMediator

	/// <summary>
	/// Hands the creation of a formula item to the factory registered for its type.
	/// </summary>
	public interface IFormulaItemFactoryMediator
	{

		/// <summary>
		/// Creates the formula item of the requested type from the JSON object.
		/// </summary>
		TFormulaItem Create<TFormulaItem>(JObject jsonObject) where TFormulaItem : FormulaItem;

		/// <summary>
		/// Registers the factory of the formula item type.
		/// </summary>
		void RegisterFactory<TFormulaItem>(IFormulaItemFactory<TFormulaItem> formulaItemFactory)
			where TFormulaItem : FormulaItem;

	}

	#endregion

}
