/*
 * Builds a DateAdd function item from a JSON function node. The base class parses each argument
 * and checks the count. This factory only fixes that count at three and passes the arguments in
 * order to the item's constructor.
 */
using DorraVex.Core.Formula.Converter.Interfaces;
using DorraVex.Core.Formula.Models;
using DorraVex.Core.Formula.Models.Functions.Dates;

namespace DorraVex.Core.Formula.Converter.Function.Date
{
	/// <summary>
	/// The class needed to create an instance of a mathematical formula component<see cref="DateAddFunctionFormulaItem"/>.
	/// </summary>
	internal class DateAddFunctionFormulaItemFactory : BaseFunctionFormulaItemFactory<DateAddFunctionFormulaItem>
	{
		#region .ctor

		public DateAddFunctionFormulaItemFactory(IFormulaItemFactoryMediator formulaItemFactoryMediator)
			: base(formulaItemFactoryMediator) {
		}
		#endregion

		#region Properties: Protected

		protected override int ArgumentsCount {
			get {
				return 3;
			}
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Indexing is safe because the base class has already required exactly three arguments,
		/// kept in their JSON array order.
		/// </summary>
		protected override DateAddFunctionFormulaItem InternalCreateFormulaItem(FormulaItem[] arguments) {
			return new DateAddFunctionFormulaItem(arguments[0], arguments[1], arguments[2]);
		}

		#endregion
	}
}
