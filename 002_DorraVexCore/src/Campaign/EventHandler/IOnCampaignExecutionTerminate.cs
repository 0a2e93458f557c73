namespace DorraVex.Core.Campaign.EventHandler
{
	/// <summary>
	/// Campaign event handler called when a campaign run terminates.
	/// </summary>
	public interface IOnCampaignExecutionTerminate
	{
		/// <summary>
		/// Handles the event of the campaign in <see cref="CampaignEventHandlerBase.CampaignSchema"/>.
		/// </summary>
		void OnExecutionTerminate();
	}
}
