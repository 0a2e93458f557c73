/*
 * Wraps one column expression as a function node for the engine overload of this type, and reports
 * that expression to the base class and to parameter collection.
 */
using System;
using System.Text;

namespace DorraVex.Core.DB 
{
	#region Class: DataLengthQueryFunction

	public class DataLengthQueryFunction : QueryFunction {

		#region Constructors: Public

		/// <summary>
		/// Expression stays null until it is assigned through the public property.
		/// </summary>
		public DataLengthQueryFunction() {}

		public DataLengthQueryFunction(QueryColumnExpression expression) {
			Expression = expression;
		}

		/// <summary>
		/// The parameter here is named columnNameExpression, and that is the name the exception
		/// reports when the argument is null.
		/// </summary>
		public DataLengthQueryFunction(IQueryColumnExpressionConvertible columnNameExpression) {
			if (columnNameExpression == null) {
				throw new ArgumentNullException("columnNameExpression");
			}
			Expression = columnNameExpression.GetQueryColumnExpression();
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Builds a new QueryColumnExpression from the source's argument instead of sharing it.
		/// </summary>
		public DataLengthQueryFunction(DataLengthQueryFunction source) {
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
			return new DataLengthQueryFunction(this);
		}

		#endregion

	}

	#endregion

}
