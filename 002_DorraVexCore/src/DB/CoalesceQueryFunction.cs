/*
 * Represents a function over an ordered list of column expressions held in a lazily created
 * collection. Constructors that take expressions reject null and empty input, while the
 * parameterless one allows an empty list that BuildSqlText refuses later. SQL text comes from the
 * engine overload for this type, and every stored expression is reported to the base class and to
 * parameter collection.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DorraVex.Common;

namespace DorraVex.Core.DB 
{

	#region Class: CoalesceQueryFunction

	public class CoalesceQueryFunction: QueryFunction {

		#region Fields: Private

		/// <summary>
		/// Stays null until Expressions is first read, when the getter creates it.
		/// </summary>
		private QueryColumnExpressionCollection _expressions;

		#endregion
		
		#region Constructors: Public

		/// <summary>
		/// Leaves the list empty, so expressions must be added through Expressions before
		/// BuildSqlText is called.
		/// </summary>
		public CoalesceQueryFunction() {}
		
		/// <summary>
		/// Reading source.Expressions creates the source's collection if it had none, so the copy
		/// always gets its own collection built from the source's items.
		/// </summary>
		public CoalesceQueryFunction(CoalesceQueryFunction source) {
			if (source.Expressions != null) {
				Expressions = new QueryColumnExpressionCollection(source.Expressions);
			}
		}
		
		public CoalesceQueryFunction(QueryColumnExpressionCollection expressions) {
			if (expressions == null) {
				throw new ArgumentNullException("expressions");
			}
			if (expressions.Count == 0) {
				throw new ArgumentEmptyException("expressions");
			}
			Expressions.AddRange(expressions);
		}

		public CoalesceQueryFunction(QueryColumnExpression[] expressions) {
			if (expressions == null) {
				throw new ArgumentNullException("expressions");
			}
			if (expressions.Length == 0) {
				throw new ArgumentEmptyException("expressions");
			}
			Expressions.AddExpressionsRange(expressions);
		}

		public CoalesceQueryFunction(IQueryColumnExpressionConvertible[] expressions) {
			if (expressions == null) {
				throw new ArgumentNullException("expressions");
			}
			if (expressions.Length == 0) {
				throw new ArgumentEmptyException("expressions");
			}
			Expressions.AddExpressionsRange(expressions);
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

		/// <summary>
		/// The check runs at build time because the parameterless constructor and the public getter
		/// can still leave the list empty at that point.
		/// </summary>
		public override void BuildSqlText(StringBuilder sb, DBEngine dbEngine) {
			if (Expressions.Count == 0) {
				throw new InvalidObjectStateException(string.Format(
					new LocalizableString("DorraVex.Core", "Common.Exception.FunctionArgumentIsUndefined"), "expression"));
			}
			dbEngine.BuildQueryFunctionSqlText(sb, this);
		}

		public override object Clone() {
			return new CoalesceQueryFunction(this);
		}
		
		public override void AddUsingParameters(QueryParameterCollection resultParameters) {
			QueryParameterUtilities.AddUsingParameters(Expressions, resultParameters);
		}

		#endregion

	}

	#endregion

}
