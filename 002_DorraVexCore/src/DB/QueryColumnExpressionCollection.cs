namespace DorraVex.Core.DB {

	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using DorraVex.Common;

	#region Class:  QueryColumnExpressionCollection

	/// <summary>
	/// Ordered list of column expressions. Add does not check for duplicate aliases; GetUniqueAlias
	/// is the way to obtain a free one.
	/// </summary>
	public class QueryColumnExpressionCollection : Collection<QueryColumnExpression>, ICloneable {
		#region Constructors: Public

		public QueryColumnExpressionCollection() {
		}

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="QueryColumnExpressionCollection"/> class.
		/// </summary>
		/// <param name="source">The source.</param>
		public QueryColumnExpressionCollection(QueryColumnExpressionCollection source) {
			// Copies each element, so the new collection shares no expression objects with the
			// source.
			foreach (QueryColumnExpression expression in source) {
				Add(new QueryColumnExpression(expression)); 
			}
		}

		#endregion

		#region Methods: Private


		/// <summary>
		/// Compares against both Alias and SourceColumnAlias, so GetUniqueAlias avoids names used
		/// as output aliases or source columns. The comparison is ordinal and case-sensitive.
		/// </summary>
		private bool IsNotUniqueQueryColumnAlias(string queryColumnAlias) {
			foreach (QueryColumnExpression expression in this) {
				if (String.CompareOrdinal(queryColumnAlias, expression.Alias) == 0 ||
						String.CompareOrdinal(queryColumnAlias, expression.SourceColumnAlias) == 0) {
					return true;
				}
			}
			return false;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Creates a copy of this instance.
		/// </summary>
		public object Clone() {
			return new QueryColumnExpressionCollection(this);
		}

		/// <summary>
		/// Adds the expression.
		/// </summary>
		/// <param name="expression">The expression.</param>
		public void AddExpression(IQueryColumnExpressionConvertible expression) {
			// The check happens before the convertible is asked for its expression. A null
			// returned by GetQueryColumnExpression is still added.
			if (expression == null) {
				throw new ArgumentNullException("expression");
			}
			Add(expression.GetQueryColumnExpression());
		}

		/// <summary>
		/// Adds the specified column.
		/// </summary>
		/// <param name="sourceColumnAlias">The source column alias.</param>
		public void Add(String sourceColumnAlias) {
			Add(new QueryColumnExpression(sourceColumnAlias));
		}

		/// <summary>
		/// Adds the specified column.
		/// </summary>
		/// <param name="sourceAlias">The source alias.</param>
		/// <param name="sourceColumnAlias">The source column alias.</param>
		public void Add(String sourceAlias, String sourceColumnAlias) {
			Add(new QueryColumnExpression(sourceAlias, sourceColumnAlias));
		}

		/// <summary>
		/// Adds the specified parameter.
		/// </summary>
		/// <param name="parameter">The parameter.</param>
		public void Add(QueryParameter parameter) {
			Add(new QueryColumnExpression(parameter));
		}

		/// <summary>
		/// Adds the specified sub select.
		/// </summary>
		/// <param name="subSelect">The sub select.</param>
		public void Add(Select subSelect) {
			Add(new QueryColumnExpression(subSelect));
		}

		/// <summary>
		/// Adds the specified sub select query.
		/// </summary>
		/// <param name="subSelectQuery">The sub select query.</param>
		public void Add(Query subSelectQuery) {
			Add(new QueryColumnExpression(subSelectQuery));
		}

		/// <summary>
		/// Adds the specified query function.
		/// </summary>
		/// <param name="queryFunction">The query function.</param>
		public void Add(QueryFunction queryFunction) {
			Add(new QueryColumnExpression(queryFunction));
		}

		/// <summary>
		/// Adds the expressions range.
		/// </summary>
		/// <param name="expressions">The expressions.</param>
		public void AddExpressionsRange(IEnumerable<IQueryColumnExpressionConvertible> expressions) {
			// Stops at the first null element with ArgumentNullException, and elements added
			// before it stay in the collection.
			foreach (var expression in expressions) {
				AddExpression(expression);
			}
		}

		/// <summary>
		/// Adds the range.
		/// </summary>
		/// <param name="columnExpressions">The column expressions.</param>
		public void AddRange(IEnumerable<QueryColumnExpression> columnExpressions) {
			// Instances are added by reference, not copied.
			foreach (var expression in columnExpressions) {
				Add(expression);
			}
		}

		/// <summary>
		/// Adds the range.
		/// </summary>
		/// <param name="sourceColumnAliases">The source column aliases.</param>
		public void AddRange(IEnumerable<string> sourceColumnAliases) {
			foreach (var alias in sourceColumnAliases) {
				Add(new QueryColumnExpression(alias));
			}
		}

		/// <summary>
		/// Adds the range.
		/// </summary>
		/// <param name="parameters">The parameters.</param>
		public void AddRange(IEnumerable<QueryParameter> parameters) {
			foreach (var parameter in parameters) {
				Add(new QueryColumnExpression(parameter));
			}
		}

		/// <summary>
		/// Checks whether any queried expressions has the specified alias.
		/// </summary>
		/// <param name="alias">The alias.</param>
		public bool ExistsByAlias(string alias) {
			// A null alias matches any expression whose Alias is null, because CompareOrdinal
			// treats two nulls as equal.
			return FindByAlias(alias) != null;
		}

		/// <summary>
		/// Finds the by alias.
		/// </summary>
		/// <param name="alias">The alias.</param>
		public QueryColumnExpression FindByAlias(string alias) {
			// Returns the first match in insertion order and null when none matches. GetByAlias
			// throws in that case instead.
			foreach (QueryColumnExpression entityColumn in this) {
				if (String.CompareOrdinal(entityColumn.Alias, alias) == 0) {
					return entityColumn;
				}
			}
			return null;
		}

		/// <summary>
		/// Gets the by alias.
		/// </summary>
		/// <param name="alias">The alias.</param>
		public QueryColumnExpression GetByAlias(string alias) {
			// Rejects null or empty up front, so an empty alias can never match an unaliased
			// expression here.
			if (String.IsNullOrEmpty(alias)) {
				throw new ArgumentNullOrEmptyException("alias");
			}
			foreach (QueryColumnExpression queryColumn in this) {
				if (String.CompareOrdinal(queryColumn.Alias, alias) == 0) {
					return queryColumn;
				}
			}
			throw new ItemNotFoundException(new LocalizableString("DorraVex.Core",
				"QueryColumnExpressionCollection.Exception.ColumnByAliasNotFound"), alias);
		}

		/// <summary>
		/// Gets the unique alias.
		/// </summary>
		/// <param name="alias">The alias.</param>
		/// <param name="aliasMaxLength">Length of the alias max.</param>
		public string GetUniqueAlias(string alias, int aliasMaxLength) {
			// Appends a growing counter and shortens the base whenever the candidate reaches the
			// limit. For example, alias "Name" with max length 4, when "Name" and "Name1" are
			// already used: "Name" is taken, so the candidate becomes "Name1"; that is taken and
			// at the limit, so the base is cut to "Nam" and the result is "Nam1".
			string resultColumnAlias;
			int counter = 0;
			// The cut keeps aliasMaxLength - 1 characters, leaving room for one counter digit. A
			// null alias throws here, and aliasMaxLength below 1 makes Substring throw.
			if (alias.Length > aliasMaxLength) {
				alias = alias.Substring(0, aliasMaxLength - 1);
				resultColumnAlias = alias + ++counter;
			} else {
				resultColumnAlias = alias;
			}
			while (IsNotUniqueQueryColumnAlias(resultColumnAlias)) {
				// Once the counter needs more digits, the base drops another character and the
				// counter restarts, keeping the candidate near the limit. If the base becomes
				// empty, Substring throws.
				if (resultColumnAlias.Length >= aliasMaxLength) {
					counter = 0;
					alias = alias.Substring(0, alias.Length - 1);
				}
				resultColumnAlias = alias + ++counter;
			}
			return resultColumnAlias;
		}

		#endregion
	}

	#endregion
}
