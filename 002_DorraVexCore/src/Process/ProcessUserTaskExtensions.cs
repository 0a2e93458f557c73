namespace DorraVex.Core.Process
{
	using System;
	using DorraVex.Common;
	using DorraVex.Core.DI;
	using DorraVex.Core.Entities;
	using Entity = Entities.Entity;


	/// <summary>
	/// Thin extension entry points that forward to the IUserTaskActivityHandler resolved from
	/// CoreApiContainer.
	/// </summary>
	public static class ProcessUserTaskExtensions
	{

		#region Properties: Private

		/// <summary>
		/// Resolved again on each access rather than stored.
		/// </summary>
		private static IUserTaskActivityHandler UserTaskActivityHandler =>
			CoreApiContainer.Resolve<IUserTaskActivityHandler>();

		#endregion

		#region Methods: Internal

		internal static void SetTechnicalActivityValues(this ProcessUserTask source, 
			ChangeTechnicalActivityValuesCommand command) {
			UserTaskActivityHandler.SetTechnicalActivityValues(source, command);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		///  Create a new user task activity based on the information about the task.
		/// </summary>
		/// <param name="source">User task.</param>
		/// <param name="taskActivityInfo">User Task Action Information.</param>
		/// <returns> Activity entity.</returns>
		public static Entity CreateUserTaskActivity(this ProcessUserTask source,
			UserTaskActivityInfo taskActivityInfo) {
			return UserTaskActivityHandler.Create(source, taskActivityInfo);
		}

		/// <summary>
		/// Synchronize the status of a completed activity with a user task.
		/// </summary>
		/// <param name="source">User task.</param>
		/// <param name="options">Additional options for sync.</param>
		/// <typeparam name="TProcessUserTask"> The type of user task.</typeparam>
		public static void SynchronizeCompletedUserTaskActivity<TProcessUserTask>(this TProcessUserTask source,
			UserTaskActivitySyncOptions options) where TProcessUserTask : ProcessUserTask, IUserTaskActivityInfo {
			UserTaskActivityHandler.SynchronizeCompletedActivity(source, options);
		}

		/// <summary>
		/// Add event listener for activity completion.
		/// </summary>
		/// <param name="source">User task.</param>
		/// <param name="activity">Activity.</param>
		public static void AddActivityCompletionListener(this ProcessUserTask source, Entity activity) {
			UserTaskActivityHandler.AddActivityCompletionListener(source, activity);
		}

		#endregion
	}
}
