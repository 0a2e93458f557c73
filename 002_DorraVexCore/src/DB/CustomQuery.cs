namespace DorraVex.Core.DB
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.IO;
	using System.Security;
	using DorraVex.Common;
	using System.Text;

	/// <summary>
	/// <para>Represents data base query described in just ordinary query language.</para>
	/// </summary>
	/// <example>
	/// <para>Method GetEventTitle is getting event name by its unique id from table EventTable and returns it back:</para>
	/// <code>
	/// string GetEventTitle(Guid eventId)
	/// {
	///     string eventTitle;
	///     string querySql =
	///         @"select
	///             [EventTable].[Title] as [EventTitle]
	///         from
	///             [EventTable]
	///         where
	///             [EventTable].[Id] = '" + eventId.ToString() + @"'";
	///     using (var dbExecutor = UserConnection.EnsureDBConnection())
	///     {
	///         eventTitle = querySql.ExecuteScalar<string>();
	///     }
	///     return eventTitle;
	/// }
	/// </code>
	/// </example>
	/// <example>
	/// <para>Method GetEventId is getting event unique identifier by its name from EventTable and returns it back.:</para>
	/// <code>
	/// Guid GetEventId(string eventTitle)
	/// {
	///     Guid eventId;
	///     string querySql =
	///         @"select
	///             [EventTable].[Id] as [EventId]
	///         from
	///             [EventTable]
	///         where
	///             [EventTable].[Title] = @p1";
	///     using (var dbExecutor = UserConnection.EnsureDBConnection())
	///     {
	///         using (var dbCommand = UserConnection.DBEngine.CreateTextCommand(
	///             dbExecutor, querySql))
	///         {
	///             dbCommand.AddStringParameter("p1", eventTitle, 50);
	///             eventId = dbCommand.ExecuteScalar<Guid>();
	///         }
	///     }
	///     return eventId;
	/// }
	/// </code>
	/// </example>
	/// <example>
	/// <para>Method GetEventTitle is getting event title from EventTable and return it back:</para>
	/// <code>
	/// string GetEventTitle()
	/// {
	///     string eventTitle;
	///     string querySql =
	///         @"select
	///             [EventTable].[Title] as [EventTitle]
	///         from
	///             [EventTable]";
	///     using (var reader = UserConnection.ExecuteReader(querySql))
	///     {
	///         if (reader.Read())
	///         {
	///             eventTitle = reader.GetColumnValue<string>("EventTitle"];
	///         }
	///     }
	///     return eventTitle;
	/// }
	/// </code>
	/// </example>
	public class CustomQuery : IParametrizedQuery, ISqlGenerating, IDBReadableCommand, IDBCommand, ICloneable
	{

		#region Fields: Private

		/// <summary>
		/// Current user connection.
		/// </summary>
		private UserConnection _userConnection;

		/// <summary>
		/// Specific database engine.
		/// </summary>
		private DBEngine _dbEngine;

		/// <summary>
		/// Set of parameters of query.
		/// </summary>
		private QueryParameterCollection _parameters;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="userConnection">Current user connection.</param>
		public CustomQuery(UserConnection userConnection) {
			this._userConnection = userConnection;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="userConnection">Current user connection.</param>
		/// <param name="sqlText">Query text.</param>
		public CustomQuery(UserConnection userConnection, string sqlText) {
			this._userConnection = userConnection;
			this.SqlText = sqlText;
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="source">Source query from which copy was made.</param>
		public CustomQuery(CustomQuery source) {
			this._userConnection = source._userConnection;
			this._dbEngine = source._dbEngine;
			this.SqlText = source.SqlText;
			this.BuildParametersAsValue = source.BuildParametersAsValue;
			// A source that never touched Parameters keeps a null collection here, so the clone's
			// HasParameters is false as well.
			if (source._parameters != null) {
				// Clones get their own collection, so adding parameters to a clone leaves the
				// source untouched. The query stays its parent so the parameters report to the
				// clone.
				this._parameters = new QueryParameterCollection(source._parameters);
				this._parameters.ParentParametrizedQuery = this;
			}
		}

		#endregion

		#region Properties: Private

		/// <summary>
		/// Gets database engine. If not set, it is taken from user connection.
		/// </summary>
		/// <value>Database engine.</value>
		private DBEngine DBEngine {
			get {
				// Resolved once from the user connection and then cached, so a later change of the
				// connection's engine does not reach this query. The copy constructor carries the
				// cached engine over.
				return (this._dbEngine ?? (this._dbEngine = this._userConnection.DBEngine));
			}
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Query text.
		/// </summary>
		public string SqlText {
			get;
			set;
		}

		/// <summary>
		/// Set of parameters of query. Created on first access.
		/// </summary>
		public QueryParameterCollection Parameters {
			get {
				// Reading this property always creates a collection. Code that only needs to know
				// whether parameters exist uses HasParameters, which never allocates one.
				return _parameters ?? (_parameters = new QueryParameterCollection {
					ParentParametrizedQuery = this
				});
			}
		}

		/// <summary>
		/// Indicates whether query has parameters.
		/// </summary>
		public bool HasParameters {
			get {
				// Checks the field rather than the property, so asking never creates an empty
				// collection.
				return _parameters != null && _parameters.Count > 0;
			}
		}

		/// <summary>
		/// Indicates whether parameter values are built into query text.
		/// </summary>
		public bool BuildParametersAsValue {
			get;
			set;
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Method raise <see cref="InvalidObjectStateException"/> if property is null.
		/// </summary>
		/// <param name="value">Checked property value.</param>
		/// <param name="name">Property name.</param>
		private void CheckIsPropertyNull(object value, string name) {
			if (value == null) {
				throw new InvalidObjectStateException(
					string.Format((string)new LocalizableString("DorraVex.Core", "CustomQuery.Exception.RequiredPropertyIsNull"), name));
			}
		}

		/// <summary>
		/// Method build queru text with values of query parameters. Use it if <see cref="BuildParametersAsValue"/> is <c>true</c>.
		/// </summary>
		/// <returns>Modified query text.</returns>
		private string GetSqlTextWithParametersAsValue() {
			string sqlTextWithParametersAsValue = SqlText;
			// Null or empty text is returned as is, with no substitution attempted.
			if (string.IsNullOrEmpty(sqlTextWithParametersAsValue)) {
				return sqlTextWithParametersAsValue;
			}
			StringBuilder valueParameterSb = new StringBuilder();
			for (int i = 0; i < Parameters.Count; i++) {
				QueryParameter parameter = Parameters[i];
				DBEngine.BuildParameterNameSqlText(valueParameterSb, parameter);
				string paramName = DBEngine.ParameterMarker + parameter.Name;
				// For every parameter except the last, both the search text and the replacement
				// end with a comma. Only occurrences followed directly by a comma are then
				// replaced. For example, with marker "@" and parameters p1, p2, the searches are
				// "@p1," and "@p2".
				if (i != (Parameters.Count - 1)) {
					paramName += ",";
					valueParameterSb.Append(",");
				}
				// Matching is ordinal and case-sensitive, so a marker written in different case is
				// left in the text.
				sqlTextWithParametersAsValue = StringUtilities.Replace(sqlTextWithParametersAsValue, paramName, valueParameterSb.ToString(), StringComparison.Ordinal);
				// Clears the builder so the next parameter's value text does not include this one.
				valueParameterSb.Length = 0;
			}
			return sqlTextWithParametersAsValue;
		}

		private void CheckMethodUsageIsDenied(string methodName) {
			// Only the public entry points call this check. The Internal* methods run without it,
			// so the setting denies outside callers while internal code keeps working.
			if (GlobalAppSettings.DenyCustomQueryApiUsage) {
				throw new SecurityException(string.Format((string)new LocalizableString("DorraVex.Core", "SecurityException.UsageIsDenied"),
					methodName));
			}
		}

		#endregion

		#region Methods: Internal

		internal IDataReader InternalExecuteReader(DBExecutor dbExecutor) {
			// Null text throws InvalidObjectStateException. Empty text passes this check and goes
			// to the executor.
			CheckIsPropertyNull(SqlText, "SqlText");
			if (!HasParameters) {
				return dbExecutor.InternalExecuteReader(SqlText);
			} else {
				return dbExecutor.InternalExecuteReader(SqlText, Parameters);
			}
		}

		internal TResult InternalExecuteScalar<TResult>() {
			CheckIsPropertyNull(SqlText, "SqlText");
			// Opens or reuses a connection just for this call and disposes the executor before
			// returning.
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				return HasParameters 
					? dbExecutor.InternalExecuteScalar<TResult>(SqlText, Parameters) 
					: dbExecutor.InternalExecuteScalar<TResult>(SqlText);
			}
		}

		internal TResult InternalExecuteScalar<TResult>(DBExecutor dbExecutor) {
			CheckIsPropertyNull(SqlText, "SqlText");
			if (!HasParameters) {
				return dbExecutor.InternalExecuteScalar<TResult>(SqlText);
			} else {
				return dbExecutor.InternalExecuteScalar<TResult>(SqlText, Parameters);
			}
		}

		internal int InternalExecute() {
			CheckIsPropertyNull(SqlText, "SqlText");
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				return HasParameters 
					? dbExecutor.InternalExecute(SqlText, Parameters) 
					: dbExecutor.InternalExecute(SqlText);
			}
		}

		internal int InternalExecute(DBExecutor dbExecutor) {
			CheckIsPropertyNull(SqlText, "SqlText");
			if (!HasParameters) {
				return dbExecutor.InternalExecute(SqlText);
			} else {
				return dbExecutor.InternalExecute(SqlText, Parameters);
			}
		}

		/// <summary>
		/// Values are inlined only when the flag is set and at least one parameter exists.
		/// Otherwise the raw text is returned, with parameter markers still in it.
		/// </summary>
		internal string InternalGetSqlText() {
			if (BuildParametersAsValue && HasParameters) {
				return GetSqlTextWithParametersAsValue();
			} else {
				return SqlText;
			}
		}

		internal void InternalBuildSqlText(StringBuilder sb) {
			// Always appends the raw text, never inlined values, even when BuildParametersAsValue
			// is set, unlike GetSqlText.
			sb.Append(SqlText);
		}

		internal QueryParameterCollection InternalGetUsingParameters() {
			// Returns null when no parameter was ever added, not an empty collection.
			return _parameters;
		}

		internal void InternalResetParameters() {
			if (!HasParameters) {
				return;
			}
			// Goes through the property only after HasParameters has confirmed the collection
			// exists, so nothing is allocated here.
			Parameters.ResetParameters();
		}

		internal void InternalInitializeParameters() {
			// Free-text queries have nothing to derive parameters from, so this is a no-op.
			return;
		}

		internal CustomQuery InternalWithParameter(QueryParameter parameter) {
			Parameters.Add(parameter);
			return this;
		}

		internal CustomQuery InternalWithParameter(object value) {
			Parameters.Add(new QueryParameter(value));
			return this;
		}

		internal CustomQuery InternalWithParameter(Stream value) {
			Parameters.Add(new QueryParameter((object)value));
			return this;
		}

		internal CustomQuery InternalWithParameter(string name, object value) {
			Parameters.Add(name, value);
			return this;
		}

		internal CustomQuery InternalWithParameter(string name, object value, string valueTypeName) {
			Parameters.Add(name, value, valueTypeName);
			return this;
		}

		internal CustomQuery InternalWithParameter(string name, Stream value) {
			Parameters.Add(new QueryParameter(name, value));
			return this;
		}

		internal CustomQuery InternalWithParameters(IEnumerable<QueryParameter> parameters) {
			Parameters.AddRange(parameters);
			return this;
		}

		internal CustomQuery InternalWithOutputParameter(string name, DataValueType type) {
			// Output parameters start with a null value. The type must be given because there is
			// no value to infer it from.
			Parameters.Add(new QueryParameter(name, null) {
				Direction = DorraVex.Common.ParameterDirection.Output,
				ValueType = type
			});
			return this;
		}

		internal CustomQuery InternalWithVarParameter(string name, object value, DataValueType type) {
			Parameters.Add(new QueryParameter(name, value) {
				Direction = DorraVex.Common.ParameterDirection.Variable,
				ValueType = type
			});
			return this;
		}

		internal CustomQuery InternalWithVarParameter(string name, Stream value) {
			// The Binary type is looked up by name on every call, so it must be registered in the
			// connection's type manager.
			var binaryType = _userConnection.DataValueTypeManager.GetInstanceByName("Binary");
			Parameters.Add(new QueryParameter(name, value) {
				Direction = DorraVex.Common.ParameterDirection.Variable,
				ValueType = binaryType
			});
			return this;
		}

		#endregion

		#region Methods: Public

		public IDataReader ExecuteReader(DBExecutor dbExecutor) {
			CheckMethodUsageIsDenied(nameof(CustomQuery) + "." + nameof(CustomQuery.ExecuteReader));
			return InternalExecuteReader(dbExecutor);
		}

		public TResult ExecuteScalar<TResult>(DBExecutor dbExecutor) {
			CheckMethodUsageIsDenied(nameof(CustomQuery) + "." + nameof(CustomQuery.ExecuteScalar));
			return InternalExecuteScalar<TResult>(dbExecutor);
		}

		public TResult ExecuteScalar<TResult>() {
			CheckMethodUsageIsDenied(nameof(CustomQuery) + "." + nameof(CustomQuery.ExecuteScalar));
			return InternalExecuteScalar<TResult>();
		}

		public int Execute() {
			CheckMethodUsageIsDenied(nameof(CustomQuery) + "." + nameof(CustomQuery.Execute));
			return InternalExecute();
		}

		public int Execute(DBExecutor dbExecutor) {
			CheckMethodUsageIsDenied(nameof(CustomQuery) + "." + nameof(CustomQuery.Execute));
			return InternalExecute(dbExecutor);
		}

		public object Clone() {
			// Same as the copy constructor: the parameter collection is duplicated and the text,
			// flag and engine are shared.
			return new CustomQuery(this);
		}

		#endregion

		#region ISqlGenerating IMPLEMENTATION

		public string GetSqlText() {
			return InternalGetSqlText();
		}

		public void BuildSqlText(StringBuilder sb) {
			InternalBuildSqlText(sb);
		}

		#endregion

		#region IParametrizedQuery IMPLEMENTATION

		public QueryParameterCollection GetUsingParameters() {
			return InternalGetUsingParameters();
		}

		public void ResetParameters() {
			InternalResetParameters();
		}

		public void InitializeParameters() {
			InternalInitializeParameters();
		}

		public CustomQuery WithParameter(QueryParameter parameter) {
			return InternalWithParameter(parameter);
		}

		public CustomQuery WithParameter(object value) {
			return InternalWithParameter(value);
		}

		public CustomQuery WithParameter(Stream value) {
			return InternalWithParameter(value);
		}

		public CustomQuery WithParameter(string name, object value) {
			return InternalWithParameter(name, value);
		}

		public CustomQuery WithParameter(string name, object value, string valueTypeName) {
			return InternalWithParameter(name, value, valueTypeName);
		}

		public CustomQuery WithParameter(string name, Stream value) {
			return InternalWithParameter(name, value);
		}

		public CustomQuery WithParameters(IEnumerable<QueryParameter> parameters) {
			return InternalWithParameters(parameters);
		}

		public CustomQuery WithOutputParameter(string name, DataValueType type) {
			return InternalWithOutputParameter(name, type);
		}

		public CustomQuery WithVarParameter(string name, object value, DataValueType type) {
			return InternalWithVarParameter(name, value, type);
		}

		public CustomQuery WithVarParameter(string name, Stream value) {
			return InternalWithVarParameter(name, value);
		}

		#endregion

	}
}
