/*
 * Decides whether the record moves to NextStageId. A move happens when the target differs from the
 * current stage and either comes earlier in the schema's stage order or the current stage has no
 * uncompleted required elements. Otherwise an empty id is returned and nothing is saved.
 */
namespace DorraVex.Core.DcmProcess
{
	using System;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core.Entities;

	public sealed class DcmChangeStageUserTask : DcmBaseChangeStageUserTask
	{
		public Guid NextStageId {
			get;
			set;
		}

		public DcmChangeStageUserTask(UserConnection userConnection) : base(userConnection) {
			ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
		}

		#region Methods: Private

		private bool HasStageRequiredElements(Guid stageId) {
			var uncompletedElements = DcmEntityUtilities.GetRequiredUncompletedElements(
				DcmSchema.Stages.Find(item => item.StageRecordId == stageId), Owner);
			// Returns true when at least one required element of the stage is still uncompleted.
			return uncompletedElements.Any();
		}

		private Guid GetEntityStageId(Entity entity) {
			var stageColumn = entity.Schema.Columns.GetByUId(StageColumnUId);
			return entity.GetTypedColumnValue<Guid>(stageColumn);
		}

		private int GetStageIndex(Guid stageId) {
			DcmSchemaStage stage = DcmSchema.Stages.Find(item => item.StageRecordId == stageId);
			return DcmSchema.Stages.IndexOf(stage);
		}

		#endregion
		#region Methods: Protected

		protected override Guid GetNextStageId(Entity entity) {
			Guid currentStageId = GetEntityStageId(entity);
			if (currentStageId != NextStageId) {
				// Example with stages A, B, C at indexes 0, 1, 2 and current stage B: target A (0
				// < 1) moves at once, while target C moves only if B has nothing required left.
				if (GetStageIndex(NextStageId) < GetStageIndex(currentStageId) || !HasStageRequiredElements(currentStageId)) {
					return NextStageId;
				}
			}
			return Guid.Empty;
		}

		#endregion
	}
}
