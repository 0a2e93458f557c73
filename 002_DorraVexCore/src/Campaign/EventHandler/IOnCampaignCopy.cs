namespace DorraVex.Core.Campaign.EventHandler
{
	/// <summary>
	/// Campaign event handler called when the campaign is copied.
	/// </summary>
	public interface IOnCampaignCopy
	{
		/// <summary>
		/// Handles the event of the campaign in <see cref="CampaignEventHandlerBase.CampaignSchema"/>.
		/// </summary>
		void OnCopy();
	}
}
