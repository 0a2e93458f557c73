/*
 * Registry that maps each formula item type to its factory and routes creation requests to it.
 * Factories reach one another through this single instance.
 */
using System;
using System.Collections.Generic;
using DorraVex.Core.Formula.Converter.Interfaces;
using DorraVex.Core.Formula.Models;
using Newtonsoft.Json.Linq;

namespace DorraVex.Core.Formula.Converter {
	#region Class: FormulaItemFactoryMediator

	internal class FormulaItemFactoryMediator : IFormulaItemFactoryMediator {

		public FormulaItemFactoryMediator() {
			Factories = new Dictionary<Type, IFormulaItemFactory<FormulaItem>>();
		}

		#region Properties: Protected

		protected virtual IDictionary<Type, IFormulaItemFactory<FormulaItem>> Factories { get; }
		#endregion

		#region Methods: Public

		public TFormulaItem Create<TFormulaItem>(JObject jsonObject) where TFormulaItem : FormulaItem {
			var type = typeof(TFormulaItem);
			// Lookup uses the exact type argument, with no fallback to base types, so Create<X>
			// works only if a factory was registered for X itself.
			if (Factories.TryGetValue(type, out var factory)) {
				return (TFormulaItem) factory.CreateFormulaItem(jsonObject);
			}
			throw new NotSupportedException($"Factory for the '{type.Name}' type is not supported.");
		}

		public void RegisterFactory<TFormulaItem>(IFormulaItemFactory<TFormulaItem> formulaItemFactory) where TFormulaItem : FormulaItem {
			// Dictionary.Add throws on a second registration for the same type.
			Factories.Add(typeof(TFormulaItem), (IFormulaItemFactory<FormulaItem>) formulaItemFactory);
		}

		#endregion
	}

	#endregion

}
