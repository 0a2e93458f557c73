/*
 * Delays a process element by a number of seconds using a Quartz job. InternalExecute schedules a
 * one-shot trigger StartOffset seconds after the current UTC time, through a scheduler wrapper
 * shared by all instances. CancelExecuting removes that job by the same element name and UId, and
 * CompleteExecuting sets whether the owner shows its execution page. StartOffset is copied by
 * Assign and carried through serialized data.
 */
namespace DorraVex.Core.Process
{
	using System;
	using Quartz;
	using Quartz.Impl;
	using Quartz.Impl.Triggers;
	using DorraVex.Common;
	using DorraVex.Core.Factories;

	#region Class: ProcessIntermediateCatchTimerEvent
	/// <summary>
	/// Represents the class that waits for the timer to fire.
	/// </summary>
	public class ProcessIntermediateCatchTimerEvent : ProcessIntermediateCatchEvent {

		#region Constants: Private

		private const string StartOffsetPropertyName = "startOffset";

		#endregion

		#region Constructors: Public

		public ProcessIntermediateCatchTimerEvent()
		{
		}

		public ProcessIntermediateCatchTimerEvent(UserConnection userConnection)
			: base(userConnection)
		{
		}

		#endregion

		#region Properties: Private

		/// <summary>
		/// Resolved from ClassFactory on first use and then shared by every instance of this class.
		/// </summary>
		private static readonly Lazy<IAppSchedulerWraper> _appSchedulerProxy = new Lazy<IAppSchedulerWraper>(() =>
		  ClassFactory.Get<IAppSchedulerWraper>());

		private IAppSchedulerWraper AppScheduler {
			get {
				return _appSchedulerProxy.Value;
			}
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Always reports true; assignments are ignored.
		/// </summary>
		public override bool SerializeToDB {
			get {
				return true;
			}
			set { }
		}


		public virtual int StartOffset { get; set; }

		#endregion

		#region Methods: Protected

		protected override void ApplyPropertiesDataValues(DataReader reader) {
			base.ApplyPropertiesDataValues(reader);
		var propertyName = reader.CurrentName;
			switch (propertyName) {
				case StartOffsetPropertyName:
				case "StartOffset": {
					StartOffset = reader.GetIntValue();
					break;
				}
			}
		}

		#endregion

		#region Methods: Internal

		protected override bool InternalExecute(ProcessExecutingContext context) {
			// A zero or negative offset schedules nothing and returns true at once.
			if (StartOffset <= 0) {
				return true;
			}
			var triggerName = Name;
			var jobId = UId.ToString();
			var job = AppScheduler.CreateIntermediateTimerJob(
					triggerName,
					jobId,
					UId.ToString(),
					UserConnection.Workspace.Name,
					UserConnection.CurrentUser.Name);
			// Clears any job already registered under this name and id before the new one is
			// scheduled.
			AppScheduler.RemoveJob(triggerName, jobId);
			// Fires once, StartOffset seconds from now in UTC; for 300 the trigger time is five
			// minutes ahead. Under Quartz's ignore-misfire policy, a trigger missed while the
			// scheduler was unavailable fires as soon as it can.
			var trigger = new SimpleTriggerImpl(triggerName + "Trigger", jobId, DateTime.UtcNow.AddSeconds(StartOffset)) {
				MisfireInstruction = MisfireInstruction.IgnoreMisfirePolicy
			};
			AppScheduler.Instance.ScheduleJob(job, trigger);
			return false;
		}

		protected internal override void Assign(ProcessFlowElement processFlowElement) {
			base.Assign(processFlowElement);
			var source = (ProcessIntermediateCatchTimerEvent)processFlowElement;
			StartOffset = source.StartOffset;
		}

		/// <summary>
		/// Removes the scheduled job before base cancellation, using the same name and UId key as
		/// InternalExecute.
		/// </summary>
		public override void CancelExecuting(params object[] parameters) {
			AppScheduler.RemoveJob(Name, UId.ToString());
			base.CancelExecuting(parameters);
		}

		public override bool CompleteExecuting(params object[] parameters) {
			Owner.ShowExecutionPage = GlobalAppSettings.ShowProcessExecutionPageAfterTimer;
			return base.CompleteExecuting(parameters);
		}

		public override void WritePropertiesData(DataWriter writer, bool writeFlowElements = true) {
			base.WritePropertiesData(writer, writeFlowElements);
			writer.WriteValue(StartOffsetPropertyName, StartOffset, 0);
		}

		#endregion

	}

	#endregion

}
