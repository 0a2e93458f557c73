using DorraVex.Common;
using DorraVex.Core.DB;
using DorraVex.Core.Entities;
using System;
using System.Collections.Generic;

namespace DorraVex.Core.Process
{

	#region Class: BaseProcessSchemaSettingsHelper

	/// <summary>
	/// Provides a helper for the base process schema settings.
	/// </summary>
	internal class BaseProcessSchemaSettingsHelper : IBaseProcessSchemaSettingsHelper
	{

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the class. A reference to the current application connection is required.
		/// </summary>
		/// <param name="appConnection">The current application connection.</param>
		internal BaseProcessSchemaSettingsHelper(AppConnection appConnection, Func<UserConnection, IQueryExecutor> queryExecutorFactoryMethod) : this(appConnection) {
			// Lets callers replace how queries run, for example in tests; the chained constructor
			// first sets the default.
			_queryExecutorFactory = queryExecutorFactoryMethod;
		}

		/// <summary>
		/// Initializes a new instance of the class. A reference to the current application connection is required.
		/// </summary>
		/// <param name="appConnection">The current application connection.</param>
		public BaseProcessSchemaSettingsHelper(AppConnection appConnection) {
			_appConnection = appConnection;
			// Default factory builds a real QueryExecutor for each connection passed in.
			_queryExecutorFactory = (connection) => new QueryExecutor(connection);
		}

		#endregion

		#region Fields: Private

		private readonly AppConnection _appConnection;
		private readonly Func<UserConnection, IQueryExecutor> _queryExecutorFactory;

		#endregion

		#region Methods: Private

		private IQueryExecutor GetQueryExecutor(UserConnection userConnection) => _queryExecutorFactory(userConnection);

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Returns the processes that are excluded from execution. The first value in the pair is the schema <see cref="IBaseProcessSchema.UId"/>.
		/// </summary>
		protected virtual IDictionary<Guid, Guid> FetchDisabledProcesses() {
			// Reads with the system user so the result does not depend on the caller's rights.
			var connection = _appConnection.SystemUserConnection;
			var disabledProcesses = new Dictionary<Guid, Guid>();
			var select = new Select(connection)
				.Column("SysSchemaId")
				.From("SysProcessDisabled");
            GetQueryExecutor(connection).ExecuteReader(select, (dataReader) => {
				while (dataReader.Read()) {
					var sysSchemaId = dataReader.GetColumnValue<Guid>("SysSchemaId");
					// Indexer assignment, not Add, so duplicate rows in the table do not throw.
					// Key and value are the same id.
					disabledProcesses[sysSchemaId] = sysSchemaId;
				}
			});
			return disabledProcesses;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Adds the process schema to the exception list.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <param name="sysSchemaId"><see cref="IBaseProcessSchema.UId"/>.</param>
		public void DisableProcess(UserConnection userConnection, Guid sysSchemaId) {
			var disabledProcessId = Column.Parameter(sysSchemaId);
			var userIdParameter = Column.Parameter(userConnection.CurrentUser.Id);
			var isProcessDisabled = new Select(userConnection)
				.Column(Func.Count("SysSchemaId")).As("Count")
				.From("SysProcessDisabled")
				.Where("SysSchemaId").IsEqual(disabledProcessId) as Select;
			var queryExecutor = GetQueryExecutor(userConnection);
			// Parameters must be initialized before execution or the query runs without its
			// values.
			isProcessDisabled.InitializeParameters();
			// Already disabled: return without inserting, so one row per schema is kept by this
			// method.
			if (queryExecutor.ExecuteScalar<int>(isProcessDisabled) > 0) {
				return;
			}
			var insert = new Insert(userConnection)
				.Into("SysProcessDisabled")
				.Set("CreatedById", userIdParameter)
				.Set("ModifiedById", userIdParameter)
				.Set("SysSchemaId", disabledProcessId);
			insert.InitializeParameters();
			// The count check and the insert are separate queries, so two concurrent calls can
			// both insert.
			queryExecutor.Execute(insert);
		}

		/// <summary>
		/// Removes the process schema from the exception list.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <param name="sysSchemaId"><see cref="IBaseProcessSchema.UId"/>.</param>
		public void EnableProcess(UserConnection userConnection, Guid sysSchemaId) {
			var delete = new Delete(userConnection)
				.From("SysProcessDisabled")
				.Where("SysSchemaId").IsEqual(Column.Parameter(sysSchemaId)) as Delete;
			delete.InitializeParameters();
			// Deleting an id that is not present is a no-op, so enabling twice is harmless.
			GetQueryExecutor(userConnection).Execute(delete);
		}

		/// <summary>
		/// Returns the processes that are excluded from execution. The first value in the pair is the schema <see cref="IBaseProcessSchema.UId"/>.
		/// </summary>
		public IDictionary<Guid, Guid> GetDisabledProcesses() {
			return FetchDisabledProcesses();
		}

		/// <summary>
		/// Returns the state of the process.
		/// </summary>
		/// <param name="sysSchemaId"><see cref="IBaseProcessSchema.UId"/>.</param>
		public bool GetIsProcessEnabled(Guid sysSchemaId) {
			// Queries the table on every call; CachingProcessSchemaSettingsHelper avoids that.
			return !FetchDisabledProcesses().ContainsKey(sysSchemaId);
		}
		#endregion

	}

	#endregion

}
