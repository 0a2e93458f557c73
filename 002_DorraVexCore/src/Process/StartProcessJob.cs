/*
 * A timer job starts a process from one start-timer element, and a synchronizer stores that
 * process's start-timer elements as rows of SysStartTimerInProcess.
 */
namespace DorraVex.Core.Process {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.Process;
	using global::Common.Logging;

	public class StartTimerEventJob : IJobExecutor
	{
		public void Execute(UserConnection userConnection, IDictionary<string, object> parameters) {
			IProcessEngine processEngine = userConnection.ProcessEngine;
			// The parameter values are converted to text and parsed, so a value that is not in a
			// Guid format throws FormatException.
			var processUid = new Guid(parameters["ProcessUId"].ToString());
			var processItem = userConnection.ProcessSchemaManager.GetItemByUId(processUid);
			var elementUid = new Guid(parameters["ElementUId"].ToString());
			// The engine receives the item's Id, not the ProcessUId used to find it.
			processEngine.RunProcessByStartTimerEvent(processItem.Id, elementUid);
		}
	}

	internal class StartTimerInProcessMetaDataSynchronizer : BaseProcessMetaDataSynchronizer {
		
		#region Constants: Private	
		private const string ProcessColumnAlias = "ProcessUId";
		private const string ExpressionTypeColumnAlias = "ExpressionType";
		private const string ProcessElementColumnAlias = "ProcessElementUId";
		
		#endregion
		
		public StartTimerInProcessMetaDataSynchronizer(IQueryExecutor queryExecutor) : base(queryExecutor) {
		}
		protected override string EntitySchemaName => "SysStartTimerInProcess";
		
		private System.Collections.Generic.IEnumerable<ProcessSchemaStartTimerEvent> GetValidStartTimerElements(ProcessSchema process) {
			// Start-timer elements with a null CronExpression produce no row.
			return process.GetBaseSchemaElements().OfType<ProcessSchemaStartTimerEvent>()
				.Where(startTimerElement => startTimerElement.CronExpression != null);
		}

		public override void SaveData(ProcessSchema process) {
			// Existing rows for the process are deleted first, so saving again replaces the rows
			// instead of duplicating them.
			RemoveBindedProcessDataByColumns(process, ProcessColumnAlias);
			// Each row stores the process UId, the expression type as an int and the element UId.
			SaveElementsData(GetValidStartTimerElements(process), (insertQuery, startTimerElement) => {
				insertQuery.Set(ProcessColumnAlias, Column.Parameter(process.UId));
				insertQuery.Set(ExpressionTypeColumnAlias, Column.Parameter((int)startTimerElement.ExpressionType));
				insertQuery.Set(ProcessElementColumnAlias, Column.Parameter(startTimerElement.UId));
			});
		}

		public override void RemoveData(ProcessSchema process) {
			RemoveBindedProcessDataByColumns(process, ProcessColumnAlias);
		}
	}
}
