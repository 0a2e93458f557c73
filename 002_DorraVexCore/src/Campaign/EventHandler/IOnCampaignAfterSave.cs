namespace DorraVex.Core.Campaign.EventHandler
{
	/// <summary>
	/// Campaign event handler called after the campaign is saved.
	/// </summary>
	public interface IOnCampaignAfterSave
	{
		/// <summary>
		/// Handles the event of the campaign in <see cref="CampaignEventHandlerBase.CampaignSchema"/>.
		/// </summary>
		void OnAfterSave();
	}
}
