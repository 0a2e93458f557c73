namespace DorraVex.Core.Campaign
{
	/// <summary>
	/// Level of a campaign validation message.
	/// </summary>
	public enum CampaignValidationInfoLevel
	{
		/// <summary>
		/// The message makes the schema invalid.
		/// </summary>
		Error = 0,

		/// <summary>
		/// The message only warns.
		/// </summary>
		Warning = 1
	}
}
