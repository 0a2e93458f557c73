/*
 * Shared base for factories of single-operand operators. It gives subclasses one helper that
 * builds the operand from the node's "Expression" property, and each subclass wraps the result in
 * its own item.
 */
using DorraVex.Common;
using DorraVex.Core.Formula.Converter.Interfaces;
using DorraVex.Core.Formula.Models;
using DorraVex.Core.Formula.Models.Operators;
using Newtonsoft.Json.Linq;

namespace DorraVex.Core.Formula.Converter.Operators
{
	/// <summary>
	/// The base class needed to create formulas of a unary operator type.
	/// </summary>
	internal abstract class UnaryOperatorFormulaItemFactory<TFormulaItem>
		: BaseFormulaItemFactory<TFormulaItem> where TFormulaItem : UnaryOperatorFormulaItem {

		#region .ctor

		protected UnaryOperatorFormulaItemFactory(IFormulaItemFactoryMediator formulaItemFactoryMediator)
			: base(formulaItemFactoryMediator) {
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// The result is a general formula item, so the expression may itself be any nested
		/// operand, operator or function.
		/// </summary>
		protected FormulaItem GetExpression(JObject jsonObject) {
			return GetFormulaItemPropertyValue(jsonObject, "Expression");
		}

		#endregion

	}
}
