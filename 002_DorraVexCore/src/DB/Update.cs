using System.Text;

namespace DorraVex.Core.DB {
	#region Class: Update

	/// <summary>
	/// Инструкция обновления данных.
	/// </summary>
	public class Update : Query, IDBCommand {

		#region Fields: Private

		private readonly ModifyQueryColumnValueCollection _columnValues = new ModifyQueryColumnValueCollection();

		#endregion

		#region Constructors: Internal

		internal Update(string schemaName) {
			Source = new ModifyQuerySource(schemaName);
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Инициализирует новый экземпляр класса.
		/// </summary>
		/// <param name="userConnection">Соединение с базой данных.</param>
		public Update(UserConnection userConnection) {
			UserConnection = userConnection;
		}

		/// <summary>
		/// Инициализирует новый экземпляр класса.
		/// </summary>
		/// <param name="userConnection">Соединение с базой данных.</param>
		/// <param name="schemaName">Имя схемы.</param>
		public Update(UserConnection userConnection, string schemaName) {
			UserConnection = userConnection;
			Source = new ModifyQuerySource(schemaName);
		}
		
		/// <summary>
		/// Инициализирует новый экземпляр класса.
		/// </summary>
		/// <param name="userConnection">Соединение с базой данных.</param>
		/// <param name="source">Источник данных в инструкции обновления данных.</param>
		public Update(UserConnection userConnection, ModifyQuerySource source) {
			UserConnection = userConnection;
			Source = source;
		}

		/// <summary>
		/// Copy constructor: Source and ColumnValues are wrapped in new instances so that changing
		/// the clone leaves the original alone.
		/// </summary>
		public Update(Update source) : base(source) {
			UserConnection = source.UserConnection;
			ModifyQuerySource localSource = source.Source;
			if (localSource != null) {
				Source = new ModifyQuerySource(localSource);
			}
			ModifyQueryColumnValueCollection columnValues = source.ColumnValues;
			// If the source has no values, the field keeps the empty collection from its
			// initializer, so ColumnValues is never null.
			if (columnValues != null) {
				_columnValues = new ModifyQueryColumnValueCollection(columnValues);
			}
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Источник данных в инструкции обновления данных.
		/// </summary>
		public ModifyQuerySource Source {
			get;
			set;
		}

		/// <summary>
		/// Коллекция значений обновляемых данных.
		/// </summary>
		public ModifyQueryColumnValueCollection ColumnValues {
			get {
				return _columnValues;
			}
		}

		#endregion

		#region Methods: Public

		public override string GetSqlText() {
			// Parameters must be initialised before SQL generation so the text and the parameter
			// set agree.
			InitializeParameters();
			return DBEngine.GetQuerySqlText(this);
		}
		
		public override void BuildSqlText(StringBuilder sb) {
			// Same ordering as GetSqlText: initialise parameters first, then append the text to
			// the caller's builder.
			InitializeParameters();
			DBEngine.BuildQuerySqlText(sb, this);
		}

		public override QueryParameterCollection GetUsingParameters() {
			// Parameters used in SET values are added to the base query's parameters, so that
			// subqueries and parameters in assignments reach the command.
			QueryParameterCollection usingParameters = base.GetUsingParameters();
			QueryParameterUtilities.AddUsingParameters(ColumnValues, usingParameters);
			return usingParameters;
		}


		/// <summary>
		/// Uses the copy constructor, so a clone of a subclass such as UpdateSelect is a plain
		/// Update.
		/// </summary>
		public override object Clone() {
			return new Update(this);
		}

		/// <summary>
		/// Устанавливает подзапрос в качестве значения столбца.
		/// </summary>
		/// <param name="sourceColumnAlias">Псевдоним столбца, в котором необходимо установить подзапрос.</param>
		/// <param name="subSelect">Подзапрос.</param>
		public Update Set(string sourceColumnAlias, Select subSelect) {
			// Each Set appends to ColumnValues and returns this, so calls can be chained.
			ColumnValues.Add(sourceColumnAlias, new QueryColumnExpression(subSelect));
			return this;
		}

		/// <summary>
		/// Устанавливает подзапрос в качестве значения столбца.
		/// </summary>
		/// <param name="sourceColumnAlias">Псевдоним столбца, в котором необходимо установить подзапрос.</param>
		/// <param name="subSelectQuery">Подзапрос.</param>
		public Update Set(string sourceColumnAlias, Query subSelectQuery) {
			ColumnValues.Add(sourceColumnAlias, new QueryColumnExpression(subSelectQuery));
			return this;
		}

		/// <summary>
		/// Устанавливает значение выражение в качестве значения столбца.
		/// </summary>
		/// <param name="sourceColumnAlias">Псевдоним столбца, в котором необходимо установить выражение.</param>
		/// <param name="columnExpression">Выражение столбца.</param>
		public Update Set(string sourceColumnAlias, QueryColumnExpression columnExpression) {
			ColumnValues.Add(sourceColumnAlias, columnExpression);
			return this;
		}

		/// <summary>
		/// Устанавливает выражение в качестве значения столбца.
		/// </summary>
		/// <param name="sourceColumnAlias">Псевдоним столбца, в котором необходимо установить выражение.</param>
		/// <param name="expression">Выражение столбца.</param>
		public Update Set(string sourceColumnAlias, IQueryColumnExpressionConvertible expression) {
			ColumnValues.Add(sourceColumnAlias, expression);
			return this;
		}

		/// <summary>
		/// Устанавливает параметр в качестве значения столбца.
		/// </summary>
		/// <param name="sourceColumnAlias">Псевдоним столбца, в котором необходимо установить параметр.</param>
		/// <param name="parameter">Параметр.</param>
		public Update Set(string sourceColumnAlias, QueryParameter parameter) {
			// A bare parameter is wrapped in a column expression so it is stored like any other
			// value.
			QueryColumnExpression columnExpression = new QueryColumnExpression(parameter);
			ColumnValues.Add(sourceColumnAlias, columnExpression);
			return this;
		}

		#endregion

	}

	#endregion

	#region Class: UpdateSelect

	/// <summary>
	/// Инструкция обновления, используя результат подзапроса.
	/// </summary>
	public class UpdateSelect : Update {

		#region Fields: Private

		/// <summary>
		/// Written only through SourceAlias, so every alias passes the injection check.
		/// </summary>
		private string _sourceAlias;

		#endregion

		#region Constructors: Public
		
		/// <summary>
		/// Инициализирует новый экземпляр класса.
		/// </summary>
		/// <param name="userConnection">Соединение с базой данных.</param>
		/// <param name="schemaName">Имя схемы.</param>
		/// <param name="alias">Псевдоним.</param>
		public UpdateSelect(UserConnection userConnection, string schemaName, string alias) : base(userConnection, schemaName) {
			// Assigned through the property so the alias check runs at construction too.
			SourceAlias = alias;
		}
		#endregion

		#region Properties: Public

		/// <summary>
		/// Псевдоним.
		/// </summary>
		public string SourceAlias {
			get {
				return _sourceAlias;
			}
			set {
				// Throws SecurityException before assignment, so a rejected alias never replaces
				// the previous value.
				SqlQuerySecurity.SqlQuerySecurity.CheckSqlInjection(value);
				_sourceAlias = value;
			}
		}

		/// <summary>
		/// Определение целевого источника данных.
		/// </summary>
		public QuerySourceExpression SourceExpression { get; set; }
		#endregion

		#region Methods: Protected
		/// <summary>
		/// Only one source expression is kept; a second call replaces the first.
		/// </summary>
		protected void AddFrom(QuerySourceExpression sourceExpression) {
			SourceExpression = sourceExpression;
		}

		#endregion

		#region Methods: Public

		public override string GetSqlText() {
			InitializeParameters();
			return DBEngine.GetQuerySqlText(this);
		}

		/// <summary>
		/// Устанавливает выражение в качестве значения столбца.
		/// </summary>
		/// <param name="sourceColumnAlias">Псевдоним столбца, в котором необходимо установить выражение.</param>
		/// <param name="columnExpression">Выражение столбца.</param>
		public UpdateSelect Set(string sourceColumnAlias, QueryColumnExpression columnExpression) {
			ColumnValues.Add(sourceColumnAlias, columnExpression);
			return this;
		}

		/// <summary>
		/// Задает источник данных.
		/// </summary>
		/// <param name="schemaName">Имя схемы.</param>
		/// <param name="alias">Псевдоним схемы.</param>
		public UpdateSelect From(string schemaName, string alias) {
			// The alias here goes to QuerySourceExpression directly and does not pass through
			// SourceAlias.
			var aliasedSourceExpression = new QuerySourceExpression(schemaName) { Alias = alias };
			AddFrom(aliasedSourceExpression);
			return this;
		}

		#endregion
	}

	#endregion

}
