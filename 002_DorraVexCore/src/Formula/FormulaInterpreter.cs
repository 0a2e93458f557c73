/*
 * Evaluates a formula tree to one value by visiting it recursively. Operand leaves come from the
 * data provider and parentheses pass their inner value through. Arithmetic yields a decimal,
 * DateAdd and GetDate yield a DateTime, and DateDiff yields a long. Typed helpers evaluate a
 * subtree and coerce the result, throwing FormulaOperandConversionException with EmptyValueError
 * for null and TypeMismatchError for unusable values. Overflow and range failures in arithmetic
 * and DateAdd are rethrown as FormulaCalculationException, carrying the whole formula and the
 * failing subexpression. Unknown node or function kinds throw NotSupportedException.
 */
namespace DorraVex.Core.Formula
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Factories;
	using DorraVex.Core.Formula.DataProviders.Interfaces;
	using DorraVex.Core.Formula.Exceptions;
	using DorraVex.Core.Formula.Models;
	using DorraVex.Core.Formula.Models.Functions;
	using DorraVex.Core.Formula.Models.Functions.Dates;
	using DorraVex.Core.Formula.Models.Operands;
	using DorraVex.Core.Formula.Models.Operators;
	using DorraVex.Common;

	/// <summary>
	/// Формульный интерпретатор.
	/// </summary>
	internal class FormulaInterpreter
	{

		#region Fields : Private

		/// <summary>
		/// Провайдер данных.
		/// </summary>
		private readonly IDataProvider<OperandFormulaItem> _dataProvider;

		/// <summary>
		/// Пользовательское соединение.
		/// </summary>
		private readonly UserConnection _userConnection;

		/// <summary>
		/// Формула.
		/// </summary>
		private readonly FormulaItem _formula;

		/// <summary>
		/// Соответствие аббревиатуры DatePart и самого DatePart.
		/// </summary>
		private readonly Dictionary<string, DatePart> _datePartAbbreviationMap = new Dictionary<string, DatePart>() {
			{ "Y", DatePart.Year },
			{ "Q", DatePart.Quarter },
			{ "M", DatePart.Month },
			{ "W", DatePart.Week },
			{ "D", DatePart.Day },
			{ "H", DatePart.Hour },
			{ "Mi", DatePart.Minute },
			{ "S", DatePart.Second }
		};

		#endregion

		#region Constructors : Public

		/// <summary>
		/// Конструктор класса <see cref="FormulaInterpreter"/>.
		/// </summary>
		/// <param name="userConnection">Соединение с БД.</param>
		/// <param name="formula">Формула.</param>
		/// <param name="dataProvider">Провайдер данных.</param>
		public FormulaInterpreter(UserConnection userConnection, FormulaItem formula, IDataProvider<OperandFormulaItem> dataProvider) {
			_formula = formula;
			_dataProvider = dataProvider;
			_userConnection = userConnection;
		}

		#endregion

		#region Methods : Private

		/// <summary>
		/// A null result is reported as an empty value instead of being converted, because
		/// Convert.ToDecimal would turn null into zero.
		/// </summary>
		private decimal GetDecimalValue(FormulaItem decimalFormulaItem) {
			object obj = Visit(decimalFormulaItem);
			switch (obj) {
				case null:
					throw new FormulaOperandConversionException(
						FormulaOperandConversionErrorKind.EmptyValueError, _formula, decimalFormulaItem);
				// Booleans are rejected before conversion, because Convert.ToDecimal would
				// otherwise turn true into 1 and false into 0.
				case bool _:
					throw new FormulaOperandConversionException(
						FormulaOperandConversionErrorKind.TypeMismatchError, _formula, decimalFormulaItem);
			}

			try {
				// A fixed dot separator makes string values parse the same under any current
				// culture, so "12.5" becomes 12.5.
				NumberFormatInfo nfi = new NumberFormatInfo {
					NumberDecimalSeparator = ".",
					NumberGroupSeparator = string.Empty
				};
				return Convert.ToDecimal(obj, nfi);
			} catch {
				// Any conversion failure, such as a non-numeric string, is reported as a type
				// mismatch for this subexpression.
				throw new FormulaOperandConversionException(
					FormulaOperandConversionErrorKind.TypeMismatchError, _formula, decimalFormulaItem);
			}
		}

		/// <summary>
		/// Only a DateTime whose Kind is Unspecified is returned as is; Utc or Local values fall to
		/// the type-mismatch branch.
		/// </summary>
		private DateTime GetLocalDateTimeValueWithoutTimezone(FormulaItem dateTimeFormulaItem) {
			object obj = Visit(dateTimeFormulaItem);
			switch (obj) {
				case null:
					throw new FormulaOperandConversionException(
						FormulaOperandConversionErrorKind.EmptyValueError, _formula, dateTimeFormulaItem);
				case DateTime dateTime when dateTime.Kind == DateTimeKind.Unspecified:
					return dateTime;
				// A TimeSpan is read as a time of day on today's date, so 09:30 becomes today at
				// 09:30. Its Kind is reset to Unspecified to match the other dates.
				case TimeSpan timeSpan:
					return DateTime.SpecifyKind(DateTime.Today + timeSpan, DateTimeKind.Unspecified);
				default:
					throw new FormulaOperandConversionException(
						FormulaOperandConversionErrorKind.TypeMismatchError, _formula, dateTimeFormulaItem);
			}
		}

		private DatePart GetDatePartValue(FormulaItem datePartItem) {
			object obj = Visit(datePartItem);
			switch (obj) {
				case null:
					throw new FormulaOperandConversionException(
						FormulaOperandConversionErrorKind.EmptyValueError, _formula, datePartItem);
				// Abbreviations are matched with the dictionary's default case-sensitive comparer.
				// "Mi" means minutes and "M" means months, while "mi" or any non-string value is a
				// type mismatch.
				case string datePartString when _datePartAbbreviationMap.TryGetValue(datePartString, out DatePart datePart):
					return datePart;
				default:
					throw new FormulaOperandConversionException(
						FormulaOperandConversionErrorKind.TypeMismatchError, _formula, datePartItem);
			}
		}

		#endregion

		#region Methods : Private : Visit
		
		/// <summary>
		/// Among unary operators only parentheses can be evaluated, and among binary operators only
		/// arithmetic; any other node throws NotSupportedException.
		/// </summary>
		private object Visit(FormulaItem item) {
			switch (item) {
				case OperandFormulaItem operand:
					return Visit(operand);
				case ParenthesesOperatorFormulaItem parenthesesOperator:
					return Visit(parenthesesOperator);
				case ArithmeticOperatorFormulaItem arithmeticOperator:
					return Visit(arithmeticOperator);
				case FunctionFormulaItem function:
					return Visit(function);
				default:
					throw new NotSupportedException();
			}
		}

		private object Visit(OperandFormulaItem operand) {
			return _dataProvider.GetValue(operand);
		}

		private object Visit(ParenthesesOperatorFormulaItem operation) {
			return Visit(operation.Expression);
		}

		/// <summary>
		/// Arguments are evaluated in the order date, amount, date part, so the first failing
		/// argument decides which conversion error is reported.
		/// </summary>
		private DateTime Visit(DateAddFunctionFormulaItem function) {
			DateTime date = GetLocalDateTimeValueWithoutTimezone(function.Date);
			decimal operand = GetDecimalValue(function.Operand);
			DatePart datePart = GetDatePartValue(function.DatePart);
			try {
				switch (datePart) {
					case DatePart.Year:
						// Year and month amounts are truncated to int, so 2.9 adds two years. An
						// amount outside the int range throws OverflowException from the cast.
						return date.AddYears((int)operand);
					case DatePart.Quarter:
						// The quarter product is checked, so a huge count overflows instead of
						// wrapping; 2 quarters adds 6 months.
						return date.AddMonths(checked((int)operand * 3));
					case DatePart.Month:
						return date.AddMonths((int)operand);
					case DatePart.Week:
						// Week and smaller units keep fractions, so 1.5 weeks adds 10.5 days.
						return date.AddDays(7 * (double)operand);
					case DatePart.Day:
						return date.AddDays((double)operand);
					case DatePart.Hour:
						return date.AddHours((double)operand);
					case DatePart.Minute:
						return date.AddMinutes((double)operand);
					case DatePart.Second:
						return date.AddSeconds((double)operand);
					default:
						throw new NotSupportedException();
				}
			} catch (Exception e) when(e is ArgumentOutOfRangeException || e is OverflowException) {
				// Results outside the DateTime range and overflowing casts are rethrown with the
				// formula and this function node. The NotSupportedException for an unknown part is
				// not caught.
				throw new FormulaCalculationException(e, _formula, function);
			}
		}

		/// <summary>
		/// The current date and time come from the "CurrentDateTime" system value, not from the
		/// data provider. The value is marked Unspecified so it passes the date helpers' kind check
		/// when nested inside DateAdd or DateDiff.
		/// </summary>
		private DateTime Visit(GetDateFunctionFormulaItem function) {
			DateTime result = DateTime.SpecifyKind( (DateTime) _userConnection.SystemValueManager
				.GetInstanceByName("CurrentDateTime").GetValue(_userConnection), DateTimeKind.Unspecified);
			return result;
		}

		private long Visit(DateDiffFunctionFormulaItem function) {
			DateTime startDate = GetLocalDateTimeValueWithoutTimezone(function.StartDate);
			DateTime endDate = GetLocalDateTimeValueWithoutTimezone(function.EndDate);
			DatePart datePart = GetDatePartValue(function.DatePart);
			TimeSpan timeSpanDiff = endDate - startDate;
			switch (datePart) {
				case DatePart.Year:
					// Year, quarter and month differences count calendar boundaries crossed and
					// ignore days, so 31 Dec 2020 to 1 Jan 2021 gives 1 year.
					return endDate.Year - startDate.Year;
				case DatePart.Quarter:
					return 4 * (endDate.Year - startDate.Year) +
						(DateTimeUtilities.GetQuarter(endDate) - DateTimeUtilities.GetQuarter(startDate));
				case DatePart.Month:
					// Example: November 2020 to February 2021 gives 12 * 1 + (2 - 11) = 3 months.
					return 12 * (endDate.Year - startDate.Year) + (endDate.Month - startDate.Month);
				case DatePart.Week:
					// Week and smaller units are truncated toward zero from the exact span: 10
					// days gives 1 week, and minus 10 days gives -1.
					return (long)(timeSpanDiff.TotalDays / 7);
				case DatePart.Day:
					return (long)timeSpanDiff.TotalDays;
				case DatePart.Hour:
					return (long)timeSpanDiff.TotalHours;
				case DatePart.Minute:
					return (long)timeSpanDiff.TotalMinutes;
				case DatePart.Second:
					return (long)timeSpanDiff.TotalSeconds;
				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Both sides are converted to decimal before the operator is looked at, so a null or
		/// non-numeric operand fails with a conversion error.
		/// </summary>
		private decimal Visit(ArithmeticOperatorFormulaItem operation) {
			decimal left = GetDecimalValue(operation.LeftExpression);
			decimal right = GetDecimalValue(operation.RightExpression);
			try {
				switch (operation.ArithmeticOperatorType) {
					case ArithmeticOperatorType.Addition:
						return left + right;
					case ArithmeticOperatorType.Subtraction:
						return left - right;
					case ArithmeticOperatorType.Multiplication:
						return left * right;
					case ArithmeticOperatorType.Division:
						return left / right;
					default:
						throw new NotSupportedException();
				}
			} catch (Exception e) when(e is DivideByZeroException || e is OverflowException) {
				// Division by zero and decimal overflow are rethrown with both operand values, so
				// 5 / 0 reports leftResult 5 and rightResult 0.
				throw new FormulaCalculationException(e, _formula, operation, left, right);
			}
		}

		private object Visit(FunctionFormulaItem function) {
			switch (function) {
				case DateAddFunctionFormulaItem dateAdd:
					return Visit(dateAdd);
				case DateDiffFunctionFormulaItem dateDiff:
					return Visit(dateDiff);
				case GetDateFunctionFormulaItem getDate:
					return Visit(getDate); 
				default:
					throw new NotSupportedException();
			}
		}

		#endregion

		#region Methods : Public

		/// <summary>
		/// Вычисляет формулу.
		/// </summary>
		/// <exception cref="FormulaCalculationException"></exception>
		public object Interpret() {
			// The result is a boxed decimal, DateTime or long, or whatever the provider returns
			// when the root is a bare operand.
			return Visit(_formula);
		}

		#endregion
	}
}
