/*
 * Writes and updates rows of the process log table and the element log table through the base
 * storage's query execution. Inserts stamp creation, modification and start times with one UTC
 * instant and return it. Every status update is built by one helper that sets the status and
 * modification time, and also the completion date for a final status (done, error or cancelled).
 * Several updates skip rows already in a final status, so a later forced status does not overwrite
 * a finished log. Parent links in the process log are followed downward to force a status on a
 * whole tree of logs, and upward to find the root of a log.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core.DB;

	#region Class: ProcessLogStorage

	/// <summary>
	/// Writes the process log (SysProcessLog) and the log of the process elements (SysProcessElementLog).
	/// </summary>
	internal class ProcessLogStorage : ProcessDBStorage, IProcessLogStorage
	{

		#region Constants: Private

		private const string ProcessLogTableName = "SysProcessLog";
		private const string ElementLogTableName = "SysProcessElementLog";

		#endregion

		#region Fields: Private

		/// <summary>
		/// The final statuses: they set CompleteDate in updates and mark the rows that forced
		/// updates leave untouched.
		/// </summary>
		private static readonly ProcessStatus[] _finalStatuses = {
			ProcessStatus.Done, ProcessStatus.Error, ProcessStatus.Cancelled
		};

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Creates the storage that builds its queries with the connection and runs them on the executors of the
		/// factory.
		/// </summary>
		public ProcessLogStorage(UserConnection userConnection, DBExecutorFactory dbExecutorFactory)
			: base(userConnection, dbExecutorFactory) {
		}

		#endregion

		#region Methods: Private

		private static QueryColumnExpression StatusParameter(ProcessStatus status) =>
			Column.Parameter(ProcessStatusIds.GetId(status));

		/// <summary>
		/// Boxed to object so the ids can be passed as a parameter list to Column.Parameters.
		/// </summary>
		private static IEnumerable<object> FinalStatusIds =>
			_finalStatuses.Select(status => (object)ProcessStatusIds.GetId(status));

		/// <summary>
		/// Collects one Guid per row read by the given select, taken from the named column.
		/// </summary>
		private IList<Guid> ReadIds(Select select, string columnName) {
			var ids = new List<Guid>();
			Read(select, reader => ids.Add(reader.GetColumnValue<Guid>(columnName)));
			return ids;
		}

		/// <summary>
		/// Builds the shared part of every status update, using one UTC timestamp for both
		/// ModifiedOn and CompleteDate. An empty modifiedById leaves ModifiedById unchanged, and
		/// CompleteDate is set only for a final status. For example, Done sets StatusId, ModifiedOn
		/// and CompleteDate, while a non-final status sets just StatusId and ModifiedOn.
		/// </summary>
		private Update CreateStatusUpdate(string tableName, ProcessStatus status, Guid modifiedById) {
			DateTime now = DateTime.UtcNow;
			var update = new Update(UserConnection, tableName)
				.Set("StatusId", StatusParameter(status))
				.Set("ModifiedOn", Column.Parameter(now));
			if (modifiedById != Guid.Empty) {
				update.Set("ModifiedById", Column.Parameter(modifiedById));
			}
			if (_finalStatuses.Contains(status)) {
				update.Set("CompleteDate", Column.Parameter(now));
			}
			return update;
		}

		private void UpdateLog(string tableName, BaseProcessElementLog log) {
			Update update = CreateStatusUpdate(tableName, log.Status, log.ModifiedById);
			// A null description leaves the stored error text as it is, while an empty string
			// overwrites it.
			if (log.ErrorDescription != null) {
				update.Set("ErrorDescription", Column.Parameter(log.ErrorDescription));
			}
			Execute(update.Where("Id").IsEqual(Column.Parameter(log.Id)));
		}

		private IList<Guid> GetChildProcessLogIds(Guid processLogId) {
			Select select = new Select(UserConnection).Column("Id").From(ProcessLogTableName)
				.Where("ParentId").IsEqual(Column.Parameter(processLogId)) as Select;
			return ReadIds(select, "Id");
		}

		private Guid GetParentProcessLogId(Guid processLogId) {
			Select select = new Select(UserConnection).Column("ParentId").From(ProcessLogTableName)
				.Where("Id").IsEqual(Column.Parameter(processLogId)) as Select;
			// FirstOrDefault yields Guid.Empty when no row matches, which ends the upward walk in
			// SetRootProcessLogStatus.
			return ReadIds(select, "ParentId").FirstOrDefault();
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public void UpdateProcessStatusBySchemaId(Guid processSchemaId, ProcessStatus status) {
			// Applies the status to every unfinished log of the schema; logs already done, failed
			// or cancelled keep their status and completion date.
			Execute(CreateStatusUpdate(ProcessLogTableName, status, Guid.Empty)
				.Where("SysSchemaId").IsEqual(Column.Parameter(processSchemaId))
				.And("StatusId").Not().In(Column.Parameters(FinalStatusIds)));
		}

		/// <inheritdoc />
		public void UpdateProcessesStatus(IEnumerable<Guid> processIds, ProcessStatus status) {
			List<Guid> ids = processIds.ToList();
			// Returns early on an empty list, so no update with an empty IN list is sent.
			if (ids.Count == 0) {
				return;
			}
			Execute(CreateStatusUpdate(ProcessLogTableName, status, Guid.Empty)
				.Where("Id").In(Column.Parameters(ids)));
		}

		/// <inheritdoc />
		public void ForceUpdateProcessElementsStatus(ProcessElementLog elementLog) {
			// Unlike Update, this targets all element logs of one process rather than the log's
			// own row, and it leaves finished elements alone.
			Update update = CreateStatusUpdate(ElementLogTableName, elementLog.Status, elementLog.ModifiedById);
			if (elementLog.ErrorDescription != null) {
				update.Set("ErrorDescription", Column.Parameter(elementLog.ErrorDescription));
			}
			Execute(update.Where("SysProcessId").IsEqual(Column.Parameter(elementLog.SysProcessId))
				.And("StatusId").Not().In(Column.Parameters(FinalStatusIds)));
		}

		/// <inheritdoc />
		public DateTime Register(ProcessElementLog elementLog) {
			DateTime now = DateTime.UtcNow;
			// Null caption, type, error description and client address are stored as empty
			// strings. CreatedOn, ModifiedOn and StartDate share one instant, which is returned to
			// the caller.
			Execute(new Insert(UserConnection).Into(ElementLogTableName)
				.Set("Id", Column.Parameter(elementLog.Id))
				.Set("CreatedOn", Column.Parameter(now)).Set("CreatedById", GuidParameter(elementLog.CreatedById))
				.Set("ModifiedOn", Column.Parameter(now)).Set("ModifiedById", GuidParameter(elementLog.ModifiedById))
				.Set("Name", Column.Parameter(elementLog.Caption ?? string.Empty))
				.Set("SysProcessId", GuidParameter(elementLog.SysProcessId))
				.Set("Type", Column.Parameter(elementLog.Type ?? string.Empty))
				.Set("SchemaElementUId", GuidParameter(elementLog.SchemaElementUId))
				.Set("IteratorElementUId", GuidParameter(elementLog.IteratorElementUId))
				.Set("IterationNumber", Column.Parameter(elementLog.IterationNumber))
				.Set("StartDate", Column.Parameter(now))
				.Set("StatusId", StatusParameter(elementLog.Status))
				.Set("OwnerId", GuidParameter(elementLog.OwnerId))
				.Set("ErrorDescription", Column.Parameter(elementLog.ErrorDescription ?? string.Empty))
				.Set("ClientIP", Column.Parameter(elementLog.ClientIP ?? string.Empty)));
			return now;
		}

		/// <inheritdoc />
		public DateTime Register(ProcessLog logItem) {
			DateTime now = DateTime.UtcNow;
			// An empty workspace id on the log falls back to the connection's current workspace.
			Guid workspaceId = logItem.SysWorkspaceId != Guid.Empty ? logItem.SysWorkspaceId
				: UserConnection.Workspace.Id;
			// A null ParentId is stored as Guid.Empty, which GetParentProcessLogId reads back as
			// no parent, so that row counts as a root. Null text fields become empty strings, as
			// in the element log insert.
			Execute(new Insert(UserConnection).Into(ProcessLogTableName)
				.Set("Id", Column.Parameter(logItem.Id))
				.Set("CreatedOn", Column.Parameter(now)).Set("CreatedById", GuidParameter(logItem.CreatedById))
				.Set("ModifiedOn", Column.Parameter(now)).Set("ModifiedById", GuidParameter(logItem.ModifiedById))
				.Set("Name", Column.Parameter(logItem.Caption ?? string.Empty))
				.Set("SysSchemaId", GuidParameter(logItem.SysSchemaId))
				.Set("ParentId", GuidParameter(logItem.ParentId ?? Guid.Empty))
				.Set("SysWorkspaceId", GuidParameter(workspaceId))
				.Set("PackageUId", GuidParameter(logItem.PackageUId))
				.Set("PackageName", Column.Parameter(logItem.PackageName ?? string.Empty))
				.Set("Version", Column.Parameter(logItem.Version))
				.Set("StartDate", Column.Parameter(now))
				.Set("StatusId", StatusParameter(logItem.Status))
				.Set("OwnerId", GuidParameter(logItem.OwnerId))
				.Set("ErrorDescription", Column.Parameter(logItem.ErrorDescription ?? string.Empty))
				.Set("ClientIP", Column.Parameter(logItem.ClientIP ?? string.Empty)));
			return now;
		}

		/// <inheritdoc />
		public void Update(ProcessElementLog elementLog) {
			UpdateLog(ElementLogTableName, elementLog);
		}

		/// <inheritdoc />
		public IEnumerable<Guid> ForceUpdateProcessLog(Guid processId, ProcessStatus processStatus) {
			// Collects the log and all its descendants breadth-first. The list grows while it is
			// walked by index, so children found for one id are queried in turn later. For a log
			// with two children, one of which has its own child, the list ends with four ids, and
			// both updates cover all of them.
			var ids = new List<Guid> { processId };
			for (int i = 0; i < ids.Count; i++) {
				ids.AddRange(GetChildProcessLogIds(ids[i]));
			}
			// The process logs and then the element logs of every collected process get the
			// status, each skipping rows already in a final status. The collected ids are returned
			// whether or not any row changed.
			Execute(CreateStatusUpdate(ProcessLogTableName, processStatus, Guid.Empty)
				.Where("Id").In(Column.Parameters(ids))
				.And("StatusId").Not().In(Column.Parameters(FinalStatusIds)));
			Execute(CreateStatusUpdate(ElementLogTableName, processStatus, Guid.Empty)
				.Where("SysProcessId").In(Column.Parameters(ids))
				.And("StatusId").Not().In(Column.Parameters(FinalStatusIds)));
			return ids;
		}

		/// <inheritdoc />
		public void Update(ProcessLog processLog) {
			UpdateLog(ProcessLogTableName, processLog);
		}

		/// <inheritdoc />
		public IEnumerable<Guid> SetRootProcessLogStatus(ProcessLog processLog) {
			Guid rootId = processLog.Id;
			// Walks ParentId links upward until a log with no parent is reached, with one query
			// per step. Example: for log C whose parent is B, whose parent is A with no parent,
			// the loop reads B, then A, then Guid.Empty, and A's row is the one updated.
			for (Guid parentId = GetParentProcessLogId(rootId); parentId != Guid.Empty;
					parentId = GetParentProcessLogId(rootId)) {
				rootId = parentId;
			}
			// Only the root row is updated, with the status, modifier and error of the given log;
			// the given log's own row is changed only when it is itself the root.
			UpdateLog(ProcessLogTableName, new ProcessLog {
				Id = rootId,
				Status = processLog.Status,
				ModifiedById = processLog.ModifiedById,
				ErrorDescription = processLog.ErrorDescription
			});
			return new[] { rootId };
		}

		/// <inheritdoc />
		public Dictionary<Guid, MultiInstanceProcessLogStatistics> GetMultiInstanceProcessLogStatistic(
				Guid sysProcessLogId) {
			var result = new Dictionary<Guid, MultiInstanceProcessLogStatistics>();
			Guid doneId = ProcessStatusIds.GetId(ProcessStatus.Done);
			Guid errorId = ProcessStatusIds.GetId(ProcessStatus.Error);
			// Only element logs with an iterator element are read, so the result has one entry per
			// iterator that has at least one such row for this process log.
			Select select = new Select(UserConnection).Column("IteratorElementUId").Column("StatusId")
				.From(ElementLogTableName)
				.Where("SysProcessId").IsEqual(Column.Parameter(sysProcessLogId))
				.And("IteratorElementUId").Not().IsNull() as Select;
			// Each row adds to the counts of its iterator's entry, which is created the first time
			// that iterator appears. Done adds one completed, Error adds one failed, and any other
			// status adds nothing. Rows for one iterator with statuses Done, Done and Error add 2
			// to CompletedCount and 1 to FailedCount.
			Read(select, reader => {
				Guid iteratorId = reader.GetColumnValue<Guid>("IteratorElementUId");
				Guid statusId = reader.GetColumnValue<Guid>("StatusId");
				if (!result.TryGetValue(iteratorId, out MultiInstanceProcessLogStatistics statistics)) {
					result[iteratorId] = statistics = new MultiInstanceProcessLogStatistics();
				}
				statistics.CompletedCount += statusId == doneId ? 1 : 0;
				statistics.FailedCount += statusId == errorId ? 1 : 0;
			});
			return result;
		}

		#endregion

	}

	#endregion

}
