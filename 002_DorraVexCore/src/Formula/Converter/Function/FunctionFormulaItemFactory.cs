/*
 * Picks the concrete function factory for a JSON function node from its "code" property. It passes
 * the same node back to the mediator with the matching item type, and the typed factory then reads
 * the arguments.
 */
using DorraVex.Core.Formula.Converter.Interfaces;
using DorraVex.Core.Formula.Models.Functions;
using DorraVex.Core.Formula.Models.Functions.Dates;
using Newtonsoft.Json.Linq;
using System;

namespace DorraVex.Core.Formula.Converter.Function
{
	/// <summary>
	/// The class needed to create instances of a component of mathematical formulas based on the function code.
	/// </summary>
	internal class FunctionFormulaItemFactory : BaseFormulaItemFactory<FunctionFormulaItem>
	{
		#region .ctor

		public FunctionFormulaItemFactory(IFormulaItemFactoryMediator formulaItemFactoryMediator)
			: base(formulaItemFactoryMediator) {
		}

		#endregion

		#region Methods: Public

		public override FunctionFormulaItem CreateFormulaItem(JObject jsonObject) {
			// The switch compares codes exactly and case-sensitively, so "dateadd" falls through
			// to the default branch.
			var code = GetStringPropertyValue(jsonObject, "code");
			switch (code) {
				case "DATEADD":
					// The whole node is forwarded, not just its arguments, because the typed
					// factory reads "Arguments" itself.
					return FormulaItemFactoryMediator.Create<DateAddFunctionFormulaItem>(jsonObject);
				case "DATEDIFF":
					return FormulaItemFactoryMediator.Create<DateDiffFunctionFormulaItem>(jsonObject);
				case "GETDATE":
					return FormulaItemFactoryMediator.Create<GetDateFunctionFormulaItem>(jsonObject);	
				default:
					// Any code not listed here, including one that differs only in case, stops
					// deserialization with this exception.
					throw new NotSupportedException($"The '{code}' function is not supported.");
			}
		}

		#endregion
	}
}
