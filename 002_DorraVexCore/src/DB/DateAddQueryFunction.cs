/*
 * Represents adding an amount of an interval to a date expression. The amount is held as
 * NumberExpression, which is built as a query parameter when an int is given, and the engine
 * overload for this type renders the SQL. The date expression and the amount expression both feed
 * parameter collection, while only the date expression is reported to the base class as a column
 * expression.
 */
using System;
using System.Text;

namespace DorraVex.Core.DB 
{
	#region Class: DateAddQueryFunction

	public class DateAddQueryFunction : QueryFunction {

		/// <summary>
		/// Backs only the obsolete Number property, and the constructors never set it. For example,
		/// after new DateAddQueryFunction(interval, 5, expr), Number reads 0 even though
		/// NumberExpression carries 5.
		/// </summary>
		private int _number;

		#region Constructors: Public

		public DateAddQueryFunction() { }

		public DateAddQueryFunction(DatePartQueryFunctionInterval interval, int number,
				QueryColumnExpression expression) {
			Interval = interval;
			NumberExpression = Column.Parameter(number);
			Expression = expression;
		}

		public DateAddQueryFunction(DatePartQueryFunctionInterval interval, IQueryColumnExpressionConvertible numberExpression,
				IQueryColumnExpressionConvertible expression) {
			Interval = interval;
			NumberExpression = numberExpression.GetQueryColumnExpression();
			Expression = expression.GetQueryColumnExpression();
		}

		public DateAddQueryFunction(DatePartQueryFunctionInterval interval, int number,
				IQueryColumnExpressionConvertible expression) {
			if (expression == null) {
				throw new ArgumentNullException("expression");
			}
			Interval = interval;
			NumberExpression = Column.Parameter(number);
			Expression = expression.GetQueryColumnExpression();
		}

		#endregion

		#region Constructors: Public

		public DateAddQueryFunction(DateAddQueryFunction source) {
			Interval = source.Interval;
			if (source.NumberExpression != null) {
				NumberExpression = new QueryColumnExpression(source.NumberExpression);
			}
			if (source.Expression != null) {
				Expression = new QueryColumnExpression(source.Expression);
			}
		}

		#endregion

		#region Properties: Public

		public QueryColumnExpression Expression { get; set; }

		public DatePartQueryFunctionInterval Interval { get; set; }

		[Obsolete("7.15.1 | Property is not in use and will be removed in upcoming releases. Use NumberExpression instead.")]
		public int Number {
			get { return _number; }
			set {
				// Only a changed value rebuilds NumberExpression. On a fresh instance, setting
				// Number to 0 matches the backing field, so NumberExpression is left unchanged.
				if (_number != value) {
					_number = value;
					NumberExpression = Column.Parameter(value);
				}
			}
		}

		public QueryColumnExpression NumberExpression { get; set; }

		#endregion

		#region Methods: Protected

		protected override void AddQueryColumnExpressions(QueryColumnExpressionCollection collection) {
			collection.Add(Expression);
		}

		#endregion
		
		#region Methods: Public

		public override void BuildSqlText(StringBuilder sb, DBEngine dbEngine) {
			dbEngine.BuildQueryFunctionSqlText(sb, this);
		}

		/// <summary>
		/// The date expression goes first and the amount second, which fixes the order in which
		/// their parameters are added.
		/// </summary>
		public override void AddUsingParameters(QueryParameterCollection resultParameters) {
			QueryParameterUtilities.AddUsingParameters(Expression, resultParameters);
			QueryParameterUtilities.AddUsingParameters(NumberExpression, resultParameters);
		}

		public override object Clone() {
			return new DateAddQueryFunction(this);
		}

		#endregion

	}

	#endregion

}
