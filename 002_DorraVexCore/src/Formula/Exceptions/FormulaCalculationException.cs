namespace DorraVex.Core.Formula.Exceptions
{
	using System;
	using DorraVex.Core.Formula.Models;
	using FormulaItem = DorraVex.Core.Formula.Models.FormulaItem;

	/// <summary>
	/// Ошибка при вычислении значения формулы.
	/// </summary>
	public class FormulaCalculationException : ApplicationException
	{

		#region Constructors : Public

		/// <summary>
		/// Конструктор класса <see cref="FormulaCalculationException"/>.
		/// </summary>
		/// <param name="innerException">Ошибка.</param>
		/// <param name="formula">Формула.</param>
		/// <param name="expression">Выражение внутри формулы.</param>
		public FormulaCalculationException(Exception innerException, FormulaItem formula, FormulaItem expression)
			: base(GetErrorText(innerException.Message, formula, expression), innerException) { }

		/// <summary>
		/// Конструктор класса <see cref="FormulaCalculationException"/>.
		/// </summary>
		/// <param name="innerException">Ошибка.</param>
		/// <param name="formula">Формула.</param>
		/// <param name="expression">Выражение внутри формулы.</param>
		/// <param name="leftResult">Результат обработки левого операнда.</param>
		/// <param name="rightResult">Результат обработки правого операнда.</param>
		public FormulaCalculationException(Exception innerException, FormulaItem formula, FormulaItem expression, decimal leftResult, decimal rightResult)
			: base(GetErrorText(innerException.Message, formula, expression, leftResult, rightResult), innerException) { }

		#endregion

		#region Methods : Private

		/// <summary>
		/// Adds the operand values so the message shows what was divided or overflowed, e.g.
		/// leftResult = 5, rightResult = 0.
		/// </summary>
		private static string GetErrorText(string message, FormulaItem formula, FormulaItem expression, decimal leftResult, decimal rightResult) {
			return message + Environment.NewLine +
				$"in formula = {formula}{Environment.NewLine}" +
				$"in expression = {expression}" +
				$"leftResult = {leftResult}, rightResult = {rightResult}";
		}

		/// <summary>
		/// The message of the inner exception comes first, followed by the whole formula and the
		/// failing part.
		/// </summary>
		private static string GetErrorText(string message, FormulaItem formula, FormulaItem expression) {
			return message + Environment.NewLine +
				$"in formula = {formula}{Environment.NewLine}" +
				$"in expression = {expression}";
		}

		#endregion
	}
}
