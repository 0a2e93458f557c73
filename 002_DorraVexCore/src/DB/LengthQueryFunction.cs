/*
 * Wraps one column expression as a function node for the engine overload of this type. The
 * expression is reported as a column and as a parameter source, and cloning copies it.
 */
using System;
using System.Text;

namespace DorraVex.Core.DB 
{
	#region Class: LengthQueryFunction

	public class LengthQueryFunction : QueryFunction {

		#region Constructors: Public

		/// <summary>
		/// Expression stays null until it is assigned.
		/// </summary>
		public LengthQueryFunction() {}

		/// <summary>
		/// A null expression is accepted here, unlike in the convertible overload.
		/// </summary>
		public LengthQueryFunction(QueryColumnExpression expression) {
			Expression = expression;
		}

		public LengthQueryFunction(IQueryColumnExpressionConvertible expression) {
			if (expression == null) {
				throw new ArgumentNullException("expression");
			}
			Expression = expression.GetQueryColumnExpression();
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// A null source expression stays null in the copy instead of causing a failure.
		/// </summary>
		public LengthQueryFunction(LengthQueryFunction source) {
			if (source.Expression != null) {
				Expression = new QueryColumnExpression(source.Expression);
			}
		}

		#endregion

		#region Properties: Public

		public QueryColumnExpression Expression { get; set; }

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
			return new LengthQueryFunction(this);
		}

		#endregion

	}

	#endregion

}
