/*
 * Chooses the operator factory for a JSON operator node from its "OperatorType" value. The same
 * node is passed back to the mediator typed as a parentheses or an arithmetic operator, and that
 * factory reads the operator's own properties.
 */
using DorraVex.Common;
using DorraVex.Core.Formula.Converter.Interfaces;
using DorraVex.Core.Formula.Models.Operators;
using Newtonsoft.Json.Linq;
using System;

namespace DorraVex.Core.Formula.Converter.Operators
{
	/// <summary>
	/// The class needed used to create the primitive component formulas based on the operator type.
	/// </summary>
	internal class OperatorFormulaItemFactory : BaseFormulaItemFactory<OperatorFormulaItem>
	{
		#region .ctor

		public OperatorFormulaItemFactory(IFormulaItemFactoryMediator formulaItemFactoryMediator)
			: base(formulaItemFactoryMediator) {
		}

		#endregion
		
		#region Methods: Public

		public override OperatorFormulaItem CreateFormulaItem(JObject jsonObject) {
			// The switch below branches on the parsed enum value, not on the raw JSON text.
			OperatorType operatorType = GetEnumPropertyValue<OperatorType>(jsonObject, "OperatorType");
			switch (operatorType) {
				case OperatorType.Parentheses:
					// The whole node is forwarded, so the parentheses factory reads "Expression"
					// from this same object.
					return FormulaItemFactoryMediator.Create<ParenthesesOperatorFormulaItem>(jsonObject);
				case OperatorType.Arithmetic:
					return FormulaItemFactoryMediator.Create<ArithmeticOperatorFormulaItem>(jsonObject);
				default:
					// Any OperatorType value without a branch here throws, so a new operator type
					// needs a case added here.
					throw new NotSupportedException(String.Format("The '{0}' operator type is not supported.", operatorType));
			}
		}

		#endregion
	}
}
