using System;

namespace DorraVex.Core.Campaign
{
	/// <summary>
	/// Data of the campaign log record that a campaign flow element writes when it runs.
	/// </summary>
	internal class CampaignLogInfo
	{

		#region Constructors: Public

		/// <summary>
		/// A new record counts as successful until a step says otherwise.
		/// </summary>
		public CampaignLogInfo() {
			IsSuccess = true;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Campaign identifier.
		/// </summary>
		public Guid CampaignId { get; set; }

		/// <summary>
		/// Campaign item identifier; null when the record is about the whole campaign.
		/// </summary>
		public Guid? CampaignItemId { get; set; }

		/// <summary>
		/// Session of the fragment run.
		/// </summary>
		public Guid SessionId { get; set; }

		/// <summary>
		/// Scheduled date of the campaign run.
		/// </summary>
		public DateTime? ScheduledDate { get; set; }

		/// <summary>
		/// Log type of the step.
		/// </summary>
		public Guid ActionId { get; set; }

		/// <summary>
		/// Whether the step succeeded.
		/// </summary>
		public bool IsSuccess { get; set; }

		/// <summary>
		/// Error text of a failed step.
		/// </summary>
		public string ErrorText { get; set; }

		/// <summary>
		/// Number of participants or rows the step processed.
		/// </summary>
		public int ProcessedCount { get; set; }

		#endregion

	}
}
