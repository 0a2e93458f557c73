using DorraVex.Core.Formula.Converter.Interfaces;
using DorraVex.Core.Formula.Models.Operators;
using Newtonsoft.Json.Linq;

namespace DorraVex.Core.Formula.Converter.Operators
{
	/// <summary>
	/// The method that creates and contructs the instance of the class <see cref="ParenthesesOperatorFormulaItem"/>
	/// via the JSON object.
	/// </summary>
	internal class ParenthesesOperatorFormulaItemFactory : UnaryOperatorFormulaItemFactory<ParenthesesOperatorFormulaItem>
	{
		#region .ctor

		public ParenthesesOperatorFormulaItemFactory(IFormulaItemFactoryMediator formulaItemFactoryMediator)
			: base(formulaItemFactoryMediator) {
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// The inner expression is built first through the mediator, so nested parentheses are
		/// built from the innermost out.
		/// </summary>
		public override ParenthesesOperatorFormulaItem CreateFormulaItem(JObject jsonObject) {
			var expression = GetExpression(jsonObject);
			return new ParenthesesOperatorFormulaItem(expression);
		}

		#endregion
	}
}
