using System;
using DorraVex.Core.Campaign.Enums;

namespace DorraVex.Core.Campaign
{
	/// <summary>
	/// Settings of one campaign run that the flow schema generator reads.
	/// </summary>
	public class CampaignExecutionConfig
	{

		#region Properties: Public

		/// <summary>
		/// Strategy that builds the flow schema of the run.
		/// </summary>
		public CampaignSchemaExecutionStrategy ExecutionStrategy { get; set; }

		/// <summary>
		/// Fire time of the run.
		/// </summary>
		public DateTime CurrentFireTime { get; set; }

		/// <summary>
		/// Signal element that starts a triggered run.
		/// </summary>
		public Guid CampaignItemId { get; set; }

		#endregion

	}
}
