namespace DorraVex.Core.Campaign.EventHandler
{
	/// <summary>
	/// Campaign event handler called when the campaign is deleted.
	/// </summary>
	public interface IOnCampaignDelete
	{
		/// <summary>
		/// Handles the event of the campaign in <see cref="CampaignEventHandlerBase.CampaignSchema"/>.
		/// </summary>
		void OnDelete();
	}
}
