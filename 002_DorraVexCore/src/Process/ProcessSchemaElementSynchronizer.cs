namespace DorraVex.Core.Process
{
	#region Class: ProcessSchemaElementSynchronizer

	/// <summary>
	/// Synchronizes process element data with dataBase.
	/// </summary>
	internal class ProcessSchemaElementSynchronizer : BaseProcessMetaDataSynchronizer
	{

		#region Constants: Private

		/// <summary>
		/// Process element column alias.
		/// </summary>
		private const string ProcessElementColumnAlias = "UId";

		/// <summary>
		/// Name of the column in which contains the name of the schema item.
		/// </summary>
		private const string ProcessElementNameColumnAlias = "Name";

		/// <summary>
		/// Name of the column which contains the UId of the process.
		/// </summary>
		private const string ProcessColumnAlias = "ProcessUId";

		/// <summary>
		/// Name of the column in which contains the type of the launch.
		/// </summary>
		private const string ProcessStartTypeColumnAlias = "StartType";

		#endregion

		#region Constructors: Public

		public ProcessSchemaElementSynchronizer(DorraVex.Core.DB.IQueryExecutor queryExecutor)
			: base(queryExecutor) { }

		#endregion

		#region Properties: Protected

		/// <inheritdoc />
		protected override string EntitySchemaName => "SysPrcSchemaElement";

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public override void SaveData(ProcessSchema processSchema) {
			// Existing rows for this process are deleted before the insert, so a save replaces the
			// element set and elements dropped from the schema leave no stale rows.
			RemoveBindedProcessDataByColumns(processSchema, ProcessColumnAlias);
			// Writes one row per flow element. Each row carries the owning process UId so that the
			// delete by ProcessUId finds it again.
			SaveElementsData<ProcessSchemaFlowElement>(processSchema.GetFlowElements(), (insertQuery, processElement) =>
			{
				ProcessStartType processStartType = processSchema.GetElementStartType(processElement);
				insertQuery.Set(ProcessElementColumnAlias, DorraVex.Core.DB.Column.Parameter(processElement.UId));
				insertQuery.Set(ProcessElementNameColumnAlias, DorraVex.Core.DB.Column.Parameter(processElement.Name));
				insertQuery.Set(ProcessColumnAlias, DorraVex.Core.DB.Column.Parameter(processSchema.UId));
				insertQuery.Set(ProcessStartTypeColumnAlias, DorraVex.Core.DB.Column.Parameter(processStartType));
			});
		}

		/// <inheritdoc />
		public override void RemoveData(ProcessSchema process) {
			// Removal uses the same ProcessUId column as the delete that runs before a save.
			RemoveBindedProcessDataByColumns(process, ProcessColumnAlias);
		}

		#endregion
	}
	#endregion
}
