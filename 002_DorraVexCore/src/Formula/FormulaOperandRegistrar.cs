/*
 * Walks the whole formula tree depth-first, left before right, and passes each operand leaf to the
 * accumulation provider through AddOperand. Every occurrence is passed, so an operand used twice
 * is added twice, and handling duplicates is left to the provider. The walk accepts any unary or
 * binary operator, not just parentheses and arithmetic. It also descends into all three arguments
 * of DateAdd and DateDiff.
 */
namespace DorraVex.Core.Formula
{
	using System;
	using DorraVex.Core.Formula.DataProviders.Interfaces;
	using DorraVex.Core.Formula.Models;
	using DorraVex.Core.Formula.Models.Functions;
	using DorraVex.Core.Formula.Models.Functions.Dates;
	using DorraVex.Core.Formula.Models.Operands;
	using DorraVex.Core.Formula.Models.Operators;

	/// <summary>
	/// Класс отвечает за регистрацию колонок в профайдер для дальнейших расчетов. Для этого он должен обойти
	/// всю формулу.
	/// </summary>
	internal class FormulaOperandRegistrar
	{

		#region Fields : Private

		/// <summary>
		/// Формула.
		/// </summary>
		private readonly FormulaItem _formula;

		/// <summary>
		/// Провайдер данных.
		/// </summary>
		private readonly IAccumulationDataProvider<OperandFormulaItem> _dataProvider;

		#endregion

		#region Constructors : Public

		/// <summary>
		/// Конструктор класса <see cref="FormulaOperandRegistrar"/>.
		/// </summary>
		/// <param name="formula">Формула.</param>
		/// <param name="dataProvider">Провайдер данных.</param>
		public FormulaOperandRegistrar(FormulaItem formula, IAccumulationDataProvider<OperandFormulaItem> dataProvider) {
			_formula = formula;
			_dataProvider = dataProvider;
		}

		#endregion

		#region Methods : Private

		/// <summary>
		/// Any other node kind throws NotSupportedException partway through, after earlier operands
		/// have already been added.
		/// </summary>
		private void Visit(FormulaItem item) {
			switch (item) {
				case OperandFormulaItem operand:
					Visit(operand);
					return;
				case UnaryOperatorFormulaItem unaryOperator:
					Visit(unaryOperator);
					return;
				case BinaryOperatorFormulaItem binaryOperator:
					Visit(binaryOperator);
					return;
				case FunctionFormulaItem function:
					Visit(function);
					return;
				default:
					throw new NotSupportedException();
			}
		}

		private void Visit(OperandFormulaItem operand) {
			_dataProvider.AddOperand(operand);
		}

		private void Visit(UnaryOperatorFormulaItem operation) {
			Visit(operation.Expression);
		}

		private void Visit(BinaryOperatorFormulaItem operation) {
			Visit(operation.LeftExpression);
			Visit(operation.RightExpression);
		}

		private void Visit(FunctionFormulaItem function) {
			switch (function) {
				case DateAddFunctionFormulaItem dateAdd:
					Visit(dateAdd.Date);
					Visit(dateAdd.Operand);
					// The date part argument is visited too, so an operand holding an abbreviation
					// such as "D" is registered like any other.
					Visit(dateAdd.DatePart);
					break;
				case DateDiffFunctionFormulaItem dateDiff:
					Visit(dateDiff.StartDate);
					Visit(dateDiff.EndDate);
					Visit(dateDiff.DatePart);
					break;
				// GetDate has no arguments, and its value comes from a system value when
				// interpreted, so it contributes no operands.
				case GetDateFunctionFormulaItem _:
					break; // Игнорируем данную формулу
				default:
					throw new NotSupportedException();
			}
		}

		#endregion

		#region Methods Public

		/// <summary>
		/// Регистрирует колонки в профайдер для дальнейших расчетов.
		/// </summary>
		public void RegisterOperands() {
			// Each call walks from the root again, so calling this twice adds every operand a
			// second time.
			Visit(_formula);
		}

		#endregion
	}
}
