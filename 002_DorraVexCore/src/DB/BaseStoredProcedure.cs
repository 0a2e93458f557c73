/*
 * Abstract base for stored-procedure commands. It holds the connection, procedure and package
 * names, flags and two lazily created collections. Expressions is filled by the fluent
 * WithParameter methods. Parameters is the collection handed to the executor, and
 * InitializeParameters copies the Using-type parameters from Expressions into it. Subclasses
 * produce the SQL through GetSqlText and BuildSqlText. The Execute methods read only Parameters
 * and pass it only when it holds items.
 */
namespace DorraVex.Core.DB
{

	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.Text;
	using DorraVex.Common;

	#endregion

	/// <summary>
	/// Абстрактный класс для работы с хранимыми процедурами.
	/// </summary>
	public abstract class BaseStoredProcedure : IParametrizedQuery, ISqlGenerating, IDBReadableCommand, System.ICloneable
	{

		#region Fields: Private

		/// <summary>
		/// Created on first DBEngine access and shared with copies made by the copy constructor.
		/// </summary>
		private DBEngine _dbEngine;
		private QueryParameterCollection _parameters;
		private QueryColumnExpressionCollection _expressions;

		#endregion

		#region Constructors: Protected

		protected BaseStoredProcedure(UserConnection userConnection) {
			UserConnection = userConnection;
		}

		protected BaseStoredProcedure(UserConnection userConnection, string name) {
			UserConnection = userConnection;
			Name = name;
		}

		/// <summary>
		/// Used by Clone implementations. It builds new collections from the source's and repoints
		/// the copied parameters' ParentParametrizedQuery to the copy. CachedSqlText is not copied,
		/// so the copy starts with no cached text.
		/// </summary>
		protected BaseStoredProcedure(BaseStoredProcedure source) {
			UserConnection = source.UserConnection;
			PackageName = source.PackageName;
			Name = source.Name;
			IsCacheEnabled = source.IsCacheEnabled;
			BuildParametersAsValue = source.BuildParametersAsValue;
			// Null source collections stay null here, so the copy keeps HasParameters and
			// HasExpressions false without allocating anything.
			var sourceParameters = source._parameters;
			if (sourceParameters != null) {
				_parameters = new QueryParameterCollection(sourceParameters);
				_parameters.ParentParametrizedQuery = this;
			}
			var sourceExpressions = source._expressions;
			if (sourceExpressions != null) {
				_expressions = new QueryColumnExpressionCollection(sourceExpressions);
			}
			_dbEngine = source._dbEngine;
		}

		#endregion

		#region Properties: Protected

		protected UserConnection UserConnection { get; set; }

		protected DBEngine DBEngine {
			get {
				// Taken from UserConnection on the first call and kept afterwards. A null
				// UserConnection throws here at the first access.
				return _dbEngine ?? (_dbEngine = UserConnection.DBEngine);
			}
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Наименование пакета.
		/// </summary>
		public string PackageName { get; set; }

		/// <summary>
		/// Наименование процедуры.
		/// </summary>
		public string Name { get; set; }

		public QueryParameterCollection Parameters {
			get {
				// Reading this property creates an empty collection bound to this query. That is
				// why HasParameters reads the field instead of the property.
				return _parameters ?? (_parameters = new QueryParameterCollection { ParentParametrizedQuery = this });
			}
		}

		/// <summary>
		/// Признак того, что текущая процедура имеет параметры.
		/// </summary>
		public bool HasParameters {
			get {
				// Checks the field so that asking does not allocate the collection. It is false
				// both when nothing was created and when the collection is empty.
				return _parameters != null && _parameters.Count > 0;
			}
		}

		public bool BuildParametersAsValue { get; set; }

		public QueryColumnExpressionCollection Expressions {
			get {
				return _expressions ?? (_expressions = new QueryColumnExpressionCollection());
			}
		}

		public bool HasExpressions {
			get {
				return _expressions != null && _expressions.Count > 0;
			}
		}

		public bool IsCacheEnabled { get; set; }

		public string CachedSqlText { get; set; }

		#endregion

		#region Methods: Public

		public abstract object Clone();

		public abstract string GetSqlText();

		public abstract void BuildSqlText(StringBuilder sb);

		public void ResetCachedSqlText() {
			CachedSqlText = null;
		}

		/// <summary>
		/// Создает копию коллекции параметров запроса, содержащую только элементы с типом Using.
		/// </summary>
		public QueryParameterCollection GetUsingParameters() {
			// A fresh collection is returned on every call. It stays empty when no expressions
			// were added.
			var queryParameters = new QueryParameterCollection { ParentParametrizedQuery = this };
			if (HasExpressions) {
				// Which expressions count as Using parameters is decided by
				// QueryParameterUtilities.AddUsingParameters.
				QueryParameterUtilities.AddUsingParameters(Expressions, queryParameters);
			}
			return queryParameters;
		}

		/// <summary>
		/// Выполняет процедуру и возвращает данные в потоке.
		/// </summary>
		public virtual System.Data.IDataReader ExecuteReader(DBExecutor dbExecutor) {
			// The SQL is produced before the reader is opened. The reader comes from the caller's
			// executor and is not disposed here.
			string cmdText = GetSqlText();
			return HasParameters
				? dbExecutor.InternalExecuteReader(cmdText, Parameters)
				: dbExecutor.InternalExecuteReader(cmdText);
		}

		public virtual TResult ExecuteScalar<TResult>() {
			string cmdText = GetSqlText();
			// Opens an executor from UserConnection and disposes it once the scalar is read.
			// GetSqlText has already run before the connection is taken.
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				return HasParameters
					? dbExecutor.InternalExecuteScalar<TResult>(cmdText, Parameters)
					: dbExecutor.InternalExecuteScalar<TResult>(cmdText);
			}
		}

		public virtual TResult ExecuteScalar<TResult>(DBExecutor dbExecutor) {
			string cmdText = GetSqlText();
			return HasParameters
				? dbExecutor.InternalExecuteScalar<TResult>(cmdText, Parameters)
				: dbExecutor.InternalExecuteScalar<TResult>(cmdText);
		}

		/// <summary>
		/// Выполняет процедуру в исполнителе вызывающего.
		/// </summary>
		/// <param name="dbExecutor">Исполнитель запросов.</param>
		/// <returns>Количество обработанных записей.</returns>
		public virtual int Execute(DBExecutor dbExecutor) {
			string cmdText = GetSqlText();
			return HasParameters
				? dbExecutor.InternalExecute(cmdText, Parameters)
				: dbExecutor.InternalExecute(cmdText);
		}

		public void ResetParameters() {
			// Returns early so that the Parameters collection is not created just to reset it.
			if (!HasParameters) {
				return;
			}
			Parameters.ResetParameters();
		}

		public void InitializeParameters() {
			// The reset happens before new items are added, so the existing entries are handled by
			// the collection's own ResetParameters first.
			ResetParameters();
			QueryParameterCollection queryUsingParameters = GetUsingParameters();
			// With nothing to add, Parameters is left as it was.
			if (queryUsingParameters == null || queryUsingParameters.Count == 0) {
				return;
			}
			Parameters.AddRange(queryUsingParameters);
			// Runs after AddRange so that names are made unique across the whole merged set.
			Parameters.GenerateUniqueNames();
		}

		public BaseStoredProcedure WithParameter(QueryParameter parameter) {
			Expressions.Add(parameter);
			return this;
		}

		public BaseStoredProcedure WithParameter(QueryColumnExpression columnExpression) {
			Expressions.Add(columnExpression);
			return this;
		}

		public BaseStoredProcedure WithParameter(IQueryColumnExpressionConvertible expression) {
			Expressions.AddExpression(expression);
			return this;
		}

		public BaseStoredProcedure WithParameters(IEnumerable<QueryParameter> parameters) {
			Expressions.AddRange(parameters);
			return this;
		}

		public BaseStoredProcedure WithParameters(IEnumerable<QueryColumnExpression> columnExpressions) {
			Expressions.AddRange(columnExpressions);
			return this;
		}

		public BaseStoredProcedure WithParameter(IEnumerable<IQueryColumnExpressionConvertible> expressions) {
			Expressions.AddExpressionsRange(expressions);
			return this;
		}

		public BaseStoredProcedure WithParameter(object value) {
			Expressions.Add(new QueryParameter(value));
			return this;
		}

		public BaseStoredProcedure WithParameter(System.IO.Stream value) {
			// Casting to object selects the QueryParameter(object) constructor.
			Expressions.Add(new QueryParameter((object)value));
			return this;
		}

		public BaseStoredProcedure WithParameter(string name, object value) {
			Expressions.Add(new QueryParameter(name, value));
			return this;
		}

		public BaseStoredProcedure WithParameter(string name, System.IO.Stream value) {
			Expressions.Add(new QueryParameter(name, value));
			return this;
		}

		public BaseStoredProcedure WithOutputParameter(string name, DataValueType type) {
			// The value is null, so the value type is given explicitly along with the Output
			// direction.
			Expressions.Add(new QueryParameter(name, null) {
				Direction = ParameterDirection.Output, ValueType = type
			});
			return this;
		}

		public BaseStoredProcedure WithVarParameter(string name, object value, DataValueType type) {
			Expressions.Add(new QueryParameter(name, value) {
				Direction = ParameterDirection.InputOutput, ValueType = type
			});
			return this;
		}

		public BaseStoredProcedure WithVarParameter(string name, System.IO.Stream value) {
			// The type is looked up by the name "Binary" through the connection's
			// DataValueTypeManager, so UserConnection must be set.
			DataValueType type = UserConnection.DataValueTypeManager.GetInstanceByName("Binary");
			Expressions.Add(new QueryParameter(name, value) {
				Direction = ParameterDirection.InputOutput, ValueType = type
			});
			return this;
		}

		#endregion

	}

}
