/*
 * Represents a pair of column expressions, one that is checked and one used as a replacement, as a
 * function node rendered by the engine overload for this type. Both are reported to the base class
 * and to parameter collection, the checked one before the replacement, and copies get new
 * instances of each.
 */
using System;
using System.Text;

namespace DorraVex.Core.DB
{
	#region Class: IsNullQueryFunction

	public class IsNullQueryFunction : QueryFunction
	{

		#region Constructors: Public

		/// <summary>
		/// Both expressions stay null until they are assigned.
		/// </summary>
		public IsNullQueryFunction() {}

		/// <summary>
		/// Accepts nulls; only the convertible overload rejects them.
		/// </summary>
		public IsNullQueryFunction(QueryColumnExpression checkExpression, QueryColumnExpression replacementExpression) {
			CheckExpression = checkExpression;
			ReplacementExpression = replacementExpression;
		}

		/// <summary>
		/// Checks both arguments before converting either one, so a null replacement fails before
		/// the check expression is converted.
		/// </summary>
		public IsNullQueryFunction(IQueryColumnExpressionConvertible checkExpression, 
				IQueryColumnExpressionConvertible replacementExpression) {
			if (checkExpression == null) {
				throw new ArgumentNullException("checkExpression");
			}
			if (replacementExpression == null) {
				throw new ArgumentNullException("replacementExpression");
			}
			CheckExpression = checkExpression.GetQueryColumnExpression();
			ReplacementExpression = replacementExpression.GetQueryColumnExpression();
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Each side is copied only when present, and a side the source lacked stays null.
		/// </summary>
		public IsNullQueryFunction(IsNullQueryFunction source) {
			if (source.CheckExpression != null) {
				CheckExpression = new QueryColumnExpression(source.CheckExpression);
			}
			if (source.ReplacementExpression != null) {
				ReplacementExpression = new QueryColumnExpression(source.ReplacementExpression);
			}
		}

		#endregion

		#region Properties: Public

		public QueryColumnExpression CheckExpression { get; set; }

		public QueryColumnExpression ReplacementExpression { get; set; }

		#endregion

		#region Methods: Protected

		protected override void AddQueryColumnExpressions(QueryColumnExpressionCollection collection) {
			collection.Add(CheckExpression);
			collection.Add(ReplacementExpression);
		}

		#endregion
		
		#region Methods: Public

		public override void BuildSqlText(StringBuilder sb, DBEngine dbEngine) {
			dbEngine.BuildQueryFunctionSqlText(sb, this);
		}

		/// <summary>
		/// Parameters from the checked expression come before those of the replacement.
		/// </summary>
		public override void AddUsingParameters(QueryParameterCollection resultParameters) {
			QueryParameterUtilities.AddUsingParameters(CheckExpression, resultParameters);
			QueryParameterUtilities.AddUsingParameters(ReplacementExpression, resultParameters);
		}

		public override object Clone() {
			return new IsNullQueryFunction(this);
		}

		#endregion

	}

	#endregion

}
