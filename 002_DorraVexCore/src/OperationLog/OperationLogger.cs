namespace DorraVex.Core.OperationLog
{
	using System;
	using System.Globalization;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.SystemSettings.Objects;

	#region Class: OperationLogger

	/// <summary>
	/// Writes the audit log of user sessions, settings and rights changes to the operation log.
	/// </summary>
	public class OperationLogger
	{

		#region Constants: Private

		private const string SecureTextValueTypeName = "SecureText";
		private const string HiddenValue = "********";

		#endregion

		#region Fields: Private

		private static readonly Lazy<OperationLogger> _instance =
			new Lazy<OperationLogger>(() => new OperationLogger(new OperationLogAppender()));

		#endregion

		#region Constructors: Internal

		internal OperationLogger(IOperationLogAppender appender) {
			Appender = appender;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// The logger of the application.
		/// </summary>
		public static OperationLogger Instance => _instance.Value;

		/// <summary>
		/// Writer of the messages.
		/// </summary>
		public IOperationLogAppender Appender { get; set; }

		#endregion

		#region Methods: Private

		private static string Format(string format, params object[] args) {
			return string.Format(CultureInfo.InvariantCulture, format, args);
		}

		private void Log(UserConnection userConnection, OperationType type, string message,
				OperationResult result = OperationResult.Success, string clientIP = null) {
			var logMessage = new OperationLogMessage(userConnection) {
				Type = type,
				Result = result,
				Message = message
			};
			if (clientIP != null) {
				logMessage.ClientIP = clientIP;
			}
			Appender.Append(logMessage);
		}

		private void LogRecord(UserConnection userConnection, OperationType type, string schemaName, Guid recordId) {
			Log(userConnection, type, Format("{0}: record {1} of {2}.", type, recordId, schemaName));
		}

		private void LogRecordRight(UserConnection userConnection, OperationType type, string schemaName,
				string recordRightsSchemaName, Guid recordId) {
			Log(userConnection, type, Format("{0}: record {1} of {2} for schema '{3}'.", type, recordId,
				recordRightsSchemaName, schemaName));
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Logs the login of the user.
		/// </summary>
		public void LogUserLogin(UserConnection userConnection, string userName, string clientIP) {
			Log(userConnection, OperationType.UserLogin, Format("User '{0}' logged in from {1}.", userName, clientIP),
				clientIP: clientIP);
		}

		/// <summary>
		/// Logs the end of the user session.
		/// </summary>
		public void LogUserSessionEnd(UserConnection userConnection) {
			Log(userConnection, OperationType.UserSessionEnd,
				Format("Session of user '{0}' ended.", userConnection.CurrentUser?.Name));
		}

		/// <summary>
		/// Logs the change of the system setting value; a secure value is not written.
		/// </summary>
		public void LogSettingsEdit(UserConnection userConnection, ISysSettings sysSettings, object newValue) {
			object value = sysSettings.ValueTypeName == SecureTextValueTypeName ? HiddenValue : newValue;
			Log(userConnection, OperationType.SettingsEdit,
				Format("System setting '{0}' changed to '{1}'.", sysSettings.Code, value));
		}

		/// <summary>
		/// Logs the move of the operation log records to the archive.
		/// </summary>
		public void LogOperationAudit(UserConnection userConnection, DateTime startDate, DateTime endDate) {
			Log(userConnection, OperationType.OperationAuditArchive,
				Format("Operation log from {0:u} to {1:u} moved to the archive.", startDate, endDate));
		}

		/// <summary>
		/// Logs the change of the schema operation right.
		/// </summary>
		public void LogEntitySchemaOperationRightEdit(UserConnection userConnection, Guid recordId) {
			LogRecord(userConnection, OperationType.EntitySchemaOperationRightEdit, "SysEntitySchemaOperationRight",
				recordId);
		}

		/// <summary>
		/// Logs the deletion of the schema operation right.
		/// </summary>
		public void LogEntitySchemaOperationRightDelete(UserConnection userConnection, Guid recordId) {
			LogRecord(userConnection, OperationType.EntitySchemaOperationRightDelete, "SysEntitySchemaOperationRight",
				recordId);
		}

		/// <summary>
		/// Logs the deletion of the operation rights of the schema for the admin unit.
		/// </summary>
		public void LogEntitySchemaOperationRightDelete(UserConnection userConnection, string schemaName,
				Guid adminUnitId) {
			Log(userConnection, OperationType.EntitySchemaOperationRightDelete,
				Format("Operation rights of schema '{0}' for admin unit {1} deleted.", schemaName, adminUnitId));
		}

		/// <summary>
		/// Logs the change of the default record right.
		/// </summary>
		public void LogEntitySchemaRecordDefRightEdit(UserConnection userConnection, Guid recordId) {
			LogRecord(userConnection, OperationType.EntitySchemaRecordDefRightEdit, "SysEntitySchemaRecordDefRight",
				recordId);
		}

		/// <summary>
		/// Logs the deletion of the default record right.
		/// </summary>
		public void LogEntitySchemaRecordDefRightDelete(UserConnection userConnection, Guid recordId) {
			LogRecord(userConnection, OperationType.EntitySchemaRecordDefRightDelete, "SysEntitySchemaRecordDefRight",
				recordId);
		}

		/// <summary>
		/// Logs the deletion of the default record rights of the schema for the grantee.
		/// </summary>
		public void LogEntitySchemaRecordDefRightDelete(UserConnection userConnection, Guid granteeId,
				string schemaName) {
			Log(userConnection, OperationType.EntitySchemaRecordDefRightDelete,
				Format("Default record rights of schema '{0}' for grantee {1} deleted.", schemaName, granteeId));
		}

		/// <summary>
		/// Logs the deletion of the default record right of the operation of the schema.
		/// </summary>
		public void LogEntitySchemaRecordDefRightDelete(UserConnection userConnection, Guid schemaUId, Guid authorId,
				Guid granteeId, EntitySchemaRecordRightOperation operation) {
			Log(userConnection, OperationType.EntitySchemaRecordDefRightDelete,
				Format("Default record right '{0}' of schema {1} for author {2} and grantee {3} deleted.", operation,
					schemaUId, authorId, granteeId));
		}

		/// <summary>
		/// Logs the change of the column right.
		/// </summary>
		public void LogEntitySchemaColumnRightEdit(UserConnection userConnection, Guid recordId) {
			LogRecord(userConnection, OperationType.EntitySchemaColumnRightEdit, "SysEntitySchemaColumnRight", recordId);
		}

		/// <summary>
		/// Logs the deletion of the column right.
		/// </summary>
		public void LogEntitySchemaColumnRightDelete(UserConnection userConnection, Guid recordId) {
			LogRecord(userConnection, OperationType.EntitySchemaColumnRightDelete, "SysEntitySchemaColumnRight",
				recordId);
		}

		/// <summary>
		/// Logs the deletion of the right of the column of the schema for the admin unit.
		/// </summary>
		public void LogEntitySchemaColumnRightDelete(UserConnection userConnection, Guid adminUnitId, string schemaName,
				string columnName) {
			Log(userConnection, OperationType.EntitySchemaColumnRightDelete,
				Format("Right of column '{0}' of schema '{1}' for admin unit {2} deleted.", columnName, schemaName,
					adminUnitId));
		}

		/// <summary>
		/// Logs the addition of the record right.
		/// </summary>
		public void LogEntitySchemaRecordRightAdd(UserConnection userConnection, string schemaName,
				string recordRightsSchemaName, Guid recordId) {
			LogRecordRight(userConnection, OperationType.EntitySchemaRecordRightAdd, schemaName, recordRightsSchemaName,
				recordId);
		}

		/// <summary>
		/// Logs the change of the record right.
		/// </summary>
		public void LogEntitySchemaRecordRightEdit(UserConnection userConnection, string schemaName,
				string recordRightsSchemaName, Guid recordId) {
			LogRecordRight(userConnection, OperationType.EntitySchemaRecordRightEdit, schemaName, recordRightsSchemaName,
				recordId);
		}

		/// <summary>
		/// Logs the deletion of the record right.
		/// </summary>
		public void LogEntitySchemaRecordRightDelete(UserConnection userConnection, string schemaName,
				string recordRightsSchemaName, Guid recordId) {
			LogRecordRight(userConnection, OperationType.EntitySchemaRecordRightDelete, schemaName, recordRightsSchemaName,
				recordId);
		}

		/// <summary>
		/// Logs the deletion of the right of the operation on the record for the admin unit.
		/// </summary>
		public void LogEntitySchemaRecordRightDelete(UserConnection userConnection, string schemaName,
				string recordRightsSchemaName, Guid adminUnitId, EntitySchemaRecordRightOperation operation,
				Guid recordId) {
			Log(userConnection, OperationType.EntitySchemaRecordRightDelete,
				Format("Right '{0}' on record {1} of schema '{2}' for admin unit {3} deleted.", operation, recordId,
					schemaName, adminUnitId));
		}

		/// <summary>
		/// Logs the change of the external service right.
		/// </summary>
		public void LogEntitySchemaExternalServiceRightEdit(UserConnection userConnection, Guid recordId) {
			LogRecord(userConnection, OperationType.EntitySchemaExternalServiceRightEdit,
				"SysEntitySchemaExternalServiceRight", recordId);
		}

		/// <summary>
		/// Logs the deletion of the external service right.
		/// </summary>
		public void LogEntitySchemaExternalServiceRightDelete(UserConnection userConnection, Guid recordId) {
			LogRecord(userConnection, OperationType.EntitySchemaExternalServiceRightDelete,
				"SysEntitySchemaExternalServiceRight", recordId);
		}

		/// <summary>
		/// Logs the change of the administrative operation grantee, or its deletion.
		/// </summary>
		public void LogAdminOperationRightChange(UserConnection userConnection, Guid recordId, bool isDeleted) {
			OperationType type = isDeleted ? OperationType.AdminOperationRightDelete : OperationType.AdminOperationRightEdit;
			LogRecord(userConnection, type, "SysAdminOperationGrantee", recordId);
		}

		/// <summary>
		/// Logs the deletion of the administrative operation grantee.
		/// </summary>
		public void LogAdminOperationRightDelete(UserConnection userConnection, Guid recordId) {
			LogRecord(userConnection, OperationType.AdminOperationRightDelete, "SysAdminOperationGrantee", recordId);
		}

		/// <summary>
		/// Logs the deletion of the right of the administrative operation for the admin unit.
		/// </summary>
		public void LogAdminOperationRightDelete(UserConnection userConnection, Guid adminUnitId, Guid adminOperationId) {
			Log(userConnection, OperationType.AdminOperationRightDelete,
				Format("Right of administrative operation {0} for admin unit {1} deleted.", adminOperationId,
					adminUnitId));
		}

		/// <summary>
		/// Logs the denied addition of a record of the schema.
		/// </summary>
		public void LogDeniedOperationAppend(UserConnection userConnection, string schemaName) {
			Log(userConnection, OperationType.DeniedOperationAppend,
				Format("Adding a record of schema '{0}' denied.", schemaName), OperationResult.Failure);
		}

		/// <summary>
		/// Logs the denied change of a record of the schema.
		/// </summary>
		public void LogDeniedOperationEdit(UserConnection userConnection, string schemaName) {
			Log(userConnection, OperationType.DeniedOperationEdit,
				Format("Changing a record of schema '{0}' denied.", schemaName), OperationResult.Failure);
		}

		/// <summary>
		/// Logs the denied deletion of a record of the schema.
		/// </summary>
		public void LogDeniedOperationDelete(UserConnection userConnection, string schemaName) {
			Log(userConnection, OperationType.DeniedOperationDelete,
				Format("Deleting a record of schema '{0}' denied.", schemaName), OperationResult.Failure);
		}

		#endregion

	}

	#endregion

}
