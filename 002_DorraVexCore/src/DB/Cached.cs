/*
 * Captures a query's SQL text and its parameter collection once so the query can be run many
 * times. Each run clones that parameter collection and fills the clone from an object's public
 * properties, matching each property name to a parameter name. The fill uses a delegate compiled
 * from an expression tree. That delegate is cached per runtime type, or built once per TParameter
 * in the generic subclass. Overloads that take no executor get one from the DBExecutorFactory
 * resolved from CoreApiContainer and dispose it when the call ends.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Data;
using DorraVex.Common;
using DorraVex.Core.DI;

namespace DorraVex.Core.DB
{
	internal class CachedQuery
	{
		#region QueryParametersInitializer

		private protected static class QueryParametersInitializer
		{

			/// <summary>
			/// Keyed by the runtime type of the values object. Under a race, GetOrAdd may compile a
			/// delegate more than once, but only one is stored.
			/// </summary>
			private static readonly ConcurrentDictionary<Type, Action<QueryParameterCollection, object>> _initializers = new();

			#region Methods: Private

			private static void SetParameterValue(QueryParameter parameter, object value) {
				parameter.Value = value;
			}

			/// <summary>
			/// Builds (parameters, values) =&gt; { castedValues = (T)values; followed by one
			/// SetParameterValue(parameters.GetByName("Prop"), (object)castedValues.Prop) for each
			/// property }. For example, new { Id = 5 } sets the parameter named "Id" to the boxed
			/// 5.
			/// </summary>
			internal static Action<QueryParameterCollection, object> GetInitValuesDelegate(Type valuesHolderType) {
				#region Method SetParameterValue call
				Expression<Action<QueryParameterCollection, string, object>> SetParameterIfExists = (queryParameterCollection, parameterName, value) => SetParameterValue(queryParameterCollection.GetByName(parameterName), value);
				#endregion

				var parameters = Expression.Parameter(typeof(QueryParameterCollection),"parameters");
				var values = Expression.Parameter(typeof(object), "values");
				var block = new List<Expression>();
				var castedValuesVar = Expression.Variable(valuesHolderType,"castedValues" );
				block.Add(
					Expression.Assign(
						castedValuesVar,
						Expression.Convert(values, valuesHolderType)
					)
				);

				block.AddRange(valuesHolderType.GetProperties().Select(
					p => {
						var name = p.Name;
						Expression valueExpression = Expression.Property(castedValuesVar, name);
						var propType = p.PropertyType;
						// An enum value is converted to its underlying type before boxing. A
						// property holding the third member of an int-based enum therefore stores
						// the int 2, not the enum value.
						if (propType.IsEnum) {
							valueExpression = Expression.Convert(valueExpression, propType.GetEnumUnderlyingType());
						}
						var castedValueExpression = Expression.Convert(valueExpression, typeof(object));

						InvocationExpression setValueCallExpression = Expression.Invoke(SetParameterIfExists, parameters, Expression.Constant(name), castedValueExpression);
						return setValueCallExpression;
					}
				));

				var setValuesLambda = Expression.Lambda<Action<QueryParameterCollection, object>>(Expression.Block(new[]{castedValuesVar}, block), parameters, values);
				// Compiling is costly, so callers cache the result in the dictionary or in a
				// static field.
				return setValuesLambda.Compile();
			}
			#endregion

			#region Methods: Public

			internal static void InitQueryParameters(QueryParameterCollection parameters, object values) {
				// A null values object throws at GetType before any parameter is touched.
				_initializers.GetOrAdd(values.GetType(), GetInitValuesDelegate).Invoke(parameters, values);
			}

			#endregion
		}

		#endregion
		/// <summary>
		/// Holds the collection reference returned by the query. Executions never write to it
		/// directly; they work on clones from GetParameters.
		/// </summary>
		private readonly QueryParameterCollection _sourceParameters;

		public CachedQuery(IParametrizedQuery query) {
			// The SQL is generated once, here. Later changes to the query do not reach SqlText.
			SqlText = query.GetSqlText();
			_sourceParameters = query.Parameters;
		}

		public CachedQuery(string sqlText, QueryParameterCollection parameters) {
			SqlText = sqlText;
			_sourceParameters = parameters;
		}

		protected string SqlText {
			get;
		}

		private DBExecutor CreateExecutor() {
			var factory = CoreApiContainer.Resolve<DBExecutorFactory>();
			return factory();
		}

		private QueryParameterCollection GetInitializedParameters(object values) {
			var parameters = GetParameters();
			QueryParametersInitializer.InitQueryParameters(parameters, values);
			return parameters;
		}

		public QueryParameterCollection GetParameters() {
			// Each call returns its own clone from Clone, so filling values for one run works on a
			// separate collection object.
			return (QueryParameterCollection)_sourceParameters.Clone();
		}

		public int ExecuteReader(DBExecutor dbExecutor, QueryParameterCollection parameters, Action<IDataReader> readAction) {
			// Counts the rows the reader yields, calling readAction once per row. The reader is
			// disposed when the method returns.
			int rowsCount = 0;
			using var reader = dbExecutor.InternalExecuteReader(SqlText, parameters);
			while (reader.Read()) {
				rowsCount++;
				readAction(reader);
			}

			return rowsCount;
		}

		public void Execute(DBExecutor dbExecutor, QueryParameterCollection parameters) {
			dbExecutor.InternalExecute(SqlText, parameters);
		}

		
		public void Execute(DBExecutor executor, object parameterValues){
			// Fills a cloned collection from the properties of parameterValues, then runs the SQL
			// without reading rows.
			var parameters = GetInitializedParameters(parameterValues);
			Execute(executor, parameters);
		}
		
		public void Execute(object parameterValues) {
			using var executor = CreateExecutor();
			Execute(executor, parameterValues);
		}

		public int Execute(QueryParameterCollection parameters, Action<IDataReader> readAction) {
			// Returns the row count from ExecuteReader. The factory-made executor is disposed
			// afterwards.
			using var executor = CreateExecutor();
			return ExecuteReader(executor, parameters, readAction);
		}

		public T ExecuteScalar<T>(DBExecutor dbExecutor, QueryParameterCollection parameters) {
			return dbExecutor.InternalExecuteScalar<T>(SqlText, parameters);
		}

		public T ExecuteScalar<T>(object parameterValues) {
			// The parameters are filled before the executor is created, so a failure in the fill
			// never opens one.
			var parameters = GetInitializedParameters(parameterValues);
			using var executor = CreateExecutor();
			return ExecuteScalar<T>(executor,parameters);
		}

		public List<T> ReadAll<T>(string columnName, object parameterValues) {
			var parameters = GetInitializedParameters(parameterValues);
			using var executor = CreateExecutor();
			var result = new List<T>();
			// Adds one value per row, read from the named column and converted to T by
			// GetColumnValue.
			ExecuteReader(executor, parameters, reader => {
				result.Add(reader.GetColumnValue<T>(columnName));
			});
			return result;
		}

	}

	internal class CachedQuery<TParameter> : CachedQuery
	{
		/// <summary>
		/// Compiled once for each closed TParameter from its declared type. Properties that exist
		/// only on a derived runtime type are therefore not mapped.
		/// </summary>
		private static readonly Action<QueryParameterCollection, object> _initParameterValuesAction = QueryParametersInitializer.GetInitValuesDelegate(typeof(TParameter));

		public CachedQuery(IParametrizedQuery query) 
			: base(query)
		{
		}

		public void Execute(DBExecutor dbExecutor, TParameter parameterValues) {
			var parameters = GetParameters();
			_initParameterValuesAction(parameters, parameterValues);
			Execute(dbExecutor,parameters);
		}

		/// <summary>
		/// Returns the scalar result of the query.
		/// </summary>
		public TResult ExecuteScalar<TResult>(DBExecutor dbExecutor, TParameter parameterValues) {
			var parameters = GetParameters();
			_initParameterValuesAction(parameters, parameterValues);
			return ExecuteScalar<TResult>(dbExecutor, parameters);
		}
	}

	internal static class CachedQueryExtensionMethods
	{
		/// <summary>
		/// Calls GetSqlText right away, so the text is fixed at the time of this call.
		/// </summary>
		internal static CachedQuery AsCached(this IParametrizedQuery source) {
			return new CachedQuery(source);
		}

		internal static CachedQuery<T> AsCached<T>(this IParametrizedQuery source) {
			return new CachedQuery<T>(source);
		}
	}

}
