namespace DorraVex.Core.DB
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using DorraVex.Common;

	#region Class: QueryCondition

	/// <summary>
	/// Условие запроса. Условие с типом Blank или Block содержит вложенные условия.
	/// </summary>
	public class QueryCondition : Collection<QueryCondition>, ICloneable
	{

		#region Fields: Private

		private readonly QueryColumnExpressionCollection _rightExpressions = new QueryColumnExpressionCollection();

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Создаёт условие без запроса.
		/// </summary>
		public QueryCondition() {
		}

		/// <summary>
		/// Создаёт условие заданного типа.
		/// </summary>
		/// <param name="conditionType">Тип условия.</param>
		public QueryCondition(QueryConditionType conditionType) {
			ConditionType = conditionType;
		}

		/// <summary>
		/// Создаёт условие запроса.
		/// </summary>
		/// <param name="parentQuery">Запрос, которому принадлежит условие.</param>
		public QueryCondition(Query parentQuery) {
			ParentQuery = parentQuery;
		}

		/// <summary>
		/// Создаёт копию условия вместе с вложенными условиями.
		/// </summary>
		/// <param name="source">Исходное условие.</param>
		public QueryCondition(QueryCondition source) {
			ParentQuery = source.ParentQuery;
			ConditionType = source.ConditionType;
			LogicalOperation = source.LogicalOperation;
			IsNot = source.IsNot;
			if (source.LeftExpression != null) {
				LeftExpression = new QueryColumnExpression(source.LeftExpression);
			}
			foreach (QueryColumnExpression expression in source.RightExpressions) {
				_rightExpressions.Add(new QueryColumnExpression(expression));
			}
			foreach (QueryCondition condition in source) {
				Add(new QueryCondition(condition));
			}
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Запрос, которому принадлежит условие.
		/// </summary>
		public Query ParentQuery { get; set; }

		/// <summary>
		/// Тип условия.
		/// </summary>
		public QueryConditionType ConditionType { get; set; }

		/// <summary>
		/// Логическая операция, связывающая условие с предыдущим.
		/// </summary>
		public LogicalOperation LogicalOperation { get; set; }

		/// <summary>
		/// Признак отрицания условия (NOT).
		/// </summary>
		public bool IsNot { get; set; }

		/// <summary>
		/// Левое выражение условия.
		/// </summary>
		public QueryColumnExpression LeftExpression { get; set; }

		/// <summary>
		/// Правые выражения условия.
		/// </summary>
		public QueryColumnExpressionCollection RightExpressions {
			get { return _rightExpressions; }
		}

		/// <summary>
		/// Признак наличия правых выражений.
		/// </summary>
		public bool HasRightExpressions {
			get { return _rightExpressions.Count > 0; }
		}

		#endregion

		#region Methods: Private

		private Query SetComparison(QueryConditionType conditionType, QueryColumnExpression rightExpression) {
			ConditionType = conditionType;
			_rightExpressions.Add(rightExpression);
			return ParentQuery;
		}

		private QueryCondition SetBetweenStart(QueryColumnExpression startExpression) {
			ConditionType = QueryConditionType.Between;
			_rightExpressions.Clear();
			_rightExpressions.Add(startExpression);
			return this;
		}

		private Query SetBetweenEnd(QueryColumnExpression endExpression) {
			_rightExpressions.Add(endExpression);
			return ParentQuery;
		}

		private QueryCondition OpenBlockWithCondition(QueryColumnExpression leftExpression) {
			// This condition stays empty in its place; the block takes over its logical operation
			// and negation and becomes the current block of the query until CloseBlock.
			var block = new QueryCondition(ParentQuery) {
				LogicalOperation = LogicalOperation,
				IsNot = IsNot
			};
			LogicalOperation = LogicalOperation.None;
			IsNot = false;
			ParentQuery.AddBlockConditionToCurrentWithCheck(block);
			QueryCondition condition = ParentQuery.AddConditionToCurrentWithCheck(leftExpression);
			if (leftExpression == null) {
				condition.ConditionType = QueryConditionType.Blank;
			}
			return condition;
		}

		private static void SetMissingParentQuery(QueryCondition condition, Query parentQuery) {
			if (condition.ParentQuery != null) {
				return;
			}
			condition.ParentQuery = parentQuery;
			foreach (QueryCondition childCondition in condition) {
				SetMissingParentQuery(childCondition, parentQuery);
			}
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Вставляет вложенное условие; условию без запроса задаётся запрос этого условия.
		/// </summary>
		protected override void InsertItem(int index, QueryCondition item) {
			if (item != null && ParentQuery != null) {
				SetMissingParentQuery(item, ParentQuery);
			}
			base.InsertItem(index, item);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Добавляет условия.
		/// </summary>
		/// <param name="conditions">Условия.</param>
		public void AddRange(IEnumerable<QueryCondition> conditions) {
			foreach (QueryCondition condition in conditions) {
				Add(condition);
			}
		}

		/// <summary>
		/// Переносит условие в новый вложенный блок и делает себя пустым контейнером с этим блоком.
		/// </summary>
		/// <returns>Текущее условие.</returns>
		public QueryCondition WrapBlock() {
			var block = new QueryCondition(ParentQuery) {
				ConditionType = ConditionType,
				IsNot = IsNot,
				LeftExpression = LeftExpression
			};
			block.RightExpressions.AddRange(_rightExpressions);
			block.AddRange(this);
			Clear();
			_rightExpressions.Clear();
			LeftExpression = null;
			IsNot = false;
			ConditionType = QueryConditionType.Blank;
			Add(block);
			return this;
		}

		/// <summary>
		/// Отрицает условие (NOT).
		/// </summary>
		/// <returns>Текущее условие.</returns>
		public QueryCondition Not() {
			IsNot = true;
			return this;
		}

		/// <summary>
		/// Задаёт условие проверки на пустое значение (IS NULL).
		/// </summary>
		/// <returns>Запрос условия.</returns>
		public Query IsNull() {
			ConditionType = QueryConditionType.IsNull;
			return ParentQuery;
		}

		/// <summary>
		/// Задаёт условие существования записей подзапроса (EXISTS).
		/// </summary>
		/// <param name="subSelectQuery">Подзапрос.</param>
		/// <returns>Запрос условия.</returns>
		public Query Exists(Query subSelectQuery) {
			return SetComparison(QueryConditionType.Exist, new QueryColumnExpression(subSelectQuery));
		}

		/// <summary>
		/// Задаёт условие вхождения в результат подзапроса (IN).
		/// </summary>
		/// <param name="subSelectQuery">Подзапрос.</param>
		/// <returns>Запрос условия.</returns>
		public Query In(Query subSelectQuery) {
			return SetComparison(QueryConditionType.In, new QueryColumnExpression(subSelectQuery));
		}

		/// <summary>
		/// Задаёт условие вхождения в список выражений (IN).
		/// </summary>
		/// <param name="expressions">Выражения списка.</param>
		/// <returns>Запрос условия.</returns>
		public Query In(params QueryColumnExpression[] expressions) {
			return In((IEnumerable<QueryColumnExpression>)expressions);
		}

		/// <summary>
		/// Задаёт условие вхождения в список выражений (IN).
		/// </summary>
		/// <param name="expressions">Выражения списка.</param>
		/// <returns>Запрос условия.</returns>
		public Query In(IEnumerable<QueryColumnExpression> expressions) {
			ConditionType = QueryConditionType.In;
			_rightExpressions.AddRange(expressions);
			return ParentQuery;
		}

		/// <summary>
		/// Задаёт условие вхождения в список параметров (IN).
		/// </summary>
		/// <param name="parameters">Параметры списка.</param>
		/// <returns>Запрос условия.</returns>
		public Query In(IEnumerable<QueryParameter> parameters) {
			ConditionType = QueryConditionType.In;
			_rightExpressions.AddRange(parameters);
			return ParentQuery;
		}

		/// <summary>
		/// Задаёт условие начала строки (LIKE '...%').
		/// </summary>
		/// <param name="parameter">Параметр запроса.</param>
		/// <returns>Запрос условия.</returns>
		public Query StartsWith(QueryParameter parameter) {
			return SetComparison(QueryConditionType.StartWith, new QueryColumnExpression(parameter));
		}

		/// <summary>
		/// Открывает блок скобок с пустым первым условием.
		/// </summary>
		/// <returns>Первое условие блока.</returns>
		public QueryCondition OpenBlock() {
			return OpenBlockWithCondition(null);
		}

		/// <summary>
		/// Открывает блок скобок с первым условием.
		/// </summary>
		/// <param name="sourceColumnAlias">Псевдоним колонки выражения.</param>
		/// <returns>Первое условие блока.</returns>
		public QueryCondition OpenBlock(string sourceColumnAlias) {
			return OpenBlockWithCondition(new QueryColumnExpression(sourceColumnAlias));
		}

		/// <summary>
		/// Открывает блок скобок с первым условием.
		/// </summary>
		/// <param name="sourceAlias">Псевдоним источника выражения.</param>
		/// <param name="sourceColumnAlias">Псевдоним колонки выражения.</param>
		/// <returns>Первое условие блока.</returns>
		public QueryCondition OpenBlock(string sourceAlias, string sourceColumnAlias) {
			return OpenBlockWithCondition(new QueryColumnExpression(sourceAlias, sourceColumnAlias));
		}

		/// <summary>
		/// Открывает блок скобок с первым условием.
		/// </summary>
		/// <param name="expression">Выражение.</param>
		/// <returns>Первое условие блока.</returns>
		public QueryCondition OpenBlock(IQueryColumnExpressionConvertible expression) {
			return OpenBlockWithCondition(expression.GetQueryColumnExpression());
		}

		/// <summary>
		/// Задаёт условие равенства (=).
		/// </summary>
		/// <param name="sourceColumnAlias">Псевдоним колонки правого выражения.</param>
		/// <returns>Запрос условия.</returns>
		public Query IsEqual(string sourceColumnAlias) {
			return SetComparison(QueryConditionType.Equal, new QueryColumnExpression(sourceColumnAlias));
		}

		/// <summary>
		/// Задаёт условие равенства (=).
		/// </summary>
		/// <param name="sourceAlias">Псевдоним источника правого выражения.</param>
		/// <param name="sourceColumnAlias">Псевдоним колонки правого выражения.</param>
		/// <returns>Запрос условия.</returns>
		public Query IsEqual(string sourceAlias, string sourceColumnAlias) {
			return SetComparison(QueryConditionType.Equal, new QueryColumnExpression(sourceAlias, sourceColumnAlias));
		}

		/// <summary>
		/// Задаёт условие равенства (=).
		/// </summary>
		/// <param name="parameter">Параметр запроса.</param>
		/// <returns>Запрос условия.</returns>
		public Query IsEqual(QueryParameter parameter) {
			return SetComparison(QueryConditionType.Equal, new QueryColumnExpression(parameter));
		}

		/// <summary>
		/// Задаёт условие равенства (=).
		/// </summary>
		/// <param name="subSelectQuery">Подзапрос.</param>
		/// <returns>Запрос условия.</returns>
		public Query IsEqual(Query subSelectQuery) {
			return SetComparison(QueryConditionType.Equal, new QueryColumnExpression(subSelectQuery));
		}

		/// <summary>
		/// Задаёт условие равенства (=).
		/// </summary>
		/// <param name="expression">Правое выражение.</param>
		/// <returns>Запрос условия.</returns>
		public Query IsEqual(IQueryColumnExpressionConvertible expression) {
			return SetComparison(QueryConditionType.Equal, expression.GetQueryColumnExpression());
		}

		/// <summary>
		/// Задаёт условие неравенства (<>).
		/// </summary>
		/// <param name="sourceAlias">Псевдоним источника правого выражения.</param>
		/// <param name="sourceColumnAlias">Псевдоним колонки правого выражения.</param>
		/// <returns>Запрос условия.</returns>
		public Query IsNotEqual(string sourceAlias, string sourceColumnAlias) {
			return SetComparison(QueryConditionType.NotEqual, new QueryColumnExpression(sourceAlias, sourceColumnAlias));
		}

		/// <summary>
		/// Задаёт условие неравенства (<>).
		/// </summary>
		/// <param name="parameter">Параметр запроса.</param>
		/// <returns>Запрос условия.</returns>
		public Query IsNotEqual(QueryParameter parameter) {
			return SetComparison(QueryConditionType.NotEqual, new QueryColumnExpression(parameter));
		}

		/// <summary>
		/// Задаёт условие неравенства (<>).
		/// </summary>
		/// <param name="expression">Правое выражение.</param>
		/// <returns>Запрос условия.</returns>
		public Query IsNotEqual(IQueryColumnExpressionConvertible expression) {
			return SetComparison(QueryConditionType.NotEqual, expression.GetQueryColumnExpression());
		}

		/// <summary>
		/// Задаёт условие больше (>).
		/// </summary>
		/// <param name="sourceColumnAlias">Псевдоним колонки правого выражения.</param>
		/// <returns>Запрос условия.</returns>
		public Query IsGreater(string sourceColumnAlias) {
			return SetComparison(QueryConditionType.Greater, new QueryColumnExpression(sourceColumnAlias));
		}

		/// <summary>
		/// Задаёт условие больше (>).
		/// </summary>
		/// <param name="sourceAlias">Псевдоним источника правого выражения.</param>
		/// <param name="sourceColumnAlias">Псевдоним колонки правого выражения.</param>
		/// <returns>Запрос условия.</returns>
		public Query IsGreater(string sourceAlias, string sourceColumnAlias) {
			return SetComparison(QueryConditionType.Greater, new QueryColumnExpression(sourceAlias, sourceColumnAlias));
		}

		/// <summary>
		/// Задаёт условие больше (>).
		/// </summary>
		/// <param name="subSelectQuery">Подзапрос.</param>
		/// <returns>Запрос условия.</returns>
		public Query IsGreater(Query subSelectQuery) {
			return SetComparison(QueryConditionType.Greater, new QueryColumnExpression(subSelectQuery));
		}

		/// <summary>
		/// Задаёт условие больше (>).
		/// </summary>
		/// <param name="expression">Правое выражение.</param>
		/// <returns>Запрос условия.</returns>
		public Query IsGreater(IQueryColumnExpressionConvertible expression) {
			return SetComparison(QueryConditionType.Greater, expression.GetQueryColumnExpression());
		}

		/// <summary>
		/// Задаёт условие больше или равно (>=).
		/// </summary>
		/// <param name="expression">Правое выражение.</param>
		/// <returns>Запрос условия.</returns>
		public Query IsGreaterOrEqual(IQueryColumnExpressionConvertible expression) {
			return SetComparison(QueryConditionType.GreaterOrEqual, expression.GetQueryColumnExpression());
		}

		/// <summary>
		/// Задаёт условие меньше или равно (<=).
		/// </summary>
		/// <param name="expression">Правое выражение.</param>
		/// <returns>Запрос условия.</returns>
		public Query IsLessOrEqual(IQueryColumnExpressionConvertible expression) {
			return SetComparison(QueryConditionType.LessOrEqual, expression.GetQueryColumnExpression());
		}

		/// <summary>
		/// Задаёт условие соответствия шаблону (LIKE).
		/// </summary>
		/// <param name="parameter">Параметр запроса.</param>
		/// <returns>Запрос условия.</returns>
		public Query IsLike(QueryParameter parameter) {
			return SetComparison(QueryConditionType.Like, new QueryColumnExpression(parameter));
		}

		/// <summary>
		/// Задаёт условие соответствия шаблону (LIKE).
		/// </summary>
		/// <param name="expression">Правое выражение.</param>
		/// <returns>Запрос условия.</returns>
		public Query IsLike(IQueryColumnExpressionConvertible expression) {
			return SetComparison(QueryConditionType.Like, expression.GetQueryColumnExpression());
		}

		/// <summary>
		/// Задаёт условие вхождения значения (LIKE '%...%').
		/// </summary>
		/// <param name="parameter">Параметр запроса.</param>
		/// <returns>Запрос условия.</returns>
		public Query ConsistsWith(QueryParameter parameter) {
			return SetComparison(QueryConditionType.Contain, new QueryColumnExpression(parameter));
		}

		/// <summary>
		/// Задаёт условие вхождения значения (LIKE '%...%').
		/// </summary>
		/// <param name="expression">Правое выражение.</param>
		/// <returns>Запрос условия.</returns>
		public Query ConsistsWith(IQueryColumnExpressionConvertible expression) {
			return SetComparison(QueryConditionType.Contain, expression.GetQueryColumnExpression());
		}

		/// <summary>
		/// Задаёт условие BETWEEN и его начальное значение.
		/// </summary>
		/// <param name="sourceColumnAlias">Псевдоним колонки выражения.</param>
		/// <returns>Текущее условие.</returns>
		public QueryCondition IsBetween(string sourceColumnAlias) {
			return SetBetweenStart(new QueryColumnExpression(sourceColumnAlias));
		}

		/// <summary>
		/// Задаёт условие BETWEEN и его начальное значение.
		/// </summary>
		/// <param name="sourceAlias">Псевдоним источника выражения.</param>
		/// <param name="sourceColumnAlias">Псевдоним колонки выражения.</param>
		/// <returns>Текущее условие.</returns>
		public QueryCondition IsBetween(string sourceAlias, string sourceColumnAlias) {
			return SetBetweenStart(new QueryColumnExpression(sourceAlias, sourceColumnAlias));
		}

		/// <summary>
		/// Задаёт конечное значение условия BETWEEN.
		/// </summary>
		/// <param name="sourceColumnAlias">Псевдоним колонки выражения.</param>
		/// <returns>Запрос условия.</returns>
		public Query And(string sourceColumnAlias) {
			return SetBetweenEnd(new QueryColumnExpression(sourceColumnAlias));
		}

		/// <summary>
		/// Задаёт конечное значение условия BETWEEN.
		/// </summary>
		/// <param name="sourceAlias">Псевдоним источника выражения.</param>
		/// <param name="sourceColumnAlias">Псевдоним колонки выражения.</param>
		/// <returns>Запрос условия.</returns>
		public Query And(string sourceAlias, string sourceColumnAlias) {
			return SetBetweenEnd(new QueryColumnExpression(sourceAlias, sourceColumnAlias));
		}

		/// <summary>
		/// Создаёт копию условия.
		/// </summary>
		/// <returns>Копия условия.</returns>
		public object Clone() {
			return new QueryCondition(this);
		}

		#endregion

	}

	#endregion

}
