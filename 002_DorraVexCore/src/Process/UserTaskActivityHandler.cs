/*
 * Creates the activity record that stands for a user task, optionally registers a process listener
 * on it, and later reads the record back into the task. Create stamps the activity with dates
 * derived from the current user's time and with the task's UId, saves it, and only then registers
 * the listener. The listener completes the task when the activity meets either a caller-supplied
 * filter or the final-status filter. SynchronizeCompletedActivity copies ResultId, the completion
 * state and matching column values back onto the task. All helpers are static and take everything
 * they need from the task's UserConnection.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Common;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Factories;

	#region Class: UserTaskActivityHandler

	/// <summary>
	/// Creates the activity of a user task in the "Activity" schema of the configuration, listens for its completion
	/// and reads its result back into the task. The activity's element is kept in "ProcessElementId", its dates in
	/// "StartDate", "DueDate" and "RemindToOwnerDate", its status in "StatusId" (final when it passes the final status
	/// filter of <see cref="IProcessDataContractFilterConverter"/>) and its result in "ResultId".
	/// </summary>
	internal class UserTaskActivityHandler : IUserTaskActivityHandler
	{

		#region Methods: Private

		/// <summary>
		/// Builds a new, unsaved entity of the activity schema, looked up by name. It serves both
		/// for fresh records and as the empty shell that FetchActivity loads into.
		/// </summary>
		private static Entity CreateActivity(UserConnection userConnection) {
			return userConnection.EntitySchemaManager.GetInstanceByName(ProcessEngineConstants.ActivitySchemaName)
				.CreateEntity(userConnection);
		}

		/// <summary>
		/// A missing record throws ItemNotFoundException instead of returning null, so callers can
		/// use the result without a null check.
		/// </summary>
		private static Entity FetchActivity(UserConnection userConnection, Guid activityId) {
			Entity activity = CreateActivity(userConnection);
			if (!activity.FetchFromDB(activityId)) {
				throw new ItemNotFoundException(activityId.ToString());
			}
			return activity;
		}

		/// <summary>
		/// Passes the UId of the column whose value name is StatusId to the filter converter. The
		/// returned string is used both as the listener condition and later in GetIsConditionMet to
		/// decide completion.
		/// </summary>
		private static string GetFinalStatusFilter(UserConnection userConnection, Entity activity) {
			return ClassFactory.Get<IProcessDataContractFilterConverter>(
					new ConstructorArgument("userConnection", userConnection))
				.GetActivityFinalStatusFilter(activity.Schema.Columns.GetByColumnValueName("StatusId").UId, activity);
		}

		private static void AddListener(ProcessUserTask userTask, Entity activity, Option<string> completionFilter) {
			UserConnection userConnection = userTask.UserConnection;
			// An explicit completion filter takes precedence; without one, the listener fires once
			// the activity's status passes the final-status filter.
			string conditionData = completionFilter.HasValue
				? completionFilter.Value
				: GetFinalStatusFilter(userConnection, activity);
			// The listener is keyed by the task's UId, which is how the engine finds the waiting
			// element again when the activity changes.
			userConnection.ProcessEngine.AddProcessListener(activity, userTask.UId, conditionData);
		}

		/// <summary>
		/// Copies activity values into task parameters of the same name. A parameter with no
		/// activity column of that value name is left out of the dictionary, so only matching names
		/// reach ApplyParameterValues.
		/// </summary>
		private static void SynchronizeParameterValues(ProcessUserTask userTask, Entity activity) {
			var values = new Dictionary<string, object>();
			foreach (ProcessSchemaParameter parameter in
					((IProcessParametersMetaInfo)userTask.GetSchemaElement()).ForceGetParameters()) {
				EntitySchemaColumn column = activity.Schema.Columns.FindByColumnValueName(parameter.Name);
				if (column != null) {
					values[parameter.Name] = activity.GetColumnValue(column.ColumnValueName);
				}
			}
			userTask.ApplyParameterValues(values);
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public Entity Create(ProcessUserTask userTask, UserTaskActivityInfo activityInfo) {
			UserConnection userConnection = userTask.UserConnection;
			Entity activity = CreateActivity(userConnection);
			activity.SetDefColumnValues();
			// Example: a current time of 10:00 with a StartOffset of 1 hour gives a StartDate of
			// 11:00, and a Duration of 30 minutes gives a DueDate of 11:30.
			DateTime startDate = userConnection.CurrentUser.GetCurrentDateTime() + activityInfo.StartOffset;
			activity.SetColumnValue("Title", activityInfo.Title);
			activity.SetColumnValue("StartDate", startDate);
			activity.SetColumnValue("DueDate", startDate + activityInfo.Duration);
			// The reminder falls before the start: a RemindOffset of 15 minutes with an 11:00
			// start gives 10:45. A zero offset leaves RemindToOwnerDate at its default value.
			if (!activityInfo.RemindOffset.IsZero()) {
				activity.SetColumnValue("RemindToOwnerDate", startDate - activityInfo.RemindOffset);
			}
			// Empty type and priority ids keep the defaults set by SetDefColumnValues.
			if (activityInfo.TypeId.IsNotEmpty()) {
				activity.SetColumnValue("TypeId", activityInfo.TypeId);
			}
			if (activityInfo.PriorityId.IsNotEmpty()) {
				activity.SetColumnValue("PriorityId", activityInfo.PriorityId);
			}
			// Links the activity back to the task element; SynchronizeProcessNotification reads
			// this column to find the element.
			activity.SetColumnValue("ProcessElementId", userTask.UId);
			// Extra column values are applied last, so they overwrite anything set above,
			// including the dates and ProcessElementId.
			if (activityInfo.ColumnValues != null) {
				foreach (KeyValuePair<string, object> columnValue in activityInfo.ColumnValues) {
					activity.SetColumnValue(columnValue.Key, columnValue.Value);
				}
			}
			// The record is saved before the listener is registered, so the listener refers to a
			// stored activity.
			activity.Save();
			if (activityInfo.IsSetProcessListener) {
				AddListener(userTask, activity, activityInfo.CompletionFilter);
			}
			return activity;
		}

		/// <inheritdoc />
		public void AddActivityCompletionListener(ProcessUserTask userTask, Entity activity) {
			AddListener(userTask, activity, Option<string>.None);
		}

		/// <inheritdoc />
		public void SetTechnicalActivityValues(ProcessUserTask userTask, ChangeTechnicalActivityValuesCommand command) {
			// Loads the record named by the task's current activity id; a deleted record throws
			// ItemNotFoundException.
			Entity activity = FetchActivity(userTask.UserConnection, ((IUserTaskActivityInfo)userTask).CurrentActivityId);
			foreach (KeyValuePair<string, object> value in command.Values) {
				activity.SetColumnValue(value.Key, value.Value);
			}
			activity.Save();
		}

		/// <inheritdoc />
		public void SynchronizeCompletedActivity<TProcessUserTask>(TProcessUserTask userTask,
				UserTaskActivitySyncOptions options)
				where TProcessUserTask : ProcessUserTask, IUserTaskActivityInfo {
			UserConnection userConnection = userTask.UserConnection;
			// A caller-supplied activity avoids a second read; otherwise the record is fetched by
			// CurrentActivityId.
			Entity activity = options.Activity ?? FetchActivity(userConnection, userTask.CurrentActivityId);
			userTask.ActivityResult = activity.GetTypedColumnValue<Guid>("ResultId");
			// Completion is decided by querying the stored record against the final-status filter,
			// not by the in-memory status value.
			userTask.IsActivityCompleted = ProcessEngineImplementation.GetIsConditionMet(userConnection, activity,
				activity.PrimaryColumnValue, GetFinalStatusFilter(userConnection, activity));
			if (options.RemoveListener) {
				// Removal passes the activity's id and status along with the task UId.
				userConnection.ProcessEngine.RemoveActivityProcessListener(activity.PrimaryColumnValue, userTask.UId,
					activity.GetTypedColumnValue<Guid>("StatusId"));
			}
			if (options.SynchronizeParameterValues) {
				SynchronizeParameterValues(userTask, activity);
			}
		}

		#endregion

	}

	#endregion

}
