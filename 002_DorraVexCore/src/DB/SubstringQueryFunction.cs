/*
 * Represents taking part of a column expression, from a start position for a given length, where
 * the start and length ints are turned into query parameters. The engine overload for this type
 * renders it. Only the source expression is reported as a column expression, while all three
 * expressions feed parameter collection.
 */
using System;
using System.Text;

namespace DorraVex.Core.DB
{
	#region Class: SubstringQueryFunction

	public class SubstringQueryFunction : QueryFunction
	{

		#region Constructors: Public

		/// <summary>
		/// Both overloads reject a null expression before any parameter is built.
		/// </summary>
		public SubstringQueryFunction(QueryColumnExpression expression, int start, int length) {
			if (expression == null) {
				throw new ArgumentNullException("expression");
			}
			Expression = expression;
			StartExpression = Column.Parameter(start);
			LengthExpression = Column.Parameter(length);
		}

		public SubstringQueryFunction(IQueryColumnExpressionConvertible expression, int start, int length) {
			if (expression == null) {
				throw new ArgumentNullException("expression");
			}
			Expression = expression.GetQueryColumnExpression();
			StartExpression = Column.Parameter(start);
			LengthExpression = Column.Parameter(length);
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Only the main expression is rebuilt. The start and length expressions are assigned by
		/// reference, so the copy and the source share those objects.
		/// </summary>
		public SubstringQueryFunction(SubstringQueryFunction source) {
			if (source.Expression != null) {
				Expression = new QueryColumnExpression(source.Expression);
			}
			StartExpression = source.StartExpression;
			LengthExpression = source.LengthExpression;
		}

		#endregion

		#region Properties: Public

		public QueryColumnExpression Expression { get; set; }

		public QueryColumnExpression StartExpression { get; set; }

		public QueryColumnExpression LengthExpression { get; set; }

		#endregion

		#region Methods: Protected

		protected override void AddQueryColumnExpressions(QueryColumnExpressionCollection collection) {
			collection.Add(Expression);
		}

		#endregion
		
		#region Method: Public

		public override void BuildSqlText(StringBuilder sb, DBEngine dbEngine) {
			dbEngine.BuildQueryFunctionSqlText(sb, this);
		}

		/// <summary>
		/// The order is expression, start, then length, which sets the order in which their
		/// parameters are added.
		/// </summary>
		public override void AddUsingParameters(QueryParameterCollection resultParameters) {
			QueryParameterUtilities.AddUsingParameters(Expression, resultParameters);
			QueryParameterUtilities.AddUsingParameters(StartExpression, resultParameters);
			QueryParameterUtilities.AddUsingParameters(LengthExpression, resultParameters);
		}
		
		public override object Clone() {
			return new SubstringQueryFunction(this);
		}

		#endregion

	}

	#endregion

}
