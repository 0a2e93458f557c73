/*
 * Turns a JSON formula string into a FormulaItem tree. The constructor registers one factory per
 * supported item type with the mediator. Deserialize then asks the mediator for a FormulaItem,
 * which starts at the type-switching factory and recurses into nested operands, operators and
 * functions.
 */
using System;
using DorraVex.Core.DI;
using DorraVex.Core.Formula.Converter.Interfaces;
using DorraVex.Core.Formula.Exceptions;
using DorraVex.Core.Formula.Models;
using DorraVex.Core.Formula.Models.Functions;
using DorraVex.Core.Formula.Models.Functions.Dates;
using DorraVex.Core.Formula.Models.Operands;
using DorraVex.Core.Formula.Models.Operators;
using Newtonsoft.Json.Linq;

namespace DorraVex.Core.Formula.Converter {
	#region Class: FormulaItemConverter

	internal class FormulaItemConverter {

		#region Fields: Private

		private readonly IFormulaItemFactoryMediator _mediator;

		#endregion

		#region Constructors: Internal

		/// <summary>
		/// The mediator must not already hold any of these types, because registration uses
		/// Dictionary.Add and a duplicate key throws ArgumentException.
		/// </summary>
		internal FormulaItemConverter(IFormulaItemFactoryMediator mediator) {
			_mediator = mediator;
			InitializeFactories();
		}

		/// <summary>
		/// The parameterless constructor takes the mediator from CoreApiContainer, so the
		/// registrations land on whatever instance the container returns.
		/// </summary>
		public FormulaItemConverter() : this(CoreApiContainer.Resolve<IFormulaItemFactoryMediator>()) {
		}

		#endregion

		#region Methods: Private

		private void InitializeFactories() {
			_mediator.RegisterFactory(
				CoreApiContainer.Resolve<IFormulaItemFactory<FormulaItem>>());
			_mediator.RegisterFactory(
				CoreApiContainer.Resolve<IFormulaItemFactory<OperandFormulaItem>>());
			_mediator.RegisterFactory(
				CoreApiContainer.Resolve<IFormulaItemFactory<ColumnOperandFormulaItem>>());
			_mediator.RegisterFactory(
				CoreApiContainer.Resolve<IFormulaItemFactory<ConstOperandFormulaItem>>());
			_mediator.RegisterFactory(
				CoreApiContainer.Resolve<IFormulaItemFactory<OperatorFormulaItem>>());
			_mediator.RegisterFactory(
				CoreApiContainer.Resolve<IFormulaItemFactory<ParenthesesOperatorFormulaItem>>());
			_mediator.RegisterFactory(
				CoreApiContainer.Resolve<IFormulaItemFactory<ArithmeticOperatorFormulaItem>>());
			_mediator.RegisterFactory(
				CoreApiContainer.Resolve<IFormulaItemFactory<FunctionFormulaItem>>());
			_mediator.RegisterFactory(
				CoreApiContainer.Resolve<IFormulaItemFactory<DateAddFunctionFormulaItem>>());
			_mediator.RegisterFactory(
				CoreApiContainer.Resolve<IFormulaItemFactory<DateDiffFunctionFormulaItem>>());
			_mediator.RegisterFactory(
				CoreApiContainer.Resolve<IFormulaItemFactory<GetDateFunctionFormulaItem>>());
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// JObject.Parse sits outside the try, so malformed JSON surfaces as Newtonsoft's own parse
		/// exception. Only failures while building items are wrapped in
		/// FormulaDeserializeException, together with the original formula text.
		/// </summary>
		public FormulaItem Deserialize(string formula) {
			var jsonObject = JObject.Parse(formula);
			try {
				return _mediator.Create<FormulaItem>(jsonObject);
			} catch (Exception exception) {
				throw new FormulaDeserializeException(formula, exception);
			}
		}

		#endregion
	}

	#endregion

}
