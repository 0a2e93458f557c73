/*
 * Represents the conversion of one column expression to a target DBDataValueType as a query
 * function node. The engine overload for this type writes the SQL, and the argument is reported to
 * the base class and to parameter collection.
 */
using System;
using System.Text;

namespace DorraVex.Core.DB 
{
	#region Class: CastQueryFunction

	public class CastQueryFunction : QueryFunction {

		#region Constructors: Public

		/// <summary>
		/// Accepts a null expression; only the convertible overload below rejects null.
		/// </summary>
		public CastQueryFunction(QueryColumnExpression expression, DBDataValueType castType) {
			Expression = expression;
			CastType = castType;
		}

		public CastQueryFunction(IQueryColumnExpressionConvertible expression, DBDataValueType castType) {
			if (expression == null) {
				throw new ArgumentNullException("expression");
			}
			Expression = expression.GetQueryColumnExpression();
			CastType = castType;
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Rebuilds the argument through its copy constructor and keeps the same target type, so
		/// Clone gives an independent node.
		/// </summary>
		public CastQueryFunction(CastQueryFunction source) {
			if (source.Expression != null) {
				Expression = new QueryColumnExpression(source.Expression);
			}
			CastType = source.CastType;
		}

		#endregion

		#region Properties: Public

		public QueryColumnExpression Expression { get; set; }

		public DBDataValueType CastType { get; set; }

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
			return new CastQueryFunction(this);
		}

		#endregion

	}

	#endregion

}
