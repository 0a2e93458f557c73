namespace DorraVex.Core.Campaign.EventHandler
{
	/// <summary>
	/// Campaign event handler called before the campaign is saved.
	/// </summary>
	public interface IOnCampaignBeforeSave
	{
		/// <summary>
		/// Handles the event of the campaign in <see cref="CampaignEventHandlerBase.CampaignSchema"/>.
		/// </summary>
		void OnBeforeSave();
	}
}
