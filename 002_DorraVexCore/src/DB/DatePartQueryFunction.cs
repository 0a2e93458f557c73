/*
 * Represents extracting an interval part from one date expression, with optional UTC offset
 * settings. The engine overload for this type renders it, and the expression is reported both as a
 * column and as a parameter source.
 */
using System;
using System.Text;

namespace DorraVex.Core.DB 
{
	#region Class: DatePartQueryFunction

	public class DatePartQueryFunction : QueryFunction {

		#region Constructors: Public

		/// <summary>
		/// Leaves Expression null, UseUtcOffset false and UtcOffset null.
		/// </summary>
		public DatePartQueryFunction() {}

		public DatePartQueryFunction(DatePartQueryFunctionInterval interval, QueryColumnExpression expression) {
			Interval = interval;
			Expression = expression;
		}

		public DatePartQueryFunction(DatePartQueryFunctionInterval interval, 
				IQueryColumnExpressionConvertible expression) {
			if (expression == null) {
				throw new ArgumentNullException("expression");
			}
			Interval = interval;
			Expression = expression.GetQueryColumnExpression();
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Copies the interval, both offset settings and a new instance of the argument, so a clone
		/// renders with the same offset choice as its source.
		/// </summary>
		public DatePartQueryFunction(DatePartQueryFunction source) {
			Interval = source.Interval;
			UseUtcOffset = source.UseUtcOffset;
			UtcOffset = source.UtcOffset;
			if (source.Expression != null) {
				Expression = new QueryColumnExpression(source.Expression);
			}
		}

		#endregion

		#region Properties: Public

		public QueryColumnExpression Expression { get; set; }

		public DatePartQueryFunctionInterval Interval { get; set; }

		public bool UseUtcOffset { get; set;}

		/// <summary>
		/// Nullable, so that the absence of an offset value can be told apart from an offset of
		/// zero.
		/// </summary>
		public int? UtcOffset { get; set;}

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

		public override void AddUsingParameters(QueryParameterCollection resultParameters) {
			QueryParameterUtilities.AddUsingParameters(Expression, resultParameters);
		}

		public override object Clone() {
			return new DatePartQueryFunction(this);
		}

		#endregion

	}

	#endregion

}
