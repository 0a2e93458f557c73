namespace DorraVex.Core.DB
{

	using System;
	using DorraVex.Common;

	#region Class: QueryCaseItem

	/// <summary>
	/// Элемент CASE выражения.
	/// </summary>
	public class QueryCaseItem : ICloneable
	{

		#region Fields: Private

		/// <summary>
		/// Created once and never reassigned outside the copy constructor, so Condition is never
		/// null and AddCondition always has a target.
		/// </summary>
		private readonly QueryCondition _condition = new QueryCondition();

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Конструктор по-умолчанию.
		/// </summary>
		public QueryCaseItem() {
		}

		/// <summary>
		/// Конструктор элемента CASE выражения.
		/// </summary>
		/// <param name="condition">Условие.</param>
		/// <param name="resultExpression">Результирующее выражение CASE в случае
		/// выполнения условия (THEN выражение).</param>
		public QueryCaseItem(QueryCondition condition, QueryColumnExpression resultExpression) {
			// The given condition is nested inside the item's own condition instead of replacing
			// it, so later AddCondition calls append beside it.
			Condition.Add(condition);
			ResultExpression = resultExpression;
		}

		/// <summary>
		/// Конструктор копирования.
		/// </summary>
		/// <param name="source">Копируемый элемента CASE выражения.</param>
		public QueryCaseItem(QueryCaseItem source) {
			// Condition is never null for an existing item, so the copy always gets its own
			// condition tree and edits to it do not reach the source.
			QueryCondition condition = source.Condition;
			if (condition != null) {
				_condition = new QueryCondition(condition);
			}
			// A null THEN expression stays null in the copy; a non-null one is copied, so the two
			// items do not share it.
			QueryColumnExpression resultExpression = source.ResultExpression;
			if (resultExpression != null) {
				ResultExpression = new QueryColumnExpression(resultExpression);
			}
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Условие CASE.
		/// </summary>
		public QueryCondition Condition {
			get {
				return _condition;
			}
		}

		/// <summary>
		/// Результирующее выражение CASE в случае выполнения условия (THEN выражение).
		/// </summary>
		public QueryColumnExpression ResultExpression {
			get;
			set;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Копирует выражение.
		/// </summary>
		/// <returns>Копия выражения.</returns>
		public object Clone() {
			// Uses the copy constructor, so the clone's condition and result expression are
			// separate from this item's.
			return new QueryCaseItem(this);
		}

		/// <summary>
		/// Добавляет условие.
		/// </summary>
		/// <param name="condition">Добавляемое условие.</param>
		public void AddCondition(QueryCondition condition) {
			Condition.Add(condition);
		}

		#endregion
	}

	#endregion

}
