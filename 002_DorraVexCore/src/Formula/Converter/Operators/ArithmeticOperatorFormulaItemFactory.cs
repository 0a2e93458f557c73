/*
 * Builds an arithmetic operator node from JSON, made of the operator kind plus two operand
 * subtrees.
 */
using System;
using DorraVex.Core.Formula.Converter.Interfaces;
using DorraVex.Core.Formula.Models;
using DorraVex.Core.Formula.Models.Operands;
using DorraVex.Core.Formula.Models.Operators;
using Newtonsoft.Json.Linq;

namespace DorraVex.Core.Formula.Converter.Operators {

	#region Class: ArithmeticOperatorFormulaItemFactory

	internal class ArithmeticOperatorFormulaItemFactory
			: BinaryOperatorFormulaItemFactory<ArithmeticOperatorFormulaItem> {

		#region Constructors: Public

		public ArithmeticOperatorFormulaItemFactory(IFormulaItemFactoryMediator formulaItemFactoryMediator)
				: base(formulaItemFactoryMediator) {
		}

		#endregion

		#region Methods: Public

		public override ArithmeticOperatorFormulaItem CreateFormulaItem(JObject jsonObject) {
			// Arguments evaluate left to right, so "ArithmeticOperatorType" is parsed first, then
			// the left subtree, then the right. All three properties are required, and any failure
			// aborts the whole node.
			return new ArithmeticOperatorFormulaItem(GetEnumPropertyValue<ArithmeticOperatorType>(jsonObject,
				"ArithmeticOperatorType"), GetLeftExpression(jsonObject), GetRightExpression(jsonObject));
		}

		#endregion
	}

	#endregion

}
