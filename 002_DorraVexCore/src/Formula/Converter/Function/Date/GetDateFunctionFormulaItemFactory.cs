/*
 * Builds a GetDate function item, which takes no inputs. The base class still reads the node's
 * Arguments collection and rejects it unless it is empty.
 */
using DorraVex.Core.Formula.Converter.Interfaces;
using DorraVex.Core.Formula.Models;
using DorraVex.Core.Formula.Models.Functions.Dates;

namespace DorraVex.Core.Formula.Converter.Function.Date
{
	/// <summary>
	/// The class needed to create an instance of a mathematical formula component<see cref="GetDateFunctionFormulaItem"/>.
	/// </summary>
	internal class GetDateFunctionFormulaItemFactory : BaseFunctionFormulaItemFactory<GetDateFunctionFormulaItem>
	{
		#region .ctor

		public GetDateFunctionFormulaItemFactory(IFormulaItemFactoryMediator formulaItemFactoryMediator)
			: base(formulaItemFactoryMediator) {
		}

		#endregion

		#region Properties: Protected

		/// <summary>
		/// Zero means any non-empty Arguments collection throws FormulaDeserializeException.
		/// </summary>
		protected override int ArgumentsCount {
			get {
				return 0;
			}
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// The argument array is ignored; at this point it is always empty.
		/// </summary>
		protected override GetDateFunctionFormulaItem InternalCreateFormulaItem(FormulaItem[] arguments) {
			return new GetDateFunctionFormulaItem();
		}

		#endregion
	}
}
