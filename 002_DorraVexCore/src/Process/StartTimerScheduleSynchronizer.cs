/*
 * Keeps the Quartz jobs of a process schema in step with the start timer events in that schema.
 * Jobs are grouped by a name taken from the schema item: its own UId when its parent is the
 * default schema or empty, otherwise the parent UId. SaveData resolves the schema and, for an
 * enabled active version, removes jobs whose keys no longer match an event, schedules one job per
 * event and drops the group when no events remain. RemoveData drops the whole group.
 * GetTimerEventsInfo reads each event's first trigger back from the scheduler to report its state
 * and fire times.
 */
namespace DorraVex.Core.Process {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core.Factories;
	using Quartz;

	#region Class: StartTimerScheduleSynchronizer

	/// <summary>
	/// Represents base implementation of
	/// the <see cref="IProcessStartTimerMetaDataSynchronizer"/> interface.
	/// </summary>
	internal class StartTimerScheduleSynchronizer : IProcessStartTimerMetaDataSynchronizer, IStartTimerScheduleSynchronizer {

		#region Fields: Private

		private readonly UserConnection _userConnection;

		/// <summary>
		/// Resolved lazily through ClassFactory on first use of AppScheduler; the internal setter
		/// lets another scheduler wrapper be assigned before that.
		/// </summary>
		private IAppSchedulerWraper _appScheduler;

		#endregion

		#region Constructors: Public

		public StartTimerScheduleSynchronizer(UserConnection userConnection) {
			_userConnection = userConnection;
		}

		#endregion

		#region Properties: Private

		internal IAppSchedulerWraper AppScheduler {
			get {
				return _appScheduler ?? (_appScheduler = ClassFactory.Get<IAppSchedulerWraper>());
			}
			set {
				_appScheduler = value;
			}

		}
		#endregion

		#region Methods: Private

		private static ProcessSchema GetProcessSchemaInstance(ISchemaManagerItem<ProcessSchema> item) {
			// With no SafeInstance the schema is loaded from metadata, which relies on the item's
			// Manager being a ProcessSchemaManager, or the cast throws.
			var instance = item.SafeInstance == null
				? ((ProcessSchemaManager)item.Manager).GetInstanceFromMetaData(item.UId)
				: item.Instance;
			return instance;
		}

		private IEnumerable<ProcessSchemaStartTimerEvent> GetStartTimerEventsMetaInfo(ProcessSchema processSchema) {
			// The query is lazy and runs again on every enumeration; Cast throws at enumeration if
			// an element named "STE" is not a ProcessSchemaStartTimerEvent.
			return processSchema
				.GetBaseElements()
				.Where(element => element.BpmnElementName == "STE")
				.Cast<ProcessSchemaStartTimerEvent>();
		}

		private string GetJobGroupName(ISchemaManagerItem<ProcessSchema> processSchemaItem) {
			ProcessSchemaManager processSchemaManager = _userConnection.ProcessSchemaManager;
			// A parent equal to the default schema or an empty parent gives the item's own UId;
			// any other parent gives the parent UId, so items sharing that parent share one job
			// group.
			return (processSchemaItem.ParentUId == processSchemaManager.DefSchema.UId || GuidUtilities.IsEmpty(processSchemaItem.ParentUId)
				? processSchemaItem.UId
				: processSchemaItem.ParentUId).ToString();
		}

		private void RegisterStartTimerEvents(ProcessSchema processSchema, ISchemaManagerItem<ProcessSchema> item) {
			string jobGroupName = GetJobGroupName(item);
			IEnumerable<ProcessSchemaStartTimerEvent> startTimerEvents = GetStartTimerEventsMetaInfo(processSchema);
			UserConnection systemUserConnection = _userConnection.AppConnection.SystemUserConnection;
			List<string> registeredTimerEvents = AppScheduler.GetJobKeysForJobGroup(jobGroupName);
			var currentTimerEvents = new List<string>();
			foreach (ProcessSchemaStartTimerEvent timerEvent in startTimerEvents) {
				currentTimerEvents.Add(timerEvent.UId.ToString());
			}
			// Keys already registered but not among the current event UIds are removed before
			// rescheduling, so deleted timer events stop firing.
			IEnumerable<string> jobsToDelete = registeredTimerEvents.Except(currentTimerEvents);
			foreach (string jobForDelete in jobsToDelete) {
				AppScheduler.RemoveJob(jobForDelete, jobGroupName);
			}
			foreach (ProcessSchemaStartTimerEvent startTimerEvent in startTimerEvents) {
				string jobKey = startTimerEvent.UId.ToString();
				var jobDataMap = new Dictionary<string, object> {
					{"ElementUId", jobKey},
					{"ProcessUId", item.UId.ToString()}
				};
				// Any expression type other than the enum's default value is treated as a cron
				// schedule.
				bool isCronExpressionType =
					startTimerEvent.ExpressionType != default(StartTimerEventExpresionType);
				bool isFireNowMisfireInstruction =
					startTimerEvent.MisfireInstruction == TimerMisfireInstructionType.FireNow;
				string timeZoneOffset = startTimerEvent.TimeZoneOffset;
				DateTime startDateTime = startTimerEvent.GetStartDateTime;
				DateTime endDateTime = startTimerEvent.GetEndDateTime;
				string cronExpression = startTimerEvent.CronExpression;
				// Each job key is the event's UId and its data map carries the element and process
				// UIds; jobs are scheduled with the system user connection, not the caller's.
				AppScheduler.CreateAndScheduleJob<StartTimerEventJob>(jobKey, jobGroupName,
					systemUserConnection, jobDataMap, isCronExpressionType, timeZoneOffset,
					isFireNowMisfireInstruction, startDateTime, endDateTime, cronExpression);
			}
			// With no timer events left, the group itself is removed, but only if the scheduler
			// reports that it exists.
			if (!startTimerEvents.Any() && AppScheduler.DoesJobGroupExist(jobGroupName)) {
				AppScheduler.RemoveGroupJobs(jobGroupName);
			}
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc cref="IProcessStartTimerMetaDataSynchronizer.SaveData"/>
		public void SaveData(ISchemaManagerItem<ProcessSchema> item, ProcessSchema instance) {
			ProcessSchema processSchema = instance ?? GetProcessSchemaInstance(item);
			// Disabled schemas and inactive versions return without touching the jobs already
			// scheduled.
			if (processSchema.GetIsEnabled() && processSchema.IsActiveVersion) {
				RegisterStartTimerEvents(processSchema, item);
			}
		}

		/// <inheritdoc cref="IProcessStartTimerMetaDataSynchronizer.RemoveData"/>
		public void RemoveData(ISchemaManagerItem<ProcessSchema> item) {
			string jobGroupName = GetJobGroupName(item);
			AppScheduler.RemoveGroupJobs(jobGroupName);
		}

		/// <inheritdoc cref="IStartTimerScheduleSynchronizer.GetTimerEventsInfo"/>
		public IEnumerable<TimerEventInfo> GetTimerEventsInfo(ISchemaManagerItem<ProcessSchema> item) {
			// Uses item.Instance directly, and the projection is lazy: every enumeration queries
			// the scheduler again, blocking on each Result.
			return GetStartTimerEventsMetaInfo(item.Instance).Select(x => {
				string jobGroupName = GetJobGroupName(item);
				var jobKey = new JobKey($"{x.UId}", jobGroupName);
				// Only the first trigger of the job is reported; with no trigger this is null.
				ITrigger trigger = AppScheduler.Instance.GetTriggersOfJob(jobKey).Result.FirstOrDefault();
				var timerEventInfo = new TimerEventInfo {
					Caption = x.Caption,
					UId = x.UId,
					State = AppScheduler.Instance.GetTriggerState(trigger?.Key).Result,
				};
				// DateTimeOffset.DateTime drops the offset, and the UTC ticks are rewrapped with
				// DateTimeKind.Utc so the "o" format ends in "Z" instead of carrying no zone.
				DateTime? localPrevFireTime = trigger?.GetPreviousFireTimeUtc()?.DateTime;
				if (localPrevFireTime != null) {
					var prevFireTime = new DateTime(localPrevFireTime.Value.Ticks, DateTimeKind.Utc);
					timerEventInfo.PreviousFireTime = prevFireTime.ToString("o");
				}
				DateTime? localNextFireTime = trigger?.GetNextFireTimeUtc()?.DateTime;
				if (localNextFireTime != null) {
					var nextFireTime = new DateTime(localNextFireTime.Value.Ticks, DateTimeKind.Utc);
					timerEventInfo.NextFireTime = nextFireTime.ToString("o");
				}
				return timerEventInfo;
			});
		}

		#endregion

	}

	#endregion

}
