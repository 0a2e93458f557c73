/*
 * Turns a JSON function node into a typed function formula item. It reads the node's "Arguments"
 * collection and asks the mediator to build each element, which may itself be a nested function,
 * operand or operator. It then requires the count to equal the subclass's ArgumentsCount and hands
 * the array to the subclass's InternalCreateFormulaItem.
 */
using DorraVex.Core.Formula.Converter.Interfaces;
using DorraVex.Core.Formula.Exceptions;
using DorraVex.Core.Formula.Models;
using DorraVex.Core.Formula.Models.Functions;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace DorraVex.Core.Formula.Converter.Function
{
	/// <summary>
	/// The class needed to create function instances by class <see cref="FunctionFormulaItemFactory"/>
	/// When creating all classes that are derived from a class <see cref="BaseFunctionFormulaItemFactory{TFunctionFormula}"/>.
	/// </summary>
	internal abstract class BaseFunctionFormulaItemFactory<TFunctionFormula>
		: BaseFormulaItemFactory<TFunctionFormula> where TFunctionFormula : FunctionFormulaItem {

		#region Methods: Abstract

		/// <summary>
		/// Receives arguments already checked to number exactly ArgumentsCount, so implementations
		/// may index them directly.
		/// </summary>
		protected abstract TFunctionFormula InternalCreateFormulaItem(FormulaItem[] arguments);

		#endregion

		#region .ctor

		protected BaseFunctionFormulaItemFactory(IFormulaItemFactoryMediator formulaItemFactoryMediator)
			: base(formulaItemFactoryMediator) {
		}

		#endregion

		#region Properties: Protected

		/// <summary>
		/// Defaults to zero, so a subclass that does not override this accepts only an empty
		/// Arguments collection.
		/// </summary>
		protected virtual int ArgumentsCount {
			get {
				return 0;
			}
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Requires an exact match: with ArgumentsCount 3, both two and four arguments throw
		/// FormulaDeserializeException.
		/// </summary>
		private void ValidateCountArguments(List<FormulaItem> result) {
			if (result.Count == ArgumentsCount){
				return;
			}
			throw new FormulaDeserializeException(
				$"The function {typeof(TFunctionFormula).Name} must contain {ArgumentsCount} arguments");
		}

		private FormulaItem[] GetArguments(JObject jsonObject) {
			var collection = GetPropertyValue(jsonObject, "Arguments");
			var result = new List<FormulaItem>();
			foreach (var arg in collection) {
				// Each element is cast to JObject, so a bare value in the array throws
				// InvalidCastException rather than a deserialize error.
				var formula = FormulaItemFactoryMediator.Create<FormulaItem>((JObject)arg);
				result.Add(formula);
			}
			// The count is checked only after every argument is built, so a failure inside a
			// nested argument surfaces before a count mismatch.
			ValidateCountArguments(result);
			return result.ToArray();
		}

		#endregion

		#region Methods: Public

		public override TFunctionFormula CreateFormulaItem(JObject jsonObject) {
			var arguments = GetArguments(jsonObject);
			return InternalCreateFormulaItem(arguments);
		}

		#endregion
	}
}
