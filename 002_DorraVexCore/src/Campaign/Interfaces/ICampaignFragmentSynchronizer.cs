namespace DorraVex.Core.Campaign.Interfaces
{
	/// <summary>
	/// Synchronizes the participants that the campaign fragments made ready for sync.
	/// </summary>
	public interface ICampaignFragmentSynchronizer
	{
		/// <summary>
		/// Synchronizes the participants of the campaign.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <param name="campaignSchema">Campaign schema.</param>
		/// <returns>Result of the synchronization.</returns>
		CampaignSynchronizationInfo Synchronize(UserConnection userConnection, CampaignSchema campaignSchema);
	}
}
