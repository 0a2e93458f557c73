namespace DorraVex.Core.DB
{

	using System;
	using DorraVex.Common;
	using System.Data;
	using System.Text;
	using System.Collections.Generic;
	using System.Threading.Tasks;

	#region Class: Query

	/// <summary>
	/// Запрос к базе данных.
	/// </summary>
	public abstract class Query : IParametrizedQuery, ISqlGenerating, ICacheableQuery, ICloneable
	{
		/// <summary>
		/// -1 is the value a query has until RowCount is set; the copy constructor carries it over.
		/// </summary>
		private int _rowCount = -1;

		#region Fields: Private

		/// <summary>
		/// Top of the stack is the block that And/Or add to. Where and Having reset it to their
		/// root, opened blocks are pushed, and CloseBlock pops them.
		/// </summary>
		private Stack<QueryCondition> _conditionStack;

		/// <summary>
		/// Filled on first use from UserConnection and then kept, so a later change of
		/// UserConnection does not change the engine.
		/// </summary>
		private DBEngine _dbEngine;

		/// <summary>
		/// Left null until Parameters is read, so HasParameters can answer without creating a
		/// collection.
		/// </summary>
		private QueryParameterCollection _parameters;

		private JoinCollection _joins;

		private QueryCondition _condition;

		private QueryCondition _havingCondition;

		private OrderByItemCollection _orderByItems;

		private QueryColumnExpressionCollection _groupByItems;

		private SelectQueryCollection _unionQueries;

		#endregion

		#region Constructors: Protected

		/// <summary>
		/// Конструктор запроса.
		/// </summary>
		protected Query() {
		}

		/// <summary>
		/// Конструктор-копирования запроса.
		/// </summary>
		/// <param name="source">Исходный объект.</param>
		protected Query(Query source) {
			// The copy shares the same connection object as the source.
			UserConnection = source.UserConnection;
			RowCount = source.RowCount;
			BuildParametersAsValue = source.BuildParametersAsValue;
			QueryParameterCollection parameters = source._parameters;
			if (parameters != null) {
				// The copied parameters are pointed back at the copy, so they report this query,
				// not the source, as their owner.
				_parameters = new QueryParameterCollection(parameters);
				_parameters.ParentParametrizedQuery = this;
			}
			JoinCollection joins = source._joins;
			if (joins != null) {
				_joins = new JoinCollection(joins);
			}
			QueryCondition condition = source._condition;
			if (condition != null) {
				// The copied WHERE becomes the current block, so And/Or on the copy go into its
				// own WHERE. Open blocks of the source are not carried over.
				_condition = new QueryCondition(condition);
				SetCurrentRootCondition(_condition);
			}
			QueryCondition havingCondition = source._havingCondition;
			if (havingCondition != null) {
				// The HAVING copy is not made current; Having must be called before And/Or target
				// it.
				_havingCondition = new QueryCondition(havingCondition);
			}
			OrderByItemCollection orderByItems = source._orderByItems;
			if (orderByItems != null) {
				_orderByItems = new OrderByItemCollection(orderByItems);
			}
			QueryColumnExpressionCollection groupByItems = source._groupByItems;
			if (groupByItems != null) {
				_groupByItems = new QueryColumnExpressionCollection(groupByItems);
			}
			SelectQueryCollection unionQueries = source._unionQueries;
			if (unionQueries != null) {
				_unionQueries = new SelectQueryCollection(unionQueries);
			}
			IsUnionTypeAll = source.IsUnionTypeAll;
			IsCacheEnabled = source.IsCacheEnabled;
			// The cached text is copied as is. It still matches the copy only while the copy stays
			// unchanged.
			CachedSqlText = source.CachedSqlText;
		}

		#endregion

		#region Abstracts

		public abstract string GetSqlText();

		public abstract void BuildSqlText(StringBuilder sb);

		public abstract object Clone();

		#endregion

		#region Properties: Private

		private Stack<QueryCondition> ConditionStack {
			get {
				// Created on first use; an empty stack means no current block until Where or
				// Having is called.
				return _conditionStack ?? (_conditionStack = new Stack<QueryCondition>());
			}
		}

		#endregion

		#region Properties: Protected

		protected DBEngine DBEngine {
			get {
				// Throws if UserConnection is null at first access.
				return _dbEngine ?? (_dbEngine = UserConnection.DBEngine);
			}
		}

		#endregion

		#region Properties: Public

		public UserConnection UserConnection { get; set; }

		public int RowCount {
			get { return _rowCount; }
			set { _rowCount = value; }
		}

		public QueryParameterCollection Parameters {
			get {
				// Reading this property creates the collection, so checks for presence go through
				// HasParameters instead.
				return _parameters ?? (_parameters = new QueryParameterCollection {
					ParentParametrizedQuery = this
				});
			}
		}

		public bool HasParameters {
			get {
				// Checks the field, not the property, so an unused query does not get an empty
				// collection as a side effect.
				return _parameters != null && _parameters.Count > 0;
			}
		}

		public bool BuildParametersAsValue { get; set; }

		public JoinCollection Joins {
			get {
				return _joins ?? (_joins = new JoinCollection());
			}
		}

		public bool HasJoins {
			get {
				return _joins != null && _joins.Count > 0;
			}
		}

		public QueryCondition Condition {
			get {
				// The WHERE root is built with this query as owner. Reading it does not make it
				// the current block.
				return _condition ?? (_condition = new QueryCondition(this));
			}
		}

		public bool HasCondition {
			get {
				// True only after at least one condition has been added to the WHERE root.
				return _condition != null && _condition.Count > 0;
			}
		}

		public QueryCondition HavingCondition {
			get {
				// Same lazy rule as Condition, but for the HAVING root.
				return _havingCondition ?? (_havingCondition = new QueryCondition(this));
			}
		}

		public bool HasHavingCondition {
			get {
				return _havingCondition != null && _havingCondition.Count > 0;
			}
		}

		public OrderByItemCollection OrderByItems {
			get {
				return _orderByItems ?? (_orderByItems = new OrderByItemCollection());
			}
		}

		public bool HasOrderByItems {
			get {
				return _orderByItems != null && _orderByItems.Count > 0;
			}
		}

		public QueryColumnExpressionCollection GroupByItems {
			get {
				return _groupByItems ?? (_groupByItems = new QueryColumnExpressionCollection());
			}
		}

		public bool HasGroupByItems {
			get {
				return _groupByItems != null && _groupByItems.Count > 0;
			}
		}

		public SelectQueryCollection UnionQueries {
			get {
				return _unionQueries ?? (_unionQueries = new SelectQueryCollection());
			}
		}

		public bool HasUnionQueries {
			get {
				return _unionQueries != null && _unionQueries.Count > 0;
			}
		}

		/// <summary>
		/// Read from the query being appended: UnionAll sets it on the added query, not on the one
		/// it is called on.
		/// </summary>
		public bool IsUnionTypeAll { get; set; }

		public bool IsCacheEnabled { get; set; }

		public string CachedSqlText { get; set; }

		#endregion

		#region Methods: Private

		private QueryCondition AddConditionToCurrent(QueryColumnExpression leftExpression) {
			// A null left expression is allowed; Where(), And(), Or() and Having() use it and mark
			// the condition as Blank.
			QueryCondition condition = new QueryCondition(this) {
				LeftExpression = leftExpression
			};
			// Stack.Peek throws InvalidOperationException when no block is current, for example
			// And or Or before any Where or Having.
			ConditionStack.Peek().Add(condition);
			return condition;
		}

		private void AddConditionToCurrent(QueryCondition condition) {
			ConditionStack.Peek().Add(condition);
		}

		private QueryCondition AddAndConditionToCurrent(QueryColumnExpression leftExpression) {
			QueryCondition condition = AddConditionToCurrent(leftExpression);
			// The operation is set after the condition is already in the block; the order has no
			// effect because the same object is changed.
			condition.LogicalOperation = LogicalOperation.And;
			return condition;
		}

		private void AddAndConditionToCurrent(QueryCondition condition) {
			// Here the operation is set before the condition is added, overwriting any operation
			// the caller set on it.
			condition.LogicalOperation = LogicalOperation.And;
			AddConditionToCurrent(condition);
		}

		private QueryCondition AddOrConditionToCurrent(QueryColumnExpression leftExpression) {
			QueryCondition condition = AddConditionToCurrent(leftExpression);
			condition.LogicalOperation = LogicalOperation.Or;
			return condition;
		}

		private void AddOrConditionToCurrent(QueryCondition condition) {
			condition.LogicalOperation = LogicalOperation.Or;
			AddConditionToCurrent(condition);
		}

		private QueryCondition AddWhereCondition(QueryColumnExpression leftExpression) {
			// Every Where call drops all open blocks and makes the WHERE root current again, so it
			// cannot be used to add inside a block.
			SetCurrentRootCondition(Condition);
			return AddConditionToCurrent(leftExpression);
		}

		private void AddWhereCondition(QueryCondition condition) {
			SetCurrentRootCondition(Condition);
			AddConditionToCurrent(condition);
		}

		private QueryCondition AddHavingCondition(QueryColumnExpression leftExpression) {
			// From here on And/Or go to HAVING until Where is called again.
			SetCurrentRootCondition(HavingCondition);
			return AddConditionToCurrent(leftExpression);
		}


		internal void SetCurrentRootCondition(QueryCondition condition) {
			// Clearing first means blocks left open in the earlier clause are forgotten, not
			// closed into it.
			ConditionStack.Clear();
			ConditionStack.Push(condition);
		}

		#endregion

		#region Methods: Internal

		internal void CheckCurrentCondition() {
			// Checks the field so an unused query does not create a stack just to report that it
			// is empty.
			if (_conditionStack == null || _conditionStack.Count == 0) {
				throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core",
					"Query.Exception.UnspecifiedCurrentConditionBlock"));
			}
		}

		internal QueryCondition AddConditionToCurrentWithCheck(QueryColumnExpression leftExpression) {
			CheckCurrentCondition();
			return AddConditionToCurrent(leftExpression);
		}

		internal void AddBlockConditionToCurrentWithCheck(QueryCondition condition) {
			CheckCurrentCondition();
			// The condition is marked as a block, added to the current block and then made
			// current, so the following And/Or go inside it until CloseBlock.
			condition.ConditionType = QueryConditionType.Block;
			ConditionStack.Peek().Add(condition);
			ConditionStack.Push(condition);
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// With sync set, no await runs, so the returned task is already complete and
		/// Execute(DBExecutor) can wait on it without blocking on a thread switch.
		/// </summary>
		private async Task<int> ExecuteAsync(DBExecutor dbExecutor, bool sync) {
			// SQL text is built before the parameter check, since building the text may add to
			// Parameters.
			string sqlText = GetSqlText();
			int count;
			if (HasParameters) {
				if (sync) {
					count = dbExecutor.InternalExecute(sqlText, Parameters);
				} else {
					// ConfigureAwait(false) keeps the continuation off the caller's context, which
					// matters when a synchronous caller waits on the task.
					count = await dbExecutor.InternalExecuteAsync(sqlText, Parameters).ConfigureAwait(false);
				}
			} else {
				if (sync) {
					count = dbExecutor.InternalExecute(sqlText);
				} else {
					count = await dbExecutor.InternalExecuteAsync(sqlText).ConfigureAwait(false);
				}
			}
			return count;
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Выполняет запрос.
		/// </summary>
		/// <param name="dbExecutor">Исполнитель запросов.</param>
		/// <returns>Количество обработанных записей.</returns>
		internal virtual Task<int> ExecuteAsync(DBExecutor dbExecutor) {
			return ExecuteAsync(dbExecutor, false);
		}

		internal virtual async Task<int> ExecuteAsync() {
			// The executor is disposed only after the awaited execution finishes, because the
			// await is inside the using block.
			using(var dbExecutor = UserConnection.EnsureDBConnection()) {
				return await ExecuteAsync(dbExecutor, false).ConfigureAwait(false);
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Выполняет запрос.
		/// </summary>
		/// <returns>Количество обработанных записей.</returns>
		public virtual int Execute() {
			// SQL is built before the connection is opened, so errors in building the text do not
			// open a connection.
			string sqlText = GetSqlText();
			using (var dbExecutor = UserConnection.EnsureDBConnection()) {
				// The overload without parameters is used when none were added; HasParameters
				// avoids creating an empty collection.
				return HasParameters ? dbExecutor.InternalExecute(sqlText, Parameters) : dbExecutor.InternalExecute(sqlText);
			}
		}

		/// <summary>
		/// Выполняет запрос.
		/// </summary>
		/// <param name="dbExecutor">Исполнитель запросов.</param>
		/// <returns>Количество обработанных записей.</returns>
		public virtual int Execute(DBExecutor dbExecutor) {
			// Safe to wait here only because the sync path finishes before returning; see the
			// private ExecuteAsync.
			return ExecuteAsync(dbExecutor, true).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Выполняет запрос и возвращает объект чтения данных.
		/// </summary>
		/// <param name="dbExecutor">Исполнитель запросов.</param>
		/// <returns>Объект чтения данных.</returns>
		public virtual IDataReader ExecuteReader(DBExecutor dbExecutor) {
			string sqlText = GetSqlText();
			return HasParameters
				? dbExecutor.InternalExecuteReader(sqlText, Parameters)
				: dbExecutor.InternalExecuteReader(sqlText);
		}

		/// <summary>
		/// Выполняет запрос и вызывает метод чтения для каждой строки.
		/// </summary>
		/// <param name="readMethod">Метод чтения.</param>
		public virtual void ExecuteReader(Select.ExecuteReaderReadMethod readMethod) {
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader dataReader = ExecuteReader(dbExecutor)) {
					while (dataReader.Read()) {
						readMethod(dataReader);
					}
				}
			}
		}

		/// <summary>
		/// Выполняет скалярный запрос.
		/// </summary>
		/// <typeparam name="TResult">Тип результата.</typeparam>
		/// <returns>Результат запроса.</returns>
		public virtual TResult ExecuteScalar<TResult>() {
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				return ExecuteScalar<TResult>(dbExecutor);
			}
		}

		/// <summary>
		/// Выполняет скалярный запрос.
		/// </summary>
		/// <typeparam name="TResult">Тип результата.</typeparam>
		/// <param name="dbExecutor">Исполнитель запросов.</param>
		/// <returns>Результат запроса.</returns>
		public virtual TResult ExecuteScalar<TResult>(DBExecutor dbExecutor) {
			string sqlText = GetSqlText();
			return HasParameters
				? dbExecutor.InternalExecuteScalar<TResult>(sqlText, Parameters)
				: dbExecutor.InternalExecuteScalar<TResult>(sqlText);
		}

		/// <summary>
		/// Возвращает используемые в запросе параметры.
		/// </summary>
		/// <returns>Коллекция используемых запросом параметров.</returns>
		public virtual QueryParameterCollection GetUsingParameters() {
			// A new collection is built on each call; it is owned by this query but is not
			// Parameters itself.
			var usingParameters = new QueryParameterCollection { ParentParametrizedQuery = this };
			if (HasCondition) {
				// Parameters are collected from WHERE, ORDER BY, HAVING and unions, in that order.
				// Joins and GROUP BY are not searched here.
				QueryParameterUtilities.AddUsingParameters(Condition, usingParameters);
			}
			if (HasOrderByItems) {
				QueryParameterUtilities.AddUsingParameters(OrderByItems, usingParameters);
			}
			if (HasHavingCondition) {
				QueryParameterUtilities.AddUsingParameters(HavingCondition, usingParameters);
			}
			if (HasUnionQueries) {
				QueryParameterUtilities.AddUsingParameters(UnionQueries, usingParameters);
			}
			return usingParameters;
		}

		/// <summary>
		/// Сбрасывает состояние параметров запроса.
		/// </summary>
		public void ResetParameters() {
			// Skips the call when there are no parameters, so no empty collection is created.
			if (!HasParameters) {
				return;
			}
			Parameters.ResetParameters();
		}

		/// <summary>
		/// Инициализирует параметры запроса.
		/// </summary>
		/// <returns>Коллекция используемых запросом параметров.</returns>
		public QueryParameterCollection InitializeParameters() {
			// Existing parameters are reset first so values from an earlier run do not mix with
			// those collected now.
			ResetParameters();
			QueryParameterCollection usingUysingParameters = GetUsingParameters();
			if (usingUysingParameters == null || usingUysingParameters.Count == 0) {
				// Unique names are still generated when nothing was collected, so parameters added
				// directly are named too.
				Parameters.GenerateUniqueNames();
				return usingUysingParameters;
			}
			// Collected parameters are added to Parameters before renaming, so names stay unique
			// across both sets.
			Parameters.AddRange(usingUysingParameters);
			Parameters.GenerateUniqueNames();
			return usingUysingParameters;
		}

		/// <summary>
		/// The interface version drops the returned collection.
		/// </summary>
		void IParametrizedQuery.InitializeParameters() {
			InitializeParameters();
		}

		/// <summary>
		/// Добавляет связь с таблицей.
		/// </summary>
		/// <param name="joinType">Тип связи.</param>
		/// <param name="schemaName">Название схемы.</param>
		/// <returns>Объект связи с таблицей.</returns>
		public Join Join(JoinType joinType, string schemaName) {
			return Join(joinType, new QuerySourceExpression(schemaName));
		}

		/// <summary>
		/// Добавляет связь с подзапросом.
		/// </summary>
		/// <param name="joinType">Тип связи.</param>
		/// <param name="subSelect">Запрос-селект.</param>
		/// <returns>Объект связи с подзапросом.</returns>
		public Join Join(JoinType joinType, Select subSelect) {
			return Join(joinType, new QuerySourceExpression(subSelect));
		}

		/// <summary>
		/// Добавляет связь с подзапросом.
		/// </summary>
		/// <param name="joinType">Тип связи.</param>
		/// <param name="subSelectQuery">Подзапрос.</param>
		/// <returns>Объект связи с подзапросом.</returns>
		public Join Join(JoinType joinType, Query subSelectQuery) {
			return Join(joinType, new QuerySourceExpression(subSelectQuery));
		}

		/// <summary>
		/// Добавляет связь.
		/// </summary>
		/// <param name="joinType">Тип связи.</param>
		/// <param name="sourceExpression">Левая таблица связи.</param>
		/// <returns>Новая связь связь.</returns>
		public Join Join(JoinType joinType, QuerySourceExpression sourceExpression) {
			// The join belongs to this query and is added in call order, which is the order joins
			// keep in the collection.
			Join join = new Join(this) {
				JoinType = joinType,
				SourceExpression = sourceExpression
			};
			Joins.Add(join);
			return join;
		}

		/// <summary>
		/// Добавляет INNER связь.
		/// </summary>
		/// <param name="schemaName">Название схемы.</param>
		/// <returns>Объект связи с таблицей.</returns>
		public Join InnerJoin(string schemaName) {
			return Join(JoinType.Inner, new QuerySourceExpression(schemaName));
		}

		/// <summary>
		/// Добавляет INNER связь.
		/// </summary>
		/// <param name="subSelect">Запрос-селект.</param>
		/// <returns>Объект связи с подзапросом.</returns>
		public Join InnerJoin(Select subSelect) {
			return Join(JoinType.Inner, new QuerySourceExpression(subSelect));
		}

		/// <summary>
		/// Добавляет INNER связь.
		/// </summary>
		/// <param name="subSelectQuery">Подзапрос.</param>
		/// <returns>Объект связи с подзапросом.</returns>
		public Join InnerJoin(Query subSelectQuery) {
			return Join(JoinType.Inner, new QuerySourceExpression(subSelectQuery));
		}

		/// <summary>
		/// Добавляет INNER связь.
		/// </summary>
		/// <param name="sourceExpression">Левая таблица связи.</param>
		/// <returns>Новая связь связь.</returns>
		public Join InnerJoin(QuerySourceExpression sourceExpression) {
			return Join(JoinType.Inner, sourceExpression);
		}

		/// <summary>
		/// Добавляет LEFT OUTER связь.
		/// </summary>
		/// <param name="schemaName">Название схемы.</param>
		/// <returns>Объект связи с таблицей.</returns>
		public Join LeftOuterJoin(string schemaName) {
			return Join(JoinType.LeftOuter, new QuerySourceExpression(schemaName));
		}

		/// <summary>
		/// Добавляет LEFT OUTER связь.
		/// </summary>
		/// <param name="subSelect">Запрос-селект.</param>
		/// <returns>Объект связи с подзапросом.</returns>
		public Join LeftOuterJoin(Select subSelect) {
			return Join(JoinType.LeftOuter, new QuerySourceExpression(subSelect));
		}

		/// <summary>
		/// Добавляет LEFT OUTER связь.
		/// </summary>
		/// <param name="subSelectQuery">Подзапрос.</param>
		/// <returns>Объект связи с подзапросом.</returns>
		public Join LeftOuterJoin(Query subSelectQuery) {
			return Join(JoinType.LeftOuter, new QuerySourceExpression(subSelectQuery));
		}

		/// <summary>
		/// Добавляет LEFT OUTER связь.
		/// </summary>
		/// <param name="sourceExpression">Левая таблица связи.</param>
		/// <returns>Новая связь связь.</returns>
		public Join LeftOuterJoin(QuerySourceExpression sourceExpression) {
			return Join(JoinType.LeftOuter, sourceExpression);
		}

		/// <summary>
		/// Добавляет RIGHT OUTER связь.
		/// </summary>
		/// <param name="schemaName">Название схемы.</param>
		/// <returns>Объект связи с таблицей.</returns>
		public Join RightOuterJoin(string schemaName) {
			return Join(JoinType.RightOuter, new QuerySourceExpression(schemaName));
		}

		/// <summary>
		/// Добавляет RIGHT OUTER связь.
		/// </summary>
		/// <param name="subSelect">Запрос-селект.</param>
		/// <returns>Объект связи с подзапросом.</returns>
		public Join RightOuterJoin(Select subSelect) {
			return Join(JoinType.RightOuter, new QuerySourceExpression(subSelect));
		}

		/// <summary>
		/// Добавляет RIGHT OUTER связь.
		/// </summary>
		/// <param name="subSelectQuery">Подзапрос.</param>
		/// <returns>Объект связи с подзапросом.</returns>
		public Join RightOuterJoin(Query subSelectQuery) {
			return Join(JoinType.RightOuter, new QuerySourceExpression(subSelectQuery));
		}

		/// <summary>
		/// Добавляет RIGHT OUTER связь.
		/// </summary>
		/// <param name="sourceExpression">Левая таблица связи.</param>
		/// <returns>Новая связь связь.</returns>
		public Join RightOuterJoin(QuerySourceExpression sourceExpression) {
			return Join(JoinType.RightOuter, sourceExpression);
		}

		/// <summary>
		/// Добавляет FULL OUTER связь.
		/// </summary>
		/// <param name="schemaName">Название схемы.</param>
		/// <returns>Объект связи с таблицей.</returns>
		public Join FullOuterJoin(string schemaName) {
			return Join(JoinType.FullOuter, new QuerySourceExpression(schemaName));
		}

		/// <summary>
		/// Добавляет FULL OUTER связь.
		/// </summary>
		/// <param name="subSelect">Запрос-селект.</param>
		/// <returns>Объект связи с подзапросом.</returns>
		public Join FullOuterJoin(Select subSelect) {
			return Join(JoinType.FullOuter, new QuerySourceExpression(subSelect));
		}

		/// <summary>
		/// Добавляет FULL OUTER связь.
		/// </summary>
		/// <param name="subSelectQuery">Подзапрос.</param>
		/// <returns>Объект связи с подзапросом.</returns>
		public Join FullOuterJoin(Query subSelectQuery) {
			return Join(JoinType.FullOuter, new QuerySourceExpression(subSelectQuery));
		}

		/// <summary>
		/// Добавляет FULL OUTER связь.
		/// </summary>
		/// <param name="sourceExpression">Левая таблица связи.</param>
		/// <returns>Новая связь связь.</returns>
		public Join FullOuterJoin(QuerySourceExpression sourceExpression) {
			return Join(JoinType.FullOuter, sourceExpression);
		}

		/// <summary>
		/// Добавляет условие (WHERE <...>).
		/// </summary>
		/// <returns>Новое условие.</returns>
		public QueryCondition Where() {
			QueryCondition condition = AddWhereCondition((QueryColumnExpression)null);
			// A blank condition with no left expression; the caller fills it through the returned
			// object.
			condition.ConditionType = QueryConditionType.Blank;
			return condition;
		}

		/// <summary>
		/// Добавляет условие (WHERE table [.column].) с левым выражением.
		/// </summary>
		/// <param name="sourceColumnAlias">Псевдоним колонки левой таблицы левого выражения.</param>
		/// <returns>Новое условие.</returns>
		public QueryCondition Where(string sourceColumnAlias) {
			return AddWhereCondition(new QueryColumnExpression(sourceColumnAlias));
		}

		/// <summary>
		/// Добавляет условие (WHERE table.column) с левым выражением.
		/// </summary>
		/// <param name="sourceAlias">Псевдоним таблицы левого выражения.</param>
		/// <param name="sourceColumnAlias">Псевдоним колонки левой таблицы левого выражения.</param>
		/// <returns>Новое условие.</returns>
		public QueryCondition Where(string sourceAlias, string sourceColumnAlias) {
			return AddWhereCondition(new QueryColumnExpression(sourceAlias,
				sourceColumnAlias));
		}

		/// <summary>
		/// Добавляет условие (WHERE SELECT ...) с левым выражением.
		/// </summary>
		/// <param name="subSelect">Подзапрос. Левое выражение.</param>
		/// <returns>Новое условие.</returns>
		public QueryCondition Where(Select subSelect) {
			return AddWhereCondition(new QueryColumnExpression(subSelect));
		}

		/// <summary>
		/// Добавляет условие (WHERE SELECT ...) с левым выражением.
		/// </summary>
		/// <param name="subSelectQuery">Подзапрос. Левое выражение.</param>
		/// <returns>Новое условие.</returns>
		public QueryCondition Where(Query subSelectQuery) {
			return AddWhereCondition(new QueryColumnExpression(subSelectQuery));
		}

		/// <summary>
		/// Добавляет условие (WHERE @parameterName) с левым выражением.
		/// </summary>
		/// <param name="parameter">Параметр запроса. Левое выражение.</param>
		/// <returns>Новое условие.</returns>
		public QueryCondition Where(QueryParameter parameter) {
			return AddWhereCondition(new QueryColumnExpression(parameter));
		}

		/// <summary>
		/// Добавляет условие (WHERE <columnExpression>) с левым выражением.
		/// </summary>
		/// <param name="columnExpression">Левое выражение.</param>
		/// <returns>Новое условие.</returns>
		public QueryCondition Where(QueryColumnExpression columnExpression) {
			return AddWhereCondition(columnExpression);
		}

		/// <summary>
		/// Добавляет условие (WHERE <columnExpression>).
		/// </summary>
		/// <param name="expression">Левое выражение.</param>
		/// <returns>Новое условие.</returns>
		public QueryCondition Where(IQueryColumnExpressionConvertible expression) {
			return AddWhereCondition(expression.GetQueryColumnExpression());
		}

		/// <summary>
		/// Добавляет условие (WHERE <condition>).
		/// </summary>
		/// <param name="condition">Новое условие.</param>
		/// <returns>Текущий запрос.</returns>
		public Query Where(QueryCondition condition) {
			AddWhereCondition(condition);
			return this;
		}

		/// <summary>
		/// Добавляет И-условие (AND <...>).
		/// </summary>
		/// <returns>Новое условие.</returns>
		public QueryCondition And() {
			// Added to the current block, not the WHERE root; needs Where, Having or an open block
			// first.
			QueryCondition condition = AddAndConditionToCurrent((QueryColumnExpression)null);
			condition.ConditionType = QueryConditionType.Blank;
			return condition;
		}

		/// <summary>
		/// Добавляет И-условие (AND table [.column]) с левым выражением.
		/// </summary>
		/// <param name="sourceColumnAlias">Псевдоним колонки левой таблицы левого выражения.</param>
		/// <returns>Новое условие.</returns>
		public QueryCondition And(string sourceColumnAlias) {
			return AddAndConditionToCurrent(new QueryColumnExpression(sourceColumnAlias));
		}

		/// <summary>
		/// Добавляет И-условие (AND table.column) с левым выражением.
		/// </summary>
		/// <param name="sourceAlias">Псевдоним таблицы левого выражения.</param>
		/// <param name="sourceColumnAlias">Псевдоним колонки левой таблицы левого выражения.</param>
		/// <returns>Новое условие.</returns>
		public QueryCondition And(string sourceAlias, string sourceColumnAlias) {
			return AddAndConditionToCurrent(new QueryColumnExpression(sourceAlias,
				sourceColumnAlias));
		}

		/// <summary>
		/// Добавляет И-условие (AND <columnExpression>) с левым выражением.
		/// </summary>
		/// <param name="subSelect">Подзапрос. Левое выражение.</param>
		/// <returns>Новое условие.</returns>
		public QueryCondition And(Select subSelect) {
			return AddAndConditionToCurrent(new QueryColumnExpression(subSelect));
		}

		/// <summary>
		/// Добавляет И-условие (AND <columnExpression>) с левым выражением.
		/// </summary>
		/// <param name="subSelectQuery">Подзапрос. Левое выражение.</param>
		/// <returns>Новое условие.</returns>
		public QueryCondition And(Query subSelectQuery) {
			return AddAndConditionToCurrent(new QueryColumnExpression(subSelectQuery));
		}

		/// <summary>
		/// Добавляет И-условие (AND @parameterName) с левым выражением.
		/// </summary>
		/// <param name="parameter">Параметр запроса. Левое выражение.</param>
		/// <returns>Новое условие.</returns>
		public QueryCondition And(QueryParameter parameter) {
			return AddAndConditionToCurrent(new QueryColumnExpression(parameter));
		}

		/// <summary>
		/// Добавляет И-условие (AND <columnExpression>) с левым выражением.
		/// </summary>
		/// <param name="columnExpression">Левое выражение.</param>
		/// <returns>Новое условие.</returns>
		public QueryCondition And(QueryColumnExpression columnExpression) {
			return AddAndConditionToCurrent(columnExpression);
		}

		/// <summary>
		/// Добавляет И-условие (AND <expression>) с левым выражением.
		/// </summary>
		/// <param name="expression">Левое выражение.</param>
		/// <returns>Новое условие.</returns>
		public QueryCondition And(IQueryColumnExpressionConvertible expression) {
			return AddAndConditionToCurrent(expression.GetQueryColumnExpression());
		}

		/// <summary>
		/// Добавляет И-условие (AND <condition>).
		/// </summary>
		/// <param name="condition">Новое условие.</param>
		/// <returns>Текущий запрос</returns>
		public Query And(QueryCondition condition) {
			AddAndConditionToCurrent(condition);
			return this;
		}

		/// <summary>
		/// Добавляет ИЛИ-условие (OR <...>).
		/// </summary>
		/// <returns>Новое условие.</returns>
		public QueryCondition Or() {
			QueryCondition condition = AddOrConditionToCurrent((QueryColumnExpression)null);
			condition.ConditionType = QueryConditionType.Blank;
			return condition;
		}

		/// <summary>
		/// Добавляет ИЛИ-условие (OR table [.column]) с левым выражением.
		/// </summary>
		/// <param name="sourceColumnAlias">Псевдоним столбца левой таблицы левого выражения.</param>
		/// <returns>Новое условие.</returns>
		public QueryCondition Or(string sourceColumnAlias) {
			return AddOrConditionToCurrent(new QueryColumnExpression(sourceColumnAlias));
		}

		/// <summary>
		/// Добавляет ИЛИ-условие (OR table.column) с левым выражением.
		/// </summary>
		/// <param name="sourceAlias">Псевдоним таблицы левого выражения.</param>
		/// <param name="sourceColumnAlias">Псевдоним колонки левой таблицы левого выражения.</param>
		/// <returns>Новое условие.</returns>
		public QueryCondition Or(string sourceAlias, string sourceColumnAlias) {
			return AddOrConditionToCurrent(new QueryColumnExpression(sourceAlias,
				sourceColumnAlias));
		}

		/// <summary>
		/// Добавляет ИЛИ-условие (OR <columnExpression>) с левым выражением.
		/// </summary>
		/// <param name="subSelect">Подзапрос. Левое выражение.</param>
		/// <returns>Новое условие.</returns>
		public QueryCondition Or(Select subSelect) {
			return AddOrConditionToCurrent(new QueryColumnExpression(subSelect));
		}

		/// <summary>
		/// Добавляет ИЛИ-условие (OR <columnExpression>) с левым выражением.
		/// </summary>
		/// <param name="subSelectQuery">Подзапрос. Левое выражение.</param>
		/// <returns>Новое условие.</returns>
		public QueryCondition Or(Query subSelectQuery) {
			return AddOrConditionToCurrent(new QueryColumnExpression(subSelectQuery));
		}

		/// <summary>
		/// Добавляет ИЛИ-условие (OR @parameterName) с левым выражением.
		/// </summary>
		/// <param name="parameter">Параметр запроса. Левое выражение.</param>
		/// <returns>Новое условие.</returns>
		public QueryCondition Or(QueryParameter parameter) {
			return AddOrConditionToCurrent(new QueryColumnExpression(parameter));
		}

		/// <summary>
		/// Добавляет ИЛИ-условие (OR <columnExpression>) с левым выражением.
		/// </summary>
		/// <param name="columnExpression">Левое выражение.</param>
		/// <returns>Новое условие.</returns>
		public QueryCondition Or(QueryColumnExpression columnExpression) {
			return AddOrConditionToCurrent(columnExpression);
		}

		/// <summary>
		/// Добавляет ИЛИ-условие (OR <columnExpression>) с левым выражением.
		/// </summary>
		/// <param name="expression">Левое выражение.</param>
		/// <returns>Новое условие.</returns>
		public QueryCondition Or(IQueryColumnExpressionConvertible expression) {
			return AddOrConditionToCurrent(expression.GetQueryColumnExpression());
		}

		/// <summary>
		/// Добавляет ИЛИ-условие (OR <condition>).
		/// </summary>
		/// <param name="condition">Новое условие.</param>
		/// <returns>Текущий запрос</returns>
		public Query Or(QueryCondition condition) {
			AddOrConditionToCurrent(condition);
			return this;
		}

		/// <summary>
		/// Добавляет условие с указанием логического оператора (AND <...> или OR <...>).
		/// </summary>
		/// <param name="logicalOperation">Логическая операция.</param>
		/// <returns>Новое условие.</returns>
		public QueryCondition AddCondition(LogicalOperation logicalOperation) {
			// Undefined has no SQL form, so it is rejected even when the operation would be
			// ignored below.
			if (logicalOperation == LogicalOperation.Undefined) {
				throw new UnsupportedTypeException(new LocalizableString("DorraVex.Common",
					"Common.Exception.UnsupportedEnumValue"), logicalOperation.ToString(), "logicalOperation");
			}
			// With an empty WHERE the operation is ignored and a plain Where is added, since the
			// first condition has no preceding AND or OR. Because Where resets the stack, the
			// condition goes to the WHERE root even if HAVING was current.
			return HasCondition
				? (logicalOperation == LogicalOperation.And ? And() : Or())
				: Where();
		}

		/// <summary>
		/// Добавляет условие с указанием логического оператора (AND table [.column] или OR table [.column]).
		/// с левым выражением.
		/// </summary>
		/// <param name="sourceColumnAlias">Псевдоним колонки левой таблицы левого выражения.</param>
		/// <param name="logicalOperation">Логическая операция.</param>
		/// <returns>Новое условие.</returns>
		public QueryCondition AddCondition(string sourceColumnAlias, LogicalOperation logicalOperation) {
			if (logicalOperation == LogicalOperation.Undefined) {
				throw new UnsupportedTypeException(new LocalizableString("DorraVex.Common",
					"Common.Exception.UnsupportedEnumValue"), logicalOperation.ToString(), "logicalOperation");
			}
			// HasCondition looks only at the WHERE root, so when it is true And/Or add to whatever
			// block is current, which may be HAVING or an open block.
			return HasCondition
				? (logicalOperation == LogicalOperation.And
					? And(sourceColumnAlias)
					: Or(sourceColumnAlias))
				: Where(sourceColumnAlias);
		}

		/// <summary>
		/// Добавляет условие (AND table.column или OR table.column) с левым выражением.
		/// </summary>
		/// <param name="sourceAlias">Псевдоним таблицы левого выражения.</param>
		/// <param name="sourceColumnAlias">Псевдоним колонки левой таблицы левого выражения.</param>
		/// <param name="logicalOperation">Логическая операция.</param>
		/// <returns>Новое условие.</returns>
		public QueryCondition AddCondition(string sourceAlias, string sourceColumnAlias,
				LogicalOperation logicalOperation) {
			if (logicalOperation == LogicalOperation.Undefined) {
				throw new UnsupportedTypeException(new LocalizableString("DorraVex.Common",
					"Common.Exception.UnsupportedEnumValue"), logicalOperation.ToString(), "logicalOperation");
			}
			return HasCondition
				? (logicalOperation == LogicalOperation.And
					? And(sourceAlias, sourceColumnAlias)
					: Or(sourceAlias, sourceColumnAlias))
				: Where(sourceAlias, sourceColumnAlias);
		}

		/// <summary>
		/// Добавляет условие (AND <columnExpression> или OR <columnExpression>) с левым выражением.
		/// </summary>
		/// <param name="subSelect">Подзапрос. Левое выражение.</param>
		/// <param name="logicalOperation">Логическая операция.</param>
		/// <returns>Новое условие.</returns>
		public QueryCondition AddCondition(Select subSelect, LogicalOperation logicalOperation) {
			if (logicalOperation == LogicalOperation.Undefined) {
				throw new UnsupportedTypeException(new LocalizableString("DorraVex.Common",
					"Common.Exception.UnsupportedEnumValue"), logicalOperation.ToString(), "logicalOperation");
			}
			return HasCondition
				? (logicalOperation == LogicalOperation.And ? And(subSelect) : Or(subSelect))
				: Where(subSelect);
		}

		/// <summary>
		/// Добавляет условие (AND <columnExpression> или OR <columnExpression>) с левым выражением.
		/// </summary>
		/// <param name="subSelectQuery">Подзапрос. Левое выражение.</param>
		/// <param name="logicalOperation">Логическая операция.</param>
		/// <returns>Новое условие.</returns>
		public QueryCondition AddCondition(Query subSelectQuery, LogicalOperation logicalOperation) {
			if (logicalOperation == LogicalOperation.Undefined) {
				throw new UnsupportedTypeException(new LocalizableString("DorraVex.Common",
					"Common.Exception.UnsupportedEnumValue"), logicalOperation.ToString(), "logicalOperation");
			}
			return HasCondition
				? (logicalOperation == LogicalOperation.And ? And(subSelectQuery) : Or(subSelectQuery))
				: Where(subSelectQuery);
		}

		/// <summary>
		/// Добавляет условие (AND @parameterName или OR @parameterName) с левым выражением.
		/// </summary>
		/// <param name="parameter">Параметр запроса. Левое выражение.</param>
		/// <param name="logicalOperation">Логическая операция.</param>
		/// <returns>Новое условие.</returns>
		public QueryCondition AddCondition(QueryParameter parameter, LogicalOperation logicalOperation) {
			if (logicalOperation == LogicalOperation.Undefined) {
				throw new UnsupportedTypeException(new LocalizableString("DorraVex.Common",
					"Common.Exception.UnsupportedEnumValue"), logicalOperation.ToString(), "logicalOperation");
			}
			return HasCondition
				? (logicalOperation == LogicalOperation.And ? And(parameter) : Or(parameter))
				: Where(parameter);
		}

		/// <summary>
		/// Добавляет условие (AND <columnExpression> или OR <columnExpression>) с левым выражением.
		/// </summary>
		/// <param name="columnExpression">Левое выражение.</param>
		/// <param name="logicalOperation">Логическая операция.</param>
		/// <returns>Новое условие.</returns>
		public QueryCondition AddCondition(QueryColumnExpression columnExpression, LogicalOperation logicalOperation) {
			if (logicalOperation == LogicalOperation.Undefined) {
				throw new UnsupportedTypeException(new LocalizableString("DorraVex.Common",
					"Common.Exception.UnsupportedEnumValue"), logicalOperation.ToString(), "logicalOperation");
			}
			return HasCondition
				? (logicalOperation == LogicalOperation.And
					? And(columnExpression)
					: Or(columnExpression))
				: Where(columnExpression);
		}

		/// <summary>
		/// Добавляет условие (AND <expression> или OR <expression>) с левым выражением.
		/// </summary>
		/// <param name="expression">Левое выражение.</param>
		/// <param name="logicalOperation">Логическая операция.</param>
		/// <returns>Новое условие.</returns>
		public QueryCondition AddCondition(IQueryColumnExpressionConvertible expression, LogicalOperation logicalOperation) {
			if (logicalOperation == LogicalOperation.Undefined) {
				throw new UnsupportedTypeException(new LocalizableString("DorraVex.Common",
					"Common.Exception.UnsupportedEnumValue"), logicalOperation.ToString(), "logicalOperation");
			}
			return HasCondition
				? (logicalOperation == LogicalOperation.And
					? And(expression)
					: Or(expression))
				: Where(expression);
		}

		/// <summary>
		/// Добавляет условие с указанием логического оператора (AND <condition> или OR <condition>).
		/// </summary>
		/// <param name="condition">Новое условие.</param>
		/// <param name="logicalOperation">Логическая операция.</param>
		/// <returns>Текущий запрос.</returns>
		public Query AddCondition(QueryCondition condition, LogicalOperation logicalOperation) {
			if (logicalOperation == LogicalOperation.Undefined) {
				throw new UnsupportedTypeException(new LocalizableString("DorraVex.Common",
					"Common.Exception.UnsupportedEnumValue"), logicalOperation.ToString(), "logicalOperation");
			}
			// Returns the query, not the condition, since the caller already holds the condition.
			return HasCondition
				? (logicalOperation == LogicalOperation.And ? And(condition) : Or(condition))
				: Where(condition);
		}

		/// <summary>
		/// Добавляет условие через AND (или как первое условие WHERE).
		/// </summary>
		/// <param name="condition">Новое условие.</param>
		/// <returns>Текущий запрос.</returns>
		public Query AddCondition(QueryCondition condition) {
			return AddCondition(condition, LogicalOperation.And);
		}

		/// <summary>
		/// Закрывает текущий блок скобок.
		/// </summary>
		/// <returns>Текущий запрос.</returns>
		public Query CloseBlock() {
			// Only an empty stack is refused. Closing the root is allowed and leaves no current
			// block, after which And/Or throw until Where or Having is called.
			if (ConditionStack.Count == 0) {
				throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core",
					"Query.Exception.ImpossibleCloseBlock"));
			}
			ConditionStack.Pop();
			return this;
		}

		/// <summary>
		/// Добавляет параметры упорядочивания запроса о колонке.
		/// </summary>
		/// <param name="direction">Порядок сортировки.</param>
		/// <param name="sourceColumnAlias">Псевдоним колонки.</param>
		/// <returns>Текущий запрос.</returns>
		public Query OrderBy(OrderDirectionStrict direction, string sourceColumnAlias) {
			QueryColumnExpression columnExpression = new QueryColumnExpression(sourceColumnAlias);
			// Items are rendered in the order added, so the first OrderBy call is the primary sort
			// key.
			OrderByItems.Add(new OrderByItem(columnExpression, direction));
			return this;
		}

		/// <summary>
		/// Добавляет параметры упорядочивания запроса о таблице и колонке.
		/// </summary>
		/// <param name="direction">Порядок сортировки.</param>
		/// <param name="sourceAlias">Псевдоним таблицы.</param>
		/// <param name="sourceColumnAlias">Псевдоним колонки.</param>
		/// <returns>Текущий запрос.</returns>
		public Query OrderBy(OrderDirectionStrict direction, string sourceAlias, string sourceColumnAlias) {
			QueryColumnExpression columnExpression = new QueryColumnExpression(sourceAlias, sourceColumnAlias);
			OrderByItems.Add(new OrderByItem(columnExpression, direction));
			return this;
		}

		/// <summary>
		/// Добавляет параметры упорядочивания запроса о функции и колонке.
		/// </summary>
		/// <param name="direction">Порядок сортировки.</param>
		/// <param name="queryFunction">Функция запроса.</param>
		/// <returns>Текущий запрос.</returns>
		public Query OrderBy(OrderDirectionStrict direction, QueryFunction queryFunction) {
			QueryColumnExpression columnExpression = new QueryColumnExpression(queryFunction);
			OrderByItems.Add(new OrderByItem(columnExpression, direction));
			return this;
		}

		/// <summary>
		/// Добавляет параметры сортировки с подзапросом.
		/// </summary>
		/// <param name="direction">Порядок сортировки.</param>
		/// <param name="subSelect">Запрос-селект.</param>
		/// <returns>Текущий запрос.</returns>
		public Query OrderBy(OrderDirectionStrict direction, Select subSelect) {
			QueryColumnExpression columnExpression = new QueryColumnExpression(subSelect);
			OrderByItems.Add(new OrderByItem(columnExpression, direction));
			return this;
		}

		/// <summary>
		/// Добавляет параметры сортировки с подзапросом.
		/// </summary>
		/// <param name="direction">Порядок сортировки.</param>
		/// <param name="subSelectQuery">Подзапрос.</param>
		/// <returns>Текущий запрос.</returns>
		public Query OrderBy(OrderDirectionStrict direction, Query subSelectQuery) {
			QueryColumnExpression columnExpression = new QueryColumnExpression(subSelectQuery);
			OrderByItems.Add(new OrderByItem(columnExpression, direction));
			return this;
		}

		/// <summary>
		/// Добавляет параметры сортировки с выражением колонки.
		/// </summary>
		/// <param name="direction">Порядок сортировки.</param>
		/// <param name="columnExpression">Выражение колонки.</param>
		/// <returns>Текущий запрос.</returns>
		public Query OrderBy(OrderDirectionStrict direction, QueryColumnExpression columnExpression) {
			OrderByItems.Add(new OrderByItem(columnExpression, direction));
			return this;
		}

		/// <summary>
		/// Добавляет параметры сортировки с выражением колонки.
		/// </summary>
		/// <param name="direction">Порядок сортировки.</param>
		/// <param name="expression">Выражение колонки.</param>
		/// <returns>Текущий запрос.</returns>
		public Query OrderBy(OrderDirectionStrict direction, IQueryColumnExpressionConvertible expression) {
			OrderByItems.Add(new OrderByItem(expression.GetQueryColumnExpression(), direction));
			return this;
		}

		/// <summary>
		/// Добавляет параметры упорядочивания запроса по возрастанию колонки.
		/// </summary>
		/// <param name="sourceColumnAlias">Псевдоним колонки.</param>
		/// <returns>Текущий запрос.</returns>
		public Query OrderByAsc(string sourceColumnAlias) {
			OrderBy(OrderDirectionStrict.Asc, sourceColumnAlias);
			return this;
		}

		/// <summary>
		/// Добавляет параметры упорядочивания запроса по возрастанию о таблице и колонке.
		/// </summary>
		/// <param name="sourceAlias">Псевдоним таблицы.</param>
		/// <param name="sourceColumnAlias">Псевдоним колонки.</param>
		/// <returns>Текущий запрос.</returns>
		public Query OrderByAsc(string sourceAlias, string sourceColumnAlias) {
			OrderBy(OrderDirectionStrict.Asc, sourceAlias, sourceColumnAlias);
			return this;
		}

		/// <summary>
		/// Добавляет параметры упорядочивания запроса по возрастанию с подзапросом.
		/// </summary>
		/// <param name="subSelect">Подзапрос.</param>
		/// <returns>Текущий запрос.</returns>
		public Query OrderByAsc(Select subSelect) {
			OrderBy(OrderDirectionStrict.Asc, subSelect);
			return this;
		}

		/// <summary>
		/// Добавляет параметры упорядочивания запроса по возрастанию с подзапросом.
		/// </summary>
		/// <param name="subSelectQuery">Подзапрос.</param>
		/// <returns>Текущий запрос.</returns>
		public Query OrderByAsc(Query subSelectQuery) {
			OrderBy(OrderDirectionStrict.Asc, subSelectQuery);
			return this;
		}

		/// <summary>
		/// Добавляет параметры упорядочивания запроса по возрастанию с выражением колонки.
		/// </summary>
		/// <param name="columnExpression">Выражение колонки.</param>
		/// <returns>Текущий запрос.</returns>
		public Query OrderByAsc(QueryColumnExpression columnExpression) {
			OrderBy(OrderDirectionStrict.Asc, columnExpression);
			return this;
		}

		/// <summary>
		/// Добавляет параметры упорядочивания запроса по возрастанию с выражением колонки.
		/// </summary>
		/// <param name="expression">Выражение колонки.</param>
		/// <returns>Текущий запрос.</returns>
		public Query OrderByAsc(IQueryColumnExpressionConvertible expression) {
			OrderBy(OrderDirectionStrict.Asc, expression.GetQueryColumnExpression());
			return this;
		}

		/// <summary>
		/// Добавляет параметры упорядочивания запроса по убыванию колонки.
		/// </summary>
		/// <param name="sourceColumnAlias">Псевдоним колонки.</param>
		/// <returns>Текущий запрос.</returns>
		public Query OrderByDesc(string sourceColumnAlias) {
			OrderBy(OrderDirectionStrict.Desc, sourceColumnAlias);
			return this;
		}

		/// <summary>
		/// Добавляет параметры упорядочивания запроса по убыванию о таблице и колонке.
		/// </summary>
		/// <param name="sourceAlias">Псевдоним таблицы.</param>
		/// <param name="sourceColumnAlias">Псевдоним колонки.</param>
		/// <returns>Текущий запрос.</returns>
		public Query OrderByDesc(string sourceAlias, string sourceColumnAlias) {
			OrderBy(OrderDirectionStrict.Desc, sourceAlias, sourceColumnAlias);
			return this;
		}

		/// <summary>
		/// Добавляет параметры упорядочивания запроса по убыванию с подзапросом.
		/// </summary>
		/// <param name="subSelect">Подзапрос.</param>
		/// <returns>Текущий запрос.</returns>
		public Query OrderByDesc(Select subSelect) {
			OrderBy(OrderDirectionStrict.Desc, subSelect);
			return this;
		}

		/// <summary>
		/// Добавляет параметры упорядочивания запроса по убыванию с подзапросом.
		/// </summary>
		/// <param name="subSelectQuery">Подзапрос.</param>
		/// <returns>Текущий запрос.</returns>
		public Query OrderByDesc(Query subSelectQuery) {
			OrderBy(OrderDirectionStrict.Desc, subSelectQuery);
			return this;
		}

		/// <summary>
		/// Добавляет параметры упорядочивания запроса по убыванию с выражением колонки.
		/// </summary>
		/// <param name="columnExpression">Выражение колонки.</param>
		/// <returns>Текущий запрос.</returns>
		public Query OrderByDesc(QueryColumnExpression columnExpression) {
			OrderBy(OrderDirectionStrict.Desc, columnExpression);
			return this;
		}

		/// <summary>
		/// Добавляет параметры упорядочивания запроса по убыванию с выражением колонки.
		/// </summary>
		/// <param name="expression">Выражение колонки.</param>
		/// <returns>Текущий запрос.</returns>
		public Query OrderByDesc(IQueryColumnExpressionConvertible expression) {
			OrderBy(OrderDirectionStrict.Desc, expression.GetQueryColumnExpression());
			return this;
		}

		/// <summary>
		/// Добавляет параметры группировки.
		/// </summary>
		/// <param name="sourceColumnAlias">Псевдоним колонки.</param>
		/// <returns>Текущий запрос.</returns>
		public Query GroupBy(string sourceColumnAlias) {
			QueryColumnExpression columnExpression = new QueryColumnExpression(sourceColumnAlias);
			// Duplicate columns are not filtered; each call adds another GROUP BY item.
			GroupByItems.Add(columnExpression);
			return this;
		}

		/// <summary>
		/// Добавляет параметры группировки.
		/// </summary>
		/// <param name="sourceAlias">Псевдоним таблицы.</param>
		/// <param name="sourceColumnAlias">Псевдоним колонки.</param>
		/// <returns>Текущий запрос.</returns>
		public Query GroupBy(string sourceAlias, string sourceColumnAlias) {
			QueryColumnExpression columnExpression = new QueryColumnExpression(sourceAlias, sourceColumnAlias);
			GroupByItems.Add(columnExpression);
			return this;
		}

		/// <summary>
		/// Добавляет параметры группировки.
		/// </summary>
		/// <param name="columnExpression">Выражение колонки.</param>
		/// <returns>Текущий запрос.</returns>
		public Query GroupBy(QueryColumnExpression columnExpression) {
			GroupByItems.Add(columnExpression);
			return this;
		}

		/// <summary>
		/// Добавляет параметры группировки.
		/// </summary>
		/// <param name="expression">Выражение колонки.</param>
		/// <returns>Текущий запрос.</returns>
		public Query GroupBy(IQueryColumnExpressionConvertible expression) {
			GroupByItems.Add(expression.GetQueryColumnExpression());
			return this;
		}

		/// <summary>
		/// Добавляет условие (HAVING <...>).
		/// </summary>
		/// <returns>Новое условие.</returns>
		public QueryCondition Having() {
			// Passes null as the left expression and marks the condition Blank, like Where().
			QueryCondition condition = AddHavingCondition(null);
			condition.ConditionType = QueryConditionType.Blank;
			return condition;
		}

		/// <summary>
		/// Добавляет условие (HAVING table [.column]) с левым выражением.
		/// </summary>
		/// <param name="sourceColumnAlias">Псевдоним колонки левой таблицы левого выражения.</param>
		/// <returns>Новое условие.</returns>
		public QueryCondition Having(string sourceColumnAlias) {
			return AddHavingCondition(new QueryColumnExpression(sourceColumnAlias));
		}

		/// <summary>
		/// Добавляет условие (HAVING table.column) с левым выражением.
		/// </summary>
		/// <param name="sourceAlias">Псевдоним таблицы левого выражения.</param>
		/// <param name="sourceColumnAlias">Псевдоним колонки левой таблицы левого выражения.</param>
		/// <returns>Новое условие.</returns>
		public QueryCondition Having(string sourceAlias, string sourceColumnAlias) {
			return AddHavingCondition(new QueryColumnExpression(sourceAlias,
				sourceColumnAlias));
		}

		/// <summary>
		/// Добавляет условие (HAVING SELECT ...) с левым выражением.
		/// </summary>
		/// <param name="subSelect">Подзапрос. Левое выражение.</param>
		/// <returns>Новое условие.</returns>
		public QueryCondition Having(Select subSelect) {
			return AddHavingCondition(new QueryColumnExpression(subSelect));
		}

		/// <summary>
		/// Добавляет условие (HAVING SELECT ...) с левым выражением.
		/// </summary>
		/// <param name="subSelectQuery">Подзапрос. Левое выражение.</param>
		/// <returns>Новое условие.</returns>
		public QueryCondition Having(Query subSelectQuery) {
			return AddHavingCondition(new QueryColumnExpression(subSelectQuery));
		}

		/// <summary>
		/// Добавляет условие (HAVING <columnExpression>) с левым выражением.
		/// </summary>
		/// <param name="expression">Левое выражение.</param>
		/// <returns>Новое условие.</returns>
		public QueryCondition Having(IQueryColumnExpressionConvertible expression) {
			return AddHavingCondition(expression.GetQueryColumnExpression());
		}

		/// <summary>
		/// Добавляет условие (HAVING @parameterName) с левым выражением.
		/// </summary>
		/// <param name="parameter">Параметр запроса. Левое выражение.</param>
		/// <returns>Новое условие.</returns>
		public QueryCondition Having(QueryParameter parameter) {
			return AddHavingCondition(new QueryColumnExpression(parameter));
		}

		/// <summary>
		/// Добавляет условие (HAVING <columnExpression>) с левым выражением.
		/// </summary>
		/// <param name="columnExpression">Левое выражение.</param>
		/// <returns>Новое условие.</returns>
		public QueryCondition Having(QueryColumnExpression columnExpression) {
			return AddHavingCondition(columnExpression);
		}

		/// <summary>
		/// Добавляет UNION запрос.
		/// </summary>
		/// <param name="unionSelect">Запрос добавляемый к исходному.</param>
		/// <returns>Текущий запрос.</returns>
		public Query Union(Select unionSelect) {
			UnionQueries.Add(unionSelect);
			return this;
		}

		/// <summary>
		/// Добавляет UNION запрос.
		/// </summary>
		/// <param name="unionSelectQuery">Запрос добавляемый к исходному.</param>
		/// <returns>Текущий запрос.</returns>
		public Query Union(Query unionSelectQuery) {
			// The argument is cast with as, so a query that is not a Select is added as null.
			UnionQueries.Add(unionSelectQuery as Select);
			return this;
		}

		/// <summary>
		/// Добавляет UNION ALL запрос.
		/// </summary>
		/// <param name="unionSelect">Запрос добавляемый к исходному.</param>
		/// <returns>Текущий запрос.</returns>
		public Query UnionAll(Select unionSelect) {
			// The flag is set on the appended query and stays set on that object if it is used
			// elsewhere.
			unionSelect.IsUnionTypeAll = true;
			UnionQueries.Add(unionSelect);
			return this;
		}

		/// <summary>
		/// Добавляет UNION ALL запрос.
		/// </summary>
		/// <param name="unionSelectQuery">Запрос добавляемый к исходному.</param>
		/// <returns>Текущий запрос.</returns>
		public Query UnionAll(Query unionSelectQuery) {
			unionSelectQuery.IsUnionTypeAll = true;
			UnionQueries.Add(unionSelectQuery as Select);
			return this;
		}

		/// <summary>
		/// Сбрасывает скэшированный текст запроса.
		/// </summary>
		public void ResetCachedSqlText() {
			// Only the cached text is cleared; nothing here rebuilds it.
			CachedSqlText = null;
		}

		/// <summary>
		/// Устанавливает значение параметра по имени.
		/// </summary>
		/// <param name="name">Имя параметра.</param>
		/// <param name="value">Значение параметра.</param>
		public void SetParameterValue(string name, object value) {
			// Looks the name up in Parameters; if the collection has not been created yet, reading
			// Parameters creates an empty one first.
			QueryParameter queryParameter = Parameters.GetByName(name);
			queryParameter.Value = value;
		}

		#endregion
	}

	#endregion

}
