/*
 * Top-level dispatcher that reads the "Type" property of a JSON object. It forwards the same
 * object to the mediator for the matching operand, operator or function factory.
 */
using System;
using DorraVex.Core.Formula.Converter.Interfaces;
using DorraVex.Core.Formula.Models;
using DorraVex.Core.Formula.Models.Functions;
using DorraVex.Core.Formula.Models.Operands;
using DorraVex.Core.Formula.Models.Operators;
using Newtonsoft.Json.Linq;

namespace DorraVex.Core.Formula.Converter {
	#region Class: FormulaItemFactory

	internal class FormulaItemFactory : BaseFormulaItemFactory<FormulaItem> {

		#region Constructors: Public

		public FormulaItemFactory(IFormulaItemFactoryMediator formulaItemFactoryMediator) : base(
			formulaItemFactoryMediator) {
		}
		#endregion

		#region Methods: Public

		public override FormulaItem CreateFormulaItem(JObject jsonObject) {
			// "Type" may be a member name in any case or its numeric value. Any value outside the
			// three handled types reaches the default branch and throws NotSupportedException.
			var type = GetEnumPropertyValue<FormulaItemType>(jsonObject, "Type");
			switch (type) {
				case FormulaItemType.Operand:
					return FormulaItemFactoryMediator.Create<OperandFormulaItem>(jsonObject);
				case FormulaItemType.Operator:
					return FormulaItemFactoryMediator.Create<OperatorFormulaItem>(jsonObject);
				case FormulaItemType.Function:
					return FormulaItemFactoryMediator.Create<FunctionFormulaItem>(jsonObject);
				default:
					throw new NotSupportedException($"The '{type}' formula item type is not supported.");
			}
		}

		#endregion
	}

	#endregion

}
