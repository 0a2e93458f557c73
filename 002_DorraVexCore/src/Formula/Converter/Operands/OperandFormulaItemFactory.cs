/*
 * Chooses the operand factory for a JSON operand node from its "OperandType" value. The same node
 * is passed back to the mediator typed as a constant or a column operand, and that factory reads
 * the operand's own properties.
 */
using DorraVex.Core.Formula.Converter.Interfaces;
using DorraVex.Core.Formula.Models.Operands;
using Newtonsoft.Json.Linq;
using System;

namespace DorraVex.Core.Formula.Converter.Operands
{
	/// <summary>
	/// The class needed to create primitive components of formulas based on the type of operand.
	/// </summary>
	internal class OperandFormulaItemFactory : BaseFormulaItemFactory<OperandFormulaItem>
	{
		#region .ctor

		public OperandFormulaItemFactory(IFormulaItemFactoryMediator formulaItemFactoryMediator)
			: base(formulaItemFactoryMediator) {
		}

		#endregion

		#region Methods: Public

		public override OperandFormulaItem CreateFormulaItem(JObject jsonObject) {
			var operandTypeProperty = "OperandType";
			// The JSON value is parsed into the OperandType enum, and the switch below branches on
			// the parsed result.
			OperandType operandType = GetEnumPropertyValue<OperandType>(jsonObject, operandTypeProperty);
			switch (operandType) {
				case OperandType.Const:
					// The whole node is forwarded, so the constant factory reads "Value" from this
					// same object.
					return FormulaItemFactoryMediator.Create<ConstOperandFormulaItem>(jsonObject);
				case OperandType.Column:
					return FormulaItemFactoryMediator.Create<ColumnOperandFormulaItem>(jsonObject);
				default:
					// An enum value with no branch here, such as one added later to OperandType,
					// throws instead of producing a partial item.
					throw new NotSupportedException(String.Format("The '{0}' formula item type is not supported.", operandType));
			}
		}

		#endregion
	}
}
