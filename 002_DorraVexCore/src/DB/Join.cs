namespace DorraVex.Core.DB
{
	using System;

	#region Class: Join

	/// <summary>
	/// Соединение запроса с источником.
	/// </summary>
	public class Join : ICloneable
	{

		#region Fields: Private

		private QueryCondition _condition;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Создаёт соединение запроса.
		/// </summary>
		/// <param name="parentQuery">Запрос, которому принадлежит соединение.</param>
		public Join(Query parentQuery) {
			ParentQuery = parentQuery;
		}

		/// <summary>
		/// Создаёт копию соединения.
		/// </summary>
		/// <param name="source">Исходное соединение.</param>
		public Join(Join source) {
			ParentQuery = source.ParentQuery;
			JoinType = source.JoinType;
			if (source.SourceExpression != null) {
				SourceExpression = new QuerySourceExpression(source.SourceExpression);
			}
			if (source._condition != null) {
				_condition = new QueryCondition(source._condition);
			}
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Запрос, которому принадлежит соединение.
		/// </summary>
		public Query ParentQuery { get; }

		/// <summary>
		/// Тип соединения.
		/// </summary>
		public JoinType JoinType { get; set; }

		/// <summary>
		/// Присоединяемый источник.
		/// </summary>
		public QuerySourceExpression SourceExpression { get; set; }

		/// <summary>
		/// Условие соединения (ON).
		/// </summary>
		public QueryCondition Condition {
			get { return _condition ?? (_condition = new QueryCondition(ParentQuery)); }
		}

		#endregion

		#region Methods: Private

		private QueryCondition OnCondition(QueryColumnExpression leftExpression) {
			// The join condition becomes the current block, so And/Or of the query add to it until
			// Where is called.
			ParentQuery.SetCurrentRootCondition(Condition);
			QueryCondition condition = ParentQuery.AddConditionToCurrentWithCheck(leftExpression);
			if (leftExpression == null) {
				condition.ConditionType = QueryConditionType.Blank;
			}
			return condition;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Задаёт псевдоним присоединяемого источника.
		/// </summary>
		/// <param name="alias">Псевдоним.</param>
		/// <returns>Текущее соединение.</returns>
		public Join As(string alias) {
			SourceExpression.Alias = alias;
			return this;
		}

		/// <summary>
		/// Задаёт пустое первое условие соединения (ON).
		/// </summary>
		/// <returns>Условие соединения.</returns>
		public QueryCondition On() {
			return OnCondition(null);
		}

		/// <summary>
		/// Задаёт первое условие соединения (ON).
		/// </summary>
		/// <param name="sourceColumnAlias">Псевдоним колонки выражения.</param>
		/// <returns>Условие соединения.</returns>
		public QueryCondition On(string sourceColumnAlias) {
			return OnCondition(new QueryColumnExpression(sourceColumnAlias));
		}

		/// <summary>
		/// Задаёт первое условие соединения (ON).
		/// </summary>
		/// <param name="sourceAlias">Псевдоним источника выражения.</param>
		/// <param name="sourceColumnAlias">Псевдоним колонки выражения.</param>
		/// <returns>Условие соединения.</returns>
		public QueryCondition On(string sourceAlias, string sourceColumnAlias) {
			return OnCondition(new QueryColumnExpression(sourceAlias, sourceColumnAlias));
		}

		/// <summary>
		/// Задаёт первое условие соединения (ON).
		/// </summary>
		/// <param name="expression">Выражение.</param>
		/// <returns>Условие соединения.</returns>
		public QueryCondition On(IQueryColumnExpressionConvertible expression) {
			return OnCondition(expression.GetQueryColumnExpression());
		}
		/// <summary>
		/// Создаёт копию соединения.
		/// </summary>
		/// <returns>Копия соединения.</returns>
		public object Clone() {
			return new Join(this);
		}

		#endregion

	}

	#endregion

}
