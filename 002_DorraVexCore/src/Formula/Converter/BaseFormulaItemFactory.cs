/*
 * Shared base for the factories that turn a Newtonsoft JObject into formula items. Subclasses
 * implement CreateFormulaItem and use the protected helpers to read properties. Names are matched
 * ignoring case, and a missing property throws. Nested objects go back through the mediator, so a
 * whole expression tree is built recursively.
 */
using System;
using System.Linq;
using DorraVex.Core.Formula.Converter.Interfaces;
using DorraVex.Core.Formula.Models;
using Newtonsoft.Json.Linq;

namespace DorraVex.Core.Formula.Converter {

	#region Class: BaseFormulaItemFactory

	internal abstract class BaseFormulaItemFactory<TFormulaItem> : IFormulaItemFactory<TFormulaItem>
		where TFormulaItem : FormulaItem {

		#region Constructors: Protected

		protected BaseFormulaItemFactory(IFormulaItemFactoryMediator formulaItemFactoryMediator) {
			FormulaItemFactoryMediator = formulaItemFactoryMediator;
		}

		public abstract TFormulaItem CreateFormulaItem(JObject jsonObject);

		#endregion

		#region Properties: Protected

		protected IFormulaItemFactoryMediator FormulaItemFactoryMediator { get; }

		#endregion

		#region Methods: Protected

		protected TEnum GetEnumPropertyValue<TEnum>(JObject jsonObject, string propertyName)
			where TEnum : struct {
			string enumValue = GetStringPropertyValue(jsonObject, propertyName);
			return ToEnum<TEnum>(enumValue);
		}

		/// <summary>
		/// Accepts a number or a member name. "2" maps to the member whose value is 2 if one is
		/// defined, and "operand" matches "Operand" ignoring case. Anything else throws
		/// NotSupportedException.
		/// </summary>
		protected TEnum ToEnum<TEnum>(string enumValue) where TEnum : struct {
			if (int.TryParse(enumValue, out int iEnumValue) && Enum.IsDefined(typeof(TEnum), iEnumValue)) {
				return (TEnum)Enum.Parse(typeof(TEnum), enumValue, true);
			}	
			if (Enum.GetNames(typeof(TEnum)).Contains(enumValue, StringComparer.OrdinalIgnoreCase)) {
				return (TEnum) Enum.Parse(typeof(TEnum), enumValue, true);
			}
			throw new NotSupportedException($"The item '{enumValue}' has not been specified in '{typeof(TEnum)}'");
		}

		/// <summary>
		/// The nested object is built by the mediator's FormulaItem factory, so its own "Type"
		/// property decides what kind of item it becomes.
		/// </summary>
		protected FormulaItem GetFormulaItemPropertyValue(JObject jsonObject, string propertyName) {
			var propertyValue = GetPropertyValue(jsonObject, propertyName);
			var propertyValueObject = propertyValue as JObject;
			return FormulaItemFactoryMediator.Create<FormulaItem>(propertyValueObject);
		}

		/// <summary>
		/// An absent property throws ArgumentNullException naming it, so required fields fail at
		/// once instead of yielding null.
		/// </summary>
		protected JToken GetPropertyValue(JObject jsonObject, string propertyName) {
			var value = jsonObject.Property(propertyName, StringComparison.OrdinalIgnoreCase)?.Value;
			if (value == null) {
				throw new ArgumentNullException(nameof(value), $"The '{propertyName}' is null.");
			}
			return value;
		}

		/// <summary>
		/// JToken.ToString gives a string value without quotes and a number as its digits, which is
		/// why ToEnum can accept both forms.
		/// </summary>
		protected string GetStringPropertyValue(JObject jsonObject, string propertyName) {
			return GetPropertyValue(jsonObject, propertyName).ToString();
		}

		#endregion
	}

	#endregion

}
