/*
 * Contract for creating an activity entity for a user task, attaching a completion listener,
 * applying technical values and synchronizing completed activities.
 */
namespace DorraVex.Core.Process
{
	using global::Common.Logging;

	using DorraVex.Core.Entities;

	internal interface IUserTaskActivityHandler
	{
		Entity Create(ProcessUserTask userTask, UserTaskActivityInfo activityInfo);

		void AddActivityCompletionListener(ProcessUserTask userTask, Entity activity);

		void SetTechnicalActivityValues(ProcessUserTask userTask, ChangeTechnicalActivityValuesCommand command);

		/// <summary>
		/// TProcessUserTask must be a ProcessUserTask that also implements IUserTaskActivityInfo.
		/// </summary>
		void SynchronizeCompletedActivity<TProcessUserTask>(TProcessUserTask userTask,
			UserTaskActivitySyncOptions options)
			where TProcessUserTask : ProcessUserTask, IUserTaskActivityInfo;
	}
}
