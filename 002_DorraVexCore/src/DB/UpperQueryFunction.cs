/*
 * Wraps a single column expression as a function node whose SQL is written by the engine overload
 * for this type. The expression is given both to the base class as a column and to parameter
 * collection.
 */
using System;
using System.Text;

namespace DorraVex.Core.DB
{
	#region Class: UpperQueryFunction

	public class UpperQueryFunction : QueryFunction
	{

		#region Constructors: Public

		/// <summary>
		/// Expression stays null until it is assigned.
		/// </summary>
		public UpperQueryFunction() {}

		/// <summary>
		/// Unlike the convertible overload, this one does not reject null.
		/// </summary>
		public UpperQueryFunction(QueryColumnExpression expression) {
			Expression = expression;
		}

		public UpperQueryFunction(IQueryColumnExpressionConvertible expression) {
			if (expression == null) {
				throw new ArgumentNullException("expression");
			}
			Expression = expression.GetQueryColumnExpression();
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Builds a new argument object from the source's, or leaves it null if the source had
		/// none.
		/// </summary>
		public UpperQueryFunction(UpperQueryFunction source) {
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
			return new UpperQueryFunction(this);
		}

		#endregion

	}

	#endregion

}
