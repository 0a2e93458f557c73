/*
 * Implements a user task that loads one record of the entity schema given by EntitySchemaUId, asks
 * GetNextStageId for a stage, and writes it to the column given by StageColumnUId. The record is
 * fetched and saved with admin rights off. The base GetNextStageId throws NotSupportedException,
 * so a subclass must override it. An empty stage id means no change, and the task still reports
 * success.
 */
namespace DorraVex.Core.DcmProcess
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Common;
	using DorraVex.Core.Process;
	using DorraVex.Core.Entities;

	public class DcmBaseChangeStageUserTask : ProcessUserTask
	{
		#region Constructors: Public

		public DcmBaseChangeStageUserTask(UserConnection userConnection) : base(userConnection) {
			ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
		}

		#endregion

		#region Properties: Protected

		protected DcmSchema DcmSchema {
			get {
				// Owner's schema must be a DcmSchema; any other schema type makes this cast throw
				// InvalidCastException.
				return (DcmSchema)Owner.Schema;
			}
		}

		protected BaseProcessSchemaFactoryMetaItemCollection<DcmSchemaStage> Stages {
			get {
				return DcmSchema.Stages;
			}
		}

		protected List<DcmSchemaStageConnection> Connections {
			get {
				return DcmSchema.StageConnections.Connections;
			}
		}
		#endregion

		#region Properties: Public

		public Guid RecordId {
			get;
			set;
		}

		public Guid EntitySchemaUId {
			get;
			set;
		}

		public Guid StageColumnUId {
			get;
			set;
		}

		#endregion

		#region Methods: Protected

		protected override bool InternalExecute(ProcessExecutingContext context) {
			base.InternalExecute(context);
			var entity = UserConnection.EntitySchemaManager.GetInstanceByUId(EntitySchemaUId).CreateEntity(UserConnection);
			entity.UseAdminRights = false;
			// A record that cannot be fetched ends the task with false before anything is written.
			if (!entity.FetchFromDB(RecordId, true)) {
				return false;
			}
			Guid nextStageId = GetNextStageId(entity);
			// An empty result skips the write and still returns true.
			if (nextStageId.IsNotEmpty()) {
				var stageColumn = entity.Schema.Columns.GetByUId(StageColumnUId);
				entity.SetColumnValue(stageColumn, nextStageId);
				return entity.Save(true, true);
			}
			return true;
		}

		protected override void ApplyPropertiesDataValues(DataReader reader) {
			// Only RecordId is read here; every other property name goes to the base.
			if (reader.CurrentName == "RecordId") {
				RecordId = reader.GetGuidValue();
			} else {
				base.ApplyPropertiesDataValues(reader);
			}
		}

		protected virtual Guid GetNextStageId(Entity entity) {
			throw new NotSupportedException();
		}
		#endregion

	}
}
