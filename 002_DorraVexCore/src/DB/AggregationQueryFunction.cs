/*
 * Represents an aggregate call over one column expression as a query function node. It holds the
 * aggregation type, an evaluation mode and the argument, passes SQL generation to the DB engine's
 * overload for this type, and reports the argument both as a column expression and as a source of
 * parameters. All and Distinct change the evaluation mode in place and return the same instance,
 * so they can be chained right after construction.
 */
using System;
using System.Text;
using DorraVex.Common;

namespace DorraVex.Core.DB 
{
	#region Class: AggregationQueryFunction

	public class AggregationQueryFunction: QueryFunction
	{

		#region Constructors: Public

		/// <summary>
		/// Leaves Expression null and both enum properties at their default values until they are
		/// set.
		/// </summary>
		public AggregationQueryFunction() {}

		public AggregationQueryFunction(AggregationTypeStrict aggregationType, QueryColumnExpression expression) {
			AggregationType = aggregationType;
			Expression = expression;
		}

		/// <summary>
		/// A null argument throws before any property is set, unlike the constructor above, which
		/// accepts a null expression.
		/// </summary>
		public AggregationQueryFunction(AggregationTypeStrict aggregationType, IQueryColumnExpressionConvertible expression) {
			if (expression == null) {
				throw new ArgumentNullException("expression");
			}
			AggregationType = aggregationType;
			Expression = expression.GetQueryColumnExpression();
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// The argument is rebuilt through QueryColumnExpression's copy constructor instead of
		/// being shared, and a null argument stays null.
		/// </summary>
		public AggregationQueryFunction(AggregationQueryFunction source) {
			AggregationType = source.AggregationType;
			AggregationEvalType = source.AggregationEvalType;
			if (source.Expression != null) {
				Expression = new QueryColumnExpression(source.Expression);
			}
		}

		#endregion

		#region Properties: Public

		public AggregationTypeStrict AggregationType { get; set; }

	    public AggregationEvalType AggregationEvalType { get; set; }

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
			return new AggregationQueryFunction(this);
		}

	    public AggregationQueryFunction All()
	    {
	        AggregationEvalType = AggregationEvalType.All;
	        return this;
	    }

	    public AggregationQueryFunction Distinct()
	    {
	        AggregationEvalType = AggregationEvalType.Distinct;
	        return this;
	    }

		#endregion

	}

	#endregion

}
