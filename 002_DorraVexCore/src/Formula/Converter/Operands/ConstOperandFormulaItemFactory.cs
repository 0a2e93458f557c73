using DorraVex.Core.Formula.Converter.Interfaces;
using DorraVex.Core.Formula.Models.Operands;
using Newtonsoft.Json.Linq;

namespace DorraVex.Core.Formula.Converter.Operands
{
	/// <summary>
	/// The method that creates and contructs the instance of the class <see cref="ConstOperandFormulaItem"/>
	/// via the JSON object.
	/// </summary>
	internal class ConstOperandFormulaItemFactory : BaseFormulaItemFactory<ConstOperandFormulaItem>
	{
		#region .ctor

		public ConstOperandFormulaItemFactory(IFormulaItemFactoryMediator formulaItemFactoryMediator)
			: base(formulaItemFactoryMediator) {
		}

		#endregion

		#region Methods: Public

		public override ConstOperandFormulaItem CreateFormulaItem(JObject jsonObject) {
			// The cast requires "Value" to be a JSON primitive; an object or array value throws
			// InvalidCastException.
			object value = ((JValue)GetPropertyValue(jsonObject, "Value")).Value;
			return new ConstOperandFormulaItem(value);
		}

		#endregion
	}
}
