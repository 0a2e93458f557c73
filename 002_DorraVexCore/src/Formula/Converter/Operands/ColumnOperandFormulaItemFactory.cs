using DorraVex.Common;
using DorraVex.Core.Formula.Converter.Interfaces;
using DorraVex.Core.Formula.Models.Operands;
using Newtonsoft.Json.Linq;

namespace DorraVex.Core.Formula.Converter.Operands
{
	/// <summary>
	/// The method that creates and contructs the instance of the class <see cref="ColumnOperandFormulaItem"/>
	/// via the JSON object.
	/// </summary>
	internal class ColumnOperandFormulaItemFactory : BaseFormulaItemFactory<ColumnOperandFormulaItem>
	{
		#region .ctor

		public ColumnOperandFormulaItemFactory(IFormulaItemFactoryMediator formulaItemFactoryMediator)
			: base(formulaItemFactoryMediator) {
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// The column path is passed on as the raw string from "ColumnPath"; it is not checked
		/// here.
		/// </summary>
		public override ColumnOperandFormulaItem CreateFormulaItem(JObject jsonObject) {
			var columnPath = "ColumnPath";
			return new ColumnOperandFormulaItem(GetStringPropertyValue(jsonObject, columnPath));
		}

		#endregion
	}
}
