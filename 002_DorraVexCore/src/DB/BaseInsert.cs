#region Usings
using System.Threading.Tasks;
using System.Text;
using static DorraVex.Common.CollectionUtilities;
using DorraVex.Common;

#endregion

#region Class: BaseInsert

namespace DorraVex.Core.DB
{
	public abstract class BaseInsert : IParametrizedQuery, ISqlGenerating, ICacheableQuery, System.ICloneable
	{
		#region Fields: Private

		private DBEngine _dbEngine;
		private QueryParameterCollection _parameters;
		#endregion

		#region Constructors: Protected

		protected BaseInsert() {
		}

		protected BaseInsert(UserConnection userConnection) {
			UserConnection = userConnection;
		}

		/// <summary>
		/// Deep-copies the source and the parameters and re-points the parameters' parent to the
		/// copy. The cached SQL text is copied as is.
		/// </summary>
		protected BaseInsert(BaseInsert source) {
			UserConnection = source.UserConnection;
			var querySource = source.Source;
			if (querySource != null) {
				Source = new ModifyQuerySource(querySource);
			}
			BuildParametersAsValue = source.BuildParametersAsValue;
			var queryParameters = source._parameters;
			if (queryParameters != null) {
				_parameters = new QueryParameterCollection(queryParameters);
				_parameters.ParentParametrizedQuery = this;
			}
			IsCacheEnabled = source.IsCacheEnabled;
			CachedSqlText = source.CachedSqlText;
		}

		#endregion
		#region Properties: Protected

		/// <summary>
		/// DB engine.
		/// </summary>
		protected DBEngine DBEngine => _dbEngine ?? (_dbEngine = UserConnection.DBEngine);

		#endregion
		#region Properties: Public

		/// <summary>
		/// Gets or sets user connection.
		/// </summary>
		public UserConnection UserConnection { get; set; }

		/// <summary>
		/// Gets or sets source to update in DB table.
		/// </summary>
		public ModifyQuerySource Source { get; set; }

		/// <summary>
		/// Parameters of insert query.
		/// </summary>
		public QueryParameterCollection Parameters {
			get {
				// Created lazily, so HasParameters does not allocate.
				return _parameters ?? (_parameters = new QueryParameterCollection {ParentParametrizedQuery = this});
			}
		}

		/// <summary>
		/// True if query has parameters.
		/// </summary>
		public bool HasParameters {
			get { return (_parameters != null) && (_parameters.Count > 0); }
		}

		/// <summary>
		/// True if property should be set as a value in query, otherwise as parameter.
		/// </summary>
		public bool BuildParametersAsValue { get; set; }

		/// <summary>
		/// True if query cache is enabled.
		/// </summary>
		public bool IsCacheEnabled { get; set; }

		/// <summary>
		/// Cached query text.
		/// </summary>
		public string CachedSqlText { get; set; }

		#endregion

		#region Methods: Public

		private async Task<int> ExecuteAsync(DBExecutor dbExecutor, bool sync) {
			string sql = GetSqlText();
			if (HasParameters) {
				if (sync) {
					// When sync is true, every step runs synchronously, so this async method
					// returns a completed task.
					return dbExecutor.InternalExecute(sql, Parameters);
				} else {
					return await dbExecutor.InternalExecuteAsync(sql, Parameters).ConfigureAwait(false);
				}
			}
			if (sync) {
				return dbExecutor.InternalExecute(sql);
			} else {
				return await dbExecutor.InternalExecuteAsync(sql).ConfigureAwait(false);
			}
		}

		internal Task<int> ExecuteAsync(DBExecutor dbExecutor) {
			return ExecuteAsync(dbExecutor, false);
		}

		internal async Task<int> ExecuteAsync() {
			// The returned task is awaited here, so the executor is disposed after the query finishes.
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				return await ExecuteAsync(dbExecutor, false).ConfigureAwait(false);
			}
		}
		#endregion

		#region Methods: Public

		/// <summary>
		/// Get the parameters, which are used in query.
		/// </summary>
		/// <returns>Parameters, which are used in query.</returns>
		public virtual QueryParameterCollection GetUsingParameters() {
			return new QueryParameterCollection {ParentParametrizedQuery = this};
		}

		/// <summary>
		/// Executes query.
		/// </summary>
		/// <returns>query execution result.</returns>
		public int Execute() {
			string sql = GetSqlText();
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				return HasParameters 
					? dbExecutor.InternalExecute(sql, Parameters) 
					: dbExecutor.InternalExecute(sql);
			}
		}
		#endregion

		#region Methods: Public

		/// <summary>
		/// Uses the sync path of ExecuteAsync, so GetResult does not wait on any real async work.
		/// </summary>
		public int Execute(DBExecutor dbExecutor) {
			return ExecuteAsync(dbExecutor, true).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Clears query parameters.
		/// </summary>
		public void ResetParameters() {
			if (!HasParameters) {
				return;
			}
			Parameters.ResetParameters();
		}

		/// <summary>
		/// Initialize query parameters.
		/// </summary>
		public void InitializeParameters() {
			// Existing values are reset before the used parameters are added. GenerateUniqueNames
			// then renames parameters whose names clash.
			ResetParameters();
			var parameterCollection = GetUsingParameters();
			if ((parameterCollection == null) || (parameterCollection.Count == 0)) {
				return;
			}
			Parameters.AddRange(parameterCollection);
			Parameters.GenerateUniqueNames();
		}

		/// <summary>
		/// Clears cache of sql text.
		/// </summary>
		public void ResetCachedSqlText() {
			CachedSqlText = null;
		}

		/// <summary>
		/// Sets value of parameter by parameter name.
		/// </summary>
		/// <param name="name">Parameter name.</param>
		/// <param name="value">Parameter value.</param>
		public void SetParameterValue(string name, object value) {
			ValidateUtilities.CheckArgumentNullOrEmpty(name, "name");
			// The named parameter must already exist in Parameters.
			Parameters.GetByName(name).Value = value;
		}

		public abstract object Clone();

		public abstract string GetSqlText();

		public abstract void BuildSqlText(StringBuilder sb);
		#endregion
	}
}
#endregion
