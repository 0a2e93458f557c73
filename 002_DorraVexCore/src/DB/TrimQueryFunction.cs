/*
 * Wraps one column expression as a function node for the engine overload of this type. The
 * expression is reported as a column and as a parameter source, and cloning rebuilds it.
 */
using System;
using System.Text;

namespace DorraVex.Core.DB 
{
	#region Class: TrimQueryFunction

	public class TrimQueryFunction : QueryFunction {

		#region Constructors: Public

		/// <summary>
		/// A null expression is accepted here, while the convertible overload throws on null.
		/// </summary>
		public TrimQueryFunction(QueryColumnExpression expression) {
			Expression = expression;
		}

		public TrimQueryFunction(IQueryColumnExpressionConvertible expression) {
			if (expression == null) {
				throw new ArgumentNullException("expression");
			}
			Expression = expression.GetQueryColumnExpression();
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// A new QueryColumnExpression is built from the source's, so a cloned node does not share
		/// the argument object.
		/// </summary>
		public TrimQueryFunction(TrimQueryFunction source) {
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
			return new TrimQueryFunction(this);
		}

		#endregion

	}

	#endregion

}
