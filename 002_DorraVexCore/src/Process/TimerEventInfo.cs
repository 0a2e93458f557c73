/*
 * Describes a timer event: caption, identifier, previous and next fire times kept as strings, and
 * the Quartz trigger state.
 */
namespace DorraVex.Core.Process
{
	using System;
	using Quartz;

	public class TimerEventInfo
	{
		public string Caption { get; set; }

		public Guid UId { get; set; }

		public string PreviousFireTime { get; set; }

		public string NextFireTime { get; set; }

		public TriggerState State { get; set; }
	}
}
