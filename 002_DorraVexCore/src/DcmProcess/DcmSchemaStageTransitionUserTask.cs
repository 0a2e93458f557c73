/*
 * Schema element that builds its runtime stage-transition task, giving it a new UId on each call
 * while linking it back to this element and copying its entity schema, stage column and name.
 */
#region Usings

using System;

#endregion

namespace DorraVex.Core.DcmProcess
{

	#region Class: DcmSchemaStageTransitionUserTask

	[Serializable]
	internal sealed class DcmSchemaStageTransitionUserTask : DcmSchemaBaseChangeStageUserTask
	{

		#region Methods: Public

		public DcmStageTransitionUserTask CreateProcessElement(UserConnection userConnection) {
			return new DcmStageTransitionUserTask(userConnection) {
				UId = Guid.NewGuid(),
				SchemaElementUId = UId,
				EntitySchemaUId = EntitySchemaUId,
				StageColumnUId = StageColumnUId,
				Name = Name
			};
		}

		#endregion
	}

	#endregion

}
