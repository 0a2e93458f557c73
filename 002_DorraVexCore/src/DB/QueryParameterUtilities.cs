using Microsoft.Extensions.DependencyInjection;
using DorraVex.Common;
using DorraVex.Core.Configuration;
using DorraVex.Core.Entities;

namespace DorraVex.Core.DB
{
	using DorraVex.Core.Entities.Optimization;

	/// <summary>
	/// Класс, содержащий методы, расширяющие функционал SQL-выражений.
	/// </summary>
	public static class QueryParameterUtilities
	{
		#region Methods: Private

		/// <summary>
		/// Collects parameters from the separate select and the reference select of a column;
		/// either may be null and is then skipped.
		/// </summary>
		private static void AddUsingParameters(
				EntitySchemaQueryExpressionSeparateOption separateModeOption, QueryParameterCollection resultParameters) {
			if (separateModeOption == null) {
				return;
			}
			if (separateModeOption.SeparateSelect != null) {
				resultParameters.
					AddRangeIfNotExists(separateModeOption.SeparateSelect.GetUsingParameters());
			}

			if (separateModeOption.ReferenceSelect != null) {
				resultParameters.
					AddRangeIfNotExists(separateModeOption.ReferenceSelect.GetUsingParameters());
			}
		}


		#endregion

		#region Methods: Public

		/// <summary>
		/// Добавляет использующиеся в <paramref name="joins" /> параметры в <paramref name="resultParameters" />.
		/// </summary>
		/// <param name="joins">Коллекция соединений, используемая отбором.</param>
		/// <param name="resultParameters">Коллекция, в которую добавляются параметры.</param>
		public static void AddUsingParameters(JoinCollection joins, QueryParameterCollection resultParameters) {
			// Both the joined source and the ON condition can carry parameters, so each join
			// contributes from both.
			foreach (Join join in joins) {
				QueryParameterUtilities.AddUsingParameters(join.SourceExpression, resultParameters);
				QueryParameterUtilities.AddUsingParameters(join.Condition, resultParameters);
			}
		}

		/// <summary>
		/// Добавляет использующиеся в <paramref name="columnExpressions" /> параметры в <paramref name="resultParameters" />.
		/// </summary>
		/// <param name="columnExpressions">Коллекция выражений, используемых отбором.</param>
		/// <param name="resultParameters">Коллекция, в которую добавляются параметры.</param>
		public static void AddUsingParameters(QueryColumnExpressionCollection columnExpressions,
				QueryParameterCollection resultParameters) {
			foreach (QueryColumnExpression columnExpression in columnExpressions) {
				QueryParameterUtilities.AddUsingParameters(columnExpression, resultParameters);
			}
		}

		/// <summary>
		/// Добавляет использующиеся в<paramref name="queryCase" /> параметры в <paramref name="resultParameters" />.
		/// </summary>
		/// <param name="queryCase">Блок выражения CASE.</param>
		/// <param name="resultParameters">Коллекция, в которую добавляются параметры.</param>
		public static void AddUsingParameters(QueryCase queryCase, QueryParameterCollection resultParameters) {
			// Each WHEN condition and its THEN result are visited, then the ELSE branch; a null
			// ELSE is ignored by the column overload.
			foreach (QueryCaseItem queryCaseItem in queryCase) {
				QueryParameterUtilities.AddUsingParameters(queryCaseItem.Condition, resultParameters);
				QueryParameterUtilities.AddUsingParameters(queryCaseItem.ResultExpression, resultParameters);
			}
			QueryParameterUtilities.AddUsingParameters(queryCase.ElseExpression, resultParameters);
		}


		/// <summary>
		/// Добавляет использующиеся в <paramref name="sourceExpression" /> параметры в <paramref name="resultParameters" />.
		/// </summary>
		/// <param name="sourceExpression">Источник выбора колонок.</param>
		/// <param name="resultParameters">Коллекция, в которую добавляются параметры.</param>
		public static void AddUsingParameters(QuerySourceExpression sourceExpression,
				QueryParameterCollection resultParameters) {
			// Only a subselect source can carry parameters; a source given by schema name adds
			// nothing.
			if (sourceExpression == null) {
				return;
			}
			if (sourceExpression.ExpressionType == QuerySourceExpressionType.SubSelect) {
				resultParameters.
					AddRangeIfNotExists(sourceExpression.SubSelect.GetUsingParameters());
			}
		}

		/// <summary>
		/// Добавляет использующиеся в функции <paramref name="queryFunction" /> параметры
		/// в	<paramref name="resultParameters" />.
		/// </summary>
		/// <param name="queryFunction">Функция.</param>
		/// <param name="resultParameters">Коллекция, в которую добавляются параметры.</param>
		public static void AddUsingParameters(QueryFunction queryFunction, QueryParameterCollection resultParameters) {
			// A null function adds nothing; otherwise the function itself decides which of its
			// arguments hold parameters.
			if (queryFunction == null) {
				return;
			}
			queryFunction.AddUsingParameters(resultParameters);
		}

		/// <summary>
		/// Добавляет использующиеся в <paramref name="columnExpression" /> параметры в<paramref name="resultParameters" />.
		/// </summary>
		/// <param name="columnExpression">Выражение колонки выборки.</param>
		/// <param name="resultParameters">Коллекция, в которую добавляются параметры.</param>
		public static void AddUsingParameters(QueryColumnExpression columnExpression,
				QueryParameterCollection resultParameters) {
			// A null expression adds nothing, so optional parts such as a missing ELSE or operand
			// can be passed straight in.
			if (columnExpression == null) {
				return;
			}

			// Separate mode parameters are gathered before the expression type is checked, so they
			// are added for every kind of expression.
			if (columnExpression.SeparateModeOption != null) {
				QueryParameterUtilities.AddUsingParameters(
					columnExpression.SeparateModeOption, resultParameters);
			}

			switch (columnExpression.ExpressionType) {
				// The parameter is marked as auto added before it goes into the collection;
				// AddIfNotExists keeps the first parameter seen for a name.
				case QueryColumnExpressionType.Parameter:
					columnExpression.Parameter.IsAutoAdded = true;
					resultParameters.AddIfNotExists(columnExpression.Parameter);
					break;
				case QueryColumnExpressionType.SubSelect:
					resultParameters.
						AddRangeIfNotExists(columnExpression.SubSelect.GetUsingParameters());
					break;
				case QueryColumnExpressionType.Case:
					QueryParameterUtilities.
						AddUsingParameters(columnExpression.Case, resultParameters);
					break;
				case QueryColumnExpressionType.Function:
					QueryParameterUtilities.
						AddUsingParameters(columnExpression.Function, resultParameters);
					break;
				// Arithmetic and bitwise operations share one path: both operands are walked
				// recursively, so nested operations are covered.
				case QueryColumnExpressionType.ArithmeticOperation:
				case QueryColumnExpressionType.BitwiseOperation:
					QueryParameterUtilities.AddUsingParameters(
						columnExpression.LeftArithmeticOperand, resultParameters);
					QueryParameterUtilities.AddUsingParameters(
						columnExpression.RightArithmeticOperand, resultParameters);
					break;
			}
		}

		/// <summary>
		/// Добавляет использующиеся в <paramref name="columnValues" /> параметры в <paramref name="resultParameters" />.
		/// </summary>
		/// <param name="columnValues">Коллекция значений колонок.</param>
		/// <param name="resultParameters">Коллекция, в которую добавляются параметры.</param>
		public static void AddUsingParameters(ModifyQueryColumnValueCollection columnValues,
				QueryParameterCollection resultParameters) {
			foreach (ModifyQueryColumnValue modifyQueryColumnValue in columnValues) {
				QueryParameterUtilities.AddUsingParameters(modifyQueryColumnValue.ValueExpression, resultParameters);
			}
		}

		/// <summary>
		/// Добавляет использующиеся в <paramref name="orderByItems" /> параметры в <paramref name="resultParameters" />.
		/// </summary>
		/// <param name="orderByItems">Коллекция параметров сортировки.</param>
		/// <param name="resultParameters">Коллекция, в которую добавляются параметры.</param>
		public static void AddUsingParameters(OrderByItemCollection orderByItems,
				QueryParameterCollection resultParameters) {
			foreach (OrderByItem orderByItem in orderByItems) {
				QueryParameterUtilities.AddUsingParameters(orderByItem.Expression, resultParameters);
			}
		}

		/// <summary>
		/// Добавляет использующиеся в <paramref name="condition" /> параметры в <paramref name="resultParameters" />.
		/// </summary>
		/// <param name="condition">Условие выборки.</param>
		/// <param name="resultParameters">Коллекция, в которую добавляются параметры.</param>
		public static void AddUsingParameters(QueryCondition condition, QueryParameterCollection resultParameters) {
			// The left side, the right side expressions and every nested child condition are all
			// visited, so parameters in grouped conditions are not lost.
			QueryParameterUtilities.
				AddUsingParameters(condition.LeftExpression, resultParameters);
			QueryParameterUtilities.
				AddUsingParameters(condition.RightExpressions, resultParameters);
			foreach (QueryCondition child in condition) {
				QueryParameterUtilities.
					AddUsingParameters(child, resultParameters);
			}
		}

		/// <summary>
		/// Добавляет использующиеся в <paramref name="queries" /> параметры в <paramref name="resultParameters" />.
		/// </summary>
		/// <param name="queries">Коллекция запросов.</param>
		/// <param name="resultParameters">Коллекция, в которую добавляются параметры.</param>
		public static void AddUsingParameters(SelectQueryCollection queries, QueryParameterCollection resultParameters) {
			// Parameters of every query in the collection are merged into one collection, with
			// duplicate names added once.
			foreach (Select select in queries) {
				resultParameters.
					AddRangeIfNotExists(select.GetUsingParameters());
			}
		}

		#endregion
	}

}
