/*
 * Base for two-operand operator factories, adding readers for the "LeftExpression" and
 * "RightExpression" properties.
 */
using DorraVex.Core.Formula.Converter.Interfaces;
using DorraVex.Core.Formula.Models;
using DorraVex.Core.Formula.Models.Operators;
using Newtonsoft.Json.Linq;

namespace DorraVex.Core.Formula.Converter.Operators {

	#region Class: BinaryOperatorFormulaItemFactory

	internal abstract class BinaryOperatorFormulaItemFactory<TFormulaItem> : BaseFormulaItemFactory<TFormulaItem>
			where TFormulaItem : BinaryOperatorFormulaItem {

		#region Constructors: Protected

		protected BinaryOperatorFormulaItemFactory(IFormulaItemFactoryMediator formulaItemFactoryMediator)
				: base(formulaItemFactoryMediator) { }

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Each side is built by the mediator's FormulaItem factory, so it may be any item kind,
		/// including another operator. This is how nested expressions such as (a+b)*c are read.
		/// </summary>
		protected FormulaItem GetLeftExpression(JObject jsonObject) {
			return GetFormulaItemPropertyValue(jsonObject, "LeftExpression");
		}

		protected FormulaItem GetRightExpression(JObject jsonObject) {
			return GetFormulaItemPropertyValue(jsonObject, "RightExpression");
		}

		#endregion
	}

	#endregion

}
