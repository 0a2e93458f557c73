/*
 * Wraps one Quartz scheduler, which is created and started lazily on first access, and builds,
 * schedules, finds and removes jobs on it. Every job builder stores the workspace, the user name
 * and the system-user flag beside the caller's parameters. It also adds a class name or process
 * name that the matching job type reads back when it runs. Scheduling deletes any job with the
 * same key first, so scheduling again replaces the earlier job and its trigger. Scheduler calls
 * are made synchronously by waiting on their tasks.
 */
namespace DorraVex.Core
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Quartz;
	using Quartz.Impl;
	using Quartz.Impl.Matchers;

	#region Class: AppSchedulerWraper

	/// <summary>
	/// Wrapper of the application scheduler: the default Quartz scheduler, started on first use.
	/// </summary>
	public class AppSchedulerWraper : IAppSchedulerWraper
	{

		#region Fields: Private

		/// <summary>
		/// The factory overload of Lazy is thread-safe, so concurrent first callers share one
		/// scheduler; an exception thrown while creating it is cached and rethrown on later
		/// accesses.
		/// </summary>
		private readonly Lazy<IScheduler> _instance = new Lazy<IScheduler>(CreateScheduler);

		#endregion

		#region Properties: Public

		/// <inheritdoc />
		public IScheduler Instance => _instance.Value;

		#endregion

		#region Methods: Private

		private static IScheduler CreateScheduler() {
			IScheduler scheduler = new StdSchedulerFactory().GetScheduler().GetAwaiter().GetResult();
			// The scheduler is started here, so scheduled jobs fire without any separate start
			// call.
			scheduler.Start().GetAwaiter().GetResult();
			return scheduler;
		}

		private static JobDataMap CreateJobData(string workspaceName, string userName, bool isSystemUser,
				IDictionary<string, object> parameters) {
			var dataMap = new JobDataMap();
			// A null parameter dictionary simply adds nothing.
			if (parameters != null) {
				foreach (KeyValuePair<string, object> parameter in parameters) {
					dataMap.Put(parameter.Key, parameter.Value);
				}
			}
			// The service keys are written after the parameters, so they overwrite any parameter
			// that uses the same key.
			dataMap.Put(AppSchedulerJob.WorkspaceNameKey, workspaceName);
			dataMap.Put(AppSchedulerJob.UserNameKey, userName);
			dataMap.Put(AppSchedulerJob.IsSystemUserKey, isSystemUser);
			return dataMap;
		}

		private static IJobDetail CreateJob<TJob>(string jobName, string jobGroup, JobDataMap dataMap)
				where TJob : IJob {
			return JobBuilder.Create<TJob>()
				.WithIdentity(jobName, jobGroup)
				.UsingJobData(dataMap)
				.Build();
		}

		private static ITrigger CreateImmediateTrigger(IJobDetail job) {
			// The trigger is named after its job and placed in the same group, so each job has
			// exactly one trigger.
			return TriggerBuilder.Create()
				.WithIdentity(job.Key.Name + "Trigger", job.Key.Group)
				.StartNow()
				.Build();
		}

		private static ITrigger CreateMinutelyTrigger(IJobDetail job, int periodInMinutes) {
			// Fires at once and then every periodInMinutes minutes with no end; for example, 15
			// fires at start, then 15 and 30 minutes later, and so on.
			return TriggerBuilder.Create()
				.WithIdentity(job.Key.Name + "Trigger", job.Key.Group)
				.StartNow()
				.WithSimpleSchedule(schedule => schedule.WithIntervalInMinutes(periodInMinutes).RepeatForever())
				.Build();
		}

		private void Schedule(IJobDetail job, ITrigger trigger) {
			// Deleting the job also removes its triggers, so the following ScheduleJob does not
			// fail on an existing job key.
			Instance.DeleteJob(job.Key).GetAwaiter().GetResult();
			Instance.ScheduleJob(job, trigger).GetAwaiter().GetResult();
		}

		private IReadOnlyCollection<JobKey> GetJobKeys(string jobGroup) {
			return Instance.GetJobKeys(GroupMatcher<JobKey>.GroupEquals(jobGroup)).GetAwaiter().GetResult();
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public bool RemoveJob(string jobName, string jobGroup) {
			// Returns false when no job with that name and group exists.
			return Instance.DeleteJob(new JobKey(jobName, jobGroup)).GetAwaiter().GetResult();
		}

		/// <inheritdoc />
		public JobDetailImpl CreateIntermediateTimerJob(string jobName, string jobGroup, string processElementUId,
				string workspaceName, string userName) {
			// The timer job always runs as the named user. It is returned unscheduled, so the
			// caller must schedule it.
			JobDataMap dataMap = CreateJobData(workspaceName, userName, false, null);
			dataMap.Put(AppSchedulerIntermediateTimerJob.ProcessElementUIdKey, processElementUId);
			return new JobDetailImpl(jobName, jobGroup, typeof(AppSchedulerIntermediateTimerJob)) {
				JobDataMap = dataMap
			};
		}

		/// <inheritdoc />
		public void ScheduleImmediateJob<T>(string jobGroup, string workspaceName, string userName,
				IDictionary<string, object> parameters = null, bool isSystemUser = false) {
			// The job name is the assembly-qualified type name, so each type has one immediate job
			// per group, and a repeat call replaces it.
			IJobDetail job = CreateClassJob(typeof(T).AssemblyQualifiedName, jobGroup, workspaceName, userName,
				parameters, isSystemUser);
			Schedule(job, CreateImmediateTrigger(job));
		}

		/// <inheritdoc />
		public bool DoesJobExist(string jobName, string jobGroup) {
			return Instance.CheckExists(new JobKey(jobName, jobGroup)).GetAwaiter().GetResult();
		}

		/// <inheritdoc />
		public bool DoesJobGroupExist(string jobGroup) {
			// Checks the names of the groups that currently hold jobs.
			return Instance.GetJobGroupNames().GetAwaiter().GetResult().Contains(jobGroup);
		}

		/// <inheritdoc />
		public void RemoveGroupJobs(string jobGroup) {
			// A group with no jobs yields an empty key list, so nothing is deleted.
			Instance.DeleteJobs(GetJobKeys(jobGroup)).GetAwaiter().GetResult();
		}

		/// <inheritdoc />
		public IJobDetail CreateClassJob(string className, string jobGroup, string workspaceName, string userName,
				IDictionary<string, object> parameters = null, bool isSystemUser = false) {
			JobDataMap dataMap = CreateJobData(workspaceName, userName, isSystemUser, parameters);
			dataMap.Put(AppSchedulerClassJob.ClassNameKey, className);
			// This overload uses the class name as the job name as well.
			return CreateJob<AppSchedulerClassJob>(className, jobGroup, dataMap);
		}

		/// <inheritdoc />
		public IJobDetail CreateClassJob<TJobExecutor>(string jobName, string jobGroupName,
				UserConnection userConnection, IDictionary<string, object> parameters = null, bool isSystemUser = true)
				where TJobExecutor : IJobExecutor {
			// Workspace and user come from the connection; isSystemUser defaults to true here,
			// unlike the other builders.
			JobDataMap dataMap = CreateJobData(userConnection.Workspace.Name, userConnection.CurrentUser.Name,
				isSystemUser, parameters);
			dataMap.Put(AppSchedulerClassJob.ClassNameKey, typeof(TJobExecutor).AssemblyQualifiedName);
			return CreateJob<AppSchedulerClassJob>(jobName, jobGroupName, dataMap);
		}

		/// <inheritdoc />
		public IJobDetail CreateProcessJob(string jobName, string jobGroup, string processName, string workspaceName,
				string userName, IDictionary<string, object> parameters = null, bool isSystemUser = false) {
			JobDataMap dataMap = CreateJobData(workspaceName, userName, isSystemUser, parameters);
			dataMap.Put(AppSchedulerProcessJob.ProcessNameKey, processName);
			return CreateJob<AppSchedulerProcessJob>(jobName, jobGroup, dataMap);
		}

		/// <inheritdoc />
		public IScheduler FindScheduler(string schedulerName) {
			// Looks a scheduler up by name through a new factory; it neither uses nor starts the
			// wrapped instance.
			return new StdSchedulerFactory().GetScheduler(schedulerName).GetAwaiter().GetResult();
		}

		/// <inheritdoc />
		public void ScheduleImmediateProcessJob(string jobName, string jobGroup, string processName,
				string workspaceName, string userName, IDictionary<string, object> parameters = null,
				bool isSystemUser = false) {
			IJobDetail job = CreateProcessJob(jobName, jobGroup, processName, workspaceName, userName, parameters,
				isSystemUser);
			Schedule(job, CreateImmediateTrigger(job));
		}

		/// <inheritdoc />
		public void ScheduleMinutelyJob<T>(string jobGroup, string workspaceName, string userName, int periodInMinutes,
				IDictionary<string, object> parameters = null, bool isSystemUser = false) {
			// Named by type like the immediate variant, so a second call for the same type and
			// group replaces the earlier schedule.
			IJobDetail job = CreateClassJob(typeof(T).AssemblyQualifiedName, jobGroup, workspaceName, userName,
				parameters, isSystemUser);
			Schedule(job, CreateMinutelyTrigger(job, periodInMinutes));
		}

		/// <inheritdoc />
		public void ScheduleMinutelyJob(string jobName, string jobGroup, string processName, string workspaceName,
				string userName, int periodInMinutes, IDictionary<string, object> parameters = null,
				bool isSystemUser = false) {
			IJobDetail job = CreateProcessJob(jobName, jobGroup, processName, workspaceName, userName, parameters,
				isSystemUser);
			Schedule(job, CreateMinutelyTrigger(job, periodInMinutes));
		}

		/// <inheritdoc />
		public void CreateAndScheduleJob<TJobExecutor>(string jobName, string jobGroupName,
				UserConnection userConnection, Dictionary<string, object> parameters, bool isCronTrigger,
				string timeZoneId, bool isMisFireInstructionFireNow, DateTime startDateTime, DateTime endDateTime,
				string cronExpression) where TJobExecutor : IJobExecutor {
			// No isSystemUser is passed, so the default of true applies and this job always runs
			// as the system user.
			IJobDetail job = CreateClassJob<TJobExecutor>(jobName, jobGroupName, userConnection, parameters);
			TriggerBuilder triggerBuilder = TriggerBuilder.Create()
				.WithIdentity(jobName + "Trigger", jobGroupName);
			if (isCronTrigger) {
				// An empty identifier means UTC; an unknown identifier makes
				// FindSystemTimeZoneById throw before anything is scheduled.
				TimeZoneInfo timeZone = string.IsNullOrEmpty(timeZoneId)
					? TimeZoneInfo.Utc
					: TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
				triggerBuilder.WithCronSchedule(cronExpression, schedule => {
					schedule.InTimeZone(timeZone);
					// After a missed fire time, fire-and-proceed runs once right away and then
					// keeps the cron cadence; do-nothing skips the missed fire and waits for the
					// next one.
					if (isMisFireInstructionFireNow) {
						schedule.WithMisfireHandlingInstructionFireAndProceed();
					} else {
						schedule.WithMisfireHandlingInstructionDoNothing();
					}
				});
			} else {
				// The simple schedule sets no repeat count, so it fires once at startDateTime
				// unless endDateTime has passed. startDateTime and endDateTime are ignored in the
				// cron branch.
				triggerBuilder.StartAt(startDateTime).EndAt(endDateTime).WithSimpleSchedule(schedule => {
					if (isMisFireInstructionFireNow) {
						schedule.WithMisfireHandlingInstructionFireNow();
					} else {
						schedule.WithMisfireHandlingInstructionNextWithRemainingCount();
					}
				});
			}
			Schedule(job, triggerBuilder.Build());
		}

		/// <inheritdoc />
		public List<string> GetJobKeysForJobGroup(string jobGroupName) {
			// Returns job names only; the group is the one that was asked for.
			return GetJobKeys(jobGroupName).Select(key => key.Name).ToList();
		}

		#endregion

	}

	#endregion

}
