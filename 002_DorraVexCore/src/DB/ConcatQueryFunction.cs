/*
 * Represents a function over a list of column expressions, stored in a lazily created collection
 * and passed whole to the engine overload for this type when SQL is built. Parameters are
 * collected from each expression in list order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DorraVex.Common;

namespace DorraVex.Core.DB 
{

	#region Class: ConcatQueryFunction

	public class ConcatQueryFunction : QueryFunction {

		#region Fields: Private

		private QueryColumnExpressionCollection _expressions;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// A null collection and an empty collection both raise ArgumentNullException. The items
		/// are appended to a newly created collection, so the caller's collection object is not
		/// stored.
		/// </summary>
		public ConcatQueryFunction(QueryColumnExpressionCollection expressions) {
			if (expressions == null || (expressions.Count == 0)) {
				throw new ArgumentNullException("expressions");
			}
			Expressions.AddRange(expressions);
		}

		#endregion

		#region Constructors: Public

		public ConcatQueryFunction(ConcatQueryFunction source) {
			if (source.Expressions != null) {
				Expressions = new QueryColumnExpressionCollection(source.Expressions);
			}
		}

		#endregion

		#region Properties: Public

		public QueryColumnExpressionCollection Expressions {
			get { return _expressions ?? (_expressions = new QueryColumnExpressionCollection()); }
			private set { _expressions = value; }
		}

		#endregion

		#region Methods: Protected

		protected override void AddQueryColumnExpressions(QueryColumnExpressionCollection collection) {
			Expressions.ForEach(collection.Add);
		}

		#endregion

		#region Methods: Public

		public override void BuildSqlText(StringBuilder sb, DBEngine dbEngine) {
			// Fails with a localized message when the list is empty at build time, before anything
			// is written to sb.
			if (Expressions.Count == 0) {
				throw new InvalidObjectStateException(string.Format(
					new LocalizableString("DorraVex.Core", "Common.Exception.FunctionArgumentIsUndefined"), "expression"));
			}
			dbEngine.BuildQueryFunctionSqlText(sb, this);
		}

		public override void AddUsingParameters(QueryParameterCollection resultParameters) {
			// Each expression is passed on its own, so parameters come out in the same order as
			// the concatenated parts.
			foreach (QueryColumnExpression queryColumnExpression in Expressions) {
				QueryParameterUtilities.AddUsingParameters(queryColumnExpression, resultParameters);
			}
		}

		public override object Clone() {
			return new ConcatQueryFunction(this);
		}

		#endregion

	}

	#endregion

}
