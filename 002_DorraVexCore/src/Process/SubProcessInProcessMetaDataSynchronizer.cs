/*
 * Maintains rows in SysSubProcessInProcess that record which process schemas a process calls as
 * sub-processes. SaveData deletes the rows bound to the process by ProcessUId, then inserts one
 * row per valid sub-process element. An element is valid only when its schema UId is non-empty and
 * the process schema manager finds an item for it. RemoveData deletes rows matched by both
 * ProcessUId and SubProcessUId columns.
 */
namespace DorraVex.Core.Process {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core.DB;

	#region Class: SubProcessInProcessMetaDataSynchronizer

	/// <summary>
	/// Represents sub process in process synchonizer.
	/// </summary>
	internal class SubProcessInProcessMetaDataSynchronizer : BaseProcessMetaDataSynchronizer
	{

		/// <summary>
		/// Column names of the SysSubProcessInProcess rows written by SaveData and matched on
		/// removal.
		/// </summary>
		private const string ProcessColumnAlias = "ProcessUId";
		private const string ParentProcessColumnAlias = "ParentProcessUId";
		private const string SubProcessColumnAlias = "SubProcessUId";
		private const string ParentSubProcessColumnAlias = "ParentSubProcessUId";

		public SubProcessInProcessMetaDataSynchronizer(IQueryExecutor queryExecutor) : base(queryExecutor) { }

		/// <summary>
		/// Name of process-related <see cref="EntitySchema" />.
		/// </summary>
		protected override string EntitySchemaName => "SysSubProcessInProcess";

		#region Methods: Private

		private IEnumerable<ProcessSchemaSubProcess> GetValidSubProcessElements(ProcessSchema process) {
			return process.GetBaseSchemaElements().OfType<ProcessSchemaSubProcess>()
				.Where(subProcessElement => {
					Guid schemaUId = subProcessElement.SchemaUId;
					var isSchemaExists = false;
					if (GuidUtilities.IsNotEmpty(schemaUId)) {
						// PrepareProcessData is called again for every element checked.
						ProcessSchemaManager processSchemaManager = PrepareProcessData(process).Item1;
						isSchemaExists = processSchemaManager.FindItemByUId(schemaUId) != null;
					}
					return isSchemaExists;
				});
		}
		#endregion

		#region Methods: Public

		/// <inheritdoc cref="BaseProcessMetaDataSynchronizer.SaveData(ProcessSchema)"/>
		public override void SaveData(ProcessSchema process) {
			(ProcessSchemaManager processSchemaManager, Guid processUId, Guid processDefUId, Guid processLibUId) = PrepareProcessData(process);
			// Old rows are deleted first so that saving again does not duplicate them.
			RemoveBindedProcessDataByColumns(process, ProcessColumnAlias);
			SaveElementsData(GetValidSubProcessElements(process), (Insert insertQuery, ProcessSchemaSubProcess subProcessElement) => {
				Guid schemaUId = subProcessElement.SchemaUId;
				// The filter above already found this item, so the lookup is expected to succeed.
				ISchemaManagerItem<ProcessSchema> schemaItem = processSchemaManager.GetItemByUId(schemaUId);
				Guid schemaParentUId = GetParentOrProcessUId(schemaItem.UId, schemaItem.ParentUId, processUId);
				insertQuery.Set(ProcessColumnAlias, Column.Parameter(process.UId));
				// The parent process column takes processDefUId from PrepareProcessData, while the
				// process column takes the schema's own UId.
				insertQuery.Set(ParentProcessColumnAlias, Column.Parameter(processDefUId));
				insertQuery.Set(SubProcessColumnAlias, Column.Parameter(schemaUId));
				insertQuery.Set(ParentSubProcessColumnAlias, Column.Parameter(schemaParentUId));
			});
		}

		/// <inheritdoc cref="BaseProcessMetaDataSynchronizer.RemoveData(ProcessSchema)"/>
		public override void RemoveData(ProcessSchema process) {
			RemoveBindedProcessDataByColumns(process, ProcessColumnAlias, SubProcessColumnAlias);
		}
		#endregion
	}
	#endregion
}
