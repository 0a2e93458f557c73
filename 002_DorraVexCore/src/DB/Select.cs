/*
 * Builds a SELECT statement fluently and runs it through a DBExecutor. Builder calls change this
 * instance and return it. A private field remembers the last column or source that was added, so
 * that As can alias it. Every execution path first calls GetSqlText, which applies the no-lock
 * hints, initializes parameters and gets the text from DBEngine. It then picks an executor
 * overload by whether parameters exist and whether the stored cancellation token can be cancelled.
 * Synchronous methods reuse the private async workers with sync set, and ToPageable derives a
 * keyset-paging query from PageableSelectOptions.
 */
#define CODE_ANALYSIS

namespace DorraVex.Core.DB
{
	#region Using directives

	using System;
	using DorraVex.Common;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Diagnostics.CodeAnalysis;
	using System.Text;
	using System.Data;
	using System.Threading.Tasks;
	using System.Threading;
	using System.Linq;

	#endregion

	#region Class: Select

	/// <summary>
	/// Управляет запросом типа select.
	/// </summary>
	/// <seealso cref="DorraVex.Core.DB.Query" />
	[SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Select",
		Justification = "Meets the specification")]
	public class Select : Query, IDBReadableCommand
	{
		#region Constructors: internal without parameters.

		/// <summary>
		/// Leaves UserConnection unassigned and keeps the default CancellationToken.None from the
		/// field initializer, so execution paths that open their own connection need UserConnection
		/// set some other way first.
		/// </summary>
		internal Select() {}

		#endregion

		#region Constructors: public

		/// <summary>
		/// Инициализирует новый экземпляр класса Select.
		/// </summary>
		/// <param name="userConnection">Данные пользовательского подключения.</param>
		public Select(UserConnection userConnection) : this(userConnection, CancellationToken.None)
		{
		}

		/// <summary>
		/// The token stored here is the one every reader execution path checks. When it can be
		/// cancelled, it is passed to the executor overloads that accept a token. The scalar paths
		/// never pass it.
		/// </summary>
		public Select(UserConnection userConnection, CancellationToken cancellationToken)
		{
			UserConnection = userConnection;
			_cancellationToken = cancellationToken;
		}

		/// <summary>
		/// Инициализирует новый экземпляр класса Select.
		/// </summary>
		/// <param name="source">Select-запрос.</param>
		public Select(Select source)
			: base(source)
		{
			// Only the members assigned below are carried over from this class's own state. The
			// last-added expression is not among them, so calling As on a fresh copy throws until
			// Column, From or CrossJoin has been called on it.
			IsDistinct = source.IsDistinct;
			QueryColumnExpressionCollection columns = source._columns;
			if (columns != null) {
				// Builds a new collection object from the source's columns, so later Column calls
				// on either query do not add to the other's collection object.
				_columns = new QueryColumnExpressionCollection(columns);
			}
			// SourceExpression is still null at this point, so the property setter only stores the
			// flag and returns before touching hints.
			CanReadUncommitedData = source.CanReadUncommitedData;
			QuerySourceExpression sourceExpression = source.SourceExpression;
			if (sourceExpression != null) {
				// The source expression is wrapped in a new QuerySourceExpression, so a later As
				// on one query's source does not rename the other query's source object.
				SourceExpression = new QuerySourceExpression(sourceExpression);
			}
			_cancellationToken = source._cancellationToken;
			// These three members are assigned as they are, not rebuilt.
			HierarchicalOptions = source.HierarchicalOptions;
			PageableOptions = source.PageableOptions;
			ConnectBySelect = source.ConnectBySelect;
		}

		#endregion

		#region Properties: internal

		/// <summary>
		/// Target of a SELECT ... INTO. Only the internal Into overloads assign it, and each call
		/// replaces the previous target.
		/// </summary>
		internal ModifyQuerySource IntoTable {
			get; set;
		}

		#endregion

		#region Properties: public

		/// <summary>
		/// Определяет, возвращает ли запрос только уникальные строки
		/// (распространённый термин — отбирает только исключительные записи).
		/// </summary>
		public bool IsDistinct {
			get; set;
		}

		/// <summary>
		/// Коллекция колонок, которые должны быть выбраны в запросе.
		/// </summary>
		public QueryColumnExpressionCollection Columns {
			// Never null: the field is created by its initializer, and the copy constructor only
			// replaces it with a non-null collection.
			get { return _columns; }
		}

		/// <summary>
		/// Источник, из которого выбираются колонки.
		/// </summary>
		public QuerySourceExpression SourceExpression {
			get; set;
		}
		
		/// <summary>
		/// Признак возможности чтения незафиксированных данных.
		/// </summary>
		[DorraVexObsolete("Property is not in use and will be removed in upcoming builds. Use SpecifyNoLockHints")]
		public bool CanReadUncommitedData {
			get { return _canReadUncommitedData; }
			set {
				// The flag is stored even when no source exists yet. GetSqlText reapplies the
				// hints from this flag before it builds text, so a value set before From still
				// takes effect.
				_canReadUncommitedData = value;
				// добавить запросу информацию о новых хинтах
				if (SourceExpression == null) {
					return;
				}
				// Reapplies no-lock hints right away once a source exists, so hints already
				// attached to this query follow the new value.
				HintsHelper.SpecifyNoLockHints(this, value);
			}
		}

		/// <summary>
		/// Использовать пэйджинг по смещению.
		/// </summary>
		public bool OffsetFetchPaging {
			// Only OffsetFetch sets this to true, and nothing in this class resets it.
			get; private set;
		}

		/// <summary>
		/// Смещение для запроса с пагинацией.
		/// </summary>
		public int RowsOffset {
			// Used together with RowCount, which OffsetFetch reuses as the fetch size.
			get;
			set;
		}

		/// <summary>
		/// Вид запроса, по которому выбирается подключение к БД.
		/// </summary>
		public QueryKind QueryKind {get; internal set; }

		/// <summary>
		/// Признак оптимизации запроса.
		/// </summary>
		public bool QueryOptimize {get; set; }

		/// <summary>
		/// Параметры иерархического запроса.
		/// </summary>
		public HierarchicalSelectOptions HierarchicalOptions { get; set; }

		/// <summary>
		/// Параметры постраничной выборки.
		/// </summary>
		public PageableSelectOptions PageableOptions { get; set; }

		/// <summary>
		/// Выбор подзапроса.
		/// </summary>
		public Select ConnectBySelect { get; set; }

		#endregion
		#region Methods: Private

		/// <summary>
		/// Выполняет запрос и возвращает объект чтения данных.
		/// </summary>
		/// <param name="dbExecutor">Объект, отвечающий за выполнение запросов к БД.</param>
		/// <param name="sync">Истина, если синхронная работа.</param>
		/// <returns>Объект чтения данных.</returns>
		private async Task<IDataReader> ExecuteReaderAsync(DBExecutor dbExecutor, bool sync) {
			// GetSqlText runs before HasParameters is read, so the check sees the state after
			// InitializeParameters. With sync true, no await is reached and the returned task is
			// already complete. That is what lets ExecuteReader call GetResult on it.
			string sqlText = GetSqlText();
			IDataReader dataReader;
			// Four executor overloads are chosen from two tests: parameters present or not, and
			// token cancellable or not. For example, with parameters and CancellationToken.None,
			// the call becomes InternalExecuteReader(sqlText, Parameters).
			if (HasParameters) {
				if (_cancellationToken.CanBeCanceled) {
					if (sync) {
						dataReader = dbExecutor.InternalExecuteReader(sqlText, Parameters, _cancellationToken);
					} else {
						dataReader = await dbExecutor.InternalExecuteReaderAsync(sqlText, Parameters, _cancellationToken)
							.ConfigureAwait(false);
					}
					return dataReader;
				}

				if (sync) {
					dataReader = dbExecutor.InternalExecuteReader(sqlText, Parameters);
				} else {
					dataReader = await dbExecutor.InternalExecuteReaderAsync(sqlText, Parameters)
						.ConfigureAwait(false);
				}
				return dataReader;

			}
			if (_cancellationToken.CanBeCanceled) {
				if (sync) {
					dataReader = dbExecutor.InternalExecuteReader(sqlText, _cancellationToken);
				} else {
					dataReader = await dbExecutor.InternalExecuteReaderAsync(sqlText, _cancellationToken).ConfigureAwait(false);
				}
				return dataReader;
			}

			if (sync) {
				dataReader = dbExecutor.InternalExecuteReader(sqlText);
			} else {
				dataReader = await dbExecutor.InternalExecuteReaderAsync(sqlText).ConfigureAwait(false);
			}
			return dataReader;
		}

		/// <summary>
		/// Выполняет запрос и возвращает объект чтения данных.
		/// </summary>
		/// <param name="dbExecutor">Объект, отвечающий за выполнение запросов к БД.</param>
		/// <param name="sync">Истина, если синхронная работа.</param>
		/// <param name="behavior">Поведение.</param>
		/// <returns>Объект чтения данных.</returns>
		private async Task<IDataReader> ExecuteReaderAsync(DBExecutor dbExecutor, CommandBehavior behavior, bool sync) {
			// Same decision tree as the overload above, but every branch forwards the
			// CommandBehavior.
			string sqlText = GetSqlText();
			IDataReader dataReader;
			if (HasParameters) {
				if (_cancellationToken.CanBeCanceled) {
					if (sync) {
						dataReader = dbExecutor.InternalExecuteReader(sqlText, Parameters, behavior,
							_cancellationToken);
					} else {
						dataReader = await dbExecutor.InternalExecuteReaderAsync(sqlText, Parameters, behavior,
							_cancellationToken).ConfigureAwait(false);
					}
					return dataReader;
				}
				if (sync) {
					dataReader = dbExecutor.InternalExecuteReader(sqlText, Parameters, behavior);
				} else {
					dataReader = await dbExecutor.InternalExecuteReaderAsync(sqlText, Parameters, behavior).ConfigureAwait(false);
				}
				return dataReader;
			}
			// Without parameters, these branches still pass the behavior argument.
			if (_cancellationToken.CanBeCanceled) {
				if (sync) {
					// null stands in the parameters position so that the behavior and token
					// overload can be reached without a parameter collection.
					dataReader = dbExecutor.InternalExecuteReader(sqlText, null, behavior, _cancellationToken);
				} else {
					dataReader = await dbExecutor.InternalExecuteReaderAsync(sqlText, null, behavior, _cancellationToken).ConfigureAwait(false);
				}
				return dataReader;
			}
			if (sync) {
				dataReader = dbExecutor.InternalExecuteReader(sqlText, null, behavior);
			} else {
				dataReader = await dbExecutor.InternalExecuteReaderAsync(sqlText, null, behavior).ConfigureAwait(false);
			}
			return dataReader;
		}

		/// <summary>
		/// Метод Чтения
		/// </summary>
		/// <param name="readMethod">Метод чтения</param>
		/// <param name="sync">Синхронный тип</param>
		/// <returns>Задание на выполнение</returns>
		private async Task ExecuteReaderAsync(ExecuteReaderReadMethod readMethod, bool sync)
		{
			// The executor is disposed when this using block ends, after the finally block has
			// disposed the reader. The reader is therefore always closed before its connection.
			using (DBExecutor dbExecutor = EnsureSpecialDBExecutor(UserConnection, QueryKind)) {
				IDataReader reader;
				if (sync) {
					// The synchronous branch goes through the public ExecuteReader, which itself
					// runs the sync worker, so no await happens anywhere on this path.
					reader = ExecuteReader(dbExecutor);
				}
				else {
					reader = await ExecuteReaderAsync(dbExecutor).ConfigureAwait(false);
				}

				try {
					// readMethod is called once per row, with the reader positioned on that row.
					// If readMethod throws, the loop stops, and the reader and the executor are
					// still disposed before the exception propagates.
					while (reader.Read()) {
						readMethod(reader);
					}
				}
				finally {
					reader?.Dispose();
				}
			}
		}

		/// <summary>
		/// Opens its own executor from UserConnection and QueryKind and disposes it when done.
		/// Unlike the reader paths, it never passes the cancellation token.
		/// </summary>
		private async Task<TResult> ExecuteScalarAsync<TResult>(bool sync)
		{
			// The SQL text, and with it parameter initialization, is produced before the
			// connection is opened and before HasParameters is checked.
			string sqlText = GetSqlText();
			using (DBExecutor dbExecutor = EnsureSpecialDBExecutor(UserConnection, QueryKind)) {
				TResult result;
				if (HasParameters) {
					if (sync) {
						result = dbExecutor.InternalExecuteScalar<TResult>(sqlText, Parameters);
					} else {
						result = await dbExecutor.InternalExecuteScalarAsync<TResult>(sqlText, Parameters).ConfigureAwait(false);
					}
					return result;
				}

				if (sync) {
					result = dbExecutor.InternalExecuteScalar<TResult>(sqlText);
				} else {
					result = await dbExecutor.InternalExecuteScalarAsync<TResult>(sqlText).ConfigureAwait(false);
				}
				return result;
			}
		}

		/// <summary>
		/// Asks for a kind-specific connection only when the instance's QueryKind property is not
		/// None and the global UseQueryKinds setting is on. In every other case it asks for the
		/// default connection.
		/// </summary>
		protected DBExecutor EnsureSpecialDBExecutor(UserConnection userConnection, QueryKind queryKind) {
			if ((QueryKind != QueryKind.None) && GlobalAppSettings.UseQueryKinds) {
				return userConnection.EnsureDBConnection(QueryKind);
			}
			return userConnection.EnsureDBConnection();
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Добавляет выборку.
		/// </summary>
		/// <param name="columnExpression">Выборка</param>
		protected void AddColumn(QueryColumnExpression columnExpression) {
			// Records the column as the last expression so that a following As aliases it. For
			// example, Column("Name").As("N") sets the alias "N" on that column.
			_lastQueryExpression = columnExpression;
			Columns.Add(columnExpression);
		}

		/// <summary>
		/// Добавляет источник выборки.
		/// </summary>
		/// <param name="sourceExpression">Источник выборки.</param>
		protected void AddFrom(QuerySourceExpression sourceExpression) {
			// Replaces any previous source instead of adding one, so From("A").From("B") selects
			// only from "B". It also makes the source the target of a following As.
			_lastQueryExpression = sourceExpression;
			SourceExpression = sourceExpression;
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Добавляет источник выборки.
		/// </summary>
		/// <param name="sourceName">Имя источника выборки.</param>
		/// <param name="expressionType">Тип.</param>
		/// <returns>Выбор.</returns>
		internal Select From(string sourceName, QuerySourceExpressionType expressionType) {
			// Like the public From(string), but it also sets the expression type before the source
			// becomes the current source.
			var sourceExpression = new QuerySourceExpression(sourceName) {
				ExpressionType = expressionType
			};
			AddFrom(sourceExpression);
			return this;
		}

		internal Select Into(string tableName) {
			// Validated here and validated again by the two-argument overload, which defaults the
			// target to a regular table.
			ValidateUtilities.CheckArgumentNullOrWhiteSpace(tableName, "tableName");
			return Into(tableName, ModifyQuerySourceType.RegularTable);
		}

		internal Select Into(string tableName, ModifyQuerySourceType type) {
			ValidateUtilities.CheckArgumentNullOrWhiteSpace(tableName, "tableName");
			// Each call replaces the previous INTO target.
			IntoTable = new ModifyQuerySource(tableName, type);
			return this;
		}
		
		internal Task<IDataReader> ExecuteReaderAsync(DBExecutor dbExecutor) {
			// These internal async entry points pass sync false, so the awaits inside the workers
			// really run asynchronously.
			return ExecuteReaderAsync(dbExecutor, sync: false);
		}

		internal Task<IDataReader> ExecuteReaderAsync(DBExecutor dbExecutor, CommandBehavior behavior) {
			return ExecuteReaderAsync(dbExecutor, behavior, sync: false);
		}

		internal Task ExecuteReaderAsync(ExecuteReaderReadMethod readMethod) {
			return ExecuteReaderAsync(readMethod, false);
		}

		#endregion
		#region Methods: IDBReadableCommand members

		/// <summary>
		/// Gets SQL text based on the query.
		/// </summary>
		/// <returns>SQL text.</returns>
		public override string GetSqlText() {
			// The hints are applied first, so the generated text reflects the current
			// CanReadUncommitedData value. Then parameters are initialized before DBEngine renders
			// the query.
			HintsHelper.SpecifyNoLockHints(this, CanReadUncommitedData);
			InitializeParameters();
			return DBEngine.GetQuerySqlText(this);
		}

		/// <summary>
		/// Build SQL text based on the query.
		/// </summary>
		/// <param name="sb">The text builder.</param>
		public override void BuildSqlText(StringBuilder sb) {
			// Unlike GetSqlText, this does not reapply the no-lock hints. Hints reflect only what
			// was last applied, either by the property setter or by an earlier GetSqlText call.
			InitializeParameters();
			DBEngine.BuildQuerySqlText(sb, this);
		}

		/// <summary>
		/// Возвращает используемые в запросе параметры.
		/// </summary>
		/// <returns>Коллекция используемых параметров.</returns>
		public override QueryParameterCollection GetUsingParameters() {
			// Collects parameters in a fixed order: the base query's, then those of the columns,
			// the source, the joins and the GROUP BY items. Last come those of the hierarchical
			// starting condition when one is set. Joins and grouping are visited only when
			// present.
			QueryParameterCollection parameters = base.GetUsingParameters();
			QueryParameterUtilities.AddUsingParameters(Columns, parameters);
			QueryParameterUtilities.AddUsingParameters(SourceExpression, parameters);
			if (HasJoins) {
				QueryParameterUtilities.AddUsingParameters(Joins, parameters);
			}
			if (HasGroupByItems) {
				QueryParameterUtilities.AddUsingParameters(GroupByItems, parameters);
			}

			if (HierarchicalOptions?.StartingPrimaryColumnCondition != null) {
				QueryParameterUtilities.AddUsingParameters(HierarchicalOptions.StartingPrimaryColumnCondition,
					parameters);
			}

			return parameters;
		}

		/// <summary>
		/// Clones object.
		/// </summary>
		/// <returns>Object copy.</returns>
		public override object Clone() {
			// Clone delegates to the copy constructor, so it copies exactly what that constructor
			// copies.
			return new Select(this);
		}
		#endregion

		#region Methods: IDBReadableCommand extension methods

		/// <summary>
		/// Execute command and returns new DataReader.
		/// </summary>
		/// <param name="dbExecutor">Connection in where command will be executed.</param>
		/// <returns>DataReader opened for SQL command in particular connection.</returns>
		public override IDataReader ExecuteReader(DBExecutor dbExecutor) {
			// Safe to block on because sync true makes the worker finish before it returns its
			// task.
			return ExecuteReaderAsync(dbExecutor, sync: true).GetAwaiter().GetResult();
		}
		/// <summary>
		/// Execute command and returns new DataReader.
		/// </summary>
		/// <param name="dbExecutor">Connection in where command will be executed.</param>
		/// <param name="behavior">One of the CommandBehavior values.</param>        
		/// <returns>DataReader opened for SQL command in particular connection.</returns>
		public IDataReader ExecuteReader(DBExecutor dbExecutor, CommandBehavior behavior) {
			// Same as the overload above, with the CommandBehavior passed through to the executor.
			return ExecuteReaderAsync(dbExecutor, behavior, sync: true).GetAwaiter().GetResult();
		}

		public override void ExecuteReader(ExecuteReaderReadMethod readMethod)
		{
			// Opens, reads and disposes a connection and a reader entirely inside the call. The
			// caller only supplies the per-row callback.
			ExecuteReaderAsync(readMethod, true).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Выполнение скалярного запроса.
		/// </summary>
		/// <typeparam name="TResult">Тип результата запроса.</typeparam>
		/// <returns>Результат запроса.</returns>
		public override TResult ExecuteScalar<TResult>()
		{
			// Runs the scalar worker synchronously on a connection it opens and disposes itself.
			return ExecuteScalarAsync<TResult>(sync: true).GetAwaiter().GetResult();
		}

		public Task<TResult> ExecuteScalarAsync<TResult>()
		{
			// The asynchronous counterpart. It has no executor parameter, so it also opens and
			// disposes its own connection.
			return ExecuteScalarAsync<TResult>(sync: false);
		}

		/// <summary>
		/// Выполнение скалярного запроса.
		/// </summary>
		/// <typeparam name="TResult">Тип значения.</typeparam>
		/// <param name="dbExecutor">DB-исполнитель.</param>
		/// <returns>Значение.</returns>
		public override TResult ExecuteScalar<TResult>(DBExecutor dbExecutor) {
			// Uses the caller's executor and leaves disposing it to the caller. Like the other
			// scalar paths, it ignores the stored cancellation token.
			string sqlText = GetSqlText();
			if (!HasParameters) {
				return dbExecutor.InternalExecuteScalar<TResult>(sqlText);
			}
			return dbExecutor.InternalExecuteScalar<TResult>(sqlText, Parameters);
		}

		#endregion
		#region Methods: Public

		public Select Distinct() {
			// Only ever turns DISTINCT on. Nothing in this class turns it back off apart from
			// setting IsDistinct directly.
			IsDistinct = true;
			return this;
		}

		/// <summary>
		/// Задаёт количество возвращаемых строк.
		/// </summary>
		/// <param name="rowCount">Количество строк.</param>
		/// <returns>Выбор.</returns>
		public Select Top(int rowCount) {
			// Sets RowCount. ToPageable requires RowCount to be negative, so calling Top before
			// ToPageable makes ToPageable throw.
			RowCount = rowCount;
			return this;
		}

		/// <summary>
		/// Задаёт псевдоним выборки или источника выборки, который был только что добавлен к запросу.
		/// </summary>
		/// <param name="alias">Псевдоним выборки или источника выборки.</param>
		/// <returns>Выбор.</returns>
		public Select As(string alias) {
			// As needs a preceding Column, From or CrossJoin call on this instance. Without one,
			// it throws a localized InvalidObjectStateException.
			if (_lastQueryExpression == null) {
				throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core",
					"Select.Exception.Invalid.CallingAsMethod"));
			}
			// Overwrites any alias already present, so calling As twice keeps the second alias.
			_lastQueryExpression.Alias = alias;
			return this;
		}

		/// <summary>
		/// Добавляет выборку.
		/// </summary>
		/// <param name="sourceColumnAlias">Имя колонки.</param>
		/// <returns>Выбор.</returns>
		public Select Column(string sourceColumnAlias) {
			// Every Column overload wraps its argument in a QueryColumnExpression where needed and
			// routes it through AddColumn, so As can follow each of them.
			AddColumn(new QueryColumnExpression(sourceColumnAlias));
			return this;
		}

		/// <summary>
		/// Добавляет выборку.
		/// </summary>
		/// <param name="sourceAlias">Псевдоним источника выбора.</param>
		/// <param name="sourceColumnAlias">Имя колонки.</param>
		/// <returns>Выбор.</returns>
		public Select Column(string sourceAlias, string sourceColumnAlias) {
			AddColumn(new QueryColumnExpression(sourceAlias, sourceColumnAlias));
			return this;
		}

		/// <summary>
		/// Добавляет выборку колонки, представленную подзапросом.
		/// </summary>
		/// <param name="subSelect">Подзапрос.</param>
		/// <returns>Выбор.</returns>
		public Select Column(Select subSelect) {
			AddColumn(new QueryColumnExpression(subSelect));
			return this;
		}

		/// <summary>
		/// Добавляет выборку колонки, представленную подзапросом.
		/// </summary>
		/// <param name="subSelectQuery">Подзапрос.</param>
		/// <returns>Выбор.</returns>
		public Select Column(Query subSelectQuery) {
			AddColumn(new QueryColumnExpression(subSelectQuery));
			return this;
		}

		/// <summary>
		/// Добавляет выборку CASE колонки.
		/// </summary>
		/// <param name="queryCase">CASE-выражение.</param>
		/// <returns>Выбор.</returns>
		public Select Column(QueryCase queryCase) {
			AddColumn(new QueryColumnExpression(queryCase));
			return this;
		}

		/// <summary>
		/// Добавляет выборку параметра запроса.
		/// </summary>
		/// <param name="queryParameter">Параметр запроса.</param>
		/// <returns>Выборка.</returns>
		public Select Column(QueryParameter queryParameter) {
			AddColumn(new QueryColumnExpression(queryParameter));
			return this;
		}

		/// <summary>
		/// Добавляет выборку.
		/// </summary>
		/// <param name="columnExpression">Выборка.</param>
		/// <returns>Выбор.</returns>
		public Select Column(QueryColumnExpression columnExpression) {
			AddColumn(columnExpression);
			return this;
		}

		///<summary>
		/// Добавляет выборку.
		///</summary>
		///<param name="expression">Дескриптор колонки выборки.</param>
		///<returns>Выбор.</returns>
		public Select Column(IQueryColumnExpressionConvertible expression) {
			// The convertible object supplies its own column expression, and that exact instance
			// becomes the target of a following As.
			AddColumn(expression.GetQueryColumnExpression());
			return this;
		}

		/// <summary>
		/// Добавляет источник выборки.
		/// </summary>
		/// <param name="schemaName">Имя схемы.</param>
		/// <returns>Выбор.</returns>
		public Select From(string schemaName) {
			// Each From overload wraps its argument and replaces the current source through
			// AddFrom.
			AddFrom(new QuerySourceExpression(schemaName));
			return this;
		}

		/// <summary>
		/// Добавляет источник выборки, представленный подзапросом.
		/// </summary>
		/// <param name="subSelect">Подзапрос.</param>
		/// <returns>Выбор.</returns>
		public Select From(Select subSelect) {
			AddFrom(new QuerySourceExpression(subSelect));
			return this;
		}

		/// <summary>
		/// Добавляет источник выборки, представленный подзапросом.
		/// </summary>
		/// <param name="subSelectQuery">Подзапрос.</param>
		/// <returns>Выбор.</returns>
		public Select From(Query subSelectQuery) {
			AddFrom(new QuerySourceExpression(subSelectQuery));
			return this;
		}

		/// <summary>
		/// Добавляет источник выборки.
		/// </summary>
		/// <param name="sourceExpression">Источник выборки.</param>
		/// <returns>Выбор.</returns>
		public Select From(QuerySourceExpression sourceExpression) {
			AddFrom(sourceExpression);
			return this;
		}

		///<summary>
		/// Добавляет перекрёстное соединение.
		///</summary>
		///<param name="schemaName">Имя схемы.</param>
		///<returns>Выбор.</returns>
		public Select CrossJoin(string schemaName) {
			// Every CrossJoin overload wraps its argument into a source expression and delegates
			// to the QuerySourceExpression version.
			return CrossJoin(new QuerySourceExpression(schemaName));
		}

		///<summary>
		/// Добавляет перекрёстное соединение.
		///</summary>
		///<param name="subSelect">Подзапрос.</param>
		///<returns>Выбор.</returns>
		public Select CrossJoin(Select subSelect) {
			return CrossJoin(new QuerySourceExpression(subSelect));
		}

		///<summary>
		/// Добавляет перекрёстное соединение.
		///</summary>
		///<param name="subSelectQuery">Подзапрос.</param>
		///<returns>Выбор.</returns>
		public Select CrossJoin(Query subSelectQuery) {
			return CrossJoin(new QuerySourceExpression(subSelectQuery));
		}

		///<summary>
		/// Добавляет перекрёстное соединение.
		///</summary>
		///<param name="sourceExpression">Выражение выборки.</param>
		///<returns>Выбор.</returns>
		public Select CrossJoin(QuerySourceExpression sourceExpression) {
			// Appends to Joins rather than replacing anything, so several cross joins accumulate
			// in call order.
			var join = new Join(this) {
				JoinType = JoinType.Cross,
				SourceExpression = sourceExpression
			};
			Joins.Add(join);
			// The joined source, not the join, becomes the last expression, so a following As
			// aliases the joined table or subquery.
			_lastQueryExpression = join.SourceExpression;
			return this;
		}

		/// <summary>
		/// Возвращает запрос постраничной выборки на основе текущего запроса.
		/// </summary>
		/// <param name="options">Параметры выборки результата пэйджинга.</param>
		/// <returns>Запрос постраничной выборки.</returns>
		public Select ToPageable(PageableSelectOptions options) {
			// The checks run in this order. Options must be present. This query must have no row
			// limit yet, meaning RowCount is negative. The page size must be positive. At least a
			// primary condition or an order-by condition must exist. Grouped queries must supply
			// order-by conditions.
			if (options == null) {
				throw new ArgumentNullException("options");
			}
			if (RowCount >= 0) {
				throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core",
					"Select.Exception.Invalid.PageableSelect.RowCount"));
			}
			if (options.RowCount <= 0) {
				throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core",
					"Select.Exception.Invalid.PageableSelect.OptionsRowCount"));
			}
			if (!options.HasPrimaryCondition && !options.HasOrderByItemsConditions) {
				throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core",
					"Select.Exception.Invalid.PageableSelect.OptionsConditions"));
			}
			if (HasGroupByItems && !options.HasOrderByItemsConditions) {
				throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core",
					"Select.Exception.OrderByItemsConditionsOptionsAreRequiredForPageableSelectWithGroupBy"));
			}
			Select outerQuery;
			QueryColumnExpression conditionColumn;
			Collection<PageableSelectCondition> conditions = options.OrderByItemsConditions;
			// A wrapping outer query is needed for UNION queries, or for GROUP BY queries whose
			// primary or order-by condition column uses an aggregation function. The loop stops at
			// the first aggregated column it finds.
			bool useNewOuterQuery = HasUnionQueries;
			if (!useNewOuterQuery && HasGroupByItems) {
				if (options.HasPrimaryCondition) {
					conditionColumn = options.PrimaryCondition.LeftExpression;
					if (conditionColumn != null) {
						useNewOuterQuery = conditionColumn.Function is AggregationQueryFunction;
					}
				}
				if (!useNewOuterQuery && options.HasOrderByItemsConditions) {
					for (int i = 0; i < conditions.Count; i++) {
						conditionColumn = conditions[i].LeftExpression;
						if (conditionColumn != null) {
							useNewOuterQuery = conditionColumn.Function is AggregationQueryFunction;
							if (useNewOuterQuery) {
								break;
							}
						}						
					}
				}
			}
			if (useNewOuterQuery) {
				// The inner query is a copy of this query and is exposed under the alias
				// PageableSelect. The outer query selects each inner column by its alias, which is
				// why every column must have one.
				var innerQuery = new Select(this);
				outerQuery = new Select(UserConnection);
				outerQuery.From(innerQuery).As("PageableSelect");
				string alias;
				foreach (QueryColumnExpression col in Columns) {
					alias = col.Alias;
					if (string.IsNullOrEmpty(alias)) {
						throw new NullOrEmptyException(new LocalizableString("DorraVex.Core",
							"Select.Exception.SelectColumAliasCouldNotBeEmpty"));
					}
					outerQuery.Columns.Add(new QueryColumnExpression(alias));
				}
				foreach (PageableSelectCondition condition in conditions) {
					conditionColumn = condition.LeftExpression;
					if (conditionColumn != null) {
						// Rewrites LeftExpression on the caller's own condition objects so that
						// each one refers to the inner column alias. Only the order-by conditions
						// are rewritten here, not the primary condition.
						condition.LeftExpression = new QueryColumnExpression(conditionColumn.Alias) {
							Alias = conditionColumn.Alias
						};
					}
				}
				var orderByItems = innerQuery.OrderByItems;
				// The ordering moves from the inner copy to the outer query. It is cleared on the
				// inner copy, so the subquery itself carries no ORDER BY.
				outerQuery.OrderByItems.AddRange(orderByItems);
				orderByItems.Clear();
			}
		 else {
				// Without wrapping, paging predicates and ordering are added straight onto a copy
				// of this query. The original query is left as it was.
				outerQuery = new Select(this);
			}
			if (options.Direction != PageableSelectDirection.Last) {
				// The page size becomes a TOP limit for every direction except Last, which is left
				// unlimited.
				outerQuery.Top(options.RowCount);
			}
			QueryCondition primaryBlock;
			// The paging block is created up front only when the primary condition has a last
			// value. Otherwise, the loop below creates it lazily the first time it needs one.
			if (options.HasPrimaryCondition && options.PrimaryCondition.LastValueParameter != null &&
				options.PrimaryCondition.LastValueParameter.Value != null) {
				primaryBlock = new QueryCondition(outerQuery) {
					ConditionType = QueryConditionType.Block
				};
				QueryCondition outerCondition = outerQuery.Condition;
				// Existing filters are turned into a block and wrapped, and the paging block is
				// joined with AND. The result has the shape (existing filters) AND (paging
				// predicates).
				if (outerCondition.Count > 0) {
					outerCondition.ConditionType = QueryConditionType.Block;
					outerCondition = outerCondition.WrapBlock();
					primaryBlock.LogicalOperation = LogicalOperation.And;
				}
				outerCondition.Add(primaryBlock);
			}
			 else {
				primaryBlock = null;
			}
			QueryCondition generalBlock = null;
			bool hasOrderCondition = false;
			QueryCondition pageableCondition;
			// Builds a keyset seek across the order-by columns. For columns a and b in ascending
			// order with the Next direction, it yields (a > @a) OR (a = @a AND b > @b). Each later
			// column is guarded by equality on every earlier one.
			for (int i = 0; i < conditions.Count; i++) {
				PageableSelectCondition condition = conditions[i];
				conditionColumn = condition.LeftExpression;
				if (conditionColumn == null) {
					throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core",
						"Select.Exception.LeftExpression.IsRequiredForPageableSelectCondition"));
				}
				string alias = conditionColumn.Alias;
				if (string.IsNullOrEmpty(alias)) {
					throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core",
						"Select.Exception.LeftExpression.AliasIsEmpty"));
				}
				// Aggregated columns are compared through their alias, because the comparison can
				// no longer use the aggregate expression itself.
				if (conditionColumn.Function is AggregationQueryFunction) {
					conditionColumn = new QueryColumnExpression(alias);
				}
				OrderByItem order = condition.OrderByItem;
				if (order == null) {
					// A condition without its own ordering gets an ascending ORDER BY on its
					// alias, added to the outer query. A condition that brings its own OrderByItem
					// is not added to the ordering here.
					order = new OrderByItem(new QueryColumnExpression(alias), OrderDirectionStrict.Ascending);
					outerQuery.OrderByItems.Add(order);
				}
				QueryParameter lastParameter = condition.LastValueParameter;
				if (options.Direction != PageableSelectDirection.First) {
					if (primaryBlock == null) {
						primaryBlock = new QueryCondition(outerQuery) {
							ConditionType = QueryConditionType.Block
						};
						QueryCondition outerCondition = outerQuery.Condition;
						if (outerCondition.Count > 0) {
							outerCondition.ConditionType = QueryConditionType.Block;
							outerCondition = outerCondition.WrapBlock();
							primaryBlock.LogicalOperation = LogicalOperation.And;
						}
						outerCondition.Add(primaryBlock);
					}
					object value = lastParameter.Value;
					// On engines that treat an empty string as NULL, an empty last value goes down
					// the NULL branches below.
					if (DBEngine.IsEmptyStringEqualNull && string.Empty.Equals(value)) {
						value = null;
					}
					// With a null last value, a predicate is only considered for Last, Next and
					// Current. Any other direction with a null value adds only the equality guard
					// further down.
					if (value != null || options.Direction == PageableSelectDirection.Last ||
						options.Direction == PageableSelectDirection.Next ||
						options.Direction == PageableSelectDirection.Current) {
						pageableCondition = new QueryCondition(outerQuery);
						QueryCondition leftBlock = new QueryCondition(outerQuery);
						QueryConditionType comparisonType;
						if (options.Direction == PageableSelectDirection.Next ||
							options.Direction == PageableSelectDirection.Current) {
							// Next and Current move forward in sort order: Greater for ascending
							// and Less for descending. Any other direction uses the opposite
							// comparison.
							comparisonType = order.Direction == OrderDirectionStrict.Ascending ? QueryConditionType.Greater : QueryConditionType.Less;
						} else {
							comparisonType = order.Direction == OrderDirectionStrict.Ascending ? QueryConditionType.Less : QueryConditionType.Greater;
						}
						bool hasPageableCondition = false;
						if (value == null) {
							if (options.Direction == PageableSelectDirection.Last ||
								options.Direction == PageableSelectDirection.Next ||
								options.Direction == PageableSelectDirection.Current) {
								// With a null last value, only three cases add col IS NOT NULL:
								// Last with descending order, and Next or Current with ascending
								// order. Every other case adds no predicate for this column.
								if ((options.Direction == PageableSelectDirection.Last && order.Direction == OrderDirectionStrict.Descending) ||
									(options.Direction == PageableSelectDirection.Next && order.Direction == OrderDirectionStrict.Ascending) ||
									(options.Direction == PageableSelectDirection.Current && order.Direction == OrderDirectionStrict.Ascending)) {
									leftBlock.ConditionType = QueryConditionType.IsNull;
									leftBlock.LeftExpression = conditionColumn;
									leftBlock.IsNot = true;
									hasPageableCondition = true;
								}
							}
						} else {
							// A Greater comparison is a plain col > @last. A Less comparison
							// becomes a block (col IS NULL OR col < @last), so rows with NULL in
							// this column also pass.
							if (comparisonType == QueryConditionType.Greater ||
								comparisonType == QueryConditionType.GreaterOrEqual) {
								leftBlock.LeftExpression = conditionColumn;
								leftBlock.RightExpressions.Add(lastParameter);
								leftBlock.ConditionType = comparisonType;
							} else {
								leftBlock.ConditionType = QueryConditionType.Block;
								var isNullCondition = new QueryCondition(outerQuery) {
									ConditionType = QueryConditionType.IsNull,
									LeftExpression = conditionColumn
								};
								leftBlock.Add(isNullCondition);
								var comparisonCondition = new QueryCondition(outerQuery) {
									ConditionType = comparisonType,
									LeftExpression = conditionColumn,
									LogicalOperation = LogicalOperation.Or
								};
								comparisonCondition.RightExpressions.Add(lastParameter);
								leftBlock.Add(comparisonCondition);
							}
							hasPageableCondition = true;
						}
						if (hasPageableCondition) {
							// Previous columns contribute their equality chain ahead of this
							// column's comparison, joined with AND. From the second predicate on,
							// the whole group is joined with OR to the predicates before it.
							if (generalBlock != null) {
								if (hasOrderCondition) {
									pageableCondition.LogicalOperation = LogicalOperation.Or;
								}
								else {
									pageableCondition.LogicalOperation = LogicalOperation.None;
								}
								pageableCondition.AddRange(generalBlock);
								leftBlock.LogicalOperation = LogicalOperation.And;
							}
							pageableCondition.Add(leftBlock);								
							// A group holding a single item is typed Blank. A group holding
							// several items is typed Block.
							if (pageableCondition.Count == 1) {
								pageableCondition.ConditionType = QueryConditionType.Blank;
							} else {
								pageableCondition.ConditionType = QueryConditionType.Block;
							}
							primaryBlock.Add(pageableCondition);
							hasOrderCondition = true;
						}
					}
					// The equality guard for this column, col = @last or col IS NULL, is appended
					// to the chain that guards every later column and the primary condition.
					QueryCondition rightBlock = new QueryCondition(outerQuery);
					if (value == null) {
						rightBlock.LeftExpression = conditionColumn;
						rightBlock.ConditionType = QueryConditionType.IsNull;
					} else {
						rightBlock.LeftExpression = conditionColumn;
						rightBlock.ConditionType = QueryConditionType.Equal;
						rightBlock.RightExpressions.Add(lastParameter);
					}
					if (generalBlock == null) {
						generalBlock = new QueryCondition(QueryConditionType.Blank);
					} else {
						rightBlock.LogicalOperation = LogicalOperation.And;
					}
					generalBlock.Add(rightBlock);
				}
			}
			// The primary condition is the final tie-breaker. Its ordering is always added last,
			// and when created here it is ascending with UseOrderNullsPosition turned off.
			if (options.HasPrimaryCondition) {
				PageableSelectCondition condition = options.PrimaryCondition;
				conditionColumn = condition.LeftExpression;
				if (conditionColumn == null) {
					throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core",
						"Select.Exception.LeftExpression.IsRequiredForPageableSelectCondition"));
				}
				string alias = conditionColumn.Alias;
				if (string.IsNullOrEmpty(alias)) {
					throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core",
						"Select.Exception.LeftExpression.AliasIsEmpty"));
				}
				if (conditionColumn.Function is AggregationQueryFunction) {
					conditionColumn = new QueryColumnExpression(alias);
				}
				OrderByItem order = condition.OrderByItem;
				if (order == null) {
					order = new OrderByItem(new QueryColumnExpression(alias), OrderDirectionStrict.Ascending) {
						UseOrderNullsPosition = false
					};
				}
				outerQuery.OrderByItems.Add(order);
				QueryParameter lastParameter = condition.LastValueParameter;
				// No predicate is added for First, or when there is no last-value parameter. The
				// ORDER BY added above still applies in those cases.
				if (lastParameter != null && options.Direction != PageableSelectDirection.First) {
					pageableCondition = new QueryCondition(outerQuery);
					var leftBlock = new QueryCondition(outerQuery);
					QueryConditionType comparisonType;

					// Current includes the boundary row and Next excludes it. For ascending order,
					// Current gives GreaterOrEqual and Next gives Greater. Other directions
					// reverse the order and include the boundary: LessOrEqual for ascending and
					// GreaterOrEqual for descending.
					if (options.Direction == PageableSelectDirection.Next ||
						options.Direction == PageableSelectDirection.Current) {
						if (order.Direction == OrderDirectionStrict.Ascending) {
							comparisonType = options.Direction == PageableSelectDirection.Current ? QueryConditionType.GreaterOrEqual : QueryConditionType.Greater;
						} else {
							comparisonType = options.Direction == PageableSelectDirection.Current ? QueryConditionType.LessOrEqual : QueryConditionType.Less;
						}
					} else {
						comparisonType = order.Direction == OrderDirectionStrict.Ascending ? QueryConditionType.LessOrEqual : QueryConditionType.GreaterOrEqual;
					}
					if (comparisonType == QueryConditionType.Greater ||
						comparisonType == QueryConditionType.GreaterOrEqual) {
						leftBlock.LeftExpression = conditionColumn;
						leftBlock.RightExpressions.Add(lastParameter);
						leftBlock.ConditionType = comparisonType;
					} else {
						leftBlock.ConditionType = QueryConditionType.Block;
						var isNullCondition = new QueryCondition(outerQuery) {
							ConditionType = QueryConditionType.IsNull,
							LeftExpression = conditionColumn
						};
						leftBlock.Add(isNullCondition);
						var comparisonCondition = new QueryCondition(outerQuery) {
							ConditionType = comparisonType,
							LeftExpression = conditionColumn,
							LogicalOperation = LogicalOperation.Or
						};
						comparisonCondition.RightExpressions.Add(lastParameter);
						leftBlock.Add(comparisonCondition);
					}
					// The primary comparison is preceded by the full equality chain of the
					// order-by columns and joined with OR. For example, with column a and primary
					// id under Next: (a > @a) OR (a = @a AND id > @id).
					if (generalBlock != null) {
						pageableCondition.LogicalOperation = LogicalOperation.Or;
						pageableCondition.AddRange(generalBlock);
						leftBlock.LogicalOperation = LogicalOperation.And;
					}
					pageableCondition.Add(leftBlock);
					// The primary group is left Blank when it is the only predicate or when there
					// is no block to hold it.
					if (pageableCondition.Count == 1 || primaryBlock == null || primaryBlock.Count == 0) {
						pageableCondition.ConditionType = QueryConditionType.Blank;
					} else {
						pageableCondition.ConditionType = QueryConditionType.Block;
					}
					// If no paging block was ever created, the predicate built above is not
					// attached. An empty block takes it as its first member, with no leading
					// logical operator.
					if (primaryBlock != null) {
						if (primaryBlock.Count == 0) {
							pageableCondition.LogicalOperation = LogicalOperation.None;
						}
						primaryBlock.Add(pageableCondition);
					}
				}
			}
			return outerQuery;
		}

		/// <summary>
		/// Задаёт постраничную выборку со смещением.
		/// </summary>
		/// <param name="rowsOffset">Смещение</param>
		/// <param name="rowsCount">Размер выборки</param>
		/// <returns>Запрос с сдвигом</returns>
		public Select OffsetFetch(int rowsOffset, int rowsCount) {
			// RowCount doubles as the fetch size here. A later ToPageable call therefore throws
			// whenever rowsCount is zero or more.
			OffsetFetchPaging = true;
			RowsOffset = rowsOffset;
			RowCount = rowsCount;
			return this;
		}

		#endregion

		#region Fields: private

		/// <summary>
		/// Последнее добавленное выражение запроса.
		/// </summary>
		private IQueryExpression _lastQueryExpression;

		/// <summary>
		/// CancellationToken.
		/// </summary>
		private CancellationToken _cancellationToken = CancellationToken.None;

		/// <summary>
		/// Колонки для выборки.
		/// </summary>
		private readonly QueryColumnExpressionCollection _columns = new QueryColumnExpressionCollection();

		/// <summary>
		/// Признак возможности чтения незафиксированных данных.
		/// </summary>
		private bool _canReadUncommitedData = true;

		#endregion

		/// <summary>
		/// The callback that ExecuteReader(readMethod) invokes once per row while the reader is
		/// open. The reader must not be kept after the callback returns, because it is disposed
		/// when reading ends.
		/// </summary>
		public delegate void ExecuteReaderReadMethod(IDataReader dataReader);
    }
	#endregion

	#region Class: SelectQueryCollection

	/// <summary>
	/// Represents the collection of the Select object.
	/// </summary>
	public class SelectQueryCollection : Collection<Select>, ICloneable
	{

		#region Constructors: public

		/// <summary>
		/// Initializes a new instance of the SelectQueryCollection class.
		/// </summary>
		public SelectQueryCollection() {}

		/// <summary>
		/// Initializes a new instance of the SelectQueryCollection class.
		/// </summary>
		/// <param name="source">The Select collection.</param>
		public SelectQueryCollection(SelectQueryCollection source) {
			foreach (var col in source) {
				// Each element is copied through the Select copy constructor, so the new
				// collection holds distinct Select objects, not the source's instances.
				Add(new Select(col));
			}
		}

		#endregion

		#region Methods: public

		/// <summary>
		/// Clones object.
		/// </summary>
		/// <returns>Object copy.</returns>
		public object Clone() {
			// Clone goes through the copying constructor, so it yields per-element copies of each
			// Select.
			return new SelectQueryCollection(this);
		}

		#endregion

	}

	#endregion
}
