/*
 * Runtime step for a fragment start; it does no work, returns 0 from SafeExecute, and logs without
 * a campaign item id.
 */
using DorraVex.Core.Process;

namespace DorraVex.Core.Campaign.Elements
{
	/// <summary>
	/// Represents the fragment's start flow element.
	/// </summary>
	public class FragmentStartFlowElement : CampaignProcessFlowElement
	{

		#region Methods: Protected

		protected override int SafeExecute(ProcessExecutingContext context) {
			return 0;
		}

		internal override CampaignLogInfo CreateCampaignLogInfoConfig() {
			var logInfo = base.CreateCampaignLogInfoConfig();
			logInfo.CampaignItemId = null;
			return logInfo;
		}

		#endregion

	}

}
