namespace DorraVex.Core.OperationLog
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;

	/// <summary>
	/// Class that provides operation log service.
	/// </summary>
	public static class OperationLogUtilities
	{
		#region Methods: Public

		/// <summary>
		/// Move operation log information to archive table.
		/// </summary>
		/// <param name="userConnection">Current user connection.</param>
		/// <param name="startDate">The earliest moment of log reading. Logs with this time will be read.</param>
		/// <param name="endDate">The latest moment of logs reading. Logs with this time will be read.</param>
		/// <param name="operationTypes">SysOperationType names witch will be read. If collection is empty, all types will be selected.</param>
		public static int MoveToArchive(UserConnection userConnection, DateTime startDate, DateTime endDate, IEnumerable<OperationType> operationTypes) {
			// The rights check comes first, so a caller without the operation throws before any
			// row is read or moved.
			userConnection.DBSecurityEngine.CheckCanExecuteOperation("CanManageSysOperationAudit");
			var result = 0;
			// The table is queried in UTC. The range is half-open: for example, with start 10:00
			// and end 11:00, a row at exactly 10:00 is left in place while a row at 11:00 is
			// moved.
			var start = startDate.ToUniversalTime();
			var end = endDate.ToUniversalTime();

			var selectOperationAudit = new Select(userConnection)

				.Column("Date")
				.Column("TypeId")
				.Column("ResultId")
				.Column("OwnerId")
				.Column("ClientIP")
				.Column("Description")
				.Column("CreatedOn")
				.Column("CreatedById")
				.Column("ModifiedOn")
				.Column("ModifiedById")
				.From("SysOperationAudit")
					.Where("Date").IsGreater(Column.Parameter(start))
					.And("Date").IsLessOrEqual(Column.Parameter(end)) as Select;


			// An empty type list means no type filter; a non-empty list keeps only rows whose type
			// code equals an enum name.
			if (operationTypes.Any()) {
				selectOperationAudit.And("TypeId").In(new Select(userConnection)
					.Column("Id")
					.From("SysOperationType")
					.Where("Code").In(Column.Parameters(operationTypes.Select(type => type.ToString()))));
			}

			var insertArchive = new InsertSelect(userConnection)
				.Into("SysOperationAuditArch")
					.Set(new string[] {
						"Date",
						"TypeId",
						"ResultId",
						"OwnerId",
						"ClientIP",
						"Description",
						"CreatedOn",
						"CreatedById",
						"ModifiedOn",
						"ModifiedById"})
				.FromSelect(selectOperationAudit);

			var deleteOperationAudit = new Delete(userConnection)
				.From("SysOperationAudit");

			// The delete reuses the select's condition so it removes exactly the rows that were
			// copied to the archive.
			deleteOperationAudit.Condition.Add(selectOperationAudit.Condition);

			using (DBExecutor dbExecutor = userConnection.EnsureDBConnection()) {
				// Copy and delete share one transaction, so a failure in either leaves the source
				// table unchanged and no half-moved rows.
				dbExecutor.StartTransaction();
				try {
					result = insertArchive.Execute(dbExecutor);
					deleteOperationAudit.Execute(dbExecutor);
					dbExecutor.CommitTransaction();
				}
				catch {
					dbExecutor.RollbackTransaction();
					throw;
				}
			}
			// The archive action is itself audited, but only when at least one row was moved, and
			// it logs the caller's original unconverted dates.
			if (result != 0) {
				OperationLogger.Instance.LogOperationAudit(userConnection, startDate, endDate);
			}
			return result;
		}

		#endregion
	}
}
