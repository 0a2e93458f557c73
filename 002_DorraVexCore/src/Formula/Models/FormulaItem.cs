namespace DorraVex.Core.Formula.Models
{
	using System;
	using DorraVex.Core.Formula.Models.Functions;
	using DorraVex.Core.Formula.Models.Operands;

	/// <summary>
	/// Формула.
	/// </summary>
	public abstract class FormulaItem
	{

		#region Properties : Public

		/// <summary>
		/// Тип формулы.
		/// </summary>
		public FormulaItemType Type { get; }

		#endregion

		#region Constructors : Protected

		/// <summary>
		/// Конструктор класса <see cref="FormulaItem"/>.
		/// </summary>
		/// <param name="type">Тип формулы.</param>
		protected FormulaItem(FormulaItemType type) {
			// The type is fixed at construction. Operator, operand and function bases pass their
			// own kind.
			Type = type;
		}

		#endregion
	}
}
