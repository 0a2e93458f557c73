/*
 * Static factory methods build query function objects: aggregates, a windowed count, date parts,
 * date arithmetic, date differences, string functions, casts, null handling and named custom
 * functions. Most families come as overloads that take a bare column alias, a source alias plus a
 * column alias, a QueryColumnExpression, or an IQueryColumnExpressionConvertible. The string forms
 * only wrap the aliases in a column expression before reaching the same constructor as the
 * expression forms. No SQL text is produced here, and each call returns a new object with nothing
 * shared between calls.
 */
namespace DorraVex.Core.DB {
	using System.Linq;
	using DorraVex.Common;

	/// <summary>
	/// Every member is static and the class has no fields, so calls are independent and can be made
	/// in any order.
	/// </summary>
	public static class Func {

		/// <summary>
		/// Для каждого столбца, на который ссылается функция, возвращает количество строк,
		/// содержащихся в группе, которую определяет инструкция OVER().
		/// Значения NULL учитываются.
		/// </summary>
		/// <param name="columnExpression">выражение стобца к каторому применяется функция</param>
		public static WindowQueryFunction CountOver(QueryColumnExpression columnExpression) {
			// The Count aggregate is built first and then wrapped, so the window function reaches
			// the column through its inner aggregate. For example, CountOver("Id") yields a window
			// around Count of the Id column.
			var windowFunction = new WindowQueryFunction(new AggregationQueryFunction(AggregationTypeStrict.Count,
				columnExpression));
			return windowFunction;
		}

		/// <summary>
		/// Для каждого столбца, на который ссылается функция, возвращает количество строк,
		/// содержащихся в группе, которую определяет инструкция OVER().
		/// Значения NULL учитываются.
		/// </summary>
		/// <param name="sourceAlias">псевдоним источника (таблицы) к которой применяется функция</param>
		/// <param name="sourceColumnAlias">псевдоним столбца к которой применяется функция</param>
		public static WindowQueryFunction CountOver(string sourceAlias, string sourceColumnAlias) {
			// Both aliases go into one QueryColumnExpression, so the column is qualified by its
			// source, for example source "c" and column "Id". The result then takes the same path
			// as the expression overload above.
			return CountOver(new QueryColumnExpression(sourceAlias, sourceColumnAlias));
		}

		/// <summary>
		/// Для каждого столбца, на который ссылается функция, возвращает количество строк,
		/// содержащихся в группе, которую определяет инструкция OVER().
		/// Значения NULL учитываются.
		/// </summary>
		/// <param name="sourceColumnAlias">псевдоним столбца к которой применяется функция</param>
		public static WindowQueryFunction CountOver(string sourceColumnAlias) {
			// Only the column alias is given, with no source alias, before delegating to the
			// expression overload.
			return CountOver(new QueryColumnExpression(sourceColumnAlias));
		}

		/// <summary>
		/// Агрегатная функция возвращающая общее количество строк.
		/// </summary>
		/// <param name="sourceColumnAlias">псевдоним источника(таблицы) к которой применяется функция</param>
		public static AggregationQueryFunction Count(string sourceColumnAlias) {
			// Unlike CountOver, plain Count returns the AggregationQueryFunction itself, with no
			// WindowQueryFunction around it.
			return new AggregationQueryFunction(AggregationTypeStrict.Count, new QueryColumnExpression(sourceColumnAlias));
		}

		/// <summary>
		/// Агрегатная функция возвращающая общее количество строк.
		/// </summary>
		/// <param name="sourceAlias">псевдоним источника(таблицы) к которой применяется функция</param>
		/// <param name="sourceColumnAlias">полное имя столбца к которой применяется функция</param>
		public static AggregationQueryFunction Count(string sourceAlias, string sourceColumnAlias) {
			return new AggregationQueryFunction(AggregationTypeStrict.Count,
				new QueryColumnExpression(sourceAlias, sourceColumnAlias));
		}

		/// <summary>
		/// The expression overloads hand the caller's expression to the constructor as is, adding
		/// no alias wrapping.
		/// </summary>
		public static AggregationQueryFunction Count(QueryColumnExpression columnExpression) {
			return new AggregationQueryFunction(AggregationTypeStrict.Count, columnExpression);
		}

		/// <summary>
		/// No conversion is done here; the convertible value is passed straight to the
		/// AggregationQueryFunction constructor.
		/// </summary>
		public static AggregationQueryFunction Count(IQueryColumnExpressionConvertible expression) {
			return new AggregationQueryFunction(AggregationTypeStrict.Count, expression);
		}

		/// <summary>
		/// Агрегатная функция возвращающая сумму.
		/// </summary>
		/// <param name="sourceColumnAlias">псевдоним источника(таблицы) к которой применяется функция</param>
		public static AggregationQueryFunction Sum(string sourceColumnAlias) {
			// Sum follows the same four overloads as Count and differs only in the
			// AggregationTypeStrict.Sum value that selects the aggregate.
			return new AggregationQueryFunction(AggregationTypeStrict.Sum, new QueryColumnExpression(sourceColumnAlias));
		}

		/// <summary>
		/// Агрегатная функция возвращающая сумму.
		/// </summary>
		/// <param name="sourceAlias">псевдоним источника(таблицы) к которой применяется функция</param>
		/// <param name="sourceColumnAlias">полное имя столбца к которой применяется функция</param>
		public static AggregationQueryFunction Sum(string sourceAlias, string sourceColumnAlias) {
			// Two strings give a source-qualified column, as in the Count overload with the same
			// shape.
			return new AggregationQueryFunction(AggregationTypeStrict.Sum,
				new QueryColumnExpression(sourceAlias, sourceColumnAlias));
		}

		public static AggregationQueryFunction Sum(QueryColumnExpression columnExpression) {
			return new AggregationQueryFunction(AggregationTypeStrict.Sum, columnExpression);
		}

		public static AggregationQueryFunction Sum(IQueryColumnExpressionConvertible expression) {
			return new AggregationQueryFunction(AggregationTypeStrict.Sum, expression);
		}

		/// <summary>
		/// Агрегатная функция возвращающая среднее арифметическое.
		/// </summary>
		/// <param name="sourceColumnAlias">псевдоним источника(таблицы) к которой применяется функция</param>
		public static AggregationQueryFunction Avg(string sourceColumnAlias) {
			// Avg repeats the Count pattern; only the AggregationTypeStrict member differs.
			return new AggregationQueryFunction(AggregationTypeStrict.Avg, new QueryColumnExpression(sourceColumnAlias));
		}

		/// <summary>
		/// Агрегатная функция возвращающая среднее арифметическое.
		/// </summary>
		/// <param name="sourceAlias">псевдоним источника(таблицы) к которой применяется функция</param>
		/// <param name="sourceColumnAlias">полное имя столбца к которой применяется функция</param>
		public static AggregationQueryFunction Avg(string sourceAlias, string sourceColumnAlias) {
			return new AggregationQueryFunction(AggregationTypeStrict.Avg,
				new QueryColumnExpression(sourceAlias, sourceColumnAlias));
		}

		public static AggregationQueryFunction Avg(QueryColumnExpression columnExpression) {
			return new AggregationQueryFunction(AggregationTypeStrict.Avg, columnExpression);
		}

		public static AggregationQueryFunction Avg(IQueryColumnExpressionConvertible expression) {
			return new AggregationQueryFunction(AggregationTypeStrict.Avg, expression);
		}

		/// <summary>
		/// Агрегатная функция возвращающая минимальную величину в общем списке.
		/// </summary>
		/// <param name="sourceColumnAlias">псевдоним источника(таблицы) к которой применяется функция</param>
		public static AggregationQueryFunction Min(string sourceColumnAlias) {
			// Min repeats the same pattern with AggregationTypeStrict.Min.
			return new AggregationQueryFunction(AggregationTypeStrict.Min, new QueryColumnExpression(sourceColumnAlias));
		}

		/// <summary>
		/// Агрегатная функция возвращающая минимальную величину в общем списке.
		/// </summary>
		/// <param name="sourceAlias">псевдоним источника(таблицы) к которой применяется функция</param>
		/// <param name="sourceColumnAlias">псевдоним столбца к которой применяется функция</param>
		public static AggregationQueryFunction Min(string sourceAlias, string sourceColumnAlias) {
			return new AggregationQueryFunction(AggregationTypeStrict.Min,
				new QueryColumnExpression(sourceAlias, sourceColumnAlias));
		}

		public static AggregationQueryFunction Min(QueryColumnExpression columnExpression) {
			return new AggregationQueryFunction(AggregationTypeStrict.Min, columnExpression);
		}

		public static AggregationQueryFunction Min(IQueryColumnExpressionConvertible expression) {
			return new AggregationQueryFunction(AggregationTypeStrict.Min, expression);
		}

		/// <summary>
		/// Max mirrors Min: a bare alias becomes an unqualified QueryColumnExpression, and two
		/// strings become a source-qualified one.
		/// </summary>
		public static AggregationQueryFunction Max(string sourceColumnAlias) {
			return new AggregationQueryFunction(AggregationTypeStrict.Max, new QueryColumnExpression(sourceColumnAlias));
		}

		public static AggregationQueryFunction Max(string sourceAlias, string sourceColumnAlias) {
			return new AggregationQueryFunction(AggregationTypeStrict.Max,
				new QueryColumnExpression(sourceAlias, sourceColumnAlias));
		}

		public static AggregationQueryFunction Max(QueryColumnExpression columnExpression) {
			return new AggregationQueryFunction(AggregationTypeStrict.Max, columnExpression);
		}

		public static AggregationQueryFunction Max(IQueryColumnExpressionConvertible expression) {
			return new AggregationQueryFunction(AggregationTypeStrict.Max, expression);
		}

		/// <summary>
		/// Создает <see cref="IsNullQueryFunction"/> со значениями <paramref name="checkExpression"/> и <paramref name="replacementValue"/>.
		/// </summary>
		/// <param name="checkExpression">Выражение для проверки на null.</param>
		/// <param name="replacementValue">Замещающее значение, если выражения <paramref name="checkExpression"/> возвращает null.</param>
		public static IsNullQueryFunction IsNull(QueryColumnExpression checkExpression,
				QueryColumnExpression replacementValue) {
			// The replacement is typed as a column expression rather than an object, so a constant
			// has to be expressed as a column expression before it is passed.
			return new IsNullQueryFunction(checkExpression, replacementValue);
		}

		/// <summary>
		/// Создает <see cref="IsNullQueryFunction"/> со значениями <paramref name="checkExpression"/> и <paramref name="replacementValue"/>.
		/// </summary>
		/// <param name="checkExpression">Выражение для проверки на null.</param>
		/// <param name="replacementValue">Замещающее значение, если выражения <paramref name="checkExpression"/> возвращает null.</param>
		public static IsNullQueryFunction IsNull(IQueryColumnExpressionConvertible checkExpression,
				IQueryColumnExpressionConvertible replacementValue) {
			// Same as the overload above, for arguments typed by the convertible interface.
			return new IsNullQueryFunction(checkExpression, replacementValue);
		}

		/// <summary>
		/// Создает <see cref="CreateGuidQueryFunction"/>.
		/// </summary>
		public static CreateGuidQueryFunction CreateGuid() {
			return new CreateGuidQueryFunction();
		}

		/// <summary>
		/// Создает <see cref="CurrentDateTimeQueryFunction"/>.
		/// </summary>
		public static CurrentDateTimeQueryFunction CurrentDateTime() {
			// Like CreateGuid, this takes no arguments, references no column and returns a new
			// object on each call.
			return new CurrentDateTimeQueryFunction();
		}

		/// <summary>
		/// The collection overload passes a prepared collection. The two params overloads take
		/// loose arguments, such as Coalesce(a, b, c), and hand the array over in the order given,
		/// which matters because COALESCE yields its first non-null argument.
		/// </summary>
		public static CoalesceQueryFunction Coalesce(QueryColumnExpressionCollection expressions) {
			return new CoalesceQueryFunction(expressions);
		}

		public static CoalesceQueryFunction Coalesce(params QueryColumnExpression[] expressions) {
			return new CoalesceQueryFunction(expressions);
		}

		public static CoalesceQueryFunction Coalesce(params IQueryColumnExpressionConvertible[] expressions) {
			return new CoalesceQueryFunction(expressions);
		}

		/// <summary>
		/// The interval picks which date component is extracted; the string overloads only build
		/// the column expression and pass the interval on.
		/// </summary>
		public static DatePartQueryFunction DatePart(DatePartQueryFunctionInterval interval, string sourceColumnAlias) {
			return new DatePartQueryFunction(interval, new QueryColumnExpression(sourceColumnAlias));
		}

		public static DatePartQueryFunction DatePart(DatePartQueryFunctionInterval interval, string sourceAlias,
			string sourceColumnAlias) {
			return new DatePartQueryFunction(interval, new QueryColumnExpression(sourceAlias, sourceColumnAlias));
		}

		public static DatePartQueryFunction DatePart(DatePartQueryFunctionInterval interval,
			QueryColumnExpression expression) {
			// The other DatePart overloads end in the same constructor call made here.
			return new DatePartQueryFunction(interval, expression);
		}

		public static DatePartQueryFunction DatePart(DatePartQueryFunctionInterval interval,
				IQueryColumnExpressionConvertible expression) {
			return new DatePartQueryFunction(interval, expression);
		}

		/// <summary>
		/// The Day, Week, Month, Year, Hour, HourMinute and Weekday shortcuts fix the interval.
		/// Their string forms go through DatePart and their expression forms construct
		/// DatePartQueryFunction directly, which produces the same object.
		/// </summary>
		public static DatePartQueryFunction Day(string sourceColumnAlias) {
			return DatePart(DatePartQueryFunctionInterval.Day, sourceColumnAlias);
		}

		public static DatePartQueryFunction Day(string sourceAlias, string sourceColumnAlias) {
			return DatePart(DatePartQueryFunctionInterval.Day, sourceAlias, sourceColumnAlias);
		}

		public static DatePartQueryFunction Day(QueryColumnExpression expression) {
			return new DatePartQueryFunction(DatePartQueryFunctionInterval.Day, expression);
		}

		public static DatePartQueryFunction Day(IQueryColumnExpressionConvertible expression) {
			return new DatePartQueryFunction(DatePartQueryFunctionInterval.Day, expression);
		}

		/// <summary>
		/// Week passes DatePartQueryFunctionInterval.Week, a value separate from both Day and
		/// Weekday.
		/// </summary>
		public static DatePartQueryFunction Week(string sourceColumnAlias) {
			return DatePart(DatePartQueryFunctionInterval.Week, sourceColumnAlias);
		}

		public static DatePartQueryFunction Week(string sourceAlias, string sourceColumnAlias) {
			return DatePart(DatePartQueryFunctionInterval.Week, sourceAlias, sourceColumnAlias);
		}

		public static DatePartQueryFunction Week(QueryColumnExpression expression) {
			return new DatePartQueryFunction(DatePartQueryFunctionInterval.Week, expression);
		}

		public static DatePartQueryFunction Week(IQueryColumnExpressionConvertible expression) {
			return new DatePartQueryFunction(DatePartQueryFunctionInterval.Week, expression);
		}

		/// <summary>
		/// Month's IQueryColumnExpressionConvertible overload is declared further down, after the
		/// Weekday string overloads.
		/// </summary>
		public static DatePartQueryFunction Month(string sourceColumnAlias) {
			return DatePart(DatePartQueryFunctionInterval.Month, sourceColumnAlias);
		}

		public static DatePartQueryFunction Month(string sourceAlias, string sourceColumnAlias) {
			return DatePart(DatePartQueryFunctionInterval.Month, sourceAlias, sourceColumnAlias);
		}

		public static DatePartQueryFunction Month(QueryColumnExpression expression) {
			return new DatePartQueryFunction(DatePartQueryFunctionInterval.Month, expression);
		}

		/// <summary>
		/// Year's two expression overloads are also declared further down, beside Month's
		/// convertible overload.
		/// </summary>
		public static DatePartQueryFunction Year(string sourceColumnAlias) {
			return DatePart(DatePartQueryFunctionInterval.Year, sourceColumnAlias);
		}

		public static DatePartQueryFunction Year(string sourceAlias, string sourceColumnAlias) {
			return DatePart(DatePartQueryFunctionInterval.Year, sourceAlias, sourceColumnAlias);
		}

		public static DatePartQueryFunction Hour(string sourceColumnAlias) {
			return DatePart(DatePartQueryFunctionInterval.Hour, sourceColumnAlias);
		}

		public static DatePartQueryFunction Hour(string sourceAlias, string sourceColumnAlias) {
			return DatePart(DatePartQueryFunctionInterval.Hour, sourceAlias, sourceColumnAlias);
		}

		public static DatePartQueryFunction Hour(QueryColumnExpression expression) {
			return new DatePartQueryFunction(DatePartQueryFunctionInterval.Hour, expression);
		}

		public static DatePartQueryFunction Hour(IQueryColumnExpressionConvertible expression) {
			return new DatePartQueryFunction(DatePartQueryFunctionInterval.Hour, expression);
		}

		/// <summary>
		/// HourMinute is a single interval value, so it yields one DatePartQueryFunction rather
		/// than separate hour and minute parts.
		/// </summary>
		public static DatePartQueryFunction HourMinute(string sourceColumnAlias) {
			return DatePart(DatePartQueryFunctionInterval.HourMinute, sourceColumnAlias);
		}

		public static DatePartQueryFunction HourMinute(string sourceAlias, string sourceColumnAlias) {
			return DatePart(DatePartQueryFunctionInterval.HourMinute, sourceAlias, sourceColumnAlias);
		}

		public static DatePartQueryFunction HourMinute(QueryColumnExpression expression) {
			return new DatePartQueryFunction(DatePartQueryFunctionInterval.HourMinute, expression);
		}

		public static DatePartQueryFunction HourMinute(IQueryColumnExpressionConvertible expression) {
			return new DatePartQueryFunction(DatePartQueryFunctionInterval.HourMinute, expression);
		}

		/// <summary>
		/// Weekday's expression overloads follow at the end of the date-part group.
		/// </summary>
		public static DatePartQueryFunction Weekday(string sourceColumnAlias) {
			return DatePart(DatePartQueryFunctionInterval.Weekday, sourceColumnAlias);
		}

		public static DatePartQueryFunction Weekday(string sourceAlias, string sourceColumnAlias) {
			return DatePart(DatePartQueryFunctionInterval.Weekday, sourceAlias, sourceColumnAlias);
		}

		public static DatePartQueryFunction Month(IQueryColumnExpressionConvertible expression) {
			return new DatePartQueryFunction(DatePartQueryFunctionInterval.Month, expression);
		}

		public static DatePartQueryFunction Year(QueryColumnExpression expression) {
			return new DatePartQueryFunction(DatePartQueryFunctionInterval.Year, expression);
		}

		public static DatePartQueryFunction Year(IQueryColumnExpressionConvertible expression) {
			return new DatePartQueryFunction(DatePartQueryFunctionInterval.Year, expression);
		}

		public static DatePartQueryFunction Weekday(QueryColumnExpression expression) {
			return new DatePartQueryFunction(DatePartQueryFunctionInterval.Weekday, expression);
		}

		public static DatePartQueryFunction Weekday(IQueryColumnExpressionConvertible expression) {
			return new DatePartQueryFunction(DatePartQueryFunctionInterval.Weekday, expression);
		}

		/// <summary>
		/// Upper wraps one column expression; its three overloads follow the alias and expression
		/// patterns used above.
		/// </summary>
		public static UpperQueryFunction Upper(string sourceColumnAlias) {
			return new UpperQueryFunction(new QueryColumnExpression(sourceColumnAlias));
		}

		public static UpperQueryFunction Upper(string sourceAlias, string sourceColumnAlias) {
			return new UpperQueryFunction(new QueryColumnExpression(sourceAlias, sourceColumnAlias));
		}

		public static UpperQueryFunction Upper(QueryColumnExpression expression) {
			return new UpperQueryFunction(expression);
		}

		public static DateAddQueryFunction DateAdd(DatePartQueryFunctionInterval interval, int number,
			string sourceColumnAlias) {
			// The int amount is stored next to the interval and the column. For example,
			// DateAdd(DatePartQueryFunctionInterval.Day, 7, "StartDate") builds a function holding
			// Day, 7 and the StartDate column, with the sign of the amount passed on unchanged.
			return new DateAddQueryFunction(interval, number, new QueryColumnExpression(sourceColumnAlias));
		}

		public static DateAddQueryFunction DateAdd(DatePartQueryFunctionInterval interval, int number, string sourceAlias,
			string sourceColumnAlias) {
			return new DateAddQueryFunction(interval, number, new QueryColumnExpression(sourceAlias, sourceColumnAlias));
		}

		public static DateAddQueryFunction DateAdd(DatePartQueryFunctionInterval interval, int number,
			QueryColumnExpression expression) {
			return new DateAddQueryFunction(interval, number, expression);
		}

		public static DateAddQueryFunction DateAdd(DatePartQueryFunctionInterval interval, int number,
				IQueryColumnExpressionConvertible expression) {
			return new DateAddQueryFunction(interval, number, expression);
		}

		/// <summary>
		/// The DateAddX shortcuts fix the interval and construct DateAddQueryFunction directly
		/// rather than going through DateAdd; the object built is the same.
		/// </summary>
		public static DateAddQueryFunction DateAddDay(int number, string sourceColumnAlias) {
			return new DateAddQueryFunction(DatePartQueryFunctionInterval.Day, number,
				new QueryColumnExpression(sourceColumnAlias));
		}

		public static DateAddQueryFunction DateAddDay(int number, string sourceAlias, string sourceColumnAlias) {
			return new DateAddQueryFunction(DatePartQueryFunctionInterval.Day, number,
				new QueryColumnExpression(sourceAlias, sourceColumnAlias));
		}

		public static DateAddQueryFunction DateAddDay(int number, QueryColumnExpression expression) {
			return new DateAddQueryFunction(DatePartQueryFunctionInterval.Day, number, expression);
		}

		public static DateAddQueryFunction DateAddDay(int number, IQueryColumnExpressionConvertible expression) {
			return new DateAddQueryFunction(DatePartQueryFunctionInterval.Day, number, expression);
		}

		/// <summary>
		/// Here the amount is itself a query expression instead of an int, so it can come from
		/// another column or a calculation. Only the Day and Year shortcuts offer this form.
		/// </summary>
		public static DateAddQueryFunction DateAddDay(IQueryColumnExpressionConvertible numberExpression,
				IQueryColumnExpressionConvertible expression) {
			return new DateAddQueryFunction(DatePartQueryFunctionInterval.Day, numberExpression, expression);
		}

		/// <summary>
		/// Passes the Weekday interval, a separate value from Day; apart from that value, these
		/// overloads match the DateAddDay ones.
		/// </summary>
		public static DateAddQueryFunction DateAddWeekday(int number, string sourceColumnAlias) {
			return new DateAddQueryFunction(DatePartQueryFunctionInterval.Weekday, number,
				new QueryColumnExpression(sourceColumnAlias));
		}

		public static DateAddQueryFunction DateAddWeekday(int number, string sourceAlias, string sourceColumnAlias) {
			return new DateAddQueryFunction(DatePartQueryFunctionInterval.Weekday, number,
				new QueryColumnExpression(sourceAlias, sourceColumnAlias));
		}

		public static DateAddQueryFunction DateAddWeekday(int number, QueryColumnExpression expression) {
			return new DateAddQueryFunction(DatePartQueryFunctionInterval.Weekday, number, expression);
		}

		public static DateAddQueryFunction DateAddWeekday(int number,
				IQueryColumnExpressionConvertible expression) {
			return new DateAddQueryFunction(DatePartQueryFunctionInterval.Weekday, number, expression);
		}

		/// <summary>
		/// Week shortcuts take an int amount only.
		/// </summary>
		public static DateAddQueryFunction DateAddWeek(int number, string sourceColumnAlias) {
			return new DateAddQueryFunction(DatePartQueryFunctionInterval.Week, number,
				new QueryColumnExpression(sourceColumnAlias));
		}

		public static DateAddQueryFunction DateAddWeek(int number, string sourceAlias, string sourceColumnAlias) {
			return new DateAddQueryFunction(DatePartQueryFunctionInterval.Week, number,
				new QueryColumnExpression(sourceAlias, sourceColumnAlias));
		}

		public static DateAddQueryFunction DateAddWeek(int number, QueryColumnExpression expression) {
			return new DateAddQueryFunction(DatePartQueryFunctionInterval.Week, number, expression);
		}

		public static DateAddQueryFunction DateAddWeek(int number, IQueryColumnExpressionConvertible expression) {
			return new DateAddQueryFunction(DatePartQueryFunctionInterval.Week, number, expression);
		}

		/// <summary>
		/// Month shortcuts take an int amount only; there is no expression-amount overload for
		/// months.
		/// </summary>
		public static DateAddQueryFunction DateAddMonth(int number, string sourceColumnAlias) {
			return new DateAddQueryFunction(DatePartQueryFunctionInterval.Month, number,
				new QueryColumnExpression(sourceColumnAlias));
		}

		public static DateAddQueryFunction DateAddMonth(int number, string sourceAlias, string sourceColumnAlias) {
			return new DateAddQueryFunction(DatePartQueryFunctionInterval.Month, number,
				new QueryColumnExpression(sourceAlias, sourceColumnAlias));
		}

		public static DateAddQueryFunction DateAddMonth(int number, QueryColumnExpression expression) {
			return new DateAddQueryFunction(DatePartQueryFunctionInterval.Month, number, expression);
		}

		public static DateAddQueryFunction DateAddMonth(int number, IQueryColumnExpressionConvertible expression) {
			return new DateAddQueryFunction(DatePartQueryFunctionInterval.Month, number, expression);
		}

		/// <summary>
		/// Year shortcuts include the expression-amount overload below, alongside the usual int
		/// forms.
		/// </summary>
		public static DateAddQueryFunction DateAddYear(int number, string sourceColumnAlias) {
			return new DateAddQueryFunction(DatePartQueryFunctionInterval.Year, number,
				new QueryColumnExpression(sourceColumnAlias));
		}

		public static DateAddQueryFunction DateAddYear(int number, string sourceAlias, string sourceColumnAlias) {
			return new DateAddQueryFunction(DatePartQueryFunctionInterval.Year, number,
				new QueryColumnExpression(sourceAlias, sourceColumnAlias));
		}

		public static DateAddQueryFunction DateAddYear(int number, QueryColumnExpression expression) {
			return new DateAddQueryFunction(DatePartQueryFunctionInterval.Year, number, expression);
		}

		/// <summary>
		/// The second of the two overloads whose amount is an expression rather than a number.
		/// </summary>
		public static DateAddQueryFunction DateAddYear(IQueryColumnExpressionConvertible numberExpression,
			IQueryColumnExpressionConvertible expression) {
			return new DateAddQueryFunction(DatePartQueryFunctionInterval.Year, numberExpression, expression);
		}

		public static DateAddQueryFunction DateAddYear(int number,
				IQueryColumnExpressionConvertible expression) {
			return new DateAddQueryFunction(DatePartQueryFunctionInterval.Year, number, expression);
		}

		/// <summary>
		/// Hour shortcuts follow the Week pattern: int amount, with either alias or expression
		/// forms for the date.
		/// </summary>
		public static DateAddQueryFunction DateAddHour(int number, string sourceColumnAlias) {
			return new DateAddQueryFunction(DatePartQueryFunctionInterval.Hour, number,
				new QueryColumnExpression(sourceColumnAlias));
		}

		public static DateAddQueryFunction DateAddHour(int number, string sourceAlias, string sourceColumnAlias) {
			return new DateAddQueryFunction(DatePartQueryFunctionInterval.Hour, number,
				new QueryColumnExpression(sourceAlias, sourceColumnAlias));
		}

		public static DateAddQueryFunction DateAddHour(int number, QueryColumnExpression expression) {
			return new DateAddQueryFunction(DatePartQueryFunctionInterval.Hour, number, expression);
		}

		public static DateAddQueryFunction DateAddHour(int number, IQueryColumnExpressionConvertible expression) {
			return new DateAddQueryFunction(DatePartQueryFunctionInterval.Hour, number, expression);
		}

		public static DateDiffQueryFunction DateDiff(DateDiffQueryFunctionInterval interval,
			QueryColumnExpression startDateExpression, QueryColumnExpression endDateExpression) {
			// The start and end expressions keep their positions in the constructor call, so
			// swapping the arguments swaps the operands of the difference.
			return new DateDiffQueryFunction(interval, startDateExpression, endDateExpression);
		}

		public static DateDiffQueryFunction DateDiff(DateDiffQueryFunctionInterval interval,
				IQueryColumnExpressionConvertible startDateExpression, IQueryColumnExpressionConvertible endDateExpression) {
			return new DateDiffQueryFunction(interval, startDateExpression, endDateExpression);
		}

		public static DateDiffQueryFunction DateDiff(DateDiffQueryFunctionInterval interval,
			QueryColumnExpression startDateExpression, QueryColumnExpression endDateExpression,
			bool useStartExpressionUtcOffset, bool useEndExpressionUtcOffset) {
			// The UTC offset flags are set through an object initializer after construction; the
			// other DateDiff overloads leave them at whatever the constructor gives.
			return new DateDiffQueryFunction(interval, startDateExpression, endDateExpression) {
				UseStartExpressionUtcOffset = useStartExpressionUtcOffset,
				UseEndExpressionUtcOffset = useEndExpressionUtcOffset
			};
		}

		public static DateDiffQueryFunction DateDiff(DateDiffQueryFunctionInterval interval,
			string startDateSourceColumnAlias, string endDateSourceColumnAlias) {
			// Both aliases become unqualified column expressions; this overload has no
			// source-alias form.
			return new DateDiffQueryFunction(interval, new QueryColumnExpression(startDateSourceColumnAlias),
				new QueryColumnExpression(endDateSourceColumnAlias));
		}

		public static DataLengthQueryFunction DataLength(string columnName) {
			// Builds its column through Column.SourceColumn rather than the QueryColumnExpression
			// constructor used by the other single-alias overloads.
			return new DataLengthQueryFunction(Column.SourceColumn(columnName));
		}

		public static LengthQueryFunction Len(string columnName) {
			// Same column construction as DataLength, via Column.SourceColumn.
			return new LengthQueryFunction(Column.SourceColumn(columnName));
		}

		public static CastQueryFunction Cast(string sourceColumnAlias, DBDataValueType dataValueType) {
			// The target DBDataValueType is passed on unchanged; the column side uses the usual
			// alias or expression forms.
			return new CastQueryFunction(new QueryColumnExpression(sourceColumnAlias), dataValueType);
		}

		public static CastQueryFunction Cast(string sourceAlias, string sourceColumnAlias, DBDataValueType dataValueType) {
			return new CastQueryFunction(new QueryColumnExpression(sourceAlias, sourceColumnAlias), dataValueType);
		}

		public static CastQueryFunction Cast(QueryColumnExpression expression, DBDataValueType dataValueType) {
			return new CastQueryFunction(expression, dataValueType);
		}

		public static SubstringQueryFunction Substring(string sourceColumnAlias, int start, int length) {
			// The single-alias form builds its column with Column.SourceColumn, and the two-alias
			// form uses the QueryColumnExpression constructor. In both, start and length are
			// passed on unchanged to SubstringQueryFunction.
			return new SubstringQueryFunction(Column.SourceColumn(sourceColumnAlias), start, length);
		}

		public static SubstringQueryFunction Substring(string sourceAlias, string sourceColumnAlias, int start, int length) {
			return new SubstringQueryFunction(new QueryColumnExpression(sourceAlias, sourceColumnAlias), start, length);
		}

		public static SubstringQueryFunction Substring(QueryColumnExpression expression, int start, int length) {
			return new SubstringQueryFunction(expression, start, length);
		}

		public static CustomQueryFunction CustomFunction(string functionName, QueryColumnExpressionCollection expressions) {
			// The function name is passed on as given together with its argument expressions. The
			// three overloads differ only in how those arguments are supplied: as a collection, or
			// as a params array of either expression type.
			return new CustomQueryFunction(functionName, expressions);
		}

		public static CustomQueryFunction CustomFunction(string functionName, params QueryColumnExpression[] expressions) {
			return new CustomQueryFunction(functionName, expressions);
		}

		public static CustomQueryFunction CustomFunction(string functionName, params IQueryColumnExpressionConvertible[] expressions) {
			return new CustomQueryFunction(functionName, expressions);
		}

	}
}
