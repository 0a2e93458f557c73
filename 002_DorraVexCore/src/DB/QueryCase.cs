/*
 * Builds a CASE expression: an ordered list of WHEN items, each pairing a QueryCondition with a
 * result column expression, plus an optional ELSE result. The AddWhenItem overloads wrap each
 * result form in a new QueryColumnExpression and append it in call order. The SetElseExpression
 * overloads replace any earlier ELSE. Clone and the copy constructor produce an independent copy.
 */
#define CODE_ANALYSIS

using System;
using System.Diagnostics.CodeAnalysis;

namespace DorraVex.Core.DB
{
	#region Class: QueryCase

	/// <summary>
	/// SuppressMessage is conditional on CODE_ANALYSIS, so the define on the first line keeps this
	/// attribute in the compiled metadata.
	/// </summary>
	[SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix",
		Justification = "Соответствует спецификации")]

	public class QueryCase : System.Collections.ObjectModel.Collection<QueryCaseItem>, ICloneable
	{

		#region Constructors: Public

		public QueryCase()
		{
		}
		
		/// <summary>
		/// Each WHEN item is rebuilt through its own copy constructor, and the ELSE is copied only
		/// when set, so the copy shares no expressions with the source and a missing ELSE stays
		/// null.
		/// </summary>
		public QueryCase(QueryCase source) {

			foreach (QueryCaseItem whenExpressionItem in source) {
				Add(new QueryCaseItem(whenExpressionItem));
			}
			QueryColumnExpression elseExpression = source.ElseExpression;
			if (elseExpression != null) {
				ElseExpression = new QueryColumnExpression(elseExpression);
			}
		}

		#endregion

		#region Properties: Public

		public QueryColumnExpression ElseExpression {
			get;
			set;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Создает копию коллекции
		/// </summary>
		/// <returns>Копия коллекции</returns>
		public object Clone() {
			return new QueryCase(this);
		}

		public void AddWhenItem(QueryCondition condition, string resultSourceColumnAlias)
		{
			QueryColumnExpression resultColumnExpression = new QueryColumnExpression(resultSourceColumnAlias);
			base.Add(new QueryCaseItem(condition, resultColumnExpression));
		}
		
		public void AddWhenItem(QueryCondition condition, Select resultSubSelect) {
			QueryColumnExpression resultColumnExpression = new QueryColumnExpression(resultSubSelect);
			base.Add(new QueryCaseItem(condition, resultColumnExpression));
		}
		
		/// <summary>
		/// The expression constructor throws InvalidTypeCastException when the query is not a
		/// Select.
		/// </summary>
		public void AddWhenItem(QueryCondition condition, Query resultSubSelectQuery) {
			QueryColumnExpression resultColumnExpression = new QueryColumnExpression(resultSubSelectQuery);
			base.Add(new QueryCaseItem(condition, resultColumnExpression));
		}
		
		public void AddWhenItem(QueryCondition condition, QueryParameter resultParameter) {
			QueryColumnExpression resultColumnExpression = new QueryColumnExpression(resultParameter);
			base.Add(new QueryCaseItem(condition, resultColumnExpression));
		}

		public void AddWhenItem(QueryCondition condition, QueryColumnExpression resultColumnExpression) {
			base.Add(new QueryCaseItem(condition, resultColumnExpression));
		}

		public void SetElseExpression(String sourceColumnAlias) {
			ElseExpression = new QueryColumnExpression(sourceColumnAlias);
		}

		public void SetElseExpression(Select subSelect) {
			ElseExpression = new QueryColumnExpression(subSelect);
		}

		public void SetElseExpression(Query subSelectQuery) {
			ElseExpression = new QueryColumnExpression(subSelectQuery);
		}

		public void SetElseExpression(QueryParameter parameter) {
			ElseExpression = new QueryColumnExpression(parameter);
		}

		/// <summary>
		/// Stores the given instance itself rather than a copy, so later changes to it show up in
		/// this case, and passing null removes the ELSE.
		/// </summary>
		public void SetElseExpression(QueryColumnExpression columnExpression) {
			ElseExpression = columnExpression;
		}
		
		#endregion
		
	}
	#endregion

}
