/*
 * Writes one row to SysOperationAudit for each log message. The type and result codes are turned
 * into ids by subqueries on SysOperationType and SysOperationResult. The insert query is built
 * once, on first use, and kept in an instance field. Each Append call fills its parameters from
 * the message, the current user's contact id and the UTC time from the date-time provider, then
 * runs the insert. Any exception is logged and not rethrown.
 */
namespace DorraVex.Core.OperationLog
{
	using System;
	using DorraVex.Common;
	using DorraVex.Core.DB;

	/// <inheritdoc cref="IOperationLogAppender"/>
	public class OperationLogAppender : IOperationLogAppender
	{
		/// <summary>
		/// Receives every exception caught in Append, so callers never see a failed audit write.
		/// </summary>
		private readonly global::Common.Logging.ILog _log = global::Common.Logging.LogManager.GetLogger(typeof(OperationLogAppender));
		/// <summary>
		/// These names link the parameters declared in CreateOperationAuditInsert to the values set
		/// in Append; OwnerId, ClientIP and Description are also used as the column names.
		/// </summary>
		private const string DateParameterName = "DateParam";
		private const string TypeCodeParameterName = "TypeCode";
		private const string ResultCodeParameterName = "ResultCode";
		private const string OwnerIdParameterName = "OwnerId";
		private const string ClientIPParameterName = "ClientIP";
		private const string DescriptionParameterName = "Description";
		/// <summary>
		/// Each of these two parameters feeds two columns, so CreatedOn equals ModifiedOn and
		/// CreatedById equals ModifiedById on every row.
		/// </summary>
		private const string CurrentDateTimeParameterName = "CurrentDateTime";
		private const string CurrentContactIdParameterName = "CurrentContactId";

		private readonly IDateTimeProvider _dateTimeProvider;
		
		/// <summary>
		/// Uses the shared clock; the other constructor takes the clock from the caller, for
		/// example one fixed at a known time.
		/// </summary>
		internal OperationLogAppender() {
			_dateTimeProvider = DateTimeProvider.Instance;
		}

		internal OperationLogAppender(IDateTimeProvider dateTimeProvider) { 
			_dateTimeProvider = dateTimeProvider;
		}

		/// <summary>
		/// Built lazily by GetOperationAuditInsert and then reused by every later Append on this
		/// instance.
		/// </summary>
		private CachedQuery _operationAuditInsert;

		/// <summary>
		/// Returns a subquery for the Id of the schemaName row whose Code equals a Text parameter,
		/// so the insert stores an id while callers supply only a code string.
		/// </summary>
		private static Select CreateIdByCodeSelect(UserConnection userConnection, string schemaName, 
													string parameterName) {
			return new Select(userConnection)
				.Column("Id")
				.From(schemaName)
				.Where("Code")
				.IsEqual(new QueryParameter(parameterName, null, "Text")) as Select;
		}

		private static CachedQuery CreateOperationAuditInsert(UserConnection userConnection) {
			return new Insert(userConnection)
				.Into("SysOperationAudit")
				.Set("Date", new QueryParameter(DateParameterName, null, "DateTime"))
				.Set("TypeId", CreateIdByCodeSelect(userConnection, "SysOperationType", TypeCodeParameterName))
				.Set("ResultId", CreateIdByCodeSelect(userConnection, "SysOperationResult", ResultCodeParameterName))
				.Set(OwnerIdParameterName, new QueryParameter(OwnerIdParameterName, null, "Guid"))
				.Set(ClientIPParameterName, new QueryParameter(ClientIPParameterName, null, "ShortText"))
				.Set(DescriptionParameterName, new QueryParameter(DescriptionParameterName, null, "Text"))
				.Set("CreatedOn", new QueryParameter(CurrentDateTimeParameterName, null, "DateTime"))
				.Set("CreatedById", new QueryParameter(CurrentContactIdParameterName, null, "Guid"))
				.Set("ModifiedOn", new QueryParameter(CurrentDateTimeParameterName, null, "DateTime"))
				.Set("ModifiedById", new QueryParameter(CurrentContactIdParameterName, null, "Guid")).AsCached();
		}

		/// <summary>
		/// The first call builds the query with the connection it is given; later calls return that
		/// same query whatever connection they pass.
		/// </summary>
		private CachedQuery GetOperationAuditInsert(UserConnection userConnection) {
			return _operationAuditInsert ?? (_operationAuditInsert = CreateOperationAuditInsert(userConnection));
		}

		/// <inheritdoc cref="IOperationLogAppender.Append"/>
		public void Append(ILogMessage message)
		{
			try
			{
				UserConnection userConnection = message.UserConnection;
				CachedQuery operationAuditInsert = GetOperationAuditInsert(userConnection);
				Guid contactId = userConnection.CurrentUser.ContactId;
				DateTime currentDateTime = _dateTimeProvider.UtcNow;
				QueryParameterCollection parameters = operationAuditInsert.GetParameters();
				parameters.GetByName(DateParameterName).Value = message.Date;
				// Enum values are matched by their ToString text against the Code column of the
				// lookup tables.
				parameters.GetByName(TypeCodeParameterName).Value = message.Type.ToString();
				parameters.GetByName(ResultCodeParameterName).Value = message.Result.ToString();
				parameters.GetByName(ClientIPParameterName).Value = message.ClientIP;
				parameters.GetByName(DescriptionParameterName).Value = message.Message;
				parameters.GetByName(CurrentDateTimeParameterName).Value = currentDateTime;
				parameters.GetByName(CurrentContactIdParameterName).Value = contactId;
				// OwnerId is assigned only when the message carries a non-empty Guid.
				if (!GuidUtilities.IsEmpty(message.OwnerId)) {
					parameters.GetByName(OwnerIdParameterName).Value = message.OwnerId;
				}
				// The executor is disposed as soon as the insert finishes.
				using (DBExecutor dbExecutor = userConnection.EnsureDBConnection()) {
					operationAuditInsert.Execute(dbExecutor, parameters);
				}
			}
			catch (Exception ex)
			{
				// Swallowing the exception keeps a failed audit insert from breaking the operation
				// being logged.
				_log.Error(ex.Message, ex);
			}
		}
	}
}
