/*
 * Runtime task that moves an entity to its next stage. It reads the current stage from the stage
 * column, follows outgoing stage connections forward only, and passes over any stage that allows
 * skipping the automatic transition.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;

using DorraVex.Common;
using DorraVex.Core.Entities;

#endregion

namespace DorraVex.Core.DcmProcess
{

	#region Class: DcmStageTransitionUserTask 

	[Serializable]
	internal class DcmStageTransitionUserTask : DcmBaseChangeStageUserTask
	{
		#region Constructors: Public

		public DcmStageTransitionUserTask(UserConnection userConnection)
			:base(userConnection) 
		{
			ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Takes the nearest forward target and returns the current stage when none exists. E.g.
		/// with stages A, B, C and connections A→B and A→C it picks B; if B can skip, the search
		/// goes on from B.
		/// </summary>
		private DcmSchemaStage GetNextStage(Guid previousStageRecordId) {
			DcmSchemaStage previousStage = Stages.Find(stage => stage.StageRecordId == previousStageRecordId);
			List<DcmSchemaStageConnection> connections = GetNextConnections(previousStage).ToList();
			if (!connections.Any()) {
				return previousStage;
			}
			Guid nextStageUId = connections.First().Target;
			var nextStage = Stages.GetByUId(nextStageUId);
			return nextStage.CanSkipAutoTransition() ? GetNextStage(nextStage.StageRecordId) : nextStage;
		}

		private IEnumerable<DcmSchemaStageConnection> GetNextConnections(DcmSchemaStage stage) {
			var connections = DcmSchema.StageConnections.Connections;
			int position = Stages.IndexOf(stage);
			var nextConnections = connections.Where(
				item => {
					if (item.Source != stage.UId) {
						return false;
					}
					var targetStage = Stages.GetByUId(item.Target);
					// Only targets later in the stage list and not alternative count, which keeps
					// the walk moving forward.
					return Stages.IndexOf(targetStage) > position && !targetStage.IsAlternative;
				}).OrderBy(item => {
					var targetStage = Stages.GetByUId(item.Target);
					return Stages.IndexOf(targetStage);
				});
			return nextConnections;
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Returns Guid.Empty when no forward stage is found, so the entity keeps its current
		/// stage.
		/// </summary>
		protected override Guid GetNextStageId(Entity entity) {
			var stageColumn = entity.Schema.Columns.GetByUId(StageColumnUId);
			Guid stageRecordId = entity.GetTypedColumnValue<Guid>(stageColumn);
			DcmSchemaStage stage = GetNextStage(stageRecordId);
			return stageRecordId == stage.StageRecordId ? Guid.Empty : stage.StageRecordId;
		}
		#endregion
	}

	#endregion

}
