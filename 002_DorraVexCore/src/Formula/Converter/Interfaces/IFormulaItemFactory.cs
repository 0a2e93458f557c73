namespace DorraVex.Core.Formula.Converter.Interfaces
{
	using DorraVex.Core.Formula.Models;
	using Newtonsoft.Json.Linq;

	#region Interface: IFormulaItemFactory

	/// <summary>
	/// Builds a formula item of one kind from its JSON object.
	/// </summary>
	/// <typeparam name="TFormulaItem">Formula item type.</typeparam>
	public interface IFormulaItemFactory<out TFormulaItem>
		where TFormulaItem : FormulaItem
	{

		/// <summary>
		/// Creates the formula item from the JSON object.
		/// </summary>
		TFormulaItem CreateFormulaItem(JObject jsonObject);

	}

	#endregion

}
