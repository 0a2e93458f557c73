namespace DorraVex.Core.Campaign.Elements
{
	/// <summary>
	/// Represents the campaign start flow element.
	/// </summary>
	public class CampaignStartFlowElement : CampaignProcessFlowElement
	{

		#region Methods: Internal

		/// <summary>
		/// This step is logged for the whole campaign, not for a single item.
		/// </summary>
		internal override CampaignLogInfo CreateCampaignLogInfoConfig() {
			var logInfo = base.CreateCampaignLogInfoConfig();
			logInfo.CampaignItemId = null;
			return logInfo;
		}

		#endregion

	}

}
